// Stand-in for the program's calibration recipes (VisionCommon): the subsystem's setup recipe with
// its calibration setup (the axes to calibrate, the step counts and units of the move plan), a
// FOV's calibration values (pixel size, rotation error, calibration pattern), their query, and the
// keys of the calibration sequence and its log event.
using System.ComponentModel;

namespace VisionCommon
{
    public partial class SubSysRecipe
    {
        public SubSysSetupRecipe SubSysSetupRecipe { get; set; } = new SubSysSetupRecipe();
    }

    /// <summary>The setup (calibration and tuning) recipes of a subsystem.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class SubSysSetupRecipe : RecipeBase<SubSysSetupRecipe>
    {
        public CalSetupRecipe CalSetupRecipe { get; set; } = new CalSetupRecipe();
    }

    /// <summary>
    /// Which axes the calibration moves, and its plan: DistanceStep steps of DistanceUnit mm to each
    /// side for X and Y, RotationStep steps of RotationUnit degrees to each side for T.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CalSetupRecipe : RecipeBase<CalSetupRecipe>
    {
        public bool UseX { get; set; } = true;
        public bool UseY { get; set; } = true;
        public bool UseT { get; set; } = true;
        public double DistanceStep { get; set; } = 2;
        public double DistanceUnit { get; set; } = 1;
        public double RotationStep { get; set; } = 2;
        public double RotationUnit { get; set; } = 1;

        public bool isX() => UseX;
        public bool isY() => UseY;
        public bool isT() => UseT;
    }

    public partial class CalFovRecipe
    {
        /// <summary>The camera's X axis against the stage's, as calibrated.</summary>
        public Angle ErrRotationX { get; set; } = new Angle();
        /// <summary>Microns per pixel in X and Y.</summary>
        public DoublePoint PixelSize { get; set; } = new DoublePoint(1, 1);
        public int PatternId { get; set; }
        /// <summary>Whether PatternId names a FOV pattern (else a camera pattern).</summary>
        public bool IsFovPattern { get; set; } = true;
    }

    public static partial class VisionRecipeManager
    {
        public static CalSetupRecipe GetCalSetupRecipe(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo)?.SubSysSetupRecipe.CalSetupRecipe;
    }

    public static partial class VisionKeys
    {
        public const string CalSeqKey = "CalSequence";
    }

    public static partial class VisionEventId
    {
        /// <summary>The calibration sequence reached a plan point; Param is the PlanItem.</summary>
        public const string CALIBRATION_SUB_SEQ_LOG_UPDATE = "CALIBRATION_SUB_SEQ_LOG_UPDATE";
    }
}
