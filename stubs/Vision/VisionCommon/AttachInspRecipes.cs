// Stand-in for the program's attach inspection recipe (VisionCommon): per FOV the specified width
// and height of the attached part and the error range each may have.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VisionCommon
{
    public enum eAttachInspFovType { C2_F4_MV }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AttachInspParam : RecipeBase<AttachInspParam>
    {
        public eFovId FovId { get; set; }
        public double SpecW { get; set; }
        public double ErrRangeW { get; set; }
        public double SpecH { get; set; }
        public double ErrRangeH { get; set; }
        public override string ToString() => FovId.ToString();
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class AttachInspRecipe : RecipeBase<AttachInspRecipe>
    {
        public eAttachInspFovType AttachInspFovType { get; set; }
        public ObservableCollection<AttachInspParam> AttachInspParams { get; set; } = new ObservableCollection<AttachInspParam>();
    }

    public partial class InspRecipe
    {
        public AttachInspRecipe AttachInspRecipe { get; set; } = new AttachInspRecipe();
    }

    public static partial class VisionRecipeManager
    {
        public static AttachInspRecipe GetAttachInspRecipe(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo)?.InspRecipe.AttachInspRecipe;
    }
}
