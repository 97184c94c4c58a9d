/*
 * View model for a repeat-measurement setup screen bound to one FOV. It starts a static or a
 * dynamic repeat sequence, then turns the returned point lists into summary statistics shown in
 * the UI. The repeat count lives in a working copy of the stored repeat recipe, which is loaded at
 * construction and written back on save, and the save publishes an event carrying that recipe. Log
 * rows arrive two ways: live, through an event subscription filtered by this FOV's key, and from
 * the daily CSV file, which is loaded again whenever SelectedDate changes. Dispose ends the
 * subscription.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    public class VisionRepeatViewModel :
        NotifyPropertyChangedBase,
        IUpdateRecipe,
        IDisposable
    {
        /// <summary>
        /// Working copy edited by the UI; UpdateRecipeFromUI copies it into the stored recipe.
        /// </summary>
        public VisionRepeatRecipe VisionRepeatRecipe
        {
            get => _VisionRepeatRecipe;
            set => SetProperty(ref _VisionRepeatRecipe, value);
        }

        /// <summary>
        /// Number of repeats to run; DoStart and DoStartDynamic accept only 1 to 100.
        /// </summary>
        public int RepeatCount
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }

        public Boolean Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public Boolean IsShapeModelFinder
        {
            get => _isShapeModelFinder;
            set
            {
                SetProperty(ref _isShapeModelFinder, value);
                NotifyPropertyChanged(nameof(IsShapeModelFinder));
            }
        }
        private Logger _Logger;
        /// <summary>
        /// Subscription handle from SetObservable, released in Dispose.
        /// </summary>
        private IDisposable _LogDisposable;
        /// <summary>
        /// Sequence last started by DoStart or DoStartDynamic; it stays null until a run starts,
        /// and DoCancel stops it.
        /// </summary>
        private ISequence? _Seq;
        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;
        private VisionRepeatRecipe _VisionRepeatRecipe;
        private Int32 _count;
        private Boolean _enabled;
        private Boolean _isShapeModelFinder;

        public ICommand? ButtonCommandStart { get; set; }
        public ICommand? ButtonCommandStartDynamic { get; set; }
        public ICommand? ButtonCommandCancel { get; set; }
        public ICommand? ButtonCommandSave { get; set; }

        public ICommand? ButtonCommandLog { get; set; }
        private CsvManager _CsvManager = new CsvManager();
        /// <summary>
        /// Filled both by LoadCsv and by live events; it is created here so that the SelectedDate
        /// assignment in the constructor can already load into it.
        /// </summary>
        public ObservableCollection<VisionRepeatLog> VisionRepeatLogItems { get; set; } = new ObservableCollection<VisionRepeatLog>();
        private DateTime selectedDate;

        /// <summary>
        /// Setting a date replaces the shown rows with that day's CSV rows.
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
        private PatternInfo _selectedPatternInfo;

        /// <summary>
        /// Passed as is into the sequence parameters of both start commands.
        /// </summary>
        public PatternInfo SelectedPatternInfo
        {
            get => _selectedPatternInfo;
            set=>SetProperty(ref _selectedPatternInfo, value);
        }

        /// <summary>
        /// Properties ending in _I are computed from the result's ImagePoints, and those ending in
        /// _S from its StaticPoints.
        /// </summary>
        private double _meanX_I;


        public double MeanX_I
        {
            get => _meanX_I;
            set => SetProperty(ref _meanX_I, value);
        }
        private double _meanY_I;


        public double MeanY_I
        {
            get => _meanY_I;
            set => SetProperty(ref _meanY_I, value);
        }
        private double _sdX_I;


        public double SdX_I
        {
            get => _sdX_I;
            set => SetProperty(ref _sdX_I, value);
        }
        private double _sdY_I;

        public double SdY_I
        {
            get => _sdY_I;
            set => SetProperty(ref _sdY_I, value);
        }
        private double _minX_I;

        public double MinX_I
        {
            get => _minX_I;
            set => SetProperty(ref _minX_I, value);
        }

        private double _minY_I;
        public double MinY_I
        {
            get => _minY_I;
            set => SetProperty(ref _minY_I, value);
        }

        private double _maxX_I;
        public double MaxX_I
        {
            get => _maxX_I;
            set => SetProperty(ref _maxX_I, value);
        }

        private double _maxY_I;
        public double MaxY_I
        {
            get => _maxY_I;
            set => SetProperty(ref _maxY_I, value);
        }
        private double _rangeX_I;
        public double RangeX_I
        {
            get => _rangeX_I;
            set => SetProperty(ref _rangeX_I, value);
        }

        private double _rangeY_I;
        public double RangeY_I
        {
            get => _rangeY_I;
            set => SetProperty(ref _rangeY_I, value);
        }

        private double _meanX_S;


        public double MeanX_S
        {
            get => _meanX_S;
            set => SetProperty(ref _meanX_S, value);
        }
        private double _meanY_S;


        public double MeanY_S
        {
            get => _meanY_S;
            set => SetProperty(ref _meanY_S, value);
        }
        private double _sdX_S;


        public double SdX_S
        {
            get => _sdX_S;
            set => SetProperty(ref _sdX_S, value);
        }
        private double _sdY_S;

        public double SdY_S
        {
            get => _sdY_S;
            set => SetProperty(ref _sdY_S, value);
        }
        private double _minX_S;

        public double MinX_S
        {
            get => _minX_S;
            set => SetProperty(ref _minX_S, value);
        }

        private double _minY_S;
        public double MinY_S
        {
            get => _minY_S;
            set => SetProperty(ref _minY_S, value);
        }

        private double _maxX_S;
        public double MaxX_S
        {
            get => _maxX_S;
            set => SetProperty(ref _maxX_S, value);
        }

        private double _maxY_S;
        public double MaxY_S
        {
            get => _maxY_S;
            set => SetProperty(ref _maxY_S, value);
        }
        private double _rangeX_S;
        public double RangeX_S
        {
            get => _rangeX_S;
            set => SetProperty(ref _rangeX_S, value);
        }

        private double _rangeY_S;
        public double RangeY_S
        {
            get => _rangeY_S;
            set => SetProperty(ref _rangeY_S, value);
        }

        public VisionRepeatViewModel(FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);

            _Logger = new Logger("VisionRepeatViewModel[" + fovInfo.SubSysName + "]");

            ButtonCommandStart = new DelegateCommand(DoStart);
            ButtonCommandStartDynamic = new DelegateCommand(DoStartDynamic);
            ButtonCommandCancel = new DelegateCommand(DoCancel);
            ButtonCommandSave = new DelegateCommand(DoSave);

            // Field initializers have already created VisionRepeatLogItems and _CsvManager, so
            // this assignment loads today's CSV rows straight away.
            SelectedDate = DateTime.Now.Date;
            UpdateRecipeFromFile();
            // The subscription starts last, so live rows are appended after the rows loaded from
            // CSV.
            SetObservable();
        }

        private void SetObservable()
        {
            // Only events whose From matches this FOV's key reach UpdateVisionRepeatLog, so views
            // for other FOVs don't share rows.
            _LogDisposable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_VISION_REPEAT_LOG).Where(x => x.From == _FovInfo.GetKey()).Subscribe(param => UpdateVisionRepeatLog(param));
        }

        /// <summary>
        /// Ends the log subscription; the menu calls it when it rebuilds its tabs and drops
        /// this view model.
        /// </summary>
        public void Dispose()
        {
            _LogDisposable?.Dispose();
        }

        private void UpdateVisionRepeatLog(EventMessage msg)
        {
            var data = msg.Param as VisionRepeatLog;

            // The event may arrive off the UI thread, and an ObservableCollection bound in WPF
            // must be changed on the dispatcher thread, so the add is queued there without
            // waiting.
            Application.Current.Dispatcher.BeginInvoke(() => { VisionRepeatLogItems.Add(data); });
        }


        public void DoStart(object? display = null)
        {
            // Only counts from 1 to 100 go ahead; 0, negative or larger counts show the range
            // error instead.
            if (RepeatCount > 0 && RepeatCount <= 100)
            {
                if (MessageBoxUtil.ShowMessageBoxQuestion(string.Format(StrTokens.MSG_Q_ConfirmRunVisionRepeat)) == MessageBoxResult.Yes)
                {
                    // Clearing first leaves only this run's rows once its live log events arrive.
                    VisionRepeatLogItems.Clear();
                    _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
                    // The sequence is looked up by key on every run; ?. skips Start when the
                    // lookup gives null.
                    _Seq = Application.Current.AuroraEnv().SequenceEntry[VisionKeys.VisionRepeatSeqKey];
                    // OnCompleted receives the sequence result and fills the statistics.
                    _Seq?.Start(new SetupSeqParams_VisionRepeat(_FovInfo, SelectedPatternInfo, RepeatCount, eDisplayType.Fail), OnCompleted, isRethrow: true);
                }
            }
            else
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_NumberInvalid, "Step Count", 0, 100));
            }
        }

        /// <summary>
        /// Same checks and flow as DoStart, but runs the dynamic repeat sequence and reports
        /// through OnCompletedDynamic.
        /// </summary>
        public void DoStartDynamic(object? display = null)
        {
            if (RepeatCount > 0 && RepeatCount <= 100)
            {
                if (MessageBoxUtil.ShowMessageBoxQuestion(string.Format(StrTokens.MSG_Q_ConfirmRunVisionRepeat)) == MessageBoxResult.Yes)
                {
                    VisionRepeatLogItems.Clear();
                    _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
                    _Seq = Application.Current.AuroraEnv().SequenceEntry[VisionKeys.VisionRepeatDynamicSeqKey];
                    _Seq?.Start(new SetupSeqParams_DynamicRepeat(_FovInfo, SelectedPatternInfo, RepeatCount, 1, eDisplayType.Fail), OnCompletedDynamic, isRethrow: true);
                }
            }
            else
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_NumberInvalid, "Step Count", 0, 100));
            }
        }


        public void DoCancel(object? display = null)
        {
            // Does nothing if no run has been started yet.
            _Seq?.Stop();
        }

        public void DoSave(object? o = null)
        {
            // Copying the UI values into the stored recipe first makes the saved file and the
            // published event carry the current RepeatCount.
            UpdateRecipeFromUI();

            RecipeFileManager.SaveVisionRecipe();
            // Listeners receive the working copy, keyed by this FOV.
            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(_FovInfo.GetKey(), VisionEventId.VISION_REPEAT_SAVE_PARAMS, VisionRepeatRecipe));
        }

        private void OnCompleted(SequenceActionResult? SeqResult)
        {
            if (SeqResult == null)
            {
                // A null result is only logged; the statistics keep their previous values.
                _Logger.FuncE("SeqResult is null.");
                return;
            }
            // The statistics properties raise change notifications, so they are set on the
            // dispatcher thread; Invoke blocks the caller until both passes finish.
            Application.Current.Dispatcher.Invoke(() =>{
                PrintVisionRepeatResult_I(SeqResult);
                PrintVisionRepeatResult_S(SeqResult);
            });
        }

        private void OnCompletedDynamic(SequenceActionResult? SeqResult)
        {
            if (SeqResult == null)
            {
                _Logger.FuncE("SeqResult is null.");
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                PrintVisionRepeatResult_I(SeqResult);
                PrintVisionRepeatResult_S(SeqResult);
            });
        }

        /// <summary>
        /// Computes the mean, sample standard deviation, min, max and range of X and Y over
        /// ImagePoints. For X values 1, 2, 3: the mean is 2, the squared deviations sum to 2, SD =
        /// sqrt(2 / (3 - 1)) = 1, and the range is 3 - 1 = 2.
        /// </summary>
        private void PrintVisionRepeatResult_I(SequenceActionResult SeqResult)
        {
            var param = SeqResult.Param as SetupSeqResultParams_VisionRepeat;
            // An empty list returns early and leaves the previous results on screen; this also
            // keeps the mean from dividing by zero.
            if (param.ImagePoints.Count == 0)
                return;

            // Select is lazy, so each foreach and each Count() below runs Clone again over the
            // source list.
            var imagePoints = param.ImagePoints.Select(item => item.Clone());
            Int32 i = 1;

            // Reset so that the sums start from zero and values from an earlier run don't carry
            // over.
            MeanX_I = MeanY_I = SdX_I = SdY_I = MinX_I = MinY_I = MaxX_I = MaxY_I = RangeX_I = RangeY_I = 0.0;

            foreach (var pt in imagePoints)
            {
                MeanX_I += pt.X;
                MeanY_I += pt.Y;

                // The first point seeds min and max, so negative coordinates are compared against
                // real data rather than the zero reset.
                if (i == 1)
                {
                    MinX_I = pt.X;
                    MinY_I = pt.Y;
                    MaxX_I = pt.X;
                    MaxY_I = pt.Y;
                }
                else
                {
                    if (MinX_I > pt.X)
                        MinX_I = pt.X;
                    if (MinY_I > pt.Y)
                        MinY_I = pt.Y;
                    if (MaxX_I < pt.X)
                        MaxX_I = pt.X;
                    if (MaxY_I < pt.Y)
                        MaxY_I = pt.Y;
                }
                i++;
            }
            MeanX_I /= imagePoints.Count();
            MeanY_I /= imagePoints.Count();

            // Second pass sums the squared deviations from the mean found above.
            foreach (var pt in imagePoints)
            {
                SdX_I += (pt.X - MeanX_I) * (pt.X - MeanX_I);
                SdY_I += (pt.Y - MeanY_I) * (pt.Y - MeanY_I);
            }

            // With a single point, SD and range stay 0; the n - 1 divisor gives the sample
            // standard deviation, which needs at least two points.
            if (imagePoints.Count() > 1)
            {
                SdX_I = Math.Sqrt(SdX_I / (imagePoints.Count() - 1));
                SdY_I = Math.Sqrt(SdY_I / (imagePoints.Count() - 1));
                RangeX_I = MaxX_I - MinX_I;
                RangeY_I = MaxY_I - MinY_I;
            }
        }

        /// <summary>
        /// Same calculation as PrintVisionRepeatResult_I, applied to StaticPoints and the _S
        /// properties.
        /// </summary>
        private void PrintVisionRepeatResult_S(SequenceActionResult SeqResult)
        {
            var param = SeqResult.Param as SetupSeqResultParams_VisionRepeat;
            // An empty StaticPoints list leaves the _S values unchanged even when image points
            // were processed.
            if (param.StaticPoints.Count == 0)
                return;

            var staticPoints = param.StaticPoints.Select(item => item.Clone());
            Int32 i = 1;

            MeanX_S = MeanY_S = SdX_S = SdY_S = MinX_S = MinY_S = MaxX_S = MaxY_S = RangeX_S = RangeY_S = 0.0;

            foreach (var pt in staticPoints)
            {
                MeanX_S += pt.X;
                MeanY_S += pt.Y;

                if (i == 1)
                {
                    MinX_S = pt.X;
                    MinY_S = pt.Y;
                    MaxX_S = pt.X;
                    MaxY_S = pt.Y;
                }
                else
                {
                    if (MinX_S > pt.X)
                        MinX_S = pt.X;
                    if (MinY_S > pt.Y)
                        MinY_S = pt.Y;
                    if (MaxX_S < pt.X)
                        MaxX_S = pt.X;
                    if (MaxY_S < pt.Y)
                        MaxY_S = pt.Y;
                }
                i++;
            }
            MeanX_S /= staticPoints.Count();
            MeanY_S /= staticPoints.Count();

            foreach (var pt in staticPoints)
            {
                SdX_S += (pt.X - MeanX_S) * (pt.X - MeanX_S);
                SdY_S += (pt.Y - MeanY_S) * (pt.Y - MeanY_S);
            }

            if (staticPoints.Count() > 1)
            {
                SdX_S = Math.Sqrt(SdX_S / (staticPoints.Count() - 1));
                SdY_S = Math.Sqrt(SdY_S / (staticPoints.Count() - 1));
                RangeX_S = MaxX_S - MinX_S;
                RangeY_S = MaxY_S - MinY_S;
            }
        }

        public void PatternChanged()
        {
            
        }

        public void RefreshVisionRecipes()
        {
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
        }

        /// <summary>
        /// VisionRepeatRecipe receives the object returned by Clone, not the stored object itself,
        /// and RepeatCount is read from it.
        /// </summary>
        public void UpdateRecipeFromFile()
        {
            var recipe = VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo);

            VisionRepeatRecipe = recipe.Clone();
            RepeatCount = VisionRepeatRecipe.RepeatCount;
        }

        /// <summary>
        /// Writes RepeatCount into the working copy, then CopyTo pushes it into the stored recipe
        /// object; nothing reaches disk here, DoSave does that.
        /// </summary>
        public void UpdateRecipeFromUI()
        {
            var recipe = VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo);

            VisionRepeatRecipe.RepeatCount = RepeatCount;

            VisionRepeatRecipe.CopyTo(recipe);
        }

        /// <summary>
        /// Loads using the current date and time directly, without changing SelectedDate.
        /// </summary>
        public void LoadCsvNow()
        {
            LoadCsv(DateTime.Now);
        }


        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // The list is cleared before loading, so a failed load leaves it empty or partly
                // filled.
                VisionRepeatLogItems?.Clear();
                var loadList = _CsvManager.LoadCsv<VisionRepeatLog>(_FovInfo.ToSubSysInfo(), dateTime, eSaveDataType.VisionRepeat);
                // A null result leaves the list empty.
                if (loadList != null)
                {
                    foreach (var item in loadList)
                    {
                        VisionRepeatLogItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; no message box is shown.
                _Logger.FuncE(ex.Message);
            }

        }
    }
}
