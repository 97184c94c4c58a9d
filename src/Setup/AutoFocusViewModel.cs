/*
 * Holds the editable auto-focus recipe and the focus logs for one FOV, and runs the auto-focus
 * sequence on command. AutoFocusRecipe is set from Clone on the managed recipe. Starting a run
 * reads the display ROI into it and passes it to the sequence, whose completion callback writes
 * the best step, sharpness and Z position back into it. Saving reads the ROI again, calls CopyTo
 * toward the managed recipe and writes the recipe file. Log entries come from two FOV-filtered
 * events and from the daily CSV, and every collection change runs on the UI dispatcher.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using VisionSequence.Setup;

namespace VisionUI.Setup
{
    public class AutoFocusViewModel : NotifyPropertyChangedBase, IUpdateRecipe, IDisposable
    {
        private Logger _Logger;
        private IDisposable _LogClearDisposable;
        private IDisposable _LogDisposable;
        private CsvManager _CsvManager = new CsvManager();
        private ISequence _Seq;

        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;
        private AutoFocusRecipe _AutoFocusRecipe;

        public AutoFocusRecipe AutoFocusRecipe
        {
            get => _AutoFocusRecipe;
            set => SetProperty(ref _AutoFocusRecipe, value);
        }
        /// <summary>
        /// AutoFocusLogItems takes every entry, while the Roughly and Delicately lists take only
        /// live event entries, split by their Mode string.
        /// </summary>
        public ObservableCollection<AutoFocusLog> AutoFocusLogItems { get; set; } = new ObservableCollection<AutoFocusLog>();
        public ObservableCollection<AutoFocusLog> AutoFocusLogItems_Roughly { get; set; } = new ObservableCollection<AutoFocusLog>();
        public ObservableCollection<AutoFocusLog> AutoFocusLogItems_Delicately { get; set; } = new ObservableCollection<AutoFocusLog>();
        /// <summary>
        /// Every assignment reloads the CSV for that day, even one that repeats the same date. The
        /// constructor's assignment therefore already loads today's log, with _FovInfo and
        /// _CsvManager set by then.
        /// </summary>
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                SetProperty(ref selectedDate, value);
                CalendarChanged(value);
            }
        }

        public ICommand ButtonCommandSetFindRoi { get; set; }
        public ICommand ButtonCommandStart { get; set; }
        public ICommand ButtonCommandCancel { get; set; }
        public ICommand ButtonCommandSaveParams { get; set; }

        public AutoFocusViewModel(FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            _Logger = new Logger($"AutoFocusViewModel[{fovInfo.SubSysName}]");

            ButtonCommandSetFindRoi = new DelegateCommand(DoSetFindRoi);
            ButtonCommandStart = new DelegateCommand(DoStart);
            ButtonCommandCancel = new DelegateCommand(DoCancel);
            ButtonCommandSaveParams = new DelegateCommand(DoSaveParams);
            SelectedDate = DateTime.Now.Date;

            UpdateRecipeFromFile();
            SetObservable();
        }

        private void SetObservable()
        {
            // Both subscriptions compare the event's From with this FOV's key, so view models of
            // other FOVs ignore these events. They stay active until Dispose.
            var autoFocusLogClearObservable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.CLEAR_AUTO_FOCUS_LOG)
                .Where(x => x.From == _FovInfo.GetKey());

            _LogClearDisposable = autoFocusLogClearObservable.Subscribe(_ =>
            {
                ClearAutoFocusLog();
            });

            var autoFocusLogObservable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_AUTO_FOCUS_LOG)
                .Where(x => x.From == _FovInfo.GetKey());

            _LogDisposable = autoFocusLogObservable.Subscribe(msg =>
            {
                UpdateAutoFocusLog(msg);
            });
        }

        /// <summary>
        /// Ends the event subscriptions; the menu calls it when it rebuilds its tabs and drops
        /// this view model.
        /// </summary>
        public void Dispose()
        {
            _LogClearDisposable?.Dispose();
            _LogDisposable?.Dispose();
        }

        public void ClearAutoFocusLog()
        {
            // Bound ObservableCollections must be changed on the dispatcher thread, so the clear
            // is posted there like every log update.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                AutoFocusLogItems.Clear();
                this.AutoFocusLogItems_Roughly.Clear();
                this.AutoFocusLogItems_Delicately.Clear();
            });
        }

        public void UpdateAutoFocusLog(EventMessage msg)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                AutoFocusLog autoFocusLog = msg.Param as AutoFocusLog;
                this.AutoFocusLogItems.Add(autoFocusLog);

                // Mode is compared as text against the enum names. An entry whose Mode matches
                // neither stays only in the combined list.
                if (autoFocusLog.Mode == eFocusMode.Roughly.ToString())
                {
                    this.AutoFocusLogItems_Roughly.Add(autoFocusLog);
                }
                else if (autoFocusLog.Mode == eFocusMode.Delicately.ToString())
                {
                    this.AutoFocusLogItems_Delicately.Add(autoFocusLog);
                }

            });
        }

        private DateTime selectedDate;

        public void DoSetFindRoi(object display = null)
        {
            AddSharpnessROI();
        }

        /// <summary>
        /// Without a recipe, the user gets an error box and nothing starts. Otherwise the three
        /// lists are emptied so the grid shows only this run. The display's ROI is then taken into
        /// the recipe, and the sequence under the auto-focus key is started with OnCompleted as its
        /// callback. A null entry starts nothing.
        /// </summary>
        public void DoStart(object display = null)
        {
            if (AutoFocusRecipe == null)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_AutoFocusRecipeIsNull));
                return;
            }

            AutoFocusLogItems.Clear();
            this.AutoFocusLogItems_Roughly.Clear();
            this.AutoFocusLogItems_Delicately.Clear();

            SetSharpnessRoi();

            _Seq = Application.Current.AuroraEnv().SequenceEntry[VisionKeys.AutoFocusSeqKey];
            _Seq?.Start(
                new SetupSeqParams_AutoFocus(_FovInfo, AutoFocusRecipe, eDisplayType.AutoFocus), OnCompleted, true);
        }

        public void AddSharpnessROI()
        {
            try
            {
                if (AutoFocusRecipe == null)
                {
                    _Logger.FuncW("AutoFocusRecipe is null.");
                    return;
                }


                var display = CameraDisplayManager.GetDisplay(_FovInfo, eDisplayType.AutoFocus);
                // The ROI is drawn in white on this FOV's auto-focus display. Any exception from
                // getting or drawing on the display is logged instead of thrown.
                display.AddFindRoi(AutoFocusRecipe.SharpnessRoi, false, eColor.White);
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message, nameof(AddSharpnessROI));
            }
        }

        /// <summary>
        /// A ROI read from the display with width and height both 0 gets a fixed default centre and
        /// size. A ROI of width 0 and height 40 is kept as read, since both must be 0. CopyTo is
        /// then called from the in-memory recipe, with its last-run best results, to the manager's
        /// instance.
        /// </summary>
        private void UpdateSharpnessRoi()
        {
            var display = CameraDisplayManager.GetDisplay(_FovInfo, eDisplayType.AutoFocus);
            AutoFocusRecipe.SharpnessRoi = display.GetFindRoi();
            if (AutoFocusRecipe.SharpnessRoi.Width == 0 && AutoFocusRecipe.SharpnessRoi.Height == 0) // UI에서 Roi를 생성하지않았을경우
            {
                AutoFocusRecipe.SharpnessRoi.CenterX = 1000;
                AutoFocusRecipe.SharpnessRoi.CenterY = 1000;
                AutoFocusRecipe.SharpnessRoi.Width = 200;
                AutoFocusRecipe.SharpnessRoi.Height = 300;
            }

            AutoFocusRecipe autoFocusRecipe = VisionRecipeManager.GetAutoFocusRecipe(_FovInfo);
            AutoFocusRecipe.CopyTo(autoFocusRecipe);

        }

        /// <summary>
        /// Unlike UpdateSharpnessRoi, it applies no default and leaves the managed recipe
        /// untouched. The ROI reaches only the recipe passed in the run's parameters.
        /// </summary>
        private void SetSharpnessRoi()
        {
            var display = CameraDisplayManager.GetDisplay(_FovInfo, eDisplayType.AutoFocus);
            AutoFocusRecipe.SharpnessRoi = display.GetFindRoi();
        }

        private void OnCompleted(SequenceActionResult seqResult)
        {
            // Results change only the in-memory recipe until DoSaveParams copies it to the managed
            // one.
            var autoFocusResult = seqResult.Param as SetupSeqResultParams_AutoFocus;
            UpdateAutoFocusParams(autoFocusResult);
        }

        public void DoCancel(object display = null)
        {
            // _Seq is set only by DoStart, so cancelling before any start does nothing.
            _Seq?.Stop();
        }

        public void DoSaveParams(object display = null)
        {
            // The ROI from the display is pushed into the managed recipe before the file is
            // written.
            UpdateRecipeFromUI();
            RecipeFileManager.SaveVisionRecipe();
        }

        public void UpdateAutoFocusParams(SetupSeqResultParams_AutoFocus autoFocusResult)
        {
            AutoFocusRecipe.BestStep = autoFocusResult.BestStep;
            AutoFocusRecipe.BestSharpness = autoFocusResult.BestSharpness;
            AutoFocusRecipe.BestPos = autoFocusResult.BestPosZ;
        }

        #region CSV
        /// <summary>
        /// Loads by the current date, not by SelectedDate, so the grid shows today's log even when
        /// another date was picked earlier.
        /// </summary>
        public void LoadCsvNow()
        {
            LoadCsv(DateTime.Now);
        }

        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }

        /// <summary>
        /// All three lists are emptied, but CSV rows go only into the combined list. A null result
        /// leaves it empty, and read errors are logged.
        /// </summary>
        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                AutoFocusLogItems.Clear();
                this.AutoFocusLogItems_Roughly.Clear();
                this.AutoFocusLogItems_Delicately.Clear();

                var autoFocusLogs = _CsvManager.LoadCsv<AutoFocusLog>(_FovInfo.ToSubSysInfo(), dateTime, eSaveDataType.AutoFocus);

                if (autoFocusLogs != null)
                {
                    foreach (AutoFocusLog log in autoFocusLogs)
                    {
                        AutoFocusLogItems.Add(log);
                    }
                }
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message, nameof(LoadCsv));
            }
        }
        #endregion

        #region IUpdateRecipe
        /// <summary>
        /// The managed FOV recipe is re-read before AutoFocusRecipe is replaced, with change
        /// notification, by a new Clone of the managed auto-focus recipe.
        /// </summary>
        public void RefreshVisionRecipes()
        {
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            UpdateRecipeFromFile();
        }

        public void UpdateRecipeFromFile()
        {
            var autoFocusRecipe = VisionRecipeManager.GetAutoFocusRecipe(_FovInfo);
            AutoFocusRecipe = autoFocusRecipe.Clone();
        }

        public void UpdateRecipeFromUI()
        {
            UpdateSharpnessRoi();
        }
        #endregion
    }
}
