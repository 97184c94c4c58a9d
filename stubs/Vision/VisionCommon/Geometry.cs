// Stand-in for the program's geometry (VisionCommon): points with their operators, Angle,
// CoordSystem and MathUtil. All of it computes for real.
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VisionCommon
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DoublePoint : ICloneable
    {
        public DoublePoint() { }
        public DoublePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public DoublePoint Clone() => (DoublePoint)MemberwiseClone();
        object ICloneable.Clone() => Clone();

        /// <summary>The result has the type of the left operand.</summary>
        public static DoublePoint operator +(DoublePoint a, DoublePoint b) => a.With(a.X + b.X, a.Y + b.Y);
        public static DoublePoint operator -(DoublePoint a, DoublePoint b) => a.With(a.X - b.X, a.Y - b.Y);
        public static DoublePoint operator *(DoublePoint a, double k) => a.With(a.X * k, a.Y * k);

        public static bool operator ==(DoublePoint a, DoublePoint b)
        {
            if (a is null || b is null)
            {
                return a is null && b is null;
            }
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(DoublePoint a, DoublePoint b) => !(a == b);

        public override bool Equals(object obj) => obj is DoublePoint p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => $"({X:0.####}, {Y:0.####})";

        public DoublePoint With(double x, double y)
        {
            var p = (DoublePoint)MemberwiseClone();
            p.X = x;
            p.Y = y;
            return p;
        }
    }

    /// <summary>A point in the static (material) frame.</summary>
    public class StaticPoint : DoublePoint
    {
        public StaticPoint() { }
        public StaticPoint(double x, double y) : base(x, y) { }
    }

    /// <summary>A point in image pixels.</summary>
    public class ImagePoint : DoublePoint
    {
        public ImagePoint() { }
        public ImagePoint(double x, double y) : base(x, y) { }
    }

    /// <summary>A point in motor (stage) coordinates.</summary>
    public class MotionPoint : DoublePoint
    {
        public MotionPoint() { }
        public MotionPoint(double x, double y) : base(x, y) { }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Angle : ICloneable
    {
        public Angle() { }

        public double Degree { get; set; }

        [XmlIgnore]
        public double Radian
        {
            get => Degree * Math.PI / 180.0;
            set => Degree = value * 180.0 / Math.PI;
        }

        public static Angle CreateWithDegree(double degree) => new Angle { Degree = degree };
        public static Angle CreateWithRadian(double radian) => new Angle { Radian = radian };

        public object Clone() => MemberwiseClone();
        public override string ToString() => $"{Degree:0.####}°";
    }

    /// <summary>
    /// An axis orientation: the quarter turns of X, whether Y is flipped, and the sign of T.
    /// </summary>
    public class CoordSystem : ICloneable
    {
        public CoordSystem() { }

        public int QuarterTurns { get; set; }
        public bool IsFlipY { get; set; }
        public eDirection DirectionT { get; set; } = eDirection.Positive;
        public eDirection BaseDirection { get; set; } = eDirection.Negative;

        public object Clone() => MemberwiseClone();

        public static eCoordSysType ToCoordSysType(CoordSystem cs) => (eCoordSysType)(cs.QuarterTurns + (cs.IsFlipY ? 4 : 0));

        public static eCoordSysType ToCoordSysType(Angle rotationX, eFlipY flipY)
        {
            int turns = (((int)Math.Round(rotationX.Degree / 90.0)) % 4 + 4) % 4;
            return (eCoordSysType)(turns + (flipY == eFlipY.Flip ? 4 : 0));
        }

        public static CoordSystem ToCoordSystem(eCoordSysType type, eDirection directionT, eDirection baseDirection)
        {
            return new CoordSystem
            {
                QuarterTurns = (int)type % 4,
                IsFlipY = (int)type / 4 == 1,
                DirectionT = directionT,
                BaseDirection = baseDirection
            };
        }

        public static Angle GetRotationX(eCoordSysType type) => Angle.CreateWithDegree(90.0 * ((int)type % 4));

        public static eFlipY GetFlipY(eCoordSysType type) => (int)type / 4 == 1 ? eFlipY.Flip : eFlipY.Normal;

        /// <summary>The system with its X axis reversed.</summary>
        public CoordSystem XFlip() => FromMatrix(Multiply(ToMatrix(), new[] { -1, 0, 0, 1 }));

        /// <summary>The system with its Y axis reversed.</summary>
        public CoordSystem YFlip() => FromMatrix(Multiply(ToMatrix(), new[] { 1, 0, 0, -1 }));

        /// <summary>Maps a point given in this system to the base frame.</summary>
        public DoublePoint Convert(DoublePoint p)
        {
            var m = ToMatrix();
            return p.With(m[0] * p.X + m[1] * p.Y, m[2] * p.X + m[3] * p.Y);
        }

        // Row-major 2x2 matrix: rotation by the quarter turns, after the Y flip.
        int[] ToMatrix()
        {
            int c = new[] { 1, 0, -1, 0 }[QuarterTurns % 4];
            int s = new[] { 0, 1, 0, -1 }[QuarterTurns % 4];
            int f = IsFlipY ? -1 : 1;
            return new[] { c, -s * f, s, c * f };
        }

        CoordSystem FromMatrix(int[] m)
        {
            // The first column is the image of X, which gives the quarter turns; the determinant
            // tells whether Y is flipped.
            int turns = m[0] == 1 ? 0 : m[2] == 1 ? 1 : m[0] == -1 ? 2 : 3;
            var result = (CoordSystem)Clone();
            result.QuarterTurns = turns;
            result.IsFlipY = m[0] * m[3] - m[1] * m[2] < 0;
            return result;
        }

        static int[] Multiply(int[] a, int[] b) => new[]
        {
            a[0] * b[0] + a[1] * b[2], a[0] * b[1] + a[1] * b[3],
            a[2] * b[0] + a[3] * b[2], a[2] * b[1] + a[3] * b[3]
        };

        public override string ToString() => ToCoordSysType(this).ToString();
    }

    public static class MathUtil
    {
        public static double CalculateDistance(DoublePoint a, DoublePoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>Rotates the point about origin; the result has the point's type.</summary>
        public static DoublePoint Rotate(DoublePoint point, Angle angle, DoublePoint origin)
        {
            double cos = Math.Cos(angle.Radian), sin = Math.Sin(angle.Radian);
            double dx = point.X - origin.X, dy = point.Y - origin.Y;
            return point.With(origin.X + dx * cos - dy * sin, origin.Y + dx * sin + dy * cos);
        }

        public static double ConvertUnitMicroToMilli(double micro) => micro / 1000.0;
        public static double ConvertUnitMilliToMicro(double milli) => milli * 1000.0;
    }
}
