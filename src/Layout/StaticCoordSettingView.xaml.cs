/*
 * Code-behind for a user control that passes each visibility change to the CMD_VisibleChanged
 * command of its StaticCoordSettingViewModel data context; its recipe-update and dispose members
 * do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Aurora.View;

using VisionCommon;

namespace VisionUI.Layout
{
    /// <summary>
    /// StaticCoordSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StaticCoordSettingView : UserControl, IUpdateRecipe, IDisposable
    {
        private Aurora.Api.Logger _Logger = new("StaticCoordSettingView");
        
        public StaticCoordSettingView()
        {
            InitializeComponent();
        }
        #region IUpdateRecipe 멤버
        public void RefreshVisionRecipes()
        {
        }
        public void UpdateRecipeFromFile()
        {
        }
        public void UpdateRecipeFromUI()
        {
        }
        #endregion
        #region IDisposable 멤버
        public void Dispose()
        {
        }
        #endregion

        #region Etc Events
        /// <summary>
        /// The new IsVisible value is passed as a boxed bool, and the data context must be a
        /// StaticCoordSettingViewModel before the control is shown.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as StaticCoordSettingViewModel).CMD_VisibleChanged.Execute(e.NewValue);
        }
        #endregion
    }
}
