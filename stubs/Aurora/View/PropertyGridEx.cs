// Stand-in for the host program's property grid: hands on to WinForms' PropertyGrid inside a
// WindowsFormsHost, with a bindable SelectedObject.
using System.Windows;
using System.Windows.Forms.Integration;

namespace Aurora.View
{
    public class PropertyGridEx : WindowsFormsHost
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGridEx),
                new PropertyMetadata(null, (d, e) => ((PropertyGridEx)d)._Grid.SelectedObject = e.NewValue));

        readonly System.Windows.Forms.PropertyGrid _Grid = new System.Windows.Forms.PropertyGrid();

        public PropertyGridEx()
        {
            Child = _Grid;
        }

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public void Refresh() => _Grid.Refresh();
    }
}
