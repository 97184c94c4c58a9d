/*
 * Shows the camera view and the auto-focus log chart for one FOV, and ties its own lifetime to
 * visibility. Showing the control refreshes FovInfo and the view model's recipe, creates a camera
 * view, subscribes to best-position events for this FOV and reloads today's CSV log. Hiding
 * emergency-stops a running auto-focus sequence and disposes the camera view and the subscription.
 * Each best-position event is marshalled to the UI thread, where it selects the matching grid row
 * and marks the step and sharpness on the chart.
 */
using Aurora.Api;
using DevExpress.Xpf.Charts;
using MilUI;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionSequence.Setup;

namespace VisionUI.Setup
{
    /// <summary>
    /// Interaction logic for AutoFocusView.xaml
    /// </summary>
    public partial class AutoFocusView : UserControl, IUpdateRecipe, IDisposable
    {
        private Logger _Logger;
        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;
        private IDisposable _EventDisposable;

        public AutoFocusView(FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            _Logger = new Logger($"{nameof(AutoFocusView)}[{_FovInfo.SubSysName}][{_FovRecipe.FovName}]");
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every show. Hiding calls Dispose, which removes the camera view and ends the
        /// subscription, so each show holds exactly one camera view and one subscription.
        /// </summary>
        private void Init()
        {
            CreateCameraView(); //Camera View
            SetObservable();
        }

        private void CreateCameraView()
        {
            CameraView cameraView = IpViewManager.CreateCameraView(_FovInfo, eDisplayType.AutoFocus);
            gridCameraView.Children.Add(cameraView);
        }

        private void SetObservable()
        {
            // The filter reads _FovInfo as each event arrives. All views share one event stream,
            // and only events whose From equals this FOV's key get through.
            var autoFocusBestPosObservable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_AUTO_FOCUS_BEST_POS)
                .Where(x => x.From == _FovInfo.GetKey());

            _EventDisposable = autoFocusBestPosObservable.Subscribe(msg =>
            {
                UpdateAutoFocusBestPos(msg);
            });
        }

        public void UpdateAutoFocusBestPos(EventMessage msg)
        {
            // Events may arrive off the UI thread, so the grid and chart are touched only inside
            // the dispatcher call. Any exception, including one from a Param that is not an
            // AutoFocusLog, is caught and only logged.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Step counts from 1 while grid rows count from 0, so Step 1 selects row 0 and
                    // Step 5 selects row 4.
                    AutoFocusLog autoFocusLog = msg.Param as AutoFocusLog;

                    //선택한 항목 이동
                    this.dataGridAutoFocus.SelectedIndex = autoFocusLog.Step - 1;

                    // 차트에 데이터 그리기
                    ((XYDiagram2D)graphAutoFocus.Diagram).AxisX = new AxisX2D();
                    ((XYDiagram2D)graphAutoFocus.Diagram).AxisY = new AxisY2D();

                    // The axes were just replaced by new ones, which drops the constant lines of
                    // earlier events. Only the latest step and sharpness markers show.
                    var axisXForecastLine = new ConstantLine { Value = autoFocusLog.Step };
                    ((XYDiagram2D)graphAutoFocus.Diagram).AxisX.ConstantLinesBehind.Add(axisXForecastLine);

                    var axisYForecastLine = new ConstantLine { Value = autoFocusLog.Sharpness };
                    ((XYDiagram2D)graphAutoFocus.Diagram).AxisY.ConstantLinesBehind.Add(axisYForecastLine);
                }
                catch (Exception err)
                {
                    _Logger.FuncE(err.Message, nameof(UpdateAutoFocusBestPos));
                }
            });
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isShow = (bool)e.NewValue;

            if (isShow)
            {
                // Refresh comes first so that the camera view and event filter built by Init use
                // the updated FovInfo. DataContext must already hold an AutoFocusViewModel, or the
                // calls on it here fail.
                RefreshVisionRecipes();
                Init();
                (DataContext as AutoFocusViewModel).LoadCsvNow();
            }
            else
            {
                // An auto-focus run that is not idle when the control hides is emergency-stopped
                // before the camera view is removed.
                var autoFocusSeq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.AutoFocusSeqKey];

                if (autoFocusSeq != null && autoFocusSeq.RunState != SequenceRunState.Idle)
                {
                    autoFocusSeq.EmergencyStop();
                }

                Dispose();
            }
        }

        #region IUpdateRecipe
        public void RefreshVisionRecipes()
        {
            // Replaces _FovInfo with the recipe manager's current entry for it, then has the view
            // model reload its recipe.
            _FovInfo = VisionRecipeManager.GetFovInfo(_FovInfo);
            (this.DataContext as AutoFocusViewModel).RefreshVisionRecipes();
        }

        public void UpdateRecipeFromFile()
        {
            (this.DataContext as AutoFocusViewModel).UpdateRecipeFromFile();
        }

        public void UpdateRecipeFromUI()
        {
        }
        #endregion


        #region IDisposable
        public void Dispose()
        {
            RemoveCameraView();
            // Nulling the field makes a repeated Dispose a no-op for the subscription.
            _EventDisposable?.Dispose();
            _EventDisposable = null;
        }

        private void RemoveCameraView()
        {
            // Each UserControl child is handed to IpViewManager for disposal first. The Clear
            // comes after the loop because removing children inside the foreach would invalidate
            // its enumerator.
            foreach (var child in gridCameraView.Children)
            {
                if (child is UserControl camView)
                    IpViewManager.DisposeCameraView(camView);
            }

            gridCameraView.Children.Clear();
        }
        #endregion
    }
}
