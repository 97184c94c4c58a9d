/*
 * Abstract base for the shape models (circle, path) that holds name, position, stroke, fill,
 * opacity, z-order and selection state as plain settable properties. Both constructors take the
 * next value of a shared static counter as ID, so IDs start at 1 and rise by one for each instance
 * created in the process.
 */
using System.Windows;
using System.Windows.Media;

namespace VisionUI.ProcTest
{
    public abstract class MaterialToleranceTestModel
    {
        // id 부여
        private static int _nextId = 1;
        public int ID { get; private set; }

        public string Name { get; set; }
        public string Tooltip { get; set; }

        public eShapeType shapeType { get; set; }
        public string Description { get; set; }
        public Visibility ShapeVisible { get; set; }
        public bool ItemSelected { get; set; }

        public double Left { get; set; }
        public double Top { get; set; }

        public double StrokeThick { get; set; }
        public Brush StrokeColor { get; set; }
        public Brush FillColor { get; set; }
        public double Opacity { get; set; } = 1.0;
        public int ZIndex { get; set; } = 0;

        public MaterialToleranceTestModel()
        {
            ID = _nextId++;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so a named model also gets an ID.
        /// </summary>
        public MaterialToleranceTestModel(string name) : this()
        {
            Name = name;
        }
    }
}
