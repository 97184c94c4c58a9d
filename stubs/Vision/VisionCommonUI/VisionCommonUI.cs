// Stand-in for the program's common UI (VisionCommonUI): message boxes over WPF's MessageBox, the
// message texts, the recipe error text block and the property grid of the recipe editor.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Aurora.View;

namespace VisionCommonUI
{
    public static partial class MessageBoxUtil
    {
        public static void ShowMessageBoxOk(string message) => MessageBox.Show(message, "Vision", MessageBoxButton.OK, MessageBoxImage.Information);
        public static void ShowMessageBoxError(string message) => MessageBox.Show(message, "Vision", MessageBoxButton.OK, MessageBoxImage.Error);
        public static void ShowMessageBoxWarning(string message) => MessageBox.Show(message, "Vision", MessageBoxButton.OK, MessageBoxImage.Warning);
        public static MessageBoxResult ShowMessageBoxQuestion(string message) => MessageBox.Show(message, "Vision", MessageBoxButton.YesNo, MessageBoxImage.Question);
    }

    /// <summary>Shows the recipe error text where a screen has nothing to show.</summary>
    public class UCRecipeErrorTextBlock : Label
    {
        public UCRecipeErrorTextBlock(string message)
        {
            Content = message;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }
    }
}

namespace VisionCommonUI.Visualizer
{
    /// <summary>A property grid on its DataContext; a list's items are listed beside the grid, which shows the selected one.</summary>
    public class UCDevPropertyGrid : UserControl
    {
        readonly ListBox _List = new ListBox { MinWidth = 120 };
        readonly PropertyGridEx _Grid = new PropertyGridEx();

        public UCDevPropertyGrid()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_List, Dock.Left);
            panel.Children.Add(_List);
            panel.Children.Add(_Grid);
            Content = panel;
            _List.SelectionChanged += (s, e) => _Grid.SelectedObject = _List.SelectedItem;
            DataContextChanged += (s, e) => Show(e.NewValue);
        }

        void Show(object value)
        {
            var items = value as IList;
            _List.ItemsSource = items;
            _List.Visibility = items != null ? Visibility.Visible : Visibility.Collapsed;
            _Grid.SelectedObject = items != null ? null : value;
            if (items?.Count > 0)
            {
                _List.SelectedIndex = 0;
            }
        }
    }
}
