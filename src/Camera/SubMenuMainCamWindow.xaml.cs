/*
 * Menu control that asks CameraUcManager to show the main camera view window each time it becomes
 * visible; becoming hidden does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisionUI.Camera
{
    /// <summary>
    /// SubMenuMainCamWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuMainCamWindow : UserControl
    {
        public SubMenuMainCamWindow()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged carries the new IsVisible value as a boxed bool.
            var newVisibility = (bool)e.NewValue;

            if (newVisibility == true)
            {
                CameraUcManager.Instance.ShowMainCameraViewWindow();
            }
        }

    }
}
