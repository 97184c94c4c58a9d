/*
 * Shows the rotated outline of the static coordinate layout. A four-point PolygonPoints value is
 * split into four corner values, each stored as the Left and Top of a Thickness with the other two
 * sides zero. PolygonFitConverter scales a point set uniformly about the origin so it fits the
 * control's size less 20 in each direction. AngleConverter subtracts 90 from an angle when its
 * flag is set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using VisionCommon;

namespace VisionUI.Layout
{
    public partial class UCStaticCoordinate : UserControl
    {
        private static Type _classType = typeof(UCStaticCoordinate);

        /// <summary>
        /// Defaults to false. The change callback writes the new value back onto the same property.
        /// </summary>
        public static readonly DependencyProperty IsReverseProperty = DependencyProperty.Register("IsReverse", typeof(bool), _classType, new PropertyMetadata(false, OnReverseChanged));
        private static void OnReverseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UCStaticCoordinate coord = d as UCStaticCoordinate;
            coord.IsReverse = (bool)e.NewValue;
        }
        public bool IsReverse
        {
            get
            {
                return (bool)GetValue(IsReverseProperty);
            }
            set
            {
                SetValue(IsReverseProperty, value);
            }
        }


        /// <summary>
        /// The default must be the double literal 0.0, because WPF rejects a default whose type
        /// differs from the registered double.
        /// </summary>
        public static readonly DependencyProperty DegreeProperty = DependencyProperty.Register("Degree", typeof(double), _classType, new PropertyMetadata(0.0, OnDegreeChanged));
        private static void OnDegreeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UCStaticCoordinate coord = d as UCStaticCoordinate;
            coord.Degree = (double)e.NewValue;
        }
        public double Degree
        {
            get
            {
                return (double)GetValue(DegreeProperty);
            }
            set
            {
                SetValue(DegreeProperty, value);
            }
        }

        /// <summary>
        /// Binds two-way by default, so a binding without an explicit mode can also write the value
        /// back to its source.
        /// </summary>
        public static readonly DependencyProperty PolygonPointsProperty = DependencyProperty.Register("PolygonPoints", typeof(PointCollection), _classType,
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPolygonPointsChanged));
        /// <summary>
        /// Each corner is a Thickness so it can be given to a margin. Only Left and Top carry the
        /// point.
        /// </summary>
        public static readonly DependencyProperty LLPointProperty = DependencyProperty.Register("LLPoint", typeof(Thickness), _classType,
            new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0),FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty HLPointProperty = DependencyProperty.Register("HLPoint", typeof(Thickness), _classType,
            new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty HHPointProperty = DependencyProperty.Register("HHPoint", typeof(Thickness), _classType,
            new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty LHPointProperty = DependencyProperty.Register("LHPoint", typeof(Thickness), _classType,
            new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Only a collection of exactly four points updates the corners. A null collection or any
        /// other count leaves the previous corners in place.
        /// </summary>
        private static void OnPolygonPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UCStaticCoordinate coord = d as UCStaticCoordinate;
            PointCollection polyPoints = (PointCollection)e.NewValue;
            if (polyPoints != null)
            {
                if (polyPoints.Count == 4)
                {
                    coord.LLPoint = new Thickness(polyPoints[0].X, polyPoints[0].Y, 0, 0);
                    coord.HLPoint = new Thickness(polyPoints[1].X, polyPoints[1].Y, 0, 0);
                    coord.HHPoint = new Thickness(polyPoints[2].X, polyPoints[2].Y, 0, 0);
                    coord.LHPoint = new Thickness(polyPoints[3].X, polyPoints[3].Y, 0, 0);
                }
            }
        }
        public PointCollection PolygonPoints
        {
            get
            {
                return (PointCollection)GetValue(PolygonPointsProperty);
            }
            set
            {
                SetValue(PolygonPointsProperty, value);
            }
        }
        public Thickness LLPoint
        {
            get
            {
                return (Thickness)GetValue(LLPointProperty);
            }
            set
            {
                SetValue(LLPointProperty, value);
            }
        }
        public Thickness HLPoint
        {
            get
            {
                return (Thickness)GetValue(HLPointProperty);
            }
            set
            {
                SetValue(HLPointProperty, value);
            }
        }
        public Thickness HHPoint
        {
            get
            {
                return (Thickness)GetValue(HHPointProperty);
            }
            set
            {
                SetValue(HHPointProperty, value);
            }
        }
        public Thickness LHPoint
        {
            get
            {
                return (Thickness)GetValue(LHPointProperty);
            }
            set
            {
                SetValue(LHPointProperty, value);
            }
        }

        public UCStaticCoordinate()
        {
            InitializeComponent();
        }


    }
    /// <summary>
    /// Expects values in the order points, width, height. The point collection needs at least four
    /// points, because the scale helpers index entries 0 to 3.
    /// </summary>
    class PolygonFitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PointCollection points = values[0] as PointCollection;
            // The width and height are parsed from their text form, so any value whose string
            // parses as a double is accepted.
            double actualWidth = double.Parse(values[1].ToString());
            double actualHeight = double.Parse(values[2].ToString());
            return Convert(points, actualWidth, actualHeight);
        }
        public static PointCollection Convert(PointCollection points, double actualWidth, double actualHeight)
        {
            // Fits the points into the size less 20. With 220 × 120 available, edge 0-1 of length
            // 10 and edge 0-3 of length 6, the factors are 200 / 10 = 20 and 100 / 6 ≈ 16.67, so
            // 16.67 is used. The scaling is about the origin with no translation.
            double scaleFactor = GetScaleFactor(points, actualWidth - 20, actualHeight - 20);
            
            PointCollection resultPoints = new PointCollection();
            foreach (var point in points)
            {
                resultPoints.Add(new Point(point.X * scaleFactor, point.Y * scaleFactor));
            }
            return resultPoints;
        }
        private static double GetScaleFactor(PointCollection pc,double actualWidth,double actualHeight)
        {
            return Math.Min(GetHorizontalScaleFactor(pc, actualWidth), GetVerticalScaleFactor(pc, actualHeight));
        }
        /// <summary>
        /// Uses the two sides opposite each other through entries 0-1 and 2-3. The smaller ratio
        /// wins, so the longer side decides the fit.
        /// </summary>
        private static double GetHorizontalScaleFactor(PointCollection pc, double actualWidth)
        {
            double deltaWidth_Top = VisionCommon.MathUtil.CalculateDistance(new StaticPoint(pc[0].X, pc[0].Y), new StaticPoint(pc[1].X, pc[1].Y));
            //얘들이 각각 0이 나올수는 있는데 둘 다 0이 나오는 일은 없을 거라 판단
            if (deltaWidth_Top == 0)
            {
                deltaWidth_Top = actualWidth;
            }
            double deltaWidth_Bot = VisionCommon.MathUtil.CalculateDistance(new StaticPoint(pc[2].X, pc[2].Y), new StaticPoint(pc[3].X, pc[3].Y));
            if (deltaWidth_Bot == 0)
            {
                deltaWidth_Bot = actualWidth;
            }
            return Math.Min(actualWidth / deltaWidth_Top, actualWidth / deltaWidth_Bot);

        }
        /// <summary>
        /// Does the same as the horizontal case with sides 0-3 and 1-2 against the available
        /// height.
        /// </summary>
        private static double GetVerticalScaleFactor(PointCollection pc, double actualHeight)
        {
            double deltaHeight_Left = VisionCommon.MathUtil.CalculateDistance(new StaticPoint(pc[0].X, pc[0].Y), new StaticPoint(pc[3].X, pc[3].Y));
            //얘들이 각각 0이 나올수는 있는데 둘 다 0이 나오는 일은 없을 거라 판단
            if (deltaHeight_Left == 0)
            {
                deltaHeight_Left = actualHeight;
            }
            double deltaHeight_Right = VisionCommon.MathUtil.CalculateDistance(new StaticPoint(pc[1].X, pc[1].Y), new StaticPoint(pc[2].X, pc[2].Y));
            if (deltaHeight_Right == 0)
            {
                deltaHeight_Right = actualHeight;
            }
            return Math.Min(actualHeight / deltaHeight_Left, actualHeight / deltaHeight_Right);
        }

        /// <summary>
        /// Only one-way use is supported. Returning null sends nothing back to the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Expects a double angle followed by a bool. When the bool is true, the angle is turned back
    /// 90 degrees, so 30 becomes -60. Otherwise it passes through unchanged.
    /// </summary>
    class AngleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double angle = (double)values[0];
            bool isXStatic = (bool)values[1];
            if (isXStatic)
            {
                return angle - 90;
            }
            else
            {
                return angle;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
