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
            var subSys = new SubSysRecipe { SubSysId = eSubSysId.subsys_1, SubSysName = "s1" };
            subSys.FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_1, FovName = "f1" });
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "u1" };
            unit.SubSysRecipes.Add(subSys);
            var def = new VisionDef();
            def.UnitRecipes.Add(unit);
            _env = new TestEnvironment(def);
            _subSys = VisionRecipeManager.GetSubSysInfos(eUnitId.unit_1)[0];
            _fov = VisionRecipeManager.GetFovInfos(_subSys)[0];
        }

        public void Dispose() => _env.Dispose();

        static IEnumerable<KeyValuePair<string, object>> Level(object level) => (Dictionary<string, object>)level;

        [Fact]
        public void MakeCalPlan_visits_the_steps_of_the_enabled_axes_to_both_sides()
        {
            var plan = new CalPlan(1, 0.5, 1, 2).MakeCalPlan(true, true, false, true);

            var moves = Level(plan).Select(move =>
            {
                var axes = Level(move.Value).Single();
                var count = Level(axes.Value).Single();
                var index = Level(count.Value).Single();
                var xyt = (Dictionary<string, object>)index.Value;
                return $"{move.Key} {axes.Key} {count.Key} {index.Key} {xyt["x"]} {xyt["y"]} {xyt["t"]}";
            });

            Assert.Equal(new[] { "1 X 0 -1 -0.5 0 0", "2 X 0 0 0 0 0", "3 X 0 1 0.5 0 0", "4 T -1 0 0 0 -2", "5 T 0 0 0 0 0", "6 T 1 0 0 0 2" }, moves);
        }

        [Fact]
        public void CalLogViewModel_lists_the_points_a_run_saved_for_that_date()
        {
            // The sequence's points, buffered and saved as CalViewModel does.
            CalSequence.Register(_env.Env);
            var plan = new List<PlanItem> { new PlanItem("1", "XY", "0", "0", "-1", "0", "0"), new PlanItem("2", "XY", "0", "1", "1", "0", "0") };
            var logged = new List<CalResultItem>();
            var done = new ManualResetEventSlim();
            SequenceActionResult completion = null;
            using (_env.Env.EventObservable.AsObservable(VisionEventId.CALIBRATION_SUB_SEQ_LOG_UPDATE)
                .Subscribe(msg => logged.Add(CalItemManager.GetCalItem(_subSys, (PlanItem)msg.Param))))
            {
                _env.Env.SequenceEntry[VisionKeys.CalSeqKey].Start(new CalSeqParams { SubSysInfo = _subSys, PlanItems = plan }, r => { completion = r; done.Set(); }, true);
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(1.0, ((CalCalculateResultParams)completion.Param).Results.Single().PixelSizeX);
            new CsvManager().SaveCsv(_subSys, logged, eSaveDataType.CalLog);

            var vm = new CalLogViewModel(_subSys);
            Assert.Equal(new[] { "-1", "1" }, vm.PlanListItems.Select(p => p.X));

            vm.SelectedDate = DateTime.Today.AddDays(-1);
            Assert.Empty(vm.PlanListItems);
        }

        [Fact]
        public void CalParamViewModel_writes_its_edited_copies_only_on_UpdateRecipeFromUI()
        {
            var vm = new CalParamViewModel(_fov);
            vm.UpdateRecipeFromFile();
            vm.CalFovRecipe.PixelSize.X = 2.5;
            vm.CalRecipe.ThetaOrigin.Y = 7;
            var fovRecipe = VisionRecipeManager.GetFovRecipe(_fov);
            Assert.Equal(1.0, fovRecipe.CalFovRecipe.PixelSize.X);

            vm.UpdateRecipeFromUI();

            Assert.Equal(2.5, VisionRecipeManager.GetFovRecipe(_fov).CalFovRecipe.PixelSize.X);
            Assert.Equal(7, VisionRecipeManager.GetCalRecipe(_subSys).ThetaOrigin.Y);
        }
    }
}
