// Stand-in for the program's calibration plan and its items (VisionSequence.Setup): the move plan
// built from the step counts and units, the plan item, the sequence's parameters and results, and
// the log row of a plan point with its item manager.
using System;
using System.Collections.Generic;
using System.Linq;
using VisionCommon;

namespace VisionSequence.Setup
{
    public class CalPlan
    {
        readonly int _DistanceStep;
        readonly double _DistanceUnit;
        readonly int _RotationStep;
        readonly double _RotationUnit;

        public CalPlan(int distanceStep, double distanceUnit, int rotationStep, double rotationUnit)
        {
            _DistanceStep = distanceStep;
            _DistanceUnit = distanceUnit;
            _RotationStep = rotationStep;
            _RotationUnit = rotationUnit;
        }

        /// <summary>
        /// The moves, in order: move count → axes ("XY", "X" or "Y", then "T") → count (the Y step,
        /// or the T step) → index (the X step) → "x", "y" (mm) and "t" (degrees) from the start
        /// position. X and Y visit the grid of their steps row by row; T turns at the start
        /// position. Steps run from -n to n (the program asks for both sides).
        /// </summary>
        public object MakeCalPlan(bool bothSides, bool isX, bool isY, bool isT)
        {
            var plan = new Dictionary<string, object>();
            if (isX || isY)
            {
                string axes = (isX ? "X" : "") + (isY ? "Y" : "");
                foreach (int y in Steps(isY ? _DistanceStep : 0))
                {
                    foreach (int x in Steps(isX ? _DistanceStep : 0))
                    {
                        AddMove(plan, axes, y, x, x * _DistanceUnit, y * _DistanceUnit, 0);
                    }
                }
            }
            if (isT)
            {
                foreach (int t in Steps(_RotationStep))
                {
                    AddMove(plan, "T", t, 0, 0, 0, t * _RotationUnit);
                }
            }
            return plan;
        }

        static IEnumerable<int> Steps(int count) => Enumerable.Range(-count, 2 * count + 1);

        static void AddMove(Dictionary<string, object> plan, string axes, int count, int index, double x, double y, double t)
        {
            var position = new Dictionary<string, object> { ["x"] = Math.Round(x, 6), ["y"] = Math.Round(y, 6), ["t"] = Math.Round(t, 6) };
            var indexes = new Dictionary<string, object> { [index.ToString()] = position };
            var counts = new Dictionary<string, object> { [count.ToString()] = indexes };
            plan[(plan.Count + 1).ToString()] = new Dictionary<string, object> { [axes] = counts };
        }
    }

    /// <summary>One plan point: X and Y in mm (the log shows them in its unit), T in degrees.</summary>
    public class PlanItem
    {
        public PlanItem(string moveCount, string xy, string count, string index, string x, string y, string t)
        {
            MoveCount = moveCount;
            XY = xy;
            Count = count;
            Index = index;
            X = x;
            Y = y;
            T = t;
        }

        public string MoveCount { get; set; }
        public string XY { get; set; }
        public string Count { get; set; }
        public string Index { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
        public string T { get; set; }

        public PlanItem Clone() => (PlanItem)MemberwiseClone();
    }

    public class CalSeqParams
    {
        public SubSysInfo SubSysInfo { get; set; }
        public eDisplayType DisplayType { get; set; }
        public List<PlanItem> PlanItems { get; set; } = new List<PlanItem>();
        public CalSetupRecipe CalSetupRecipe { get; set; }
    }

    /// <summary>What a calibration measured for one camera.</summary>
    public class CalCalculateResult
    {
        public Angle ErrorRot { get; set; } = new Angle();
        public double PixelSizeX { get; set; }
        public double PixelSizeY { get; set; }
        public StaticPoint ThetaOrigin { get; set; } = new StaticPoint();
    }

    /// <summary>The results of a run, one per camera of the subsystem in camera id order.</summary>
    public class CalCalculateResultParams
    {
        public List<CalCalculateResult> Results { get; set; } = new List<CalCalculateResult>();
    }

    /// <summary>A plan point as a row of the calibration log.</summary>
    public class CalResultItem
    {
        public string Time { get; set; }
        public string MoveCount { get; set; }
        public string XY { get; set; }
        public string Count { get; set; }
        public string Index { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
        public string T { get; set; }
    }

    public class CalItemManager : ItemManagerBase
    {
        public static CalResultItem GetCalItem(SubSysInfo subSysInfo, PlanItem item) => new CalResultItem
        {
            Time = GetTimeStamp(subSysInfo, item),
            MoveCount = item.MoveCount,
            XY = item.XY,
            Count = item.Count,
            Index = item.Index,
            X = item.X,
            Y = item.Y,
            T = item.T
        };

        public static PlanItem CalItemToPlanItem(CalResultItem item) =>
            new PlanItem(item.MoveCount, item.XY, item.Count, item.Index, item.X, item.Y, item.T);
    }
}
