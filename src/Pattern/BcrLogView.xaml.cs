/*
 * Shows the BCR log for one subsystem. Its data comes from a BcrLogViewModel, which must be set as
 * DataContext before the view becomes visible. Each time the view is shown, it re-reads the
 * subsystem recipe and moves the model's SelectedDate back to today. That reloads the day's
 * records. Ctrl+C on a list calls the copy handler.
 */
using Aurora.Api;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VisionCommon;
using VisionCommonUI;

namespace VisionUI.Pattern
{
    /// <summary>
    /// BcrLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BcrLogView : UserControl
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public BcrLogView(SubSysInfo subSysInfo)
        {
            this._SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            InitializeComponent();
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            ListView listView = sender as System.Windows.Controls.ListView;
            if (listView != null && object.ReferenceEquals(sender, listView))
            {
                // Only Ctrl on its own counts, because Modifiers must equal Control exactly, so
                // Ctrl+Shift+C does nothing here.
                if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
                {
                    CopySelectedValuesToClipboard(listView);
                }
            }
        }

        private void CopySelectedValuesToClipboard(ListView listView)
        {
            StringBuilder clipboardStrBuilder = new StringBuilder();

            Clipboard.SetText(clipboardStrBuilder.ToString());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                UpdateVisionRecipes();

                // Assigning SelectedDate reloads the CSV even for an unchanged date. This
                // comparison keeps a reshow on the same day from reloading the list and dropping
                // nothing it already holds.
                if ((this.DataContext as BcrLogViewModel).SelectedDate != DateTime.Now.Date)
                {
                    (this.DataContext as BcrLogViewModel).SelectedDate = DateTime.Now.Date;
                }
            }
        }

        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
    }
}
