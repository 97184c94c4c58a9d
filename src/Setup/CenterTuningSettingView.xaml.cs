/*
 * Hosts the center-tuning setting panel. Each time it becomes visible, it re-reads the subsystem
 * recipe and has its view model reload the tuning recipe from the stored copy.
 */
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using VisionSequence.Setup;
using Aurora.Api.Devices;

namespace VisionUI.Setup
{
    /// <summary>
    /// CenterTuningSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CenterTuningSettingView : UserControl, VisionCommon.IUpdateRecipe
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public CenterTuningSettingView(SubSysInfo subSysInfo)
        {  
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

            InitializeComponent();
        }

        private void uc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            // Reloading on every show drops unsaved edits in the panel, because the view model
            // replaces its copy of the recipe.
            if (isVisible) { RefreshVisionRecipes(); UpdateRecipeFromFile(); }
        }

        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        /// <summary>
        /// Expects DataContext to be a CenterTuningSettingViewModel; any other value gives null and
        /// the call throws.
        /// </summary>
        public void UpdateRecipeFromFile()
        {
            (DataContext as CenterTuningSettingViewModel).UpdateRecipeFromFile();
        }

        public void UpdateRecipeFromUI()
        {
        }
    }
}
