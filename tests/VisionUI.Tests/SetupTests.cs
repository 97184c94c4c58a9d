using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aurora.Api;
using VisionCommon;
using VisionSequence.Setup;
using VisionUI.Setup;
using Xunit;

namespace VisionUI.Tests
{
    // Starting a run from the screens names Application or MessageBoxResult (WPF), and so do the
    // handlers of the live events, so these tests start the registered sequence themselves and make
    // the view model after the run, as the screens do when they are shown again.
    public class SetupTests : IDisposable
    {
        readonly TestEnvironment _env = new TestEnvironment(Def());
        readonly FovInfo _fov;

        public SetupTests()
        {
            SetupSequences.Register(_env.Env);
            _fov = VisionRecipeManager.GetFovInfo(eUnitId.unit_1, eSubSysId.subsys_1, eFovId.fov_1);
        }

        public void Dispose() => _env.Dispose();

        // Two subsystems, each with a FOV named "fov_1", as the recipe editor names new FOVs.
        static VisionDef Def()
        {
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "unit_1" };
            foreach (var id in new[] { eSubSysId.subsys_1, eSubSysId.subsys_2 })
            {
                var subSys = new SubSysRecipe { SubSysId = id, SubSysName = id.ToString() };
                subSys.FovRecipes.Add(new FovRecipe { FovId = eFovId.fov_1, FovName = "fov_1" });
                unit.SubSysRecipes.Add(subSys);
            }
            var def = new VisionDef();
            def.UnitRecipes.Add(unit);
            return def;
        }

        object Run(string key, object param)
        {
            object result = null;
            using var done = new ManualResetEventSlim();
            _env.Env.SequenceEntry[key].Start(param, r => { result = r.Param; done.Set(); }, true);
            Assert.True(done.Wait(10000));
            return result;
        }

        [Fact]
        public void Autofocus_lists_the_run_with_the_best_step_as_its_row_and_Save_stores_the_drawn_roi_and_best_values()
        {
            ((AutoFocusSequence)_env.Env.SequenceEntry[VisionKeys.AutoFocusSeqKey]).FocusPosZ = 130;
            var drawn = new ImageRoi(100, 120, 60, 40);
            CameraDisplayManager.GetDisplay(_fov, eDisplayType.AutoFocus).AddFindRoi(drawn, false, eColor.White);
            var result = (SetupSeqResultParams_AutoFocus)Run(VisionKeys.AutoFocusSeqKey,
                new SetupSeqParams_AutoFocus(_fov, VisionRecipeManager.GetAutoFocusRecipe(_fov).Clone(), eDisplayType.AutoFocus));

            var vm = new AutoFocusViewModel(_fov);
            Assert.Equal(130, vm.AutoFocusLogItems[result.BestStep - 1].PosZ);
            Assert.Equal(vm.AutoFocusLogItems.Max(l => l.Sharpness), result.BestSharpness);

            vm.UpdateAutoFocusParams(result);
            Assert.Equal(0, VisionRecipeManager.GetAutoFocusRecipe(_fov).BestPos);
            vm.ButtonCommandSaveParams.Execute(null);

            _env.Env.ModelManager.ReloadModelItem("Test", VisionKeys.VisionRecipeKey);
            var saved = ((VisionDef)_env.Env.ModelManager.ModelItem("Test", VisionKeys.VisionRecipeKey))
                .UnitRecipes[0].SubSysRecipes[0].FovRecipes[0].FovSetupRecipe.AutoFocusRecipe;
            Assert.Equal((result.BestStep, result.BestSharpness, 130.0), (saved.BestStep, saved.BestSharpness, saved.BestPos));
            Assert.Equal((drawn.X, drawn.Y, drawn.Width, drawn.Height), (saved.SharpnessRoi.X, saved.SharpnessRoi.Y, saved.SharpnessRoi.Width, saved.SharpnessRoi.Height));
        }

