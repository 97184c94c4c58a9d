/*
 * Code-behind for a result log list for one subsystem. It reads that subsystem's recipe when it is
 * built and reads it again each time the control becomes visible. When shown, it also sets the
 * bound view model's date to today, and that reloads the list. Ctrl+C on a list view copies the
 * ToString() text of each selected item to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisionCommon;
using VisionInspector;

namespace VisionUI.Inspector
{
    /// <summary>
    /// Interaction logic for AttachInspLogView.xaml
    /// </summary>
    public partial class AttachInspLogView : UserControl
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        public AttachInspLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            InitializeComponent();
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Controls.ListView? listView = sender as System.Windows.Controls.ListView;

            // The as-cast gives null when the sender is not a ListView, so this check returns
            // early for any other sender.
            if (sender != listView)
            {
                return;
            }

            // The modifiers must be exactly Control, so Ctrl+Shift+C or Ctrl+Alt+C does not copy.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
            {
                CopySelectedValuesToClipboard(listView);
            }
        }

        private void CopySelectedValuesToClipboard(System.Windows.Controls.ListView listView)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each item goes on its own line, and a line break also follows the last item.
            foreach (var item in listView.SelectedItems)
                sb.AppendLine(item.ToString());

            System.Windows.Clipboard.SetText(sb.ToString());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                UpdateVisionRecipes();

                var viewModel = this.DataContext as AttachInspLogViewModel;
                // The date is set only when it differs, because the setter reloads the CSV. A view
                // left open past midnight moves to the new day the next time it is shown.
                if (viewModel.SelectedDate != DateTime.Now.Date)
                {
                    viewModel.SelectedDate = DateTime.Now.Date;
                } 
            }
        }

        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
    }
}
