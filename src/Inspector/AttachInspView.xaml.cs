/*
 * Container for one subsystem's attach-inspection screen. Its constructor builds the recipe editor
 * and the result log, gives each a new view model for the same subsystem, and places each in its
 * own grid. When it becomes visible it reads the subsystem recipe again. Its IUpdateRecipe load
 * and apply methods do nothing; the child editor handles the recipe itself.
 */
using System.Windows;
using System.Windows.Controls;
using VisionCommon;

namespace VisionUI.Inspector
{
    /// <summary>
    /// Interaction logic for AttachInspView.xaml
    /// </summary>
    public partial class AttachInspView : UserControl, IUpdateRecipe
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public AttachInspView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();

            CreateAttachInspRecipeSettingView();
            CreateAttachInspLogView();
        }
        private void CreateAttachInspRecipeSettingView()
        {
            AttachInspRecipeSettingView attachInspRecipeSettingView = new AttachInspRecipeSettingView(_SubSysInfo);
            AttachInspRecipeSettingViewModel attachInspRecipeSettingViewModel = new AttachInspRecipeSettingViewModel(_SubSysInfo);
            // DataContext is set before the child is added, because the child's visibility handler
            // casts DataContext to its view model.
            attachInspRecipeSettingView.DataContext = attachInspRecipeSettingViewModel;

            gridAttachInspRecipeSettingView.Children.Add(attachInspRecipeSettingView);
        }

        private void CreateAttachInspLogView()
        {
            AttachInspLogView attachInspLogView = new AttachInspLogView(_SubSysInfo);
            // Building this view model loads today's CSV and subscribes to live results at once,
            // before the log is ever shown.
            AttachInspLogViewModel attachInspLogViewModel = new AttachInspLogViewModel(_SubSysInfo);
            attachInspLogView.DataContext = attachInspLogViewModel;

            gridAttachInspLogView.Children.Add(attachInspLogView);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                RefreshVisionRecipes();
            }
        }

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
    }
}
