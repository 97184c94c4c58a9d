// Stand-in for the program's process parameters of an align recipe (VisionCommon).
using System.ComponentModel;

namespace VisionCommon
{
    public enum eProcFovType { PN_ONLY_PATTERN, PN_AN_PATTERN, FovsWithENF, Ipvpp, Particle }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class ProcParams : RecipeBase<ProcParams>
    {
        public eProcFovType ProcFovType { get; set; }
    }

    public partial class AlignRecipe
    {
        public ProcParams ProcParams { get; set; } = new ProcParams();
    }
}
