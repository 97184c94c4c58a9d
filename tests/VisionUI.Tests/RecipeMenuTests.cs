/*
 * Tests the recipe menu view models. The shared _vm starts on an empty VisionDef, and each test
 * builds units, subsystems and recipes through its commands, then checks the ids, names, limits
 * and computed coordinate systems. Other tests reload a saved recipe, save and reopen from disk,
 * and write a camera layout back to the device config. Rejections for exceeded limits are read
 * from MessageUtil.LastErrorToast, the last error the editor raised.
 */
using System;
using System.Linq;
using Aurora.View;
using VisionCommon;
using VisionUI.Layout;
using VisionUI.RecipeMenu;
using Xunit;

namespace VisionUI.Tests
{
    // Selecting a subsystem builds its property page (a WPF control), so under Mono these tests set
    // SelectedVisionDef and the page name directly and pass the items the view would pass.
    public class RecipeMenuTests : IDisposable
    {
        /// <summary>
        /// A new environment per test, so recipes and device configs written by one test do not
        /// reach another.
        /// </summary>
        readonly TestEnvironment _env = new TestEnvironment();
        readonly UCVisionRecipeMenuModel _vm;

        public RecipeMenuTests()
        {
            _vm = new UCVisionRecipeMenuModel(_env.Env) { SelectedVisionDef = new VisionDef() };
        }

        public void Dispose() => _env.Dispose();

        [Fact]
        public void Reloaded_recipe_reads_the_saved_recipe_and_drops_unsaved_edits()
        {
            // Stores a definition with one unit under recipe id 1.
            _env.Env.RecipeManager.SaveRecipeItem(1, VisionKeys.VisionRecipeKey, new VisionDef { UnitRecipes = { new UnitRecipe() } });
            var vm = new UCVisionRecipeMenuRecipe(_env.Env);
            // Loads recipe 1, named Test, into the editor.
            vm.OnChanged((1, "Test"));
            // Deletes the unit in the editor only; nothing is saved.
            vm.CMD_DeleteUnit.Execute(vm.SelectedUnitItem);

            // Reading recipe 1 again brings back its one unit, so the unsaved deletion is dropped.
            vm.Reloaded((1, "Test"));
            Assert.Single(vm.SelectedVisionDef.UnitRecipes);
        }

        [Fact]
        public void AddUnit_takes_the_lowest_free_id_with_subsystem_fov_and_align_zero_and_stops_at_ten()
        {
            // Three adds give unit_1, unit_2 and unit_3.
            for (int i = 0; i < 3; i++) _vm.CMD_AddUnit.Execute(null);
            // Deleting the second unit frees unit_2.
            _vm.CMD_DeleteUnit.Execute(_vm.SelectedVisionDef.UnitRecipes[1]);
            // The new unit takes the lowest free id, unit_2, but is appended at the end of the
            // list.
            _vm.CMD_AddUnit.Execute(null);

            var added = _vm.SelectedVisionDef.UnitRecipes.Last();
            Assert.Equal(eUnitId.unit_2, added.UnitId);
            Assert.Equal("unit_2", added.UnitName);
            var subSys = added.SubSysRecipes.Single();
            Assert.Equal(eSubSysId.subsys_1, subSys.SubSysId);
            Assert.Equal(eSubSysType.FOV, subSys.SubSysType);
            // The new subsystem has exactly one FOV and one align recipe, both with enum value 0.
            Assert.Equal((eFovId)0, subSys.FovRecipes.Single().FovId);
            Assert.Equal((eAlignId)0, subSys.AlignRecipes.Single().AlignId);

            // With 3 units, the seventh of these adds reaches 10 and the eighth is refused with a
            // toast.
            for (int i = 0; i < 8; i++) _vm.CMD_AddUnit.Execute(null);
            Assert.Equal(10, _vm.SelectedVisionDef.UnitRecipes.Count);
            Assert.Equal("Exceed Maximum UnitRecipe Count : 10", MessageUtil.LastErrorToast);
        }

        [Fact]
        public void Subsystems_are_added_up_to_twenty_and_deleted_from_their_unit()
        {
            _vm.CMD_AddUnit.Execute(null);
            var unit = _vm.SelectedVisionDef.UnitRecipes[0];
            // AddUnit already made subsys_1, so nineteen adds reach twenty and the last one is
            // refused.
            for (int i = 0; i < 20; i++) _vm.CMD_AddSubSysRecipe.Execute(unit);
            Assert.Equal(20, unit.SubSysRecipes.Count);

            // Deleting the fifth subsystem frees subsys_5.
            _vm.CMD_DeleteSubSysRecipe.Execute(unit.SubSysRecipes[4]);
            _vm.CMD_AddSubSysRecipe.Execute(unit);
            // The next add fills the freed id, subsys_5, and appends it at the end.
            Assert.Equal(eSubSysId.subsys_5, unit.SubSysRecipes.Last().SubSysId);
        }

