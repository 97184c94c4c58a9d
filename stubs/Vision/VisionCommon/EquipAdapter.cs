// Stand-in for the program's equipment adapter (VisionCommon.EquipAdapter): the align stage of
// each subsystem, which records the relative moves it is given.
using System.Collections.Generic;
using Aurora.Api.Devices;

namespace VisionCommon
{
    public class EquipAdapter
    {
        public static EquipAdapter Instance { get; } = new EquipAdapter();

        public AlignMotionManager AlignMotionManager { get; } = new AlignMotionManager();
    }

    public class AlignMotionManager
    {
        readonly Dictionary<string, Position> _Positions = new Dictionary<string, Position>();

        /// <summary>Moves the subsystem's stage by delta (motor axes, mm and °).</summary>
        public void RelMove(SubSysInfo subSysInfo, Position delta)
        {
            lock (_Positions)
            {
                Position pos = GetPosition(subSysInfo);
                _Positions[subSysInfo.GetKey()] = new Position(pos.X + delta.X, pos.Y + delta.Y, pos.T + delta.T);
            }
        }

        /// <summary>The sum of the moves recorded so far.</summary>
        public Position GetPosition(SubSysInfo subSysInfo)
        {
            lock (_Positions)
            {
                return _Positions.TryGetValue(subSysInfo.GetKey(), out Position pos) ? new Position(pos.X, pos.Y, pos.T) : new Position();
            }
        }
    }
}
