/*
 * Keeps the observable list that the pattern-distance log binds to. The list is reloaded from CSV
 * whenever SelectedDate is assigned. Live results arrive as events tagged with this subsystem's
 * key. Each event is handled on two paths: the dispatcher appends the results to the list only
 * while today is selected, and a thread-pool task always writes them as coloured text on the
 * camera display of the last FOV. The collection must exist before SelectedDate is first set,
 * because setting it clears and refills that collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using Aurora.View;
using Microsoft.Win32;
using VisionCommon;
using VisionInspector;

namespace VisionUI.Aligner
{
    /// <summary>
    /// Holds the pattern-distance results for the selected day, loaded from CSV, and while that day
    /// is today also appends live results for this subsystem as they arrive.
    /// </summary>
    public class PatternDistanceLogViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<VisionInspector.PatternDistanceResultItem> patternDistanceResultItems;
        private DateTime selectedDate;
        private SubSysInfo _SubSysInfo;
        /// <summary>
        /// Recipe read once in the constructor; its first align recipe decides which results are
        /// skipped from the list.
        /// </summary>
        private SubSysRecipe _SubSysRecipe;

        public ObservableCollection<VisionInspector.PatternDistanceResultItem> PatternDistanceResultItems
        {
            get => patternDistanceResultItems;
            set => SetProperty(ref patternDistanceResultItems, value);
        }

        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // CalendarChanged runs on every assignment, including one with an unchanged date,
                // so each set reloads the CSV.
                SetProperty(ref selectedDate, value);
                CalendarChanged(value);
            }
        }

        private Aurora.Api.Logger _Logger = new Aurora.Api.Logger(typeof(PatternDistanceLogViewModel).Name);
        private CsvManager _CsvManager = new CsvManager();

        public PatternDistanceLogViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            PatternDistanceResultItems = new ObservableCollection<VisionInspector.PatternDistanceResultItem>();
            // This assignment triggers the first CSV load, which is why the collection is created
            // on the line before it.
            SelectedDate = DateTime.Now.Date;
             SetObservable();

        }

        private void SetObservable()
        {
            // The Where filter drops events whose sender key is not this subsystem's, so each view
            // model sees only its own results.
            VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_PATTERN_DISTANCE_RESULTS)
                .Where(x => x.From == _SubSysInfo.GetKey())
                .Subscribe(msg => UpdatePatternDistanceResults(msg));
        }

        public void UpdatePatternDistanceResults(Aurora.Api.EventMessage msg)
        {
            var patternDistanceResults = msg.Param as List<PatternDistanceResult>;

            // Collection changes go through the UI dispatcher because the event can arrive on
            // another thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => //UI에 바로 적
            {
                // Live results are today's; a list showing another day takes none of them.
                if (SelectedDate != DateTime.Now.Date)
                    return;
                foreach (var patternDistanceResult in patternDistanceResults)
                {
                    // With the FovsWithENF FOV type and more than one result, the Align_6 to
                    // Align_5 pair is left out of the list. A single result is always added. The
                    // display print below still receives every result, including that pair.
                    if (_SubSysRecipe.AlignRecipes[0].ProcParams.ProcFovType == eProcFovType.FovsWithENF && patternDistanceResults.Count > 1)
                    {
                        if (patternDistanceResult.StartFov == eFovId.Align_6 && patternDistanceResult.EndFov == eFovId.Align_5)
                        {
                            continue;
                        }
                    }

                    PatternDistanceResultItems.Add(PatternDistanceResultItemManager.GetPatternDistanceResultItem(_SubSysInfo, patternDistanceResult));
                }

            }));

            // Printing runs on the thread pool and does not depend on the selected date, so the
            // overlay is drawn even while an earlier day is shown.
            Task.Run(() =>
            {
                PrintPatternDistanceResult(patternDistanceResults);

            });
        }

        /// <summary>
        /// Builds one coloured line per result: blue for GOOD and red for any other status. Each
        /// line shows the FOV pair, distance, error range and status, with values to three
        /// decimals. The lines are drawn at x = 30 from the computed y, 75 pixels apart.
        /// </summary>
        private void PrintPatternDistanceResult(List<PatternDistanceResult> patternDistanceResults)
        {
            FovInfo fovInfo = VisionRecipeManager.GetLastFovInfo(_SubSysInfo);
            ICameraDisplay display = CameraDisplayManager.GetDisplay(fovInfo, eDisplayType.Display1);

            List<ColorText> colorTexts = new List<ColorText>();
            foreach (var patternDistanceResult in patternDistanceResults)
            {
                eColor color = patternDistanceResult.InspStatus == InspStatus.GOOD ? VisionCommon.eColor.BLUE : VisionCommon.eColor.RED;
                string text = $"{patternDistanceResult.StartFov}_{patternDistanceResult.EndFov} / D : {patternDistanceResult.Distance:F3} / E : {patternDistanceResult.ErrRange:F3} / S : {patternDistanceResult.InspStatus}";


                colorTexts.Add(new ColorText(color, text));
            }

            CameraAgentBase cameraAgent = CameraAgentManager.GetCameraAgent(fovInfo);
            Aurora.Api.DataType.ImageSize imageSize = cameraAgent.GetImageSize();
            // Places the text block so that it ends near the bottom edge of the image.
            double textPosY = GetTextPosY(imageSize, patternDistanceResults.Count);
            display.AddColorTextList(new ImagePoint(30, textPosY), colorTexts, 75);
        }

        private double GetTextPosY(Aurora.Api.DataType.ImageSize imageSize, int count)
        {
            // 결과 개수만큼 줄 높이(75)를 올려서 출력, 최대 6줄
            if (count >= 1 && count <= 5)
            {
                // For example, with an image height of 2000 and 3 results: 2000 - 75*3 = 1775.
                return imageSize.Height - 75 * count;
            }

            // A count of 0, or of 6 or more, uses the six-line offset. With height 2000 this gives
            // 1550.
            return imageSize.Height - 450;
        }


        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }


        /// <summary>
        /// Clears the list first, then appends whatever the CSV holds for that date. A null result
        /// leaves the list empty. Any exception is logged, and the list keeps the rows added before
        /// the failure.
        /// </summary>
        private void LoadCsv(DateTime dateTime)
        {

            try
            {
                PatternDistanceResultItems?.Clear();

                List<PatternDistanceResultItem> loadList = _CsvManager.LoadCsv<VisionInspector.PatternDistanceResultItem>(_SubSysInfo, dateTime, eSaveDataType.PatternDistanceResults);

                if (loadList != null)
                {
                    foreach (var patternDistanceResultItem in loadList)
                    {
                        PatternDistanceResultItems.Add(patternDistanceResultItem);
                    }
                }
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message);
            }
        }
    }
}
