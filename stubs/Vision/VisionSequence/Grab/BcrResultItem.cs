// Stand-in for the program's BCR result log rows (VisionSequence.Grab): a row per barcode-mark
// find, made from its pattern result with a time stamp.
using System;
using System.Linq;
using VisionCommon;

namespace VisionSequence.Grab
{
    public class BcrResultItem
    {
        public DateTime Time { get; set; }
        public string SubSysName { get; set; }
        public eFovId FovId { get; set; }
        public int PatternId { get; set; }
        public eFoundStatus Status { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public static class BcrResultItemManager
    {
        public static BcrResultItem GetBcrResultItem(SubSysInfo subSysInfo, PatternResult patternResult)
        {
            var position = patternResult.Results?.FirstOrDefault()?.Position;
            return new BcrResultItem
            {
                Time = patternResult.Time,
                SubSysName = subSysInfo.SubSysName,
                FovId = patternResult.FovId,
                PatternId = patternResult.PatternIndex?.PatternId ?? -1,
                Status = patternResult.Status,
                X = position?.X ?? 0,
                Y = position?.Y ?? 0
            };
        }
    }
}
