/*
 * Calibration setup screen that builds its child panels when it becomes visible and tears them
 * down when it is hidden. On show it creates the camera views (one view, or a 2x2 grid), a
 * parameter tab per FOV, a log view and a settings view. Each child view model is registered with
 * the CalViewModel in this control's DataContext, which coordinates the calibration sequence. A
 * panel whose FOV setup yields nothing shows a recipe error text instead. On hide it
 * emergency-stops a running calibration sequence, then Dispose clears error texts, disposes camera
 * and parameter views and empties the grids, so the next show rebuilds everything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Aurora.Api;
using VisionCommon;
using MilUI;
using VisionCommonUI;
using VisionSequence;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    public partial class CalView : UserControl, IUpdateRecipe, IDisposable
    {
        //-----------------------------------------------------------------------
        private SubSysInfo _SubSysInfo = null;
        private SubSysRecipe _SubSysRecipe = null;
        //-----------------------------------------------------------------------
        public CalView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();
        }
        //-----------------------------------------------------------------------
        private void Init()
        {
            //camera view
            if (VisionRecipeManager.GetFovCnt(_SubSysInfo) == 1)
            {
                // The single-camera path builds fov_1's FovInfo directly instead of reading the
                // FOV list from the recipe.
                CreateCameraView_Single();
            }
            else
            {
                CreateCameraView_Multi();
            }
            //Cal Parameter view
            CreateCalParamView();

            //Cal log view
            CreateCalLogView();

            //Cal setting view
            CreateCalSettingView();
        }

        private void CreateCameraView_Single()
        {
            var fovInfo = new FovInfo(_SubSysInfo, eFovId.fov_1, "");
            var camView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.SETUP_MANUAL);
            gridCameraView.Children.Add(camView);
        }

        private void CreateCameraView_Multi()
        {
            // Two default rows and two default columns give four equally sized cells.
            var gridCameras = new Grid();

            var rowDefinition1 = new RowDefinition();
            var rowDefinition2 = new RowDefinition();

            var columnDefinition1 = new ColumnDefinition();
            var columnDefinition2 = new ColumnDefinition();

            gridCameras.RowDefinitions.Add(rowDefinition1);
            gridCameras.RowDefinitions.Add(rowDefinition2);
            gridCameras.ColumnDefinitions.Add(columnDefinition1);
            gridCameras.ColumnDefinitions.Add(columnDefinition2);


            var fovInfos = VisionRecipeManager.GetFovInfos(_SubSysInfo);
            foreach (var fovInfo in fovInfos)
            {
                var camView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.SETUP_MANUAL);

                // Layout: fov_1 top-left, fov_2 top-right, fov_3 bottom-left, fov_4 bottom-right.
                // Any other id keeps the default cell (0,0).
                switch (fovInfo.FovId)
                {
                    case eFovId.fov_1:
                        Grid.SetRow(camView, 0);
                        Grid.SetColumn(camView, 0);
                        break;
                    case eFovId.fov_2:
                        Grid.SetRow(camView, 0);
                        Grid.SetColumn(camView, 1); 
                        break;
                    case eFovId.fov_3:
                        Grid.SetRow(camView, 1);
                        Grid.SetColumn(camView, 0);
                        break;
                    case eFovId.fov_4:
                        Grid.SetRow(camView, 1);
                        Grid.SetColumn(camView, 1);
                        break;
                }

                gridCameras.Children.Add(camView);
            }

            // With an empty FOV list, the error text goes into gridCameraView instead of the
            // camera grid.
            if ((fovInfos.Count == 0) || gridCameras.Children.Count < fovInfos.Count)
            {
                PrintRecipeError(typeof(FovRecipe).Name, gridCameraView);
            }
            else
            {
                gridCameraView.Children.Add(gridCameras);
            }
        }

        private void CreateCalParamView()
        {
            TabControl tabControl = new TabControl();
            tabControl.Style = this.FindResource("styleSubMenuRootTabControl") as Style;
            tabControl.Margin = new Thickness(3, 5, 3, 5);

            // One tab per FOV, titled with the FOV recipe's FovName.
            var fovInfos = VisionRecipeManager.GetFovInfos(_SubSysInfo);
            foreach (var fovInfo in fovInfos)
            {
                var tabItem = new TabItem();
                var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                tabItem.Header = fovRecipe.FovName;
                // Each tab registers its own view model with the CalViewModel, which reloads them
                // all after calibration results are applied.
                tabItem.Content = GetCalParamView(fovInfo);
                tabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                tabControl.Items.Add(tabItem);
            }

            // As with the cameras, an empty FOV list replaces the tab control with the recipe
            // error text.
            if (fovInfos.Count == 0 || tabControl.Items.Count < fovInfos.Count)
            {
                PrintRecipeError(typeof(FovRecipe).Name, gridCalParamView);
            }
            else
            {
                gridCalParamView.Children.Add(tabControl);
            }
        }

        private void CreateCalLogView()
        {
            var view = new CalLogView(_SubSysInfo);
            var vm = new CalLogViewModel (_SubSysInfo);
            // The log view model is handed to CalViewModel, which appends plan rows to it while
            // the sequence reports progress.
            view.DataContext = vm; 
            (this.DataContext as CalViewModel).SetCalLogViewModel(vm);

            gridCalLogView.Children.Add(view);
        }

        //-----------------------------------------------------------------------
        private void CreateCalSettingView()
        {
            // CalViewModel subscribes to this view model's plan-created and cancel events when it
            // is registered.
            var view = new CalSettingView(_SubSysInfo);
            var vm = new CalSettingViewModel(_SubSysInfo);
            view.DataContext = vm;
            (this.DataContext as CalViewModel).SetCalSettingViewModel(vm);
            gridCalSettingView.Children.Add(view);
        }
        //-----------------------------------------------------------------------
        private CalParamView GetCalParamView(FovInfo fovInfo)
        {
            var view = new CalParamView(fovInfo);
            var vm = new CalParamViewModel(fovInfo);
            view.DataContext = vm;
            (this.DataContext as CalViewModel).SetCalParamViewModel(vm);
            return view;
        }

        private void PrintRecipeError(string recipeName, Grid grid)
        {
            string message = string.Format(StrTokens.RecipeErrorMessage, recipeName);
            grid.Children.Add(new UCRecipeErrorTextBlock(message) { Margin = new Thickness(15) });
            // The grid is centred around the message; CheckRecipeErrorGrid restores Stretch when
            // the text is removed.
            grid.VerticalAlignment = VerticalAlignment.Center;
            grid.HorizontalAlignment = HorizontalAlignment.Center;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                RefreshVisionRecipes();
                Init();
            }
            else
            {
                // A calibration sequence that is not idle is emergency-stopped before the views
                // are torn down, so it is not left running after the screen is hidden.
                var cal_seq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.CalSeqKey];
                if (cal_seq != null)
                {
                    if (cal_seq.RunState != SequenceRunState.Idle)
                    {
                        cal_seq.EmergencyStop();
                    }
                }
                // Teardown runs on every hide; the next show calls Init again and rebuilds every
                // panel.
                Dispose();
            }
        }
        //-----------------------------------------------------------------------
        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
        public void UpdateRecipeFromFile()
        {
        }
        public void UpdateRecipeFromUI()
        {
        }
        /// <summary>
        /// The error grids are cleared first. RemoveCameraView_Multi casts every child to Grid, and
        /// RemoveCalParamView reads Items from every child as a TabControl. An error text block
        /// left in place would break either loop.
        /// </summary>
        public void Dispose()
        {
            //Error Recipe view
            CheckRecipeErrorGrid(gridCameraView);
            CheckRecipeErrorGrid(gridCalParamView);

            //camera view
            if (VisionRecipeManager.GetFovCnt(_SubSysInfo) == 1)
            {
                RemoveCameraView_Single();
            }
            else
            {
                RemoveCameraView_Multi();
            }

            //Cal Parameter view
            RemoveCalParamView();

            //Cal log view
            RemoveCalLogView();

            //Cal setting view
            RemoveCalSettingView();
        }

        private void CheckRecipeErrorGrid(Grid grid)
        {
            //에러난 부분은 레시피 에러 문구가 출력됨. 별도의 처리 필요. 
            if (grid.Children.Count == 1)
            {
                if (grid.Children[0] is UCRecipeErrorTextBlock)
                {
                    grid.Children.Clear(); 
                    // PrintRecipeError centred the grid; the next views fill it again.
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
            }
        }
        private void RemoveCameraView_Single()
        {
            // Every UserControl child is passed to IpViewManager.DisposeCameraView before the grid
            // is emptied.
            foreach (var ctrl in gridCameraView.Children)
            {
                UserControl control = ctrl as UserControl;
                if (control != null)
                {
                   IpViewManager.DisposeCameraView(control);
                }
            }

            gridCameraView.Children.Clear();
        }

        private void RemoveCameraView_Multi()
        {
            // The foreach casts every child to Grid, which holds because Dispose has already
            // removed any error text.
            foreach (Grid cameras in gridCameraView.Children)
            {
                foreach (var ctrl in cameras.Children)
                {
                    UserControl control = ctrl as UserControl;
                    if (control != null)
                    {
                        IpViewManager.DisposeCameraView(control);
                    }
                }

                cameras.Children.Clear();
            }

            gridCameraView.Children.Clear();
        }

        /// <summary>
        /// After the tab views are disposed, CalViewModel's parameter view model list is cleared,
        /// so registrations from the next Init do not stack on stale ones.
        /// </summary>
        private void RemoveCalParamView()
        {
            foreach (var ctrl in gridCalParamView.Children)
            {
                TabControl tab = ctrl as TabControl;

                foreach (TabItem item in tab.Items)
                {
                    CalParamView view = item.Content as CalParamView;
                    if (view != null)
                    {
                        view.Dispose();
                        view = null;
                    }
                }
            }
            (this.DataContext as CalViewModel).ClearCalParamViewModels();

            gridCalParamView.Children.Clear();
        }
        /// <summary>
        /// The log and settings views are not disposed; clearing the grid detaches them.
        /// </summary>
        private void RemoveCalLogView()
        {
            //CalLog remove
            foreach (var ctrl in gridCalLogView.Children)
            {
                CalLogView control = ctrl as CalLogView;
                if (control != null)
                {
                    control = null; 
                }
            }
            gridCalLogView.Children.Clear();
        }
        private void RemoveCalSettingView()
        {
            //CalSetting remove
            foreach (var ctrl in gridCalSettingView.Children)
            {
                CalSettingView control = ctrl as CalSettingView;
                if (control != null)
                {
                    control = null; 
                }
            }
            gridCalSettingView.Children.Clear();
        }

    }
}
