// Stand-in for the program's calibration sequence (VisionSequence.Setup), simulating an ideal
// machine: it moves to each plan point and announces it on CALIBRATION_SUB_SEQ_LOG_UPDATE, and each
// camera of the subsystem sees its mark where that move puts it. From those image positions and the
// plan's moves it computes each camera's pixel size, rotation error and the theta origin. Stopped,
// it reports a null Param.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api;
using VisionCommon;

namespace VisionSequence.Setup
{
    public class CalSequence : SequenceBase
    {
        /// <summary>The time the stage takes to reach a plan point and the camera to grab.</summary>
        const int StepTimeMs = 20;

        // The simulated machine as it truly is, which a calibration should find: every camera's
        // pixel size along the stage's X and Y (µm per pixel) and the stage's X axis turned against
        // the camera's (degrees), and the centre of the stage's T axis in the static frame (µm).
        const double TruePixelSizeX = 3.45;
        const double TruePixelSizeY = 3.48;
        const double TrueErrRotation = 0.3;
        const double TrueThetaOriginX = 12500;
        const double TrueThetaOriginY = -4200;

        public CalSequence() : base(VisionKeys.CalSeqKey) { }

        /// <summary>Registers the sequence under its key, as the program's controller does.</summary>
        public static void Register(AuroraEnvironment env)
        {
            env.SequenceEntry[VisionKeys.CalSeqKey] = new CalSequence();
        }

        protected override object Run(object param, CancellationToken token)
        {
            var calParams = (CalSeqParams)param;
            var fovRecipes = VisionRecipeManager.GetFovRecipes(VisionRecipeManager.GetFovInfos(calParams.SubSysInfo));
            // Each camera, in camera id order, as its first FOV calibrates it.
            var calFovRecipes = VisionRecipeManager.GetCamIds(fovRecipes).Select(camId => fovRecipes.First(f => f.CamRecipe.CamId == camId).CalFovRecipe).ToList();
            var seen = calFovRecipes.Select(c => new List<ImagePoint>()).ToList();
            foreach (var planItem in calParams.PlanItems)
            {
                token.WaitHandle.WaitOne(StepTimeMs);
                token.ThrowIfCancellationRequested();
                Publish(Name, VisionEventId.CALIBRATION_SUB_SEQ_LOG_UPDATE, planItem);
                for (int i = 0; i < calFovRecipes.Count; i++)
                {
                    seen[i].Add(See(calFovRecipes[i].FovCenter, planItem));
                }
            }

            var result = new CalCalculateResultParams();
            for (int i = 0; i < calFovRecipes.Count; i++)
            {
                result.Results.Add(Calculate(calParams.PlanItems, seen[i], calFovRecipes[i]));
            }
            return result;
        }

        /// <summary>The plan item's X and Y move in µm.</summary>
        static DoublePoint Move(PlanItem item) =>
            new DoublePoint(MathUtil.ConvertUnitMilliToMicro(double.Parse(item.X)), MathUtil.ConvertUnitMilliToMicro(double.Parse(item.Y)));

        /// <summary>
        /// The simulated camera whose view is centred on centre (static frame): where it sees the
        /// mark, which starts there, after the plan item's move (T turns it about the theta origin),
        /// in pixels from the image centre. A move (dx, dy) shows as (dx / size X, dy / size Y)
        /// pixels turned by minus the rotation error.
        /// </summary>
        static ImagePoint See(StaticPoint centre, PlanItem item)
        {
            var mark = MathUtil.Rotate(centre, Angle.CreateWithDegree(double.Parse(item.T)), new StaticPoint(TrueThetaOriginX, TrueThetaOriginY)) + Move(item);
            var image = new ImagePoint((mark.X - centre.X) / TruePixelSizeX, (mark.Y - centre.Y) / TruePixelSizeY);
            return (ImagePoint)MathUtil.Rotate(image, Angle.CreateWithDegree(-TrueErrRotation), new ImagePoint());
        }