        [Fact]
        public void Center_tuning_saves_MaxCnt_and_its_log_lists_the_numbered_rows_of_the_picked_day()
        {
            var subSys = _fov.ToSubSysInfo();
            var setting = new CenterTuningSettingViewModel(subSys);
            setting.UpdateRecipeFromFile();
            setting.CenterTuningRecipe.MaxCnt = 3;
            setting.ButtonCommandSave.Execute(null);
            Assert.Equal(3, VisionRecipeManager.GetCenterTuningRecipe(subSys).MaxCnt);

            // What CenterTuningViewModel does with each delta, without its dispatcher.
            int count = 0;
            var param = new SetupSeqParams_CenterTuning(subSys, setting.CenterTuningRecipe, eDisplayType.SETUP)
            {
                CallBackAlignDelta = d => new CsvManager().SaveCsv(subSys, CenterTuningLogItemManager.GetCenterTuningLogItem(subSys,
                    new CenterTuningLogItem { CurrentCnt = ++count, DeltaX = d.X, DeltaY = d.Y, DeltaT = d.T }), eSaveDataType.CENTERTUNING)
            };
            Assert.Equal(3, Run(VisionKeys.CenterTuningSeqKey, param));

            var log = new CenterTuningLogViewModel(subSys);
            Assert.Equal(new[] { 1, 2, 3 }, log.CenterTuningLogItems.Select(i => i.CurrentCnt));
            Assert.All(log.CenterTuningLogItems, i => Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), i.Time));
            Assert.True(Math.Abs(log.CenterTuningLogItems[2].DeltaX) < Math.Abs(log.CenterTuningLogItems[0].DeltaX));
            log.SelectedDate = DateTime.Now.Date.AddDays(-1);
            Assert.Empty(log.CenterTuningLogItems);
        }

        [Fact]
        public void Vision_repeat_lists_the_day_of_a_run_and_Save_is_sent_under_the_FOV_key()
        {
            var pattern = new FovPatternInfo { PatternName = "mark", PatternIndex = new FovPatternIndex(_fov, _fov.FovName, 1), TrainRoi = new ImageRoi(10, 10, 20, 20) };
            pattern.TrainParam.TrainOrigin.Origin = new ImagePoint(20, 20);
            var result = (SetupSeqResultParams_VisionRepeat)Run(VisionKeys.VisionRepeatSeqKey, new SetupSeqParams_VisionRepeat(_fov, pattern, 4, eDisplayType.Fail));
            Assert.Equal(4, result.ImagePoints.Count(p => p == new ImagePoint(20, 20)));

            var vm = new VisionRepeatViewModel(_fov);
            Assert.Equal(new[] { 1, 2, 3, 4 }, vm.VisionRepeatLogItems.Select(l => l.Count));

            string from = null;
            using var sub = _env.Env.EventObservable.AsObservable(VisionEventId.VISION_REPEAT_SAVE_PARAMS).Subscribe(m => from = m.From);
            vm.RepeatCount = 25;
            vm.ButtonCommandSave.Execute(null);
            Assert.Equal(25, VisionRecipeManager.GetVisionRepeatRecipe(_fov).RepeatCount);
            Assert.Equal(_fov.GetKey(), from);
            Assert.NotEqual(VisionRecipeManager.GetFovInfo(eUnitId.unit_1, eSubSysId.subsys_2, eFovId.fov_1).GetKey(), from);
        }

        // The figures are filled on the dispatcher after a run (OnCompleted), which Mono lacks, so
        // this calls the method the dispatcher runs.
        [Fact]
        public void Vision_repeat_figures_are_mean_sample_SD_min_max_and_range_per_axis()
        {
            var result = new SetupSeqResultParams_VisionRepeat();
            result.ImagePoints.AddRange(new[] { new ImagePoint(1, 10), new ImagePoint(2, 10), new ImagePoint(3, 10) });
            var vm = new VisionRepeatViewModel(_fov);
            typeof(VisionRepeatViewModel).GetMethod("PrintVisionRepeatResult_I", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(vm, new object[] { new SequenceActionResult(result) });

            Assert.Equal((2.0, 1.0, 1.0, 3.0, 2.0), (vm.MeanX_I, vm.SdX_I, vm.MinX_I, vm.MaxX_I, vm.RangeX_I));
            Assert.Equal((10.0, 0.0, 0.0), (vm.MeanY_I, vm.SdY_I, vm.RangeY_I));
        }
    }
}
