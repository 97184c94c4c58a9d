/*
 * Code-behind for a WPF control that lists align results for one subsystem. It keeps that
 * subsystem's recipe and fetches it again each time the control becomes visible. On becoming
 * visible it also moves the view model's date back to today. Ctrl+C in a list copies the selected
 * rows to the clipboard as text.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using VisionCommon;
using VisionInspector;
using VisionUI.Inspector;

namespace VisionUI.Aligner
{
    /// <summary>
    /// AlignLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlignLogView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Subsystem this view was built for; used as the lookup key whenever the recipe is fetched
        /// again.
        /// </summary>
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;


        public AlignLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            InitializeComponent();
        }

        private void listView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var listView = sender as System.Windows.Controls.ListView;
            // The check passes when the `as` cast returned the sender itself, that is when the
            // sender is a ListView. Any other sender gives null and is ignored.
            if (sender == listView)
            {
                // Modifiers must equal Control exactly, so Ctrl+Shift+C or Ctrl+Alt+C does not
                // copy.
                if ((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == System.Windows.Input.Key.C))
                {
                    CopySelectedValuesToClipboard(listView);
                }
            }
        }

        /// <summary>
        /// Writes one line per selected item, using each item's ToString, in the order
        /// SelectedItems returns them.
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
            // Only the hidden-to-visible transition does work; hiding the control leaves all state
            // as it is.
            if ((bool)e.NewValue)
            {

                UpdateVisionRecipes();
                // The DataContext must be an AlignLogViewModel here. The date is assigned only
                // when it differs from today, so the setter runs only when the date actually
                // changes.
                if ((this.DataContext as AlignLogViewModel).SelectedDate != DateTime.Now.Date) 
                { 
                    (this.DataContext as AlignLogViewModel).SelectedDate = DateTime.Now.Date; 
                }
            }
        }

        /// <summary>
        /// Reads the recipe again so that changes made while the control was hidden are picked up.
        /// </summary>
        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }



        public void LoadOverlayImages(DateTime dateTime)
        {
        }

        private async void dataGridAlignResultItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var dataGrid = sender as System.Windows.Controls.DataGrid;
                var alignResultItem = e.AddedItems[0] as VisionAligner.AlignResultItem;

                

            }
        }

        private void btnProcChartOpen_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
