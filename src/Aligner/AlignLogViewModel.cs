/*
 * Fills a bound list of align results for one subsystem and keeps it in step with the chosen date.
 * Each SelectedDate assignment clears the list and refills it from that date's saved CSV, after
 * asking the view to load that date's overlay images. Two event subscriptions, filtered to this
 * subsystem's key, feed live results. List changes go through the WPF dispatcher, while text for
 * the camera displays is built and drawn on a pool thread. A single result is drawn as a six-line
 * block at a fixed spot, and a batch as three-line blocks placed above each result's measured
 * image position.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using VisionAligner;
using VisionCommon;

namespace VisionUI.Aligner
{
    /// <summary>
    /// Keeps the align log list for one subsystem: saved results for the chosen date, followed, while
    /// that date is today, by live results that arrive as events and are also drawn on the camera
    /// displays.
    /// </summary>
    public class AlignLogViewModel : NotifyPropertyChangedBase
    {
        Logger _Logger = new Logger(typeof(AlignLogViewModel).Name);

        private ObservableCollection<AlignResultItem> alignResultItems;
        public ObservableCollection<AlignResultItem> AlignResultItems
        {
            get { return alignResultItems; }
            set { SetProperty(ref alignResultItems, value); }
        }

        private DateTime selectedDate;
        /// <summary>
        /// The setter calls CalendarChanged after SetProperty in every case, so assigning the date
        /// already shown still clears and reloads both the list and the overlay images.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                SetProperty(ref selectedDate, value);

                CalendarChanged(value);
            }
        }

        private CsvManager _CsvManager = new CsvManager();

        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private AlignLogView _AlignLogView;

        /// <summary>
        /// The steps run in this order because the SelectedDate assignment reloads at once. That
        /// reload needs _AlignLogView set for the overlay images and AlignResultItems created to
        /// receive the CSV rows. Events are subscribed only after that first load.
        /// </summary>
        public AlignLogViewModel(SubSysInfo subSysInfo, AlignLogView alignLogView)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            _AlignLogView = alignLogView;

            AlignResultItems = new ObservableCollection<AlignResultItem>();
            SelectedDate = DateTime.Now.Date;

            SetObservable();
        }

        private void SetObservable()
        {
            // Both streams keep only messages whose From equals this subsystem's key.
            VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_ALIGN_RESULT)
                .Where(x => x.From == _SubSysInfo.GetKey())
                .Subscribe((msg) => UpdateAlignResult(msg));

            VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_ALIGN_RESULTS)
                .Where(x => x.From == _SubSysInfo.GetKey())
                .Subscribe((msg) => UpdateAlignResults(msg));
        }

        /// <summary>
        /// Runs on whatever thread raises the event. The list change is posted to the dispatcher
        /// because the bound collection belongs to the UI thread, and the date test is made when
        /// that post runs, not when the event arrives. Drawing is handed to Task.Run and does not
        /// wait for the list update.
        /// </summary>
        public void UpdateAlignResult(EventMessage msg)
        {
            AlignResult alignResult = msg.Param as AlignResult;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Live results are today's, so only a list showing today takes them.
                if (SelectedDate == DateTime.Now.Date)
                    AlignResultItems.Add(AlignResultItemManager.GetAlignResultItem(_SubSysInfo, alignResult));
            }));

            Task.Run(() =>
            {
                // Image coordinates for the top-left of the text block; PrintAlignResult replaces
                // them for results whose name contains "Mixed".
                ImagePoint printPos = new ImagePoint(30, 20);
                PrintAlignResult(alignResult, printPos);
            });
        }

        /// <summary>
        /// AlignResults and MeasureResults share the same integer keys. When today is shown, the
        /// list gets each result of the batch, error ones included, while drawing is more
        /// selective.
        /// </summary>
        public void UpdateAlignResults(EventMessage msg)
        {
            AlignResultsParam alignResultsParam = msg.Param as AlignResultsParam;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SelectedDate != DateTime.Now.Date)
                    return;
                foreach (var pair in alignResultsParam.AlignResults)
                {
                    AlignResult alignResult = pair.Value;
                    AlignResultItems.Add(AlignResultItemManager.GetAlignResultItem(_SubSysInfo, alignResult));
                }
            }));

            Task.Run(() =>
            {
                // A result is drawn only when MeasureResults has an entry under the same key, the
                // status is not Error and the entry is not null, because the text position comes
                // from the measured image position.
                foreach (var pair in alignResultsParam.AlignResults)
                {
                    int cnt = pair.Key;
                    if (alignResultsParam.MeasureResults.ContainsKey(cnt) == false)
                        continue;

                    if (pair.Value.Status == AlignStatus.Error)
                        continue;

                    AlignResult alignResult = pair.Value;
                    BaseResult measureResult = alignResultsParam.MeasureResults[cnt];

                    if (measureResult == null)
                        continue;

                    // The text sits 210 image units above the measured point: a measure at (500,
                    // 800) puts the block at (500, 590).
                    ImagePoint offsetPos = new ImagePoint(0, -210);
                    ImagePoint printPos = new ImagePoint(measureResult.ImagePosition.X + offsetPos.X, measureResult.ImagePosition.Y + offsetPos.Y);
                    PrintSimpleAlignResult(alignResult, printPos);
                }

            });
        }




        /// <summary>
        /// Picks the display from the subsystem's last FOV info and the result's display type. It
        /// then draws name, status, count and the three deltas in the colour IpViewManager gives
        /// for the status.
        /// </summary>
        private void PrintAlignResult(AlignResult alignResult, ImagePoint printPos)
        {
            eDisplayType displayType = alignResult.DisplayType;
            FovInfo fovInfo = VisionRecipeManager.GetLastFovInfo(_SubSysInfo);
            ICameraDisplay display = CameraDisplayManager.GetDisplay(fovInfo, displayType);

            List<string> msgs = new List<string>();
            msgs.Add(string.Format("Name : {0}", alignResult.AlignName));
            msgs.Add(string.Format("Status : {0}", alignResult.Status));
            msgs.Add(string.Format("AlignCnt : {0}", alignResult.AlignCnt));
            msgs.Add(ConvertAlignDeltaX(alignResult.Delta.X));
            msgs.Add(ConvertAlignDeltaY(alignResult.Delta.Y));
            msgs.Add(string.Format("{0} : {1:0.000}", "dT", alignResult.Delta.T.Degree));

            eColor color = IpViewManager.GetGraphicColor(alignResult.Status);

            // Results with "Mixed" in their name ignore the given position and always print at
            // (30, 500).
            if(alignResult.AlignName.Contains("Mixed"))
            {
                printPos = new ImagePoint(30, 500);
            }

            display.AddTextList(color, printPos, msgs);
        }

        /// <summary>
        /// Compact form for batch results: index, status, and dX / dY / dT on one line. A red
        /// status colour is drawn as magenta here.
        /// </summary>
        private void PrintSimpleAlignResult(AlignResult alignResult, ImagePoint printPos)
        {
            eDisplayType displayType = alignResult.DisplayType;
            FovInfo fovInfo = VisionRecipeManager.GetLastFovInfo(_SubSysInfo);
            ICameraDisplay display = CameraDisplayManager.GetDisplay(fovInfo, displayType);

            List<string> msgs = new List<string>();
            msgs.Add(string.Format("PosIdx : {0}", alignResult.AlignCnt));
            msgs.Add(string.Format("Status : {0}", alignResult.Status));
            msgs.Add(string.Format("{0} / {1} / {2:0.000}", ConvertSimpleAlignDeltaXY(alignResult.Delta.X), ConvertSimpleAlignDeltaXY(alignResult.Delta.Y), (alignResult.Delta.T.Degree)));

            eColor color = IpViewManager.GetGraphicColor(alignResult.Status);

            if (color == eColor.Red)
                color = eColor.Magenta;

            display.AddTextList(color, printPos, msgs);
        }
        /// <summary>
        /// In micro mode the millimetre delta goes through MathUtil.ConvertUnitMilliToMicro and
        /// prints with one decimal. Otherwise it stays in millimetres with three decimals, so
        /// 0.0123 prints as "dX : 0.012".
        /// </summary>
        private string ConvertAlignDeltaX(double delta)
        {
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Micro)
                return string.Format("{0} : {1:0.0}", "dX", MathUtil.ConvertUnitMilliToMicro(delta));
            else
                return string.Format("{0} : {1:0.000}", "dX", delta);
        }
        private string ConvertAlignDeltaY(double delta)
        {
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Micro)
                return string.Format("{0} : {1:0.0}", "dY", MathUtil.ConvertUnitMilliToMicro(delta));
            else
                return string.Format("{0} : {1:0.000}", "dY", delta);
        }

        /// <summary>
        /// Same unit rule without a label; it is used for both X and Y in the compact line.
        /// </summary>
        private string ConvertSimpleAlignDeltaXY(double delta)
        {
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Micro)
                return string.Format("{0:0.0}", MathUtil.ConvertUnitMilliToMicro(delta));
            else
                return string.Format("{0:0.000}", delta);
        }



        /// <summary>
        /// Runs from every SelectedDate assignment, the constructor's included.
        /// </summary>
        private void CalendarChanged(DateTime dateTime)
        {
            _AlignLogView.LoadOverlayImages(dateTime);
            LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // Clearing first means that a missing file, a null result or a failed read leaves
                // the list empty rather than still showing the previous date.
                AlignResultItems?.Clear();

                List<AlignResultItem> alignResultItems = _CsvManager.LoadCsv<AlignResultItem>(_SubSysInfo, dateTime, eSaveDataType.OffsetResult);
                if (alignResultItems != null)
                {
                    foreach (var item in alignResultItems)
                    {
                        AlignResultItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with this method's name and not rethrown, so a bad file
                // does not stop a date change.
                _Logger.FuncE(ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }

    }
}
