// Stand-in for the DevExpress chart control (DevExpress.Xpf.Charts): the chart, its XY diagram,
// line series, axes and constant lines hold the properties the XAML and code set, and draw
// nothing. The diagram and its series join the chart's logical tree, so their bindings see the
// chart's DataContext.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// This stub has no template or rendering code, so it shows nothing on screen. DevExpress's
    /// ChartControl, by contrast, draws the diagram with its series, axes and constant lines. Here
    /// those objects only hold the values they are given.
    /// </summary>
    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register(
            nameof(Diagram), typeof(XYDiagram2D), typeof(ChartControl), new PropertyMetadata(null, OnDiagramChanged));

        public XYDiagram2D Diagram
        {
            get => (XYDiagram2D)GetValue(DiagramProperty);
            set => SetValue(DiagramProperty, value);
        }

        static void OnDiagramChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (ChartControl)d;
            if (e.OldValue != null) chart.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null) chart.AddLogicalChild(e.NewValue);
        }
    }

    public class XYDiagram2D : FrameworkElement
    {
        public XYDiagram2D()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (var item in e.OldItems) RemoveLogicalChild(item);
                if (e.NewItems != null) foreach (var item in e.NewItems) AddLogicalChild(item);
            };
        }

        public ObservableCollection<LineSeries2D> Series { get; } = new ObservableCollection<LineSeries2D>();
        public AxisX2D AxisX { get; set; } = new AxisX2D();
        public AxisY2D AxisY { get; set; } = new AxisY2D();
    }

    public class LineSeries2D : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(object), typeof(LineSeries2D));

        public object DataSource
        {
            get => GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
    }

    public class Axis2D
    {
        public ObservableCollection<ConstantLine> ConstantLinesBehind { get; } = new ObservableCollection<ConstantLine>();
    }

    public class AxisX2D : Axis2D { }

    public class AxisY2D : Axis2D { }

    public class ConstantLine
    {
        public object Value { get; set; }
    }
}
