/*
 * Holds the attach-inspection results for one day. Choosing a date clears the list and fills it
 * from the subsystem's stored raw CSV rows for that date. Results published live for this
 * subsystem are added to the list only while today is selected. Each live result is also drawn as
 * a text block on the camera display for its FOV, on a background task. The constructor creates
 * the collection before setting SelectedDate, because that setter loads into it, and it subscribes
 * after this first load.
 */
using System;
using System.Collections.ObjectModel;
using Aurora.Api;
using Aurora.View;
using VisionCommon;
using System.Reactive.Linq;
using System.Windows;
using System.Threading.Tasks;
using VisionInspector;
using System.Collections.Generic;

namespace VisionUI.Inspector
{
    public class AttachInspLogViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<AttachInspResultItem> _AttachInspResultItems;
        public ObservableCollection<AttachInspResultItem> AttachInspResultItems
        {
            get => _AttachInspResultItems;
            set => this.SetProperty(ref _AttachInspResultItems, value);
        }
        private DateTime selectedDate;
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // Each assignment through this setter reloads the list from CSV for the given date
                // via CalendarChanged.
                this.SetProperty(ref selectedDate, value);

                CalendarChanged(value);
            }
        }
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private Logger _Logger = new Logger(typeof(AttachInspLogViewModel).Name);
        private CsvManager _CsvManager = new CsvManager();

        public AttachInspLogViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            // Must exist before SelectedDate is set on the next line, because setting it clears
            // this collection and adds to it.
            AttachInspResultItems = new ObservableCollection<AttachInspResultItem>();
            SelectedDate = DateTime.Now.Date;
            SetObservable();
        }

        private void SetObservable()
        {
            var observable = VisionEnv.AuroraEnv.EventObservable;
            // Only UPDATE_ATTACH_INSP_RESULT messages whose From matches this subsystem's key
            // reach UpdateAttachInspResult. Messages from other subsystems on the shared stream
            // are dropped.
            observable.AsObservable(VisionEventId.UPDATE_ATTACH_INSP_RESULT)
                      .Where(x => x.From == _SubSysInfo.GetKey())
                      .Subscribe(attachInspResult => UpdateAttachInspResult(attachInspResult));
        }

        public void UpdateAttachInspResult(EventMessage msg)
        {
            AttachInspResult? attachInspResult = msg.Param as AttachInspResult;

            // The collection is bound to the ListView, so it is changed only on the UI dispatcher;
            // the event may arrive on another thread. Live results are today's, so only a list
            // showing today takes them.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (SelectedDate == DateTime.Now.Date)
                    AttachInspResultItems.Add(AttachInspResultItemManager.GetAttachInspResultItem(_SubSysInfo, attachInspResult));
            });

            // Drawing runs on a thread-pool task, so the event handler does not wait for display
            // work. The same result object is also used by the dispatcher callback above.
            Task.Run(() => PrintAttachInspResult(attachInspResult));
        }

        private void PrintAttachInspResult(AttachInspResult attachInspResult)
        {
            // Finds the display for the result's FOV and display type, builds eight text lines
            // (FOV, width and height values, status) and draws them at image point (30, 20) in the
            // colour for the inspection status.
            eDisplayType displayType = attachInspResult.DisplayType;
            FovInfo fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, attachInspResult.FovId);
            ICameraDisplay display = CameraDisplayManager.GetDisplay(fovInfo, displayType);

            // Print attachInspItem value
            List<string> inspValues = new List<string>();

            inspValues.Add($"FovId : {attachInspResult.FovId}");
            // Measured and error values are converted and shown with three decimals, so 12.5
            // prints as 12.500. Spec values are converted but use default formatting.
            inspValues.Add($"MeasureW : {ConvertCoordUnit(attachInspResult.MeasureW):F3}");
            inspValues.Add($"SpecW : {ConvertCoordUnit(attachInspResult.SpecW)}");
            inspValues.Add($"ErrW : {ConvertCoordUnit(attachInspResult.ErrW):F3}");
            
            inspValues.Add($"MeasureH : {ConvertCoordUnit(attachInspResult.MeasureH):F3}");
            inspValues.Add($"SpecH : {ConvertCoordUnit(attachInspResult.SpecH)}");
            inspValues.Add($"ErrH : {ConvertCoordUnit(attachInspResult.ErrH):F3}");

            inspValues.Add($"Status : {attachInspResult.InspStatus}");

            eColor color = IpViewManager.GetGraphicColor(attachInspResult.InspStatus);
            ImagePoint pos = new ImagePoint(30.0, 20.0);

            display.AddTextList(color, pos, inspValues);
        }

        private double ConvertCoordUnit(double value)
        {
            // Values come in the stored unit. With millimetres set, they are converted to microns
            // for display; otherwise they pass through unchanged.
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Milli)
            {
                return MathUtil.ConvertUnitMilliToMicro(value);
            }
            else
            {
                return value;
            }
        }

        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // Clearing first means the previous date's rows never stay. If the load throws,
                // the list keeps only what was added before the exception.
                AttachInspResultItems?.Clear();

                List<AttachInspResultItem>? attachInspResultItems = _CsvManager.LoadCsv<AttachInspResultItem>(_SubSysInfo, dateTime, eSaveDataType.Raw);

                // A null result leaves the list empty.
                if (attachInspResultItems != null)
                {
                    foreach (var attachInspResultItem in attachInspResultItems)
                    {
                        AttachInspResultItems.Add(attachInspResultItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the list is not restored.
                _Logger.FuncE(ex.Message, nameof(LoadCsv));
            }
        }
    }
}
