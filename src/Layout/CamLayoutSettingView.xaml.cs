/*
 * Code-behind for a user control that forwards each change of its visibility to the view model's
 * CMD_VisibleChanged command; its recipe-update and dispose members do nothing.
 */
using Aurora.View;

using System;
using System.Windows;
using System.Windows.Controls;

using VisionCommon;

namespace VisionUI.Layout
{
    /// <summary>
    /// CamLayoutSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CamLayoutSettingView : UserControl, IUpdateRecipe, IDisposable
    {
        private Aurora.Api.Logger _Logger = new("CamLayoutSettingView");

        public CamLayoutSettingView()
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
        /// e.NewValue is the new IsVisible value as a boxed bool, which VisibleChanged in the view
        /// model unboxes; DataContext must already be a CamLayoutSettingViewModel.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as CamLayoutSettingViewModel).CMD_VisibleChanged.Execute(e.NewValue);
        }
        #endregion
    }
}
