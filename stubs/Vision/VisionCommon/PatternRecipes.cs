// Stand-in for the program's pattern and display recipes (VisionCommon): a FOV's process-pattern
// choices (PatternRecipe) and the cells of the main camera displays it appears in (MainUiRecipes).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace VisionCommon
{
    public enum eProcPatternId { Main, Ref }

    /// <summary>Which pattern a process (an align or inspection, by ProcId) uses on a FOV.</summary>
    public partial class ProcPatternInfo : RecipeBase<ProcPatternInfo>
    {
        public string ProcId { get; set; }
        public eProcPatternId ProcPatternId { get; set; }
        public string PatternName { get; set; }
        public int PatternId { get; set; }
        public bool IsFovPattern { get; set; } = true;
        public override string ToString() => $"{ProcId} {ProcPatternId} {PatternName}";
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class PatternRecipe : RecipeBase<PatternRecipe>
    {
        public ObservableCollection<ProcPatternInfo> ProcPatternInfos { get; set; } = new ObservableCollection<ProcPatternInfo>();
    }

    /// <summary>A cell of a main camera display that shows the FOV.</summary>
    public partial class MainUiRecipe : RecipeBase<MainUiRecipe>
    {
        public eDisplayType MainDisplayType { get; set; } = eDisplayType.Edge;
        public eFovUiPos FovUiPos { get; set; }
        public override string ToString() => $"{MainDisplayType} {FovUiPos}";
    }

    public partial class FovRecipe
    {
        public PatternRecipe PatternRecipe { get; set; } = new PatternRecipe();
        public ObservableCollection<MainUiRecipe> MainUiRecipes { get; set; } = new ObservableCollection<MainUiRecipe>();

        /// <summary>The grid cell of a UI position: two rows of four, Pos_1 at the top left.</summary>
        public static (int row, int col) GetFovUiPosRowCol(eFovUiPos fovUiPos) => ((int)fovUiPos / 4, (int)fovUiPos % 4);
    }

    public static partial class VisionRecipeManager
    {
        public static PatternRecipe GetPatternRecipe(SubSysInfo subSysInfo, eFovId fovId) =>
            GetSubSysRecipe(subSysInfo)?.FovRecipes.FirstOrDefault(f => f.FovId == fovId)?.PatternRecipe;
    }
}
