/*
 * Code-behind for the pattern log list. Ctrl+C copies the selected rows as text, one ToString per
 * line. Each time the control becomes visible, it reloads the subsystem recipe and moves the view
 * model back to today.
 */
using Aurora.Api;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisionCommon;

namespace VisionUI.Aligner
{
    /// <summary>
    /// PatternLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatternLogView : UserControl
    {
        SubSysInfo _SubSysInfo;
        SubSysRecipe _SubSysRecipe;

        public PatternLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();
        }
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is ListView listView))
                return;
            // Modifiers must equal Control exactly, so Ctrl+Shift+C does not copy.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
            {
                CopySelectedValuesToClipboard(listView);
            }
        }
        private void CopySelectedValuesToClipboard(ListView listView)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in listView.SelectedItems)
                sb.AppendLine(item.ToString());
            Clipboard.SetText(sb.ToString());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible == true)
            {
                UpdateVisionRecipes();
                // Assigning SelectedDate makes the view model reload that day's CSV, so it is
                // assigned only when the shown date is not today. DataContext must be a
                // PatternLogViewModel or the cast throws.
                if (((PatternLogViewModel)this.DataContext).SelectedDate != DateTime.Now.Date)
                {
                    ((PatternLogViewModel)this.DataContext).SelectedDate = DateTime.Now.Date;
                }
            }
        }
        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
    }
}
