/*
 * Code-behind for the pattern-distance log control of one subsystem. It holds that subsystem's
 * recipe and reads it again each time the control becomes visible. Ctrl+C in a list view copies
 * the selected rows, one ToString line per row, to the clipboard.
 */
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using VisionCommon;
using VisionInspector;

namespace VisionUI.Aligner
{
    /// <summary>
    /// PatternDistanceLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatternDistanceLogView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Key for recipe lookups; fixed at construction.
        /// </summary>
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public PatternDistanceLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();
        }

        private void listView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var listView = sender as System.Windows.Controls.ListView;
            // True when the sender is a ListView; any other sender makes the cast return null, so
            // the comparison fails.
            if (sender == listView)
            {
                // Modifiers must be exactly Control; a Ctrl+C pressed with other modifier keys
                // also held is ignored.
                if ((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == System.Windows.Input.Key.C))
                {
                    CopySelectedValuesToClipboard(listView);
                }
            }
        }

        /// <summary>
        /// Joins the selected rows into one line each and replaces the clipboard text with the
        /// result.
        /// </summary>
        private void CopySelectedValuesToClipboard(System.Windows.Controls.ListView listView)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in listView.SelectedItems)
                stringBuilder.AppendLine(item.ToString());
            System.Windows.Clipboard.SetText(stringBuilder.ToString());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the control becomes visible, not when it is hidden.
            if ((bool)e.NewValue)
            {
                UpdateVisionRecipes();
            }
        }

        /// <summary>
        /// Fetches the recipe again so that edits made while the control was hidden take effect
        /// here.
        /// </summary>
        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

    }
}
