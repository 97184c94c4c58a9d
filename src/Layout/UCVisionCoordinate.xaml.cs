/*
 * Draws an X/Y coordinate marker whose bindings use the control itself as their DataContext. Two
 * dependency properties drive it. IsReverse swaps the brushes of the two axes, and Degree holds an
 * angle for the markup to bind. The static constructor registers both properties with their change
 * callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using VisionCommon;

namespace VisionUI.Layout
{
    public partial class UCVisionCoordinate : UserControl
    {
        /// <summary>
        /// These are the default axis brushes. OnReverseChanged swaps them when IsReverse becomes
        /// true and restores them when it becomes false.
        /// </summary>
        private SolidColorBrush _XColor = new SolidColorBrush(Color.FromRgb(187, 38, 73));
        private SolidColorBrush _YColor = new SolidColorBrush(Color.FromRgb(255, 190, 152));

        public static readonly DependencyProperty IsReverseProperty;
        public static readonly DependencyProperty DegreeProperty;

        static UCVisionCoordinate()
        {
            // _classType is declared further down. The static constructor assigns it before
            // Register reads it, so where it is declared does not matter.
            _classType = typeof(UCVisionCoordinate);
            IsReverseProperty = DependencyProperty.Register("IsReverse", typeof(bool),
                                                            _classType,
                                                            new PropertyMetadata(false, new PropertyChangedCallback(OnReverseChanged)));
            DegreeProperty = DependencyProperty.Register("Degree",
                                                            typeof(double),
                                                            _classType,
                                                            new PropertyMetadata(0.0, new PropertyChangedCallback(OnDegreeChanged)));
        }

        public bool IsReverse
        {
            get { return (bool)this.GetValue(IsReverseProperty); }
            set { this.SetValue(IsReverseProperty, value); }
        }
        public SolidColorBrush XColor
        {
            get { return _XColor; }
            set { _XColor = value; }
        }
        public SolidColorBrush YColor
        {
            get { return _YColor; }
            set { _YColor = value; }
        }
        public double Degree
        {
            get { return (double)this.GetValue(DegreeProperty); }
            set { this.SetValue(DegreeProperty, value); }
        }

        /// <summary>
        /// Swaps the axis colours when IsReverse flips. XColor and YColor are plain properties
        /// without change notification, so the DataContext is set again to repaint the bound
        /// polygons and lines.
        /// </summary>
        private static void OnReverseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UCVisionCoordinate Coord = d as UCVisionCoordinate;
            // Writing back the value the property already holds does not fire another change, so
            // the callback does not run again.
            Coord.IsReverse = (bool)e.NewValue;

            if (Coord.IsReverse)
            {
                Coord.XColor = new SolidColorBrush(Color.FromRgb(255, 190, 152));
                Coord.YColor = new SolidColorBrush(Color.FromRgb(187, 38, 73));
            }
            else
            {
                Coord.XColor = new SolidColorBrush(Color.FromRgb(187, 38, 73));
                Coord.YColor = new SolidColorBrush(Color.FromRgb(255, 190, 152));
            }
            Coord.DataContext = null;
            Coord.DataContext = Coord;
        }

        private static void OnDegreeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UCVisionCoordinate Coord = d as UCVisionCoordinate;
            // This only writes back the value it was given. The change does no other work here.
            Coord.Degree = (double)e.NewValue;
        }

        private static Type _classType;

        public UCVisionCoordinate()
        {
            this.InitializeComponent();
            // Pointing DataContext at the control itself lets markup bindings find the brush and
            // angle properties directly.
            this.DataContext = this;
        }
    }
}
