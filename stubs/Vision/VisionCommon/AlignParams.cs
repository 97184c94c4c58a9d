// Stand-in for the program's align recipe sections and align results (VisionCommon): retry, offset,
// limit, target distance and inspection parameters of an align recipe; the result's status, name
// and count; the delta as a stage position and as text; the keys, events and texts of the align
// screens.
using System.Collections.Generic;
using System.ComponentModel;
using Aurora.Api.Devices;

namespace VisionCommon
{
    /// <summary>How often an align run measures and corrects, and when it counts as in position (mm, °).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AlignRetry : RecipeBase<AlignRetry>
    {
        public int RetryCount { get; set; } = 3;
        public double InPosXY { get; set; } = 0.002;
        public double InPosT { get; set; } = 0.002;
    }

    /// <summary>Added to every measured delta (mm, °).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AlignOffset : RecipeBase<AlignOffset>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double T { get; set; }
    }

    /// <summary>The largest delta an align run accepts (mm, °); beyond it the result is an Error.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AlignLimit : RecipeBase<AlignLimit>
    {
        public double X { get; set; } = 1.0;
        public double Y { get; set; } = 1.0;
        public double T { get; set; } = 1.0;
    }

    /// <summary>How far the measured distance between two FOV marks may differ from their reference distance (mm).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AlignTgtDist : RecipeBase<AlignTgtDist>
    {
        public double ErrRange { get; set; } = 0.05;
    }

    /// <summary>Whether an align run also inspects the distances between the FOV marks.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class InspParams : RecipeBase<InspParams>
    {
        public bool UseInspection { get; set; } = true;
    }

    public partial class AlignRecipe
    {
        public AlignRetry AlignRetry { get; set; } = new AlignRetry();
        public AlignOffset AlignOffset { get; set; } = new AlignOffset();
        public AlignLimit AlignLimit { get; set; } = new AlignLimit();
        public AlignTgtDist AlignTgtDist { get; set; } = new AlignTgtDist();
        public InspParams InspParams { get; set; } = new InspParams();
    }

    public partial class AlignDelta
    {
        public Position ToPosition() => new Position(X, Y, T.Degree);

        public override string ToString() => $"dX: {X:0.000} mm, dY: {Y:0.000} mm, dT: {T.Degree:0.000}°";

        public string ToStringUm() => $"dX: {MathUtil.ConvertUnitMilliToMicro(X):0.0} µm, dY: {MathUtil.ConvertUnitMilliToMicro(Y):0.0} µm, dT: {T.Degree:0.000}°";
    }

    public partial class AlignResult
    {
        public string AlignName { get; set; }
        /// <summary>Which measurement of the run this is, from 1 (or the position index).</summary>
        public int AlignCnt { get; set; }
        public AlignStatus Status { get; set; }
        public eDisplayType DisplayType { get; set; }
    }

    /// <summary>The results of a run over several positions, each with the first FOV's measurement.</summary>
    public class AlignResultsParam
    {
        public Dictionary<int, AlignResult> AlignResults { get; set; } = new Dictionary<int, AlignResult>();
        public Dictionary<int, BaseResult> MeasureResults { get; set; } = new Dictionary<int, BaseResult>();
    }

    public static partial class VisionKeys
    {
        /// <summary>The align sequence of a process FOV type ({0}).</summary>
        public const string AlignProcSeqKey = "AlignProcSeq_{0}";
        public const string AlignProcSeqKey_PN_AN = "AlignProcSeq_PN_AN";
        /// <summary>The attach inspection sequence of an attach FOV type ({0}).</summary>
        public const string AttachInspSeqKey = "AttachInspSeq_{0}";
    }

    public static partial class VisionEventId
    {
        public const string UPDATE_ALIGN_RESULT = "VISION_UPDATE_ALIGN_RESULT";
        public const string UPDATE_ALIGN_RESULTS = "VISION_UPDATE_ALIGN_RESULTS";
        public const string UPDATE_PATTERN_RESULT = "VISION_UPDATE_PATTERN_RESULT";
        public const string UPDATE_PATTERN_RESULTS = "VISION_UPDATE_PATTERN_RESULTS";
        public const string UPDATE_PATTERN_DISTANCE_RESULTS = "VISION_UPDATE_PATTERN_DISTANCE_RESULTS";
        public const string UPDATE_ATTACH_INSP_RESULT = "VISION_UPDATE_ATTACH_INSP_RESULT";
    }
}

namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public const string MSG_E_AlignResultIsNull = "The align run gave no result.";
        public const string MSG_Q_ConfirmMoveByAlignData = "Move the stage by the align result?\n{0}";
    }
}