        /// <summary>
        /// One camera's calibration from what it saw. The XY points: a least-squares fit of the image
        /// positions over the stage moves, image = A move + b, where A's column of a moved axis is
        /// its direction in the image over its pixel size. The T points, taken back to the static
        /// frame with that calibration (the camera's present one for an axis the plan does not
        /// move): the theta origin is the centre of their least-squares circle.
        /// </summary>
        static CalCalculateResult Calculate(List<PlanItem> plan, List<ImagePoint> seen, CalFovRecipe calFovRecipe)
        {
            var result = new CalCalculateResult();
            double sizeX = calFovRecipe.PixelSize.X, sizeY = calFovRecipe.PixelSize.Y, rot = calFovRecipe.ErrRotationX.Radian;

            var xy = Enumerable.Range(0, plan.Count).Where(i => plan[i].XY != "T").ToList();
            var moves = xy.Select(i => Move(plan[i])).ToList();
            var images = xy.Select(i => (DoublePoint)seen[i]).ToList();
            DoublePoint m = Mean(moves), q = Mean(images);
            double sxx = 0, sxy = 0, syy = 0, sxu = 0, sxv = 0, syu = 0, syv = 0;
            for (int k = 0; k < moves.Count; k++)
            {
                double dx = moves[k].X - m.X, dy = moves[k].Y - m.Y, du = images[k].X - q.X, dv = images[k].Y - q.Y;
                sxx += dx * dx; sxy += dx * dy; syy += dy * dy;
                sxu += dx * du; sxv += dx * dv; syu += dy * du; syv += dy * dv;
            }
            bool movedX = sxx > 0, movedY = syy > 0;
            // An axis the plan does not move has no spread: with 1 in its place its column is zero.
            sxx = movedX ? sxx : 1;
            syy = movedY ? syy : 1;
            double det = sxx * syy - sxy * sxy;
            double xu = (syy * sxu - sxy * syu) / det, xv = (syy * sxv - sxy * syv) / det;
            double yu = (sxx * syu - sxy * sxu) / det, yv = (sxx * syv - sxy * sxv) / det;
            if (movedX)
            {
                result.PixelSizeX = sizeX = 1 / Math.Sqrt(xu * xu + xv * xv);
            }
            if (movedY)
            {
                result.PixelSizeY = sizeY = 1 / Math.Sqrt(yu * yu + yv * yv);
            }
            if (movedX || movedY)
            {
                // X's column is (cos, -sin) / size X and Y's (sin, cos) / size Y: the mean direction.
                rot = Math.Atan2(yu * sizeY - xv * sizeX, xu * sizeX + yv * sizeY);
                result.ErrorRot = Angle.CreateWithRadian(rot);
            }

            var arc = Enumerable.Range(0, plan.Count).Where(i => plan[i].XY == "T").Select(i =>
            {
                var p = MathUtil.Rotate(seen[i], Angle.CreateWithRadian(rot), new ImagePoint());
                return new DoublePoint(p.X * sizeX, p.Y * sizeY);
            }).ToList();
            if (arc.Count > 0)
            {
                // The circle's centre c solves [Suu Suv; Suv Svv] c = [Su(uu+vv); Sv(uu+vv)] / 2
                // over the points less their mean.
                var c = Mean(arc);
                double suu = 0, suv = 0, svv = 0, bu = 0, bv = 0;
                foreach (var p in arc)
                {
                    double u = p.X - c.X, v = p.Y - c.Y;
                    suu += u * u; suv += u * v; svv += v * v;
                    bu += u * (u * u + v * v); bv += v * (u * u + v * v);
                }
                double d = 2 * (suu * svv - suv * suv);
                var centre = calFovRecipe.FovCenter;
                result.ThetaOrigin = new StaticPoint(centre.X + c.X + (svv * bu - suv * bv) / d, centre.Y + c.Y + (suu * bv - suv * bu) / d);
            }
            return result;
        }

        static DoublePoint Mean(List<DoublePoint> points) =>
            new DoublePoint(points.Select(p => p.X).DefaultIfEmpty().Average(), points.Select(p => p.Y).DefaultIfEmpty().Average());

        protected override void OnStopped(Action<SequenceActionResult> onCompleted)
        {
            onCompleted?.Invoke(new SequenceActionResult(null));
        }
    }
}