        [Fact]
        public void AddRecipe_adds_to_the_list_of_the_selected_page_up_to_its_limit()
        {
            _vm.CMD_AddUnit.Execute(null);
            var subSys = _vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[0];

            // The property page name chooses which list CMD_AddRecipe adds to.
            _vm.SelectedSubsystemPropertyName = "FovRecipes";
            // The subsystem starts with one FOV, so three adds reach the limit of four and the
            // fourth is refused.
            for (int i = 0; i < 4; i++) _vm.CMD_AddRecipe.Execute(subSys);
            Assert.Equal(new[] { 0, 1, 2, 3 }, subSys.FovRecipes.Select(f => (int)f.FovId));
            Assert.Equal("Exceed Maximum FovRecipe Count : 4", MessageUtil.LastErrorToast);

            _vm.SelectedSubsystemPropertyName = "AlignRecipes";
            // The subsystem starts with one align recipe, so the last of these adds is refused at
            // five.
            for (int i = 0; i < 5; i++) _vm.CMD_AddRecipe.Execute(subSys);
            Assert.Equal(5, subSys.AlignRecipes.Count);

            // InspRecipe is not one of the two lists, so the add changes neither count.
            _vm.SelectedSubsystemPropertyName = "InspRecipe";
            _vm.CMD_AddRecipe.Execute(subSys);
            Assert.Equal(4, subSys.FovRecipes.Count);
            Assert.Equal(5, subSys.AlignRecipes.Count);
        }

        [Fact]
        public void Fovs_are_named_fov_1_to_fov_4_in_the_editor_keys_and_saved_recipe_and_keys_make_valid_view_names()
        {
            // Each unit gets a second subsystem, and each subsystem goes from one FOV to four,
            // giving 2 × 2 × 4 = 16 FOVs.
            for (int u = 0; u < 2; u++)
            {
                _vm.CMD_AddUnit.Execute(null);
                var unit = _vm.SelectedVisionDef.UnitRecipes[u];
                _vm.CMD_AddSubSysRecipe.Execute(unit);
                _vm.SelectedSubsystemPropertyName = "FovRecipes";
                foreach (var subSys in unit.SubSysRecipes) for (int i = 0; i < 3; i++) _vm.CMD_AddRecipe.Execute(subSys);
            }
            // Makes the edited definition the current one so that SaveVisionRecipe writes it to
            // the recipe folder.
            VisionRecipeManager.VisionDef = _vm.SelectedVisionDef;
            RecipeFileManager.SaveVisionRecipe();

            var names = new[] { "fov_1", "fov_2", "fov_3", "fov_4" };
            // A second environment on the same folders reads the saved file from disk, not the
            // editor's objects.
            var reopened = new Aurora.AuroraEnvironment(_env.Env.RecipeFolder, _env.Env.LogFolder);
            reopened.RegisterItemType(VisionKeys.VisionRecipeKey, typeof(VisionDef));
            var saved = (VisionDef)reopened.ModelManager.ModelItem("Test", VisionKeys.VisionRecipeKey);
            Assert.Equal(2, saved.UnitRecipes.Count);
            foreach (var subSys in saved.UnitRecipes.SelectMany(u => u.SubSysRecipes))
            {
                Assert.Equal(names, subSys.FovRecipes.Select(f => f.FovName));
                Assert.Equal(names, subSys.FovRecipes.Select(f => f.FovId.ToString()));
            }
            var fovInfos = VisionRecipeManager.GetFovInfos();
            Assert.Equal(16, fovInfos.Count);
            // Every FOV key ends in _fov_1 to _fov_4 and holds only letters, digits and
            // underscores, as a view name needs.
            Assert.All(fovInfos, f => Assert.Matches("^[A-Za-z0-9_]+_fov_[1-4]$", f.GetKey()));
            Assert.All(fovInfos.Select(f => VisionRecipeManager.GetSubSysInfo(f)), s => Assert.Matches("^[A-Za-z0-9_]+$", s.GetKey()));
        }

