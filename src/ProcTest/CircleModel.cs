using System.Windows.Media;

namespace VisionUI.ProcTest
{
    public class CircleModel : MaterialToleranceTestModel
    {
        /// <summary>
        /// (cx, cy) is the centre. Top and Left are the bounding box corner: cx=50, cy=40, r=10
        /// gives Left 40, Top 30, size 20x20.
        /// </summary>
        public CircleModel(string name, double cx, double cy, double r) : base(name)
        {
            R = r;

            Top = cy - R;
            Left = cx - R;

            EllipseWidth = R * 2;
            EllipseHeight = R * 2;

            FillColor = new SolidColorBrush(Colors.LightGreen);

            shapeType= eShapeType.Circle;
        }

        public double EllipseHeight { get; set; }
        public double EllipseWidth { get; set; }
        public double R { get; set; }

        /// <summary>
        /// The arguments are the centre's y and x; the box is offset by R. R is not re-read into
        /// width or height here.
        /// </summary>
        public void SetTopLeft(double centerY, double centerX)
        {
            Top = centerY - R;
            Left = centerX - R;
        }
    }
}
