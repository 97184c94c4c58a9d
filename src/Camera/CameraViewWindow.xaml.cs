/*
 * Shows one FOV's camera views in a window of their own. It takes the views out of the shared main
 * camera view for its display type and puts them in its grid. Building the window loads the FOV
 * recipe and detaches the views. Closing it clears the activated flag that CameraUcManager set and
 * gives the views back. Minimizing closes the window, and each time it becomes visible the recipe
 * is read again.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VisionUI.Camera;
using VisionCommon;
using VisionCommon.Database;
using MilUI;

namespace VisionUI.Camera
{
    public partial class CameraViewWindow : Window
    {
        static private Logger _Logger = new Logger("CameraViewWindow");

        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;
        private eDisplayType _displayType = eDisplayType.Undefined;

        /// <summary>
        /// Holds the views taken from the main camera view; this same list is handed back on close,
        /// so the two operations must see the same views.
        /// </summary>
        private List<UserControl> _CamViewList;

        public CameraViewWindow(FovInfo fovInfo, eDisplayType displayType)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            _displayType = displayType;

            // InitializeComponent has to run before CreateView, because it creates gridCameraView.
            InitializeComponent();
            CreateView();
        }

        private void CreateView()
        {
            try
            {
                //MainCameraView에 현재 보고자 하는 카메라뷰 연결 해제

                var cameraView = CameraViewManager.Instance.GetCameraView(_displayType, _FovInfo);
                // The views are disconnected from the main camera view first, because a WPF
                // element can have only one parent. Adding a view that is still attached elsewhere
                // would throw.
                _CamViewList = MainCameraViewManager.Instance.GetMainCameraView(_displayType).DisconnectMainCamera(cameraView);

                //Grid에 연결된 카메라뷰 모두 붙이기
                foreach (var camView in _CamViewList)
                {
                    (camView as ICameraView).MenuShowCamWindow.Visibility = Visibility.Collapsed;
                    gridCameraView.Children.Add(camView);
                }
            }
            catch (Exception ex)
            {
               _Logger.FuncE(ex.Message);
            }
            
        }

        private void RestoreMainCameraView()
        {
            // Clearing the grid first frees each view from this window, so the main camera view
            // can take it back as its parent.
            gridCameraView.Children.Clear();

            MainCameraViewManager.Instance.GetMainCameraView(_displayType).RestoreMainCamera(_CamViewList);
        }

        /// <summary>
        /// e.Cancel is never set, so the close always goes ahead once the flag is cleared and the
        /// views are returned.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            CamViewWindowUtil.SetFovCamViewWindowActivated(_FovInfo, _displayType, false);

            RestoreMainCameraView();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            // Minimizing is turned into a close, so the views go back to the main camera view
            // instead of staying hidden in a minimized window.
            if (window.WindowState == WindowState.Minimized)
            {
                window.Close();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = (bool)e.NewValue;

            if (visible)
            {
                UpdateVisionRecipes();
            }
        }

        private void UpdateVisionRecipes()
        {
            // Reloaded whenever the window becomes visible.
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
        }

    }
}
