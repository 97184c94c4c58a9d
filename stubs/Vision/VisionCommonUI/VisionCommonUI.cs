// Stand-in for the program's common UI (VisionCommonUI): message boxes over WPF's MessageBox, the
// message texts, the recipe error text block and the property grid of the recipe editor.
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
    /// <summary>A property grid on its DataContext.</summary>
    public class UCDevPropertyGrid : UserControl
    {
        public UCDevPropertyGrid()
        {
            var grid = new PropertyGridEx();
            grid.SetBinding(PropertyGridEx.SelectedObjectProperty, new System.Windows.Data.Binding());
            Content = grid;
        }
    }
}
