/*
 * Code-behind for the recipe menu view; on the first size change it fills the UnitSubsysSelect
 * host with a subsystem selector.
 */
using System.Windows;

namespace VisionUI.RecipeMenu
{
    /// <summary>
    /// UCVisionRecipeMenuView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCVisionRecipeMenuView
    {

        public UCVisionRecipeMenuView()
        {
            InitializeComponent();
        }

        private void ucVisionRecipeMenuView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Content stays set after the first call, so later resizes keep the same selector
            // instance.
            if (UnitSubsysSelect.Content == null)
            {
                // The selector gets this view's DataContext as a local value at creation, so later
                // DataContext changes on this view don't reach it.
                UnitSubsysSelect.Content = new UCUnitSubsysSelect()
                {
                    DataContext = this.DataContext
                };
            }
        }
    }
}
