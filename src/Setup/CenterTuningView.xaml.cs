/*
 * Builds the center-tuning setup screen each time it is shown and tears it down each time it is
 * hidden. On show it re-reads the subsystem info and lays out either one camera view for a single
 * field of view or a two-by-two grid for several. It then adds a fresh log view and setting view
 * and loads today's log. On hide it emergency-stops the center-tuning sequence if it is running,
 * releases the camera views through IpViewManager, disposes the log view's subscription and clears
 * every panel. Build and teardown must pair up, because each show adds new children to the same
 * grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using Aurora.Api;
using MilUI;

namespace VisionUI.Setup
{
    /// <summary>
    /// CenterTuningView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CenterTuningView : UserControl, VisionCommon.IUpdateRecipe, IDisposable
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public CenterTuningView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

            InitializeComponent();
        }

        private void Init()
        {
            // A count of exactly one uses the single center view; any other count, including zero,
            // takes the grid path.
            int FovCnt = VisionRecipeManager.GetFovCnt(_SubSysInfo);
            if (FovCnt == 1)
            {
                CreateCameraView_Single();
            }
            else
            {
                CreateCameraView_Multi();
            }

             CreateCenterTuningLogView();
             CreateCenterTuningSettingView();
        }

        private void CreateCameraView_Single()
        {
            FovInfo fovInfo = new FovInfo(_SubSysInfo, eFovId.CENTER, "");
            CameraView cameraView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.SETUP);
            gridCameraView.Children.Add(cameraView);
        }

        private void CreateCameraView_Multi()
        {
            // Two rows by two columns give four cells, one for each of fov_1 to fov_4.
            Grid cameraViewGrid = new Grid();

            RowDefinition rowDefinition1 = new RowDefinition();
            RowDefinition rowDefinition2 = new RowDefinition();
            ColumnDefinition columnDefinition1 = new ColumnDefinition();
            ColumnDefinition columnDefinition2 = new ColumnDefinition();
            cameraViewGrid.RowDefinitions.Add(rowDefinition1);
            cameraViewGrid.RowDefinitions.Add(rowDefinition2);
            cameraViewGrid.ColumnDefinitions.Add(columnDefinition1);
            cameraViewGrid.ColumnDefinitions.Add(columnDefinition2);

            List<FovInfo> fovInfos = VisionRecipeManager.GetFovInfos(_SubSysInfo);
            foreach (FovInfo fovInfo in fovInfos)
            {
                CameraView cameraView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.SETUP);
                // fov_1 and fov_2 fill the top row and fov_3 and fov_4 the bottom row; any other
                // id keeps the default cell 0,0 and lies over fov_1.
                switch (fovInfo.FovId)
                {
                    case eFovId.fov_1: Grid.SetRow(cameraView, 0); Grid.SetColumn(cameraView, 0); break;
                    case eFovId.fov_2: Grid.SetRow(cameraView, 0); Grid.SetColumn(cameraView, 1); break;
                    case eFovId.fov_3: Grid.SetRow(cameraView, 1); Grid.SetColumn(cameraView, 0); break;
                    case eFovId.fov_4: Grid.SetRow(cameraView, 1); Grid.SetColumn(cameraView, 1); break;
                }
                cameraViewGrid.Children.Add(cameraView);
            }

            // An empty info list shows the recipe error text instead of the camera grid.
            if (fovInfos.Count == 0 || cameraViewGrid.Children.Count < fovInfos.Count)
            {
                PrintRecipeError(typeof(FovRecipe).Name, gridCameraView);
            }
            else
            {
                gridCameraView.Children.Add(cameraViewGrid);
            }
        }

        private void CreateCenterTuningLogView()
        {
            CenterTuningLogView uc = new CenterTuningLogView(_SubSysInfo);
            gridCenterTuningLogView.Children.Add(uc);
        }

        private void CreateCenterTuningSettingView()
        {
            CenterTuningSettingView uc = new CenterTuningSettingView(_SubSysInfo);
            gridCenterTuningSettingView.Children.Add(uc);
        }

        private void PrintRecipeError(string recipeName, Grid grid)
        {
            string errMsg = string.Format(StrTokens.RecipeErrorMessage, recipeName);
            grid.Children.Add(new UCRecipeErrorTextBlock(errMsg) { Margin = new Thickness(15) });
            // Only this method adds a UCRecipeErrorTextBlock, which is what CheckRecipeErrorGrid
            // looks for during teardown.
            grid.VerticalAlignment = VerticalAlignment.Center;
            grid.HorizontalAlignment = HorizontalAlignment.Center;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if(isVisible)
            {
                // Subsystem info is refreshed before Init, so the FOV count and infos come from
                // the current recipe.
                RefreshVisionRecipes();
                Init();
                (DataContext as CenterTuningViewModel).CenterTuningLogViewModel.LoadCsvNow();
            }
            else
            {
                ISequence seq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.CenterTuningSeqKey];
                // A run in progress is stopped before the camera views are released.
                if (seq != null) { if (seq.RunState != SequenceRunState.Idle) { seq.EmergencyStop(); } }
                Dispose();
            }
        }

        public void RefreshVisionRecipes()
        {
            _SubSysInfo = VisionRecipeManager.GetSubSysInfo(_SubSysInfo);
        }

        public void UpdateRecipeFromFile()
        {
        }

        public void UpdateRecipeFromUI()
        {
        }

        public void Dispose()
        {
            // Recipe Error 해제
            CheckRecipeErrorGrid(gridCameraView);
            // Frame Grabber 연결해제
            int FovCnt = VisionRecipeManager.GetFovCnt(_SubSysInfo);
            // The error text is cleared first, so RemoveCameraView_Multi never meets a non-Grid
            // child after a recipe error. The remove path follows the FOV count read now, which
            // matches the layout Init built as long as that count has not changed.
            if (FovCnt == 1)
            {
                RemoveCameraView_Single();
            }
            else
            {
                RemoveCameraView_Multi();
            }

            RemoveCenterTuningLogView();
            RemoveCenterTuningSettingView();
        }

        /// <summary>
        /// 현 Grid에서 Recipe Error 출력 해제
        /// </summary>
        private void CheckRecipeErrorGrid(Grid grid)
        {
            // grid에 RecipeErrorTextbox가 있으면 해제
            if (grid.Children.Count == 1)
            {
                // Only a lone UCRecipeErrorTextBlock is removed; a grid that holds camera views is
                // left to the remove methods.
                if (grid.Children[0] is UCRecipeErrorTextBlock)
                {
                    grid.Children.Clear();
                    // PrintRecipeError centred the grid; the camera views fill it again.
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
            }
        }

        // Frame Grabber 연결 해제
        private void RemoveCameraView_Single()
        {
            // Every UserControl child is passed to IpViewManager.DisposeCameraView before the
            // panel is emptied.
            foreach (var c in gridCameraView.Children)
            {
                if (c is UserControl)
                {
                    var view = (UserControl)c;
                    IpViewManager.DisposeCameraView(view);
                }
            }

            gridCameraView.Children.Clear();
        }

        private void RemoveCameraView_Multi()
        {
            // Each child is cast to Grid, so this expects either the camera grid built by
            // CreateCameraView_Multi or an empty panel.
            foreach (Grid child in gridCameraView.Children)
            {
                foreach (var c in child.Children)
                {
                    if (c is UserControl)
                    {
                        var view = (UserControl)c;
                        IpViewManager.DisposeCameraView(view);
                    }
                }

                child.Children.Clear();
            }

            gridCameraView.Children.Clear(); // Grid len 갯수만큼 타고내려가는데, Grid를 Clear 해주지 않으면 Grid가 화면에 남아 있습니다.
        }

        private void RemoveCenterTuningLogView()
        {
            // The log view is built anew on each show, so its subscription ends here.
            foreach (var c in gridCenterTuningLogView.Children)
            {
                (c as CenterTuningLogView)?.Dispose();
            }
            gridCenterTuningLogView.Children.Clear();
        }

        private void RemoveCenterTuningSettingView()
        {
            // The setting view is only removed from the panel; it has no Dispose method to call.
            gridCenterTuningSettingView.Children.Clear();
        }
    }
}
