/*
 * Shape model for a path given as a string, drawn with a 2-thick light-green outline and a
 * transparent fill and tagged eShapeType.Path.
 */
using System.Windows.Media;

namespace VisionUI.ProcTest
{
    public class PathModel : MaterialToleranceTestModel
    {
        public PathModel(string name, string path) : base(name)
        {
            StrokeThick = 2;
            StrokeColor = new SolidColorBrush(Colors.LightGreen);
            FillColor = new SolidColorBrush(Colors.Transparent);
            PathData = path;
            shapeType= eShapeType.Path;
        }

        public string PathData { get; set; }
    }
}
