using System.Linq;
using VisionCommon;
using VisionUI.RecipeMenu;
using Xunit;

namespace VisionUI.Tests
{
    public class RecipeMenuTests
    {
        static VisionDef OneUnit()
        {
            var def = new VisionDef();
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "unit_1" };
            unit.SubSysRecipes.Add(new SubSysRecipe { SubSysId = eSubSysId.subsys_1, SubSysName = "subsys_1" });
            unit.SubSysRecipes[0].FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_1, FovName = "fov_1" });
            def.UnitRecipes.Add(unit);
            return def;
        }

        [Fact]
        public void OnChanged_loads_the_saved_recipe_and_selects_unit_and_subsystem_zero()
        {
            using var env = new TestEnvironment(OneUnit());
            var vm = new UCVisionRecipeMenuModel(env.Env);

            vm.OnChanged("Test");

            Assert.Equal("unit_1", vm.SelectedUnitItem.UnitName);
            Assert.Equal("subsys_1", vm.SelectedSubsysItem.SubSysName);
            Assert.Equal(eFovId.fov_1, vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[0].FovRecipes.Single().FovId);
        }
    }
}
