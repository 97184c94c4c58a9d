// Stand-in for the program's inspection results (VisionInspector): the distance between two FOV
// marks and the attach inspection of a FOV, each with its log row and the manager that makes it.
using System.Globalization;
using VisionCommon;

namespace VisionInspector
{
    public class PatternDistanceResult
    {
        public eFovId StartFov { get; set; }
        public eFovId EndFov { get; set; }
        /// <summary>The measured distance between the two marks (mm).</summary>
        public double Distance { get; set; }
        /// <summary>How far Distance is from the marks' reference distance (mm).</summary>
        public double ErrRange { get; set; }
        public InspStatus InspStatus { get; set; }
    }

    public class PatternDistanceResultItem
    {
        public string Time { get; set; }
        public eFovId StartFov { get; set; }
        public eFovId EndFov { get; set; }
        public double Distance { get; set; }
        public double ErrRange { get; set; }
        public InspStatus InspStatus { get; set; }

        public override string ToString() =>
            string.Join(", ", Time, StartFov, EndFov, Distance.ToString("0.0000", CultureInfo.InvariantCulture),
                ErrRange.ToString("0.0000", CultureInfo.InvariantCulture), InspStatus);
    }

    public class PatternDistanceResultItemManager : ItemManagerBase
    {
        public static PatternDistanceResultItem GetPatternDistanceResultItem(SubSysInfo subSysInfo, PatternDistanceResult result) => new PatternDistanceResultItem
        {
            Time = GetTimeStamp(subSysInfo, result),
            StartFov = result.StartFov,
            EndFov = result.EndFov,
            Distance = result.Distance,
            ErrRange = result.ErrRange,
            InspStatus = result.InspStatus
        };
    }

    public class AttachInspResult
    {
        public eFovId FovId { get; set; }
        public eDisplayType DisplayType { get; set; }
        public double MeasureW { get; set; }
        public double SpecW { get; set; }
        public double ErrW { get; set; }
        public double MeasureH { get; set; }
        public double SpecH { get; set; }
        public double ErrH { get; set; }
        public InspStatus InspStatus { get; set; }
    }

    public class AttachInspResultItem
    {
        public string Time { get; set; }
        public eFovId FovId { get; set; }
        public double MeasureW { get; set; }
        public double SpecW { get; set; }
        public double ErrW { get; set; }
        public double MeasureH { get; set; }
        public double SpecH { get; set; }
        public double ErrH { get; set; }
        public InspStatus InspStatus { get; set; }

        public override string ToString() =>
            string.Join(", ", Time, FovId, F(MeasureW), F(SpecW), F(ErrW), F(MeasureH), F(SpecH), F(ErrH), InspStatus);

        static string F(double value) => value.ToString("0.0000", CultureInfo.InvariantCulture);
    }

    public class AttachInspResultItemManager : ItemManagerBase
    {
        public static AttachInspResultItem GetAttachInspResultItem(SubSysInfo subSysInfo, AttachInspResult result) => new AttachInspResultItem
        {
            Time = GetTimeStamp(subSysInfo, result),
            FovId = result.FovId,
            MeasureW = result.MeasureW,
            SpecW = result.SpecW,
            ErrW = result.ErrW,
            MeasureH = result.MeasureH,
            SpecH = result.SpecH,
            ErrH = result.ErrH,
            InspStatus = result.InspStatus
        };
    }
}