        [Fact]
        public void Presave_computes_the_coordinate_systems_that_the_motor_direction_and_move_objects_give()
        {
            _vm.CMD_AddUnit.Execute(null);
            _vm.CMD_AddSubSysRecipe.Execute(_vm.SelectedVisionDef.UnitRecipes[0]);
            // The first subsystem moves the stage; the second moves the image on X and has an
            // align motor.
            var (stage, image) = (_vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[0], _vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[1]);
            stage.LayoutRecipe.MotorDirection = CoordSystem.ToCoordSystem(eCoordSysType.cst1, eDirection.Positive, eDirection.Negative);
            image.LayoutRecipe.MotorDirection = CoordSystem.ToCoordSystem(eCoordSysType.cst0, eDirection.Positive, eDirection.Negative);
            image.LayoutRecipe.MoveObjectTypeX = eMoveObject.Image;
            image.LayoutRecipe.IsAlignMotor = true;
            image.LayoutRecipe.AlignMotorDirection = CoordSystem.ToCoordSystem(eCoordSysType.cst2, eDirection.Positive, eDirection.Negative);

            // PreSaved runs this for every subsystem; its static layout step holds a WPF point list.
            foreach (var subSysRecipe in _vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes) _vm.CalculateCoordSystem(subSysRecipe);

            // Stage on both axes: teaching keeps the motor direction, the image system flips X and Y.
            Assert.Equal(eCoordSysType.cst1, CoordSystem.ToCoordSysType(stage.TeachingDirectorRecipe.CoordSystem));
            // The coordinate conversion flips both axes of the stage's cst1, which gives cst3.
            Assert.Equal(eCoordSysType.cst3, CoordSystem.ToCoordSysType(stage.CoordConvRecipe.CoordSystem));
            Assert.Equal(eCoordSysType.cst1, CoordSystem.ToCoordSysType(stage.AlignDirectorRecipe.CoordSystem));
            // Image on X: teaching flips X; Y (stage) flips the image system's Y.
            Assert.Equal(eCoordSysType.cst6, CoordSystem.ToCoordSysType(image.TeachingDirectorRecipe.CoordSystem));
            // Flipping only Y of the image subsystem's system gives cst4.
            Assert.Equal(eCoordSysType.cst4, CoordSystem.ToCoordSysType(image.CoordConvRecipe.CoordSystem));
            // The align system follows the align motor direction, cst2.
            Assert.Equal(eCoordSysType.cst2, CoordSystem.ToCoordSysType(image.AlignDirectorRecipe.CoordSystem));
        }

        [Fact]
        public void Selecting_a_subsystem_after_align_edits_keeps_its_align_T_direction()
        {
            _vm.CMD_AddUnit.Execute(null);
            _vm.CMD_AddSubSysRecipe.Execute(_vm.SelectedVisionDef.UnitRecipes[0]);
            var (first, second) = (_vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[0], _vm.SelectedVisionDef.UnitRecipes[0].SubSysRecipes[1]);
            second.LayoutRecipe.IsAlignMotor = true;
            second.LayoutRecipe.AlignMotorDirection.DirectionT = eDirection.Negative;

            // Selecting ends by rebuilding the property page, which needs WPF; the layout values are read before it.
            Assert.ThrowsAny<Exception>(() => _vm.SelectedSubsysItem = first);
            // Switches the page to align-motor teaching before the second subsystem is selected.
            _vm.UseAlignMotor = true;
            _vm.UsingTeachingMotorSetting = eMotorType.Align;
            // Selecting the second subsystem reads its layout before the page rebuild throws.
            Assert.ThrowsAny<Exception>(() => _vm.SelectedSubsysItem = second);

            // The Negative T direction set on the recipe is still there after the selection.
            Assert.Equal(eDirection.Negative, second.LayoutRecipe.AlignMotorDirection.DirectionT);
        }

        [Fact]
        public void CamLayoutSetting_turns_rotation_and_flip_into_a_coordinate_type_and_saves_them_back()
        {
            var camera = new CameraBase("cam_9");
            // The stored camera setup is rotated 90 with Y flipped.
            _env.Env.DeviceManager.Add(camera, new CamConfig { SetupDirection = new SetupDirection { RotationX = 90, FlipY = eFlipY.Flip } });
            var vm = new CamLayoutSettingViewModel("cam_9");
            // Rotation 90 with a flipped Y reads as cst5.
            Assert.Equal(eCoordSysType.cst5, vm.CamCoordSysType);

            // Choosing cst2 is written back as a rotation of 180 with Y normal.
            vm.CamCoordSysType = eCoordSysType.cst2;
            // The save ends with a message box, which needs WPF; the config is written before it.
            Assert.ThrowsAny<Exception>(() => vm.CMD_Save.Execute(null));
            // A separate DeviceManager on the same folder reads the config file that the save
            // wrote.
            var reloaded = new Aurora.Api.DeviceManager(System.IO.Path.Combine(_env.Env.RecipeFolder, "Device"));
            reloaded.Add(new CameraBase("cam_9"), new CamConfig());
            var cfg = (CamConfig)reloaded.GetDeviceConfig("cam_9");
            Assert.Equal(180, cfg.SetupDirection.RotationX);
            Assert.Equal(eFlipY.Normal, cfg.SetupDirection.FlipY);
            // The save also leaves the camera activated.
            Assert.True(camera.IsActivated);
        }
    }
}
