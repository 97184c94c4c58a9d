/*
 * Tests the calibration log, setup and FOV-parameter editors against one unit with two subsystems.
 * The first subsystem holds fov_1 and fov_2, and the second holds only fov_1. Saved reloads the
 * recipe through the model manager, so each check reads what a save wrote rather than the object
 * the editor changed. Each test also checks that the neighbouring subsystem or FOV kept its
 * defaults, which shows the save touched only its own target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aurora.Api;
using VisionCommon;
using VisionSequence.Setup;
using VisionUI.Setup;
using Xunit;

namespace VisionUI.Tests
{
    // CalViewModel (ObserveOnDispatcher, Application.Current) and the steps that name MessageBoxResult
    // (CalSettingViewModel.DoStart, CalParamViewModel.SetCalResult) cannot run under Mono.
    public class CalibrationTests : IDisposable
    {
        readonly TestEnvironment _env;
        readonly SubSysInfo _subSys;
        readonly FovInfo _fov;

        public CalibrationTests()
        {
            // Subsystem 1 with two FOVs, subsystem 2 with one.
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "u1" };
            foreach (var id in new[] { eSubSysId.subsys_1, eSubSysId.subsys_2 })
            {
                var subSys = new SubSysRecipe { SubSysId = id, SubSysName = id.ToString() };
                subSys.FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_1, FovName = "f1" });
                unit.SubSysRecipes.Add(subSys);
            }
            unit.SubSysRecipes[0].FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_2, FovName = "f2" });
            var def = new VisionDef();
            def.UnitRecipes.Add(unit);
            _env = new TestEnvironment(def);
            _subSys = VisionRecipeManager.GetSubSysInfos(eUnitId.unit_1)[0];
            _fov = VisionRecipeManager.GetFovInfos(_subSys)[0];
        }

        public void Dispose() => _env.Dispose();

        /// <summary>
        /// Reloads before reading, so the returned definition reflects what was written and not the
        /// in-memory edits.
        /// </summary>
        VisionDef Saved()
        {
            _env.Env.ModelManager.ReloadModelItem("Test", VisionKeys.VisionRecipeKey);
            return (VisionDef)_env.Env.ModelManager.ModelItem("Test", VisionKeys.VisionRecipeKey);
        }

        [Fact]
        public void CalLogViewModel_lists_the_points_a_run_saved_for_that_date()
        {
            // The sequence's points, buffered and saved as CalViewModel does.
            var plan = new List<PlanItem> { new PlanItem("1", "XY", "0", "0", "-1", "0", "0"), new PlanItem("2", "XY", "0", "1", "1", "0", "0") };
            var logged = new List<CalResultItem>();
            var done = new ManualResetEventSlim();
            // The using block ends the subscription once the run is done, so later events cannot
            // add rows.
            using (_env.Env.EventObservable.AsObservable(VisionEventId.CALIBRATION_SUB_SEQ_LOG_UPDATE)
                .Subscribe(msg => logged.Add(CalItemManager.GetCalItem(_subSys, (PlanItem)msg.Param))))
            {
                // The completion callback sets done, so the wait below returns when the sequence
                // finishes.
                _env.Env.SequenceEntry[VisionKeys.CalSeqKey].Start(new CalSeqParams { SubSysInfo = _subSys, PlanItems = plan }, r => done.Set(), true);
                Assert.True(done.Wait(5000));
            }
            // Writes the buffered points to today's calibration log, which CalLogViewModel reads
            // when it is made.
            new CsvManager().SaveCsv(_subSys, logged, eSaveDataType.CalLog);

            var vm = new CalLogViewModel(_subSys);
            Assert.Equal(new[] { "-1", "1" }, vm.PlanListItems.Select(p => p.X));

            // The day before has no saved rows, so the list empties.
            vm.SelectedDate = DateTime.Today.AddDays(-1);
            Assert.Empty(vm.PlanListItems);
        }

        [Fact]
        public void CalSettingViewModel_Save_writes_the_edited_setup_to_its_subsystem_only()
        {
            var vm = new CalSettingViewModel(_subSys);
            vm.UpdateRecipeFromFile();
            vm.CalSetupRecipe.DistanceUnit = 0.5;
            // Save ends with an OK box (WPF), which Mono cannot show; the recipe is written before.
            Record.Exception(() => vm.ButtonCommandSave.Execute(null));

            var subSyses = Saved().UnitRecipes[0].SubSysRecipes;
            Assert.Equal(0.5, subSyses[0].SubSysSetupRecipe.CalSetupRecipe.DistanceUnit);
            // The second subsystem keeps its DistanceUnit of 1, so the save wrote only to the
            // subsystem the editor was made for.
            Assert.Equal(1, subSyses[1].SubSysSetupRecipe.CalSetupRecipe.DistanceUnit);
        }

        [Fact]
        public void CalParamViewModel_Save_writes_the_chosen_pattern_to_its_FOV_only()
        {
            var vm = new CalParamViewModel(_fov);
            vm.UpdateRecipeFromFile();
            // What CalParamView's Save takes from the chosen item: here a camera pattern.
            vm.CalFovRecipe.PatternId = 3;
            // Together with pattern id 3, this selects a camera pattern rather than a FOV pattern.
            vm.CalFovRecipe.IsFovPattern = false;
            // DoSave writes the edited CalFovRecipe into the stored recipe of this FOV.
            vm.DoSave();

            var fovs = Saved().UnitRecipes[0].SubSysRecipes[0].FovRecipes;
            Assert.Equal((3, false), (fovs[0].CalFovRecipe.PatternId, fovs[0].CalFovRecipe.IsFovPattern));
            // fov_2 keeps its defaults of pattern 0 as a FOV pattern.
            Assert.Equal((0, true), (fovs[1].CalFovRecipe.PatternId, fovs[1].CalFovRecipe.IsFovPattern));
        }
    }
}
