// Stand-in for the program's setup recipes (VisionCommon): the FOV's autofocus and vision-repeat
// recipes, the subsystem's center-tuning recipe, the keys of their sequences, the events those
// sequences publish, and the recipe queries for them.
using System.ComponentModel;

namespace VisionCommon
{
    public partial class FovRecipe
    {
        public FovSetupRecipe FovSetupRecipe { get; set; } = new FovSetupRecipe();
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class FovSetupRecipe : RecipeBase<FovSetupRecipe>
    {
        public AutoFocusRecipe AutoFocusRecipe { get; set; } = new AutoFocusRecipe();
        public VisionRepeatRecipe VisionRepeatRecipe { get; set; } = new VisionRepeatRecipe();
    }

    public partial class SubSysSetupRecipe
    {
        public CenterTuningRecipe CenterTuningRecipe { get; set; } = new CenterTuningRecipe();
    }

    /// <summary>
    /// Where to look for focus (Z from StartPos to EndPos, µm), the rough and fine pitches, the
    /// sharpness ROI, and the best step, sharpness and Z of the last run that was saved.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AutoFocusRecipe : RecipeBase<AutoFocusRecipe>
    {
        public double StartPos { get; set; } = -500;
        public double EndPos { get; set; } = 500;
        public double RoughPitch { get; set; } = 100;
        public double FinePitch { get; set; } = 10;
        public ImageRoi SharpnessRoi { get; set; } = new ImageRoi();
        public int BestStep { get; set; }
        public double BestSharpness { get; set; }
        public double BestPos { get; set; }
    }

    /// <summary>How many tuning moves a center-tuning run makes at most.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CenterTuningRecipe : RecipeBase<CenterTuningRecipe>
    {
        public int MaxCnt { get; set; } = 10;
    }

    /// <summary>How often the pattern is found, and which pattern (FOV or camera pattern, by number).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class VisionRepeatRecipe : RecipeBase<VisionRepeatRecipe>
    {
        public int RepeatCount { get; set; } = 10;
        public int PatternId { get; set; }
        public bool IsFovPattern { get; set; } = true;
    }

    public static partial class VisionKeys
    {
        public const string AutoFocusSeqKey = "AutoFocusSeq";
        public const string CenterTuningSeqKey = "CenterTuningSeq";
        public const string VisionRepeatSeqKey = "VisionRepeatSeq";
        public const string VisionRepeatDynamicSeqKey = "VisionRepeatDynamicSeq";
    }

    public static partial class VisionEventId
    {
        public const string CLEAR_AUTO_FOCUS_LOG = "VISION_CLEAR_AUTO_FOCUS_LOG";
        public const string UPDATE_AUTO_FOCUS_LOG = "VISION_UPDATE_AUTO_FOCUS_LOG";
        public const string UPDATE_AUTO_FOCUS_BEST_POS = "VISION_UPDATE_AUTO_FOCUS_BEST_POS";
        public const string CENTERTUNING_COMPLETE = "VISION_CENTERTUNING_COMPLETE";
        public const string UPDATE_VISION_REPEAT_LOG = "VISION_UPDATE_VISION_REPEAT_LOG";
        public const string VISION_REPEAT_SAVE_PARAMS = "VISION_VISION_REPEAT_SAVE_PARAMS";
    }

    public static partial class VisionRecipeManager
    {
        public static AutoFocusRecipe GetAutoFocusRecipe(FovInfo fovInfo) => GetFovRecipe(fovInfo)?.FovSetupRecipe.AutoFocusRecipe;

        public static VisionRepeatRecipe GetVisionRepeatRecipe(FovInfo fovInfo) => GetFovRecipe(fovInfo)?.FovSetupRecipe.VisionRepeatRecipe;

        public static CenterTuningRecipe GetCenterTuningRecipe(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo)?.SubSysSetupRecipe.CenterTuningRecipe;
    }
}
