/*
 * Code-behind for the calibration settings panel. It keeps the sub-system it was built for, and
 * each time it becomes visible it reloads that sub-system's recipe. It then has the
 * CalSettingViewModel in its DataContext refresh and reload the calibration setup from the stored
 * recipe. UI edits are written back by the view model's Save command, not by this class.
 */
using VisionCommon;
using System.Windows;
using System.Windows.Controls;

namespace VisionUI.Setup
{
    //-----------------------------------------------------------------------
    public partial class CalSettingView : UserControl, IUpdateRecipe
    {
        private SubSysInfo _SubSysInfo = null;
        private SubSysRecipe _SubSysRecipe = null;
        //-----------------------------------------------------------------------
        public CalSettingView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();
        }
        //-----------------------------------------------------------------------
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged carries the new visibility as a boxed bool. Hiding the panel does
            // nothing here.
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                RefreshVisionRecipes();
                UpdateRecipeFromFile();
            }
        }
        //-----------------------------------------------------------------------
        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            // CalView assigns the DataContext after construction, so it is read here on demand
            // rather than in the constructor.
            var vm = this.DataContext as CalSettingViewModel; 
            vm.RefreshVisionRecipes();
        }
        public void UpdateRecipeFromFile()
        {
            var vm = this.DataContext as CalSettingViewModel;
            vm.UpdateRecipeFromFile();
        }
        public void UpdateRecipeFromUI()
        {
        }
        //-----------------------------------------------------------------------
    }
}
