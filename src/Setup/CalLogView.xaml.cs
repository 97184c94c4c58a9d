/*
 * Code-behind for the calibration log panel: it reads the subsystem recipe at construction and,
 * each time the control becomes visible, reads it again and tells its CalLogViewModel data context
 * to reload the log for the current date.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using VisionCommon;
using VisionSequence.Setup;

namespace VisionUI.Setup
{
    /// <summary>
    /// Interaction logic for CalLogView.xaml
    /// </summary>
    public partial class CalLogView : UserControl
    {
        private SubSysInfo _SubSysInfo = null;
        private SubSysRecipe _SubSysRecipe = null;


        public CalLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            InitializeComponent();
        }

        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            ListView listView = sender as ListView;
            if (sender != listView) return;

            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
            {

            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the control has just become visible; becoming hidden does
            // nothing.
            bool curState = (bool)e.NewValue;
            if (curState)
            {
                UpdateVisionRecipes();
                UpdateCsvViewModel();
            }
        }

        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        private void UpdateCsvViewModel()
        {
            // The data context is expected to be a CalLogViewModel; LoadCsvNow loads today's log,
            // not the date picked in the view model.
            var csvViewModel = this.DataContext as CalLogViewModel;
            csvViewModel.LoadCsvNow();
        }
    }
}
