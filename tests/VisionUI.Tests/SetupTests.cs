/*
 * Tests the autofocus, centre-tuning and vision-repeat setup screens against two subsystems that
 * each have a FOV named fov_1. Because the names match, a key built from the FOV name alone would
 * clash between them. Run starts a registered sequence, waits up to ten seconds for its completion
 * callback and returns the result's parameter. The view models are made only after a run, so they
 * load the day's logs that run wrote. SavedAutoFocusRecipe reloads the stored recipe to check what
 * a save wrote.
 */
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
        /// <summary>
        /// Built in the field initialiser from Def, so _fov can be looked up in the constructor.
        /// </summary>
        readonly TestEnvironment _env = new TestEnvironment(Def());
        readonly FovInfo _fov;

        public SetupTests()
        {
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

        /// <summary>
        /// Blocks the test thread until the sequence reports completion, and fails if that takes
        /// longer than ten seconds.
        /// </summary>
        object Run(string key, object param)
        {
            object result = null;
            using var done = new ManualResetEventSlim();
            // The callback stores the parameter before setting done, so the result is in place
            // when the wait returns.
            _env.Env.SequenceEntry[key].Start(param, r => { result = r.Param; done.Set(); }, true);
            Assert.True(done.Wait(10000));
            return result;
        }

        /// <summary>
        /// Reloads from storage, so only what a save wrote is returned, not in-memory edits.
        /// </summary>
        AutoFocusRecipe SavedAutoFocusRecipe()
        {
            _env.Env.ModelManager.ReloadModelItem("Test", VisionKeys.VisionRecipeKey);
            return ((VisionDef)_env.Env.ModelManager.ModelItem("Test", VisionKeys.VisionRecipeKey))
                .UnitRecipes[0].SubSysRecipes[0].FovRecipes[0].FovSetupRecipe.AutoFocusRecipe;
        }

        [Fact]
        public void Autofocus_Save_stores_the_drawn_roi_and_the_listed_best_values_and_with_no_roi_drawn_the_centred_fallback()
        {
            var display = CameraDisplayManager.GetDisplay(_fov, eDisplayType.AutoFocus);
            var drawn = new ImageRoi(100, 120, 60, 40);
            display.AddFindRoi(drawn, false, eColor.White);
            // The sequence gets a clone of the stored recipe, so only the later Save changes what
            // is stored.
            var result = (SetupSeqResultParams_AutoFocus)Run(VisionKeys.AutoFocusSeqKey,
                new SetupSeqParams_AutoFocus(_fov, VisionRecipeManager.GetAutoFocusRecipe(_fov).Clone(), eDisplayType.AutoFocus));

            var vm = new AutoFocusViewModel(_fov);
            // BestStep counts from 1, so step 1 is log item 0.
            var best = vm.AutoFocusLogItems[result.BestStep - 1];
            Assert.Equal((result.BestSharpness, result.BestPosZ), (best.Sharpness, best.PosZ));

            // Fills the editor from the result; the stored BestPos stays 0 until Save.
            vm.UpdateAutoFocusParams(result);
            Assert.Equal(0, VisionRecipeManager.GetAutoFocusRecipe(_fov).BestPos);
            vm.ButtonCommandSaveParams.Execute(null);

            var saved = SavedAutoFocusRecipe();
            Assert.Equal((result.BestStep, result.BestSharpness, result.BestPosZ), (saved.BestStep, saved.BestSharpness, saved.BestPos));
            // The saved ROI is the one drawn on the autofocus display.
            Assert.Equal((drawn.X, drawn.Y, drawn.Width, drawn.Height), (saved.SharpnessRoi.X, saved.SharpnessRoi.Y, saved.SharpnessRoi.Width, saved.SharpnessRoi.Height));

            // With the drawn ROI cleared, Save falls back to a centred ROI.
            display.ClearGraphics();
            vm.ButtonCommandSaveParams.Execute(null);
            var fallback = SavedAutoFocusRecipe().SharpnessRoi;
            Assert.Equal((1000.0, 1000.0, 200.0, 300.0), (fallback.CenterX, fallback.CenterY, fallback.Width, fallback.Height));
        }

        [Fact]
        public void Center_tuning_saves_MaxCnt_and_its_log_lists_the_rows_of_the_picked_day()
        {
            var subSys = _fov.ToSubSysInfo();
            var setting = new CenterTuningSettingViewModel(subSys);
            setting.UpdateRecipeFromFile();
            // MaxCnt is set on the editor's copy and stored only by the Save command.
            setting.CenterTuningRecipe.MaxCnt = 3;
            setting.ButtonCommandSave.Execute(null);
            Assert.Equal(3, VisionRecipeManager.GetCenterTuningRecipe(subSys).MaxCnt);

            // Rows a run wrote today (CenterTuningViewModel adds each on the dispatcher, which Mono lacks).
            new CsvManager().SaveCsv(subSys, new[] { new CenterTuningLogItem { CurrentCnt = 1 }, new CenterTuningLogItem { CurrentCnt = 2 } }, eSaveDataType.CENTERTUNING);
            // Made after the rows are written, so it lists today's two rows.
            var log = new CenterTuningLogViewModel(subSys);
            Assert.Equal(new[] { 1, 2 }, log.CenterTuningLogItems.Select(i => i.CurrentCnt));
            log.SelectedDate = DateTime.Now.Date.AddDays(-1);
            Assert.Empty(log.CenterTuningLogItems);
        }

        [Fact]
        public void Vision_repeat_lists_the_day_of_a_run_and_Save_is_sent_under_the_FOV_key()
        {
            // The train ROI runs from 10 to 30 on each axis, centred on the origin (20, 20).
            var pattern = new FovPatternInfo { PatternName = "mark", PatternIndex = new FovPatternIndex(_fov, _fov.FovName, 1), TrainRoi = new ImageRoi(10, 10, 20, 20) };
            pattern.TrainParam.TrainOrigin.Origin = new ImagePoint(20, 20);
            // Four repeats, which the log lists as counts 1 to 4.
            Run(VisionKeys.VisionRepeatSeqKey, new SetupSeqParams_VisionRepeat(_fov, pattern, 4, eDisplayType.Fail));

            var vm = new VisionRepeatViewModel(_fov);
            Assert.Equal(new[] { 1, 2, 3, 4 }, vm.VisionRepeatLogItems.Select(l => l.Count));

            string from = null;
            // Records the From of the save message; the using ends the subscription with the test.
            using var sub = _env.Env.EventObservable.AsObservable(VisionEventId.VISION_REPEAT_SAVE_PARAMS).Subscribe(m => from = m.From);
            vm.RepeatCount = 25;
            vm.ButtonCommandSave.Execute(null);
            Assert.Equal(25, VisionRecipeManager.GetVisionRepeatRecipe(_fov).RepeatCount);
            // From is the full FOV key, which differs from the key of subsystem 2's fov_1 even
            // though the two FOV names match.
            Assert.Equal(_fov.GetKey(), from);
            Assert.NotEqual(VisionRecipeManager.GetFovInfo(eUnitId.unit_1, eSubSysId.subsys_2, eFovId.fov_1).GetKey(), from);
        }

        // The figures are filled on the dispatcher after a run (OnCompleted), which Mono lacks, so
        // this calls the two methods the dispatcher runs.
        [Fact]
        public void Vision_repeat_figures_of_a_run_give_the_static_points_through_the_fovs_pixel_size()
        {
            var fovRecipe = VisionRecipeManager.GetFovRecipe(_fov);
            // Each pixel is 2 wide and 3 high.
            fovRecipe.CalFovRecipe.PixelSize = new DoublePoint(2, 3);
            var camera = (CameraBase)_env.Env.DeviceManager[fovRecipe.CamRecipe.CamId.ToString()];
            // The mark origin lies 10 pixels right of and 10 below the image centre.
            var origin = new ImagePoint(camera.ImageWidth / 2.0 + 10, camera.ImageHeight / 2.0 + 10);
            // The train ROI is 20 by 20, centred on that origin.
            var pattern = new FovPatternInfo { PatternName = "mark", PatternIndex = new FovPatternIndex(_fov, _fov.FovName, 1), TrainRoi = new ImageRoi(origin.X - 10, origin.Y - 10, 20, 20) };
            pattern.TrainParam.TrainOrigin.Origin = origin;
            var result = new SequenceActionResult(Run(VisionKeys.VisionRepeatSeqKey, new SetupSeqParams_VisionRepeat(_fov, pattern, 3, eDisplayType.Fail)));

            var vm = new VisionRepeatViewModel(_fov);
            // Calls the two private methods by name, because the figures are otherwise filled only
            // on the dispatcher.
            foreach (var name in new[] { "PrintVisionRepeatResult_I", "PrintVisionRepeatResult_S" })
            {
                typeof(VisionRepeatViewModel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { result });
            }

            var center = fovRecipe.CalFovRecipe.FovCenter;
            // Every find lands on the origin, so the image mean equals it and the deviation and
            // range are 0.
            Assert.Equal((origin.X, origin.Y, 0.0, 0.0), (vm.MeanX_I, vm.MeanY_I, vm.SdX_I, vm.RangeY_I));
            // The static mean is the FOV centre plus the offset times the pixel size: 10 × 2 = 20
            // on X and 10 × 3 = 30 on Y.
            Assert.Equal((center.X + 20, center.Y + 30, 0.0, 0.0), (vm.MeanX_S, vm.MeanY_S, vm.SdY_S, vm.RangeX_S));
        }
    }
}
