// Stand-in for the program's motion director (VisionDirector): turns a delta in the static frame
// into a stage move along the motor axes that the subsystem's align director recipe gives, and
// the stage's moves back into the static frame.
using Aurora.Api.Devices;
using VisionCommon;

namespace VisionDirector
{
    public class MotionDirector
    {
        readonly CoordSystem _CoordSystem;

        public MotionDirector(CoordSystem coordSystem)
        {
            _CoordSystem = coordSystem;
        }

        /// <summary>
        /// The correcting move along the motor axes: the delta turned into the motor frame, times
        /// the base direction (Negative: move against the measured offset), T times the T direction.
        /// </summary>
        public Position ApplyDirection(Position delta)
        {
            // The motor axes seen in the static frame; their dot products give the motor coordinates.
            DoublePoint axisX = _CoordSystem.Convert(new StaticPoint(1, 0));
            DoublePoint axisY = _CoordSystem.Convert(new StaticPoint(0, 1));
            int sign = (int)_CoordSystem.BaseDirection;
            return new Position(
                sign * (axisX.X * delta.X + axisX.Y * delta.Y),
                sign * (axisY.X * delta.X + axisY.Y * delta.Y),
                sign * (int)_CoordSystem.DirectionT * delta.T);
        }

        /// <summary>Where the motor moves put the stage, in the static frame.</summary>
        public Position ToStaticFrame(Position motor)
        {
            DoublePoint p = _CoordSystem.Convert(new StaticPoint(motor.X, motor.Y));
            return new Position(p.X, p.Y, (int)_CoordSystem.DirectionT * motor.T);
        }
    }

    public class AlignDirectorManager
    {
        public static AlignDirectorManager Instance { get; } = new AlignDirectorManager();

        /// <summary>The director of the subsystem's align director recipe.</summary>
        public MotionDirector GetDirector(SubSysInfo subSysInfo) =>
            new MotionDirector(VisionRecipeManager.GetSubSysRecipe(subSysInfo).AlignDirectorRecipe.CoordSystem);
    }
}
