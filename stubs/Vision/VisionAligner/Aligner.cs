// Stand-in for the program's aligner (VisionAligner): Aligner computes for real the rigid move
// (least squares) that carries reference points onto measured points, about the theta origin of
// the subsystem's calibration recipe; AlignAgentManager keeps one aligner per align recipe.
using System;
using System.Collections.Generic;
using VisionCommon;

namespace VisionAligner
{
    public class Aligner
    {
        readonly AlignInfo _AlignInfo;

        public Aligner(AlignInfo alignInfo)
        {
            _AlignInfo = alignInfo;
        }

        /// <summary>
        /// One point: the rotation can't be measured, so it is given. The delta rotates refPoint by
        /// angle about the theta origin and shifts it onto measPoint. flipY (1 or -1) is the sign
        /// of the delta's Y axis against the points' Y axis; it also turns the sense of T.
        /// </summary>
        public AlignResult Align(DoublePoint refPoint, DoublePoint measPoint, Angle angle, int flipY)
        {
            return Fit(new List<DoublePoint> { refPoint }, new List<DoublePoint> { measPoint }, angle.Radian, flipY);
        }

        /// <summary>
        /// Paired by index: the least-squares rotation and shift that carry refPoints onto
        /// measPoints, the rotation about the theta origin. flipY as in the one-point overload.
        /// </summary>
        public AlignResult Align(List<DoublePoint> refPoints, List<DoublePoint> measPoints, int flipY)
        {
            return Fit(refPoints, measPoints, null, flipY);
        }

        AlignResult Fit(List<DoublePoint> refPoints, List<DoublePoint> measPoints, double? givenRadian, int flipY)
        {
            // Work in the delta's axes: Y (and with it the sense of rotation) times flipY.
            DoublePoint origin = VisionRecipeManager.GetThetaOrigin(_AlignInfo);
            double ox = origin.X, oy = origin.Y * flipY;
            int n = refPoints.Count;
            double rx = 0, ry = 0, mx = 0, my = 0;
            for (int i = 0; i < n; i++)
            {
                rx += refPoints[i].X / n;
                ry += refPoints[i].Y * flipY / n;
                mx += measPoints[i].X / n;
                my += measPoints[i].Y * flipY / n;
            }

            double theta;
            if (givenRadian.HasValue)
            {
                theta = givenRadian.Value * flipY;
            }
            else
            {
                double cross = 0, dot = 0;
                for (int i = 0; i < n; i++)
                {
                    double ax = refPoints[i].X - rx, ay = refPoints[i].Y * flipY - ry;
                    double bx = measPoints[i].X - mx, by = measPoints[i].Y * flipY - my;
                    cross += ax * by - ay * bx;
                    dot += ax * bx + ay * by;
                }
                theta = Math.Atan2(cross, dot);
            }

            // The reference centroid turned about the origin must land on the measured centroid.
            double cos = Math.Cos(theta), sin = Math.Sin(theta);
            double turnedX = ox + (rx - ox) * cos - (ry - oy) * sin;
            double turnedY = oy + (rx - ox) * sin + (ry - oy) * cos;
            return new AlignResult
            {
                Delta = new AlignDelta { X = mx - turnedX, Y = my - turnedY, T = Angle.CreateWithRadian(theta) }
            };
        }
    }

    public static partial class AlignAgentManager
    {
        static readonly Dictionary<string, Aligner> _Aligners = new Dictionary<string, Aligner>();

        /// <summary>The aligner of this align recipe, made on first use.</summary>
        public static Aligner GetAlignAgent(AlignInfo alignInfo)
        {
            lock (_Aligners)
            {
                if (!_Aligners.TryGetValue(alignInfo.GetKey(), out Aligner aligner))
                {
                    aligner = new Aligner(alignInfo);
                    _Aligners[alignInfo.GetKey()] = aligner;
                }
                return aligner;
            }
        }
    }
}
