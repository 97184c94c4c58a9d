/*
 * Shows a camera view and a pattern list for one FOV, building both each time the control becomes
 * visible and tearing them down when it is hidden. On show, the FOV info is reloaded from the
 * recipe manager, and then the camera view is created through IpViewManager. After that a
 * PatternListView is built whose view model receives that camera view, so the camera view has to
 * exist first. Hiding calls Dispose, which returns each camera child to IpViewManager and clears
 * both grids. The view model class only stores the FOV info and raises property change
 * notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;

namespace VisionUI.Pattern {
    /// <summary>
    /// Interaction logic for PatternRegistrationView.xaml
    /// </summary>
    public partial class PatternRegistrationView : UserControl, IUpdateRecipe, IDisposable {
        private Aurora.Api.Logger _Logger = new Aurora.Api.Logger("PatternRegistrationView");
        private UserControl _CameraView = null;
        private FovInfo _FovInfo;

        public PatternRegistrationView(FovInfo fovInfo) {
            _FovInfo = fovInfo;
            InitializeComponent();
        }

        /// <summary>
        /// The camera view must be created before the pattern list, because the list's view model
        /// is given _CameraView; reversing the calls would pass the initial null.
        /// </summary>
        private void Init() {
            CreateCameraView();
            CreatePatternListView();
        }

        private void CreateCameraView() {
            _CameraView = IpViewManager.CreateCameraView(_FovInfo, eDisplayType.PatternRegistration);
            gridCameraView.Children.Add(_CameraView);
        }

        private void CreatePatternListView() {
            PatternListView patternListView = new PatternListView(_FovInfo);
            // UseCamPattern chooses a camera-level or an FOV-level pattern list view model for the
            // same FOV and camera view.
            if (VisionSettingManager.VisionSetting.UseCamPattern) {
                patternListView.DataContext = IpViewManager.CreateCamPatternListViewModel(_FovInfo, _CameraView);
            }
            else {
                patternListView.DataContext = IpViewManager.CreateFovPatternListViewModel(_FovInfo, _CameraView);
            }
            gridPatternListView.Children.Add(patternListView);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            bool isVisible = (bool)e.NewValue;
            if (isVisible) {
                // The FOV info is refreshed first so that Init builds the views from the current
                // recipe.
                RefreshVisionRecipes();
                Init();
            }
            else {
                // Hiding disposes the views, so every show builds new camera and pattern list
                // views.
                Dispose();
            }
        }
        public void RefreshVisionRecipes() {
            // Replaces the stored FovInfo with the one the recipe manager returns for it.
            _FovInfo = VisionRecipeManager.GetFovInfo(_FovInfo);
        }
        public void UpdateRecipeFromFile() {
        }
        public void UpdateRecipeFromUI() {
        }
        public void Dispose() {
            RemoveCameraView();
            RemovePatternListView();
        }
        private void RemoveCameraView() {
            // Each UserControl child is handed to DisposeCameraView before the grid is cleared;
            // other children are only removed.
            foreach (UIElement element in gridCameraView.Children) {
                UserControl item = element as UserControl;
                if (item != null) {
                    IpViewManager.DisposeCameraView(item);
                }
            }
            gridCameraView.Children.Clear();
        }

        private void RemovePatternListView() {
            gridPatternListView.Children.Clear();
        }
    }
    class PatternRegistrationViewModel : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private FovInfo _FovInfo;

        public PatternRegistrationViewModel(FovInfo fovInfo) {
            _FovInfo = fovInfo;
        }

        private void NotifyPropertyChanged(String propName) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
