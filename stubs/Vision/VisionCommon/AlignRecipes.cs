// Stand-in for the program's align parts of VisionCommon: the align recipe's process parameters,
// the FOV's reference point, the calibration's theta origin, and the align result with its delta.
using System.ComponentModel;

namespace VisionCommon
{
    /// <summary>The one mode the stand-in aligner computes: a least-squares rigid fit.</summary>
    public enum eAlignMode { Normal }

    public partial class ProcParams
    {
        public eAlignMode AlignMode { get; set; }
    }

    public partial class FovRecipe
    {
        public RefPointRecipe RefPointRecipe { get; set; } = new RefPointRecipe();
    }

    /// <summary>Where the FOV's mark lies in the static frame when the material sits right.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class RefPointRecipe : RecipeBase<RefPointRecipe>
    {
        public StaticPoint RefPoint { get; set; } = new StaticPoint();
    }

    public partial class CalRecipe
    {
        /// <summary>The centre of the T axis in the static frame.</summary>
        public StaticPoint ThetaOrigin { get; set; } = new StaticPoint();
    }

    /// <summary>
    /// A rigid move: rotate by T about the theta origin, then shift by (X, Y).
    /// </summary>
    public partial class AlignDelta
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Angle T { get; set; } = new Angle();
    }

    public partial class AlignResult
    {
        public AlignDelta Delta { get; set; } = new AlignDelta();
    }

    public static partial class VisionRecipeManager
    {
        public static StaticPoint GetThetaOrigin(SubSysInfo subSysInfo) => (StaticPoint)GetCalRecipe(subSysInfo).ThetaOrigin.Clone();

        public static StaticPoint GetRefPoint(SubSysInfo subSysInfo, eFovId fovId) =>
            (StaticPoint)GetFovRecipe(subSysInfo.UnitId, subSysInfo.SubSysId, fovId).RefPointRecipe.RefPoint.Clone();
    }
}
