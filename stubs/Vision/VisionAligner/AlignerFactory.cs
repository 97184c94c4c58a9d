// Stand-in for the program's aligner factory and align log rows (VisionAligner): Update rebuilds
// a subsystem's aligners from the saved recipe; AlignResultItem is one row of the align log.
using System.Globalization;
using System.Linq;
using VisionCommon;

namespace VisionAligner
{
    public static class AlignerFactory
    {
        /// <summary>Drops the subsystem's aligners and makes one for each of its align recipes.</summary>
        public static void Update(SubSysInfo subSysInfo)
        {
            AlignAgentManager.Remove(subSysInfo);
            foreach (AlignInfo alignInfo in VisionRecipeManager.GetAlignInfos(subSysInfo.UnitId, subSysInfo.SubSysId))
            {
                AlignAgentManager.GetAlignAgent(alignInfo);
            }
        }
    }

    public static partial class AlignAgentManager
    {
        internal static void Remove(SubSysInfo subSysInfo)
        {
            lock (_Aligners)
            {
                foreach (string key in _Aligners.Keys.Where(k => k.StartsWith(subSysInfo.GetKey() + "_")).ToList())
                {
                    _Aligners.Remove(key);
                }
            }
        }
    }

    public class AlignResultItem
    {
        public string Time { get; set; }
        public string AlignName { get; set; }
        public int AlignCnt { get; set; }
        public AlignStatus Status { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double DeltaT { get; set; }

        public override string ToString() =>
            string.Join(", ", Time, AlignName, AlignCnt, Status, DeltaX.ToString("0.0000", CultureInfo.InvariantCulture),
                DeltaY.ToString("0.0000", CultureInfo.InvariantCulture), DeltaT.ToString("0.0000", CultureInfo.InvariantCulture));
    }

    public class AlignResultItemManager : ItemManagerBase
    {
        public static AlignResultItem GetAlignResultItem(SubSysInfo subSysInfo, AlignResult alignResult) => new AlignResultItem
        {
            Time = GetTimeStamp(subSysInfo, alignResult),
            AlignName = alignResult.AlignName,
            AlignCnt = alignResult.AlignCnt,
            Status = alignResult.Status,
            DeltaX = alignResult.Delta.X,
            DeltaY = alignResult.Delta.Y,
            DeltaT = alignResult.Delta.T.Degree
        };
    }
}
