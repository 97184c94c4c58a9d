// Stand-in for the program's recipe queries (VisionCommon.VisionRecipeManager): each answers from
// the current VisionDef.
using System.Collections.Generic;
using System.Linq;

namespace VisionCommon
{
    public static partial class VisionRecipeManager
    {
        public static string RecipeName { get; set; }
        public static VisionDef VisionDef { get; set; } = new VisionDef();

        public static List<UnitInfo> GetUnitInfos() => VisionDef.UnitRecipes.Select(u => new UnitInfo(u.UnitId, u.UnitName)).ToList();

        public static List<SubSysInfo> GetSubSysInfos(eUnitId unitId)
        {
            var unit = VisionDef.UnitRecipes.FirstOrDefault(u => u.UnitId == unitId);
            return unit == null
                ? new List<SubSysInfo>()
                : unit.SubSysRecipes.Select(s => new SubSysInfo(unit.UnitId, s.SubSysId, unit.UnitName, s.SubSysName)).ToList();
        }

        public static List<SubSysInfo> GetSubSysInfos(UnitInfo unitInfo) => GetSubSysInfos(unitInfo.UnitId);

        public static SubSysInfo GetSubSysInfo(SubSysInfo subSysInfo) => GetSubSysInfos(subSysInfo.UnitId).FirstOrDefault(s => s.SubSysId == subSysInfo.SubSysId);

        public static SubSysRecipe GetSubSysRecipe(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo.UnitId, subSysInfo.SubSysId);

        public static SubSysRecipe GetSubSysRecipe(eUnitId unitId, eSubSysId subSysId) =>
            VisionDef.UnitRecipes.FirstOrDefault(u => u.UnitId == unitId)?.SubSysRecipes.FirstOrDefault(s => s.SubSysId == subSysId);

        public static eSubSysType GetSubSysType(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo).SubSysType;

        public static List<FovInfo> GetFovInfos(SubSysInfo subSysInfo)
        {
            var subSys = GetSubSysInfo(subSysInfo);
            var recipe = GetSubSysRecipe(subSysInfo);
            return recipe == null
                ? new List<FovInfo>()
                : recipe.FovRecipes.Select(f => new FovInfo(subSys, f.FovId, f.FovName)).ToList();
        }

        /// <summary>Every FOV of every subsystem of every unit.</summary>
        public static List<FovInfo> GetFovInfos() =>
            GetUnitInfos().SelectMany(u => GetSubSysInfos(u.UnitId)).SelectMany(GetFovInfos).ToList();

        public static List<FovInfo> GetFovInfos(eCamId camId) => GetFovInfos().Where(f => GetFovRecipe(f).CamRecipe.CamId == camId).ToList();

        public static FovInfo GetFovInfo(SubSysInfo subSysInfo, eFovId fovId) => GetFovInfos(subSysInfo).FirstOrDefault(f => f.FovId == fovId);

        public static FovInfo GetFovInfo(eUnitId unitId, eSubSysId subSysId, eFovId fovId) =>
            GetSubSysInfos(unitId).Where(s => s.SubSysId == subSysId).Select(s => GetFovInfo(s, fovId)).FirstOrDefault();

        public static FovInfo GetFovInfo(FovInfo fovInfo) => GetFovInfo(fovInfo.UnitId, fovInfo.SubSysId, fovInfo.FovId);

        public static FovInfo GetLastFovInfo(SubSysInfo subSysInfo) => GetFovInfos(subSysInfo).LastOrDefault();

        public static int GetFovCnt(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo)?.FovRecipes.Count ?? 0;

        public static FovRecipe GetFovRecipe(FovInfo fovInfo) => GetFovRecipe(fovInfo.UnitId, fovInfo.SubSysId, fovInfo.FovId);

        public static FovRecipe GetFovRecipe(eUnitId unitId, eSubSysId subSysId, eFovId fovId) =>
            GetSubSysRecipe(unitId, subSysId)?.FovRecipes.FirstOrDefault(f => f.FovId == fovId);

        public static List<FovRecipe> GetFovRecipes(List<FovInfo> fovInfos) => fovInfos.Select(GetFovRecipe).Where(f => f != null).ToList();

        public static CamRecipe GetCamRecipe(FovInfo fovInfo) => GetFovRecipe(fovInfo)?.CamRecipe;

        /// <summary>The cameras the FOVs use, each once, in id order.</summary>
        public static List<eCamId> GetCamIds(List<FovRecipe> fovRecipes) => fovRecipes.Select(f => f.CamRecipe.CamId).Distinct().OrderBy(c => c).ToList();

        public static List<AlignInfo> GetAlignInfos(eUnitId unitId, eSubSysId subSysId)
        {
            var subSys = GetSubSysInfos(unitId).FirstOrDefault(s => s.SubSysId == subSysId);
            var recipe = GetSubSysRecipe(unitId, subSysId);
            return recipe == null
                ? new List<AlignInfo>()
                : recipe.AlignRecipes.Select(a => new AlignInfo(subSys, a.AlignId, a.AlignName)).ToList();
        }

        public static AlignInfo GetAlignInfo(eUnitId unitId, eSubSysId subSysId, eAlignId alignId) =>
            GetAlignInfos(unitId, subSysId).FirstOrDefault(a => a.AlignId == alignId);

        /// <summary>Null for a null align info, as for one the subsystem lacks.</summary>
        public static AlignRecipe GetAlignRecipe(AlignInfo alignInfo) =>
            alignInfo == null ? null : GetSubSysRecipe(alignInfo)?.AlignRecipes.FirstOrDefault(a => a.AlignId == alignInfo.AlignId);

        public static CalRecipe GetCalRecipe(SubSysInfo subSysInfo) => GetSubSysRecipe(subSysInfo)?.CalRecipe;
    }
}
