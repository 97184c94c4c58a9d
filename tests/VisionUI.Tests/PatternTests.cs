/*
 * Tests the pattern list, pattern registration, BCR log and live control, each in its own
 * TestEnvironment built from TwoFovs. That definition has one subsystem whose fov_1 and fov_2 use
 * cam_1 and cam_2. Fov looks up a FOV by id in that definition. FovPattern builds a pattern of a
 * FOV under a given number. With these helpers the tests save patterns through the agents and then
 * check what the view models show.
 */
using System;
using System.Linq;
using VisionCommon;
using VisionSequence.Grab;
using VisionUI.Camera;
using VisionUI.Pattern;
using Xunit;

namespace VisionUI.Tests
{
    public class PatternTests
    {
        /// <summary>One unit, one subsystem, fov_1 on cam_1 and fov_2 on cam_2.</summary>
        static VisionDef TwoFovs()
        {
            var def = new VisionDef();
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "unit_1" };
            var subSys = new SubSysRecipe { SubSysId = eSubSysId.subsys_1, SubSysName = "subsys_1" };
            subSys.FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_1, FovName = "fov_1", CamRecipe = new CamRecipe { CamId = eCamId.cam_1 } });
            subSys.FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_2, FovName = "fov_2", CamRecipe = new CamRecipe { CamId = eCamId.cam_2 } });
            unit.SubSysRecipes.Add(subSys);
            def.UnitRecipes.Add(unit);
            return def;
        }

        /// <summary>
        /// Reads the FOV from the definition the current TestEnvironment loaded, so it must be
        /// called after that environment is made.
        /// </summary>
        static FovInfo Fov(eFovId fovId) => VisionRecipeManager.GetFovInfo(eUnitId.unit_1, eSubSysId.subsys_1, fovId);

        /// <summary>
        /// Patterns built here have sub id 0, which makes them main patterns; the list test sets 1
        /// on one of them to make a sub pattern.
        /// </summary>
        static FovPatternInfo FovPattern(FovInfo fov, int id) =>
            new FovPatternInfo { PatternName = $"p{id}", PatternIndex = new FovPatternIndex(fov.ToSubSysInfo(), fov.FovId, id, 0) };

        [Fact]
        public void Fov_pattern_list_shows_the_fovs_main_patterns_at_their_numbers()
        {
            using var env = new TestEnvironment(TwoFovs());
            FovInfo fov1 = Fov(eFovId.fov_1), fov2 = Fov(eFovId.fov_2);
            var agent = FovPatternAgentManager.GetAgent(fov1.ToSubSysInfo());
            // The patterns are saved out of number order, with a sub pattern under number 2 and a
            // pattern of fov_2, to show that the list orders by number and filters by FOV and sub
            // id.
            agent.Save(FovPattern(fov1, 2));
            agent.Save(FovPattern(fov1, 0));
            var sub = FovPattern(fov1, 2);
            sub.PatternIndex.PatternSubId = 1;
            agent.Save(sub);
            agent.Save(FovPattern(fov2, 1));

            // Built after the saves, so the list reads all four saved patterns when it is created.
            var vm = new PatternListViewModel(fov1, CameraDisplayManager.GetDisplay(fov1, eDisplayType.PatternRegistration), isCamPattern: false);

            // The list always has MAX_PATTERN_COUNT slots, whatever has been saved.
            Assert.Equal(PatternConstants.MAX_PATTERN_COUNT, vm.Patterns.Count);
            // Slots 0 and 2 hold fov_1's patterns and slots 1 and 3 stay empty, shown as -1;
            // fov_2's pattern 1 does not appear in fov_1's list.
            Assert.Equal(new[] { 0, -1, 2, -1 }, vm.Patterns.Take(4).Select(p => p.PatternInfo?.GetPatternId() ?? -1));
            // Slot 2 holds the main pattern, not the sub pattern saved under the same number.
            Assert.Equal(0, vm.Patterns[2].PatternInfo.GetPatternIndex().PatternSubId);
        }

        [Fact]
        public void Cam_pattern_list_registers_the_selected_number_on_the_drawn_roi()
        {
            using var env = new TestEnvironment(TwoFovs());
            FovInfo fov2 = Fov(eFovId.fov_2);
            var display = CameraDisplayManager.GetDisplay(fov2, eDisplayType.PatternRegistration);
            var vm = new PatternListViewModel(fov2, display, isCamPattern: true);
            // Slot 3 gives the pattern number that the registration uses.
            vm.SelectedPattern = vm.Patterns[3];
            // The ROI starts at (100, 200) and is 50 wide and 40 high.
            display.AddFindRoi(new ImageRoi(100, 200, 50, 40), false, eColor.Magenta);

            // Registers a camera pattern, because the list was made with isCamPattern set.
            vm.CMD_RegisterPattern.Execute(null);

            var saved = CamPatternAgentManager.GetAgent(eCamId.cam_2).GetPatternInfo(new CamPatternIndex(eCamId.cam_2, 3));
            Assert.True(saved.IsRegistered);
            // The train origin is the ROI centre: 100 + 50 / 2 = 125 and 200 + 40 / 2 = 220.
            Assert.Equal(new ImagePoint(125, 220), saved.TrainParam.TrainOrigin.Origin);
            // After registering, the selection is still the same slot object, and that slot now
            // shows the registered pattern.
            Assert.Same(vm.Patterns[3], vm.SelectedPattern);
            Assert.True(vm.SelectedPattern.PatternInfo.IsRegistered);
        }

        [Fact]
        public void Bcr_log_lists_the_rows_saved_for_the_picked_date_only()
        {
            using var env = new TestEnvironment(TwoFovs());
            var subSys = Fov(eFovId.fov_1).ToSubSysInfo();
            var csv = new CsvManager();
            // Two rows for today, the second with no pattern id or position set.
            csv.SaveCsv(subSys, new BcrResultItem { FovId = eFovId.fov_1, PatternId = 4, Status = eFoundStatus.FOUND, X = 1.5 }, eSaveDataType.BCR);
            csv.SaveCsv(subSys, new BcrResultItem { FovId = eFovId.fov_2, Status = eFoundStatus.NOT_FOUND }, eSaveDataType.BCR);

            var vm = new BcrLogViewModel(subSys);

            // Rows appear in the order they were saved.
            Assert.Equal("fov_1 fov_2", string.Join(" ", vm.BcrResultItems.Select(r => r.FovId)));
            Assert.Equal(4, vm.BcrResultItems[0].PatternId);
            Assert.Equal(1.5, vm.BcrResultItems[0].X);
            // The day before has no rows, so the list empties.
            vm.SelectedDate = DateTime.Now.Date.AddDays(-1);
            Assert.Empty(vm.BcrResultItems);
        }

        [Fact]
        public void Live_starts_only_on_a_camera_that_is_not_live_and_stops_only_one_that_is()
        {
            using var env = new TestEnvironment(TwoFovs());
            FovInfo fov1 = Fov(eFovId.fov_1);
            var camera = (CameraBase)env.Env.DeviceManager[eCamId.cam_1.ToString()];
            var edge = CameraDisplayManager.GetDisplay(fov1, eDisplayType.Edge);
            var setup = CameraDisplayManager.GetDisplay(fov1, eDisplayType.SETUP);

            // Starting the Edge display puts cam_1 into live mode.
            CameraUcManager.Instance.StartLive(fov1, eDisplayType.Edge);
            // The camera is already live, so this start does not make the SETUP display live.
            CameraUcManager.Instance.StartLive(fov1, eDisplayType.SETUP);

            Assert.True(camera.IsLive);
            Assert.True(edge.IsLive);
            Assert.False(setup.IsLive);

            // StopLiveAll stops cam_1; the StopLive that follows on a camera that is no longer
            // live must leave everything stopped.
            CameraUcManager.Instance.StopLiveAll();
            CameraUcManager.Instance.StopLive(fov1);

            Assert.False(camera.IsLive);
            Assert.False(edge.IsLive);
            // cam_2 was never started and stays stopped.
            Assert.False(((CameraBase)env.Env.DeviceManager[eCamId.cam_2.ToString()]).IsLive);
        }
    }
}
