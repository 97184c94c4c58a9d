/*
 * Tests the align and attach-inspection editors and logs against one unit with two subsystems. The
 * align subsystem has two FOVs whose reference points are 30 apart on X and one align recipe; the
 * other is a hardware subsystem. Each test gets a fresh TestEnvironment built from that definition
 * and reads the subsystem infos back through VisionRecipeManager. The tests check that edits reach
 * the stored recipe only on save, that an align run reports the stage offset as its delta and logs
 * the mark distance, and that pattern logs filter by date. They also check that attach specs are
 * shown in microns but stored in millimetres.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Aurora.Api.Devices;
using VisionAligner;
using VisionCommon;
using VisionInspector;
using VisionSequence.Aligner;
using VisionUI.Aligner;
using VisionUI.Inspector;
using Xunit;

namespace VisionUI.Tests
{
    // The views, the align and attach log view models (Application.Current.Dispatcher), the move
    // question after an align (MessageBoxResult) and Ctrl+C (Clipboard) cannot run under Mono.
    public class AlignTests : IDisposable
    {
        /// <summary>
        /// Built from the recipe in the constructor, so every test starts from the same stored
        /// definition; Dispose releases it.
        /// </summary>
        readonly TestEnvironment _env;
        readonly SubSysInfo _align;
        readonly SubSysInfo _hw;

        public AlignTests()
        {
            var alignSys = new SubSysRecipe { SubSysId = eSubSysId.subsys_1, SubSysName = "align", SubSysType = eSubSysType.ALIGN };
            alignSys.CalRecipe.ThetaOrigin = new StaticPoint(5, 5);
            // The reference points (0, 0) and (30, 0) are 30 apart, which is the mark distance the
            // align test later expects in the pattern-distance log.
            foreach (var (fovId, x, y) in new[] { (eFovId.fov_1, 0.0, 0.0), (eFovId.fov_2, 30.0, 0.0) })
            {
                var fov = new FovRecipe { FovId = fovId, FovName = fovId.ToString() };
                fov.RefPointRecipe.RefPoint = new StaticPoint(x, y);
                alignSys.FovRecipes.Add(fov);
            }
            var align = new AlignRecipe { AlignId = eAlignId.align_1, AlignName = "a1" };
            align.ProcParams.ProcFovType = eProcFovType.FovsWithENF;
            alignSys.AlignRecipes.Add(align);
            var hwSys = new SubSysRecipe { SubSysId = eSubSysId.subsys_2, SubSysName = "hw", SubSysType = eSubSysType.HW };
            var unit = new UnitRecipe { UnitId = eUnitId.unit_1, UnitName = "u1" };
            unit.SubSysRecipes.Add(alignSys);
            unit.SubSysRecipes.Add(hwSys);
            var def = new VisionDef();
            def.UnitRecipes.Add(unit);
            _env = new TestEnvironment(def);
            // The tests rely on the infos coming back in the order the subsystems were added to
            // the unit: index 0 is the align subsystem and index 1 the hardware one.
            _align = VisionRecipeManager.GetSubSysInfos(eUnitId.unit_1)[0];
            _hw = VisionRecipeManager.GetSubSysInfos(eUnitId.unit_1)[1];
        }

        public void Dispose() => _env.Dispose();

        [Fact]
        public void AlignRecipeSettingViewModel_writes_its_sections_into_the_recipe_only_on_UpdateRecipeFromUI()
        {
            // The tab edits a copy of the align sections; the stored recipe changes only when
            // UpdateRecipeFromUI copies them back.
            var alignInfo = VisionRecipeManager.GetAlignInfos(_align.UnitId, _align.SubSysId)[0];
            var viewModel = new AlignRecipeSettingViewModel(alignInfo);

            viewModel.AlignLimit.X = 0.25;
            // The stored limit still holds 1.0, because the edit so far lives only in the view
            // model.
            Assert.Equal(1.0, VisionRecipeManager.GetAlignRecipe(alignInfo).AlignLimit.X);

            // Saving copies the edited sections into the stored recipe, so GetAlignRecipe now
            // reads 0.25.
            viewModel.UpdateRecipeFromUI();
            Assert.Equal(0.25, VisionRecipeManager.GetAlignRecipe(alignInfo).AlignLimit.X);

            // An edit after the save stays in the UI until the next save.
            viewModel.AlignLimit.X = 0.5;
            Assert.Equal(0.25, VisionRecipeManager.GetAlignRecipe(alignInfo).AlignLimit.X);
        }

        [Fact]
        public void The_Undefined_tab_of_an_align_subsystem_without_align_recipes_selects_and_aligns_nothing()
        {
            // Removes every align recipe, so no align id can be found in this subsystem.
            VisionRecipeManager.GetSubSysRecipe(_align).AlignRecipes.Clear();
            var viewModel = new AlignSettingViewModel(_align);

            // The subsystem lacks every align id, the Undefined tab's among them.
            viewModel.SetCurrentAlignInfo(eAlignId.align_1);
            // The test passes if neither selecting the missing id nor running the align command
            // throws.
            viewModel.BtnCmdAlign.Execute(null);
        }

        [Fact]
        public void Align_verifies_with_the_recipes_sequence_giving_the_stage_offset_as_delta_without_moving()
        {
            var stage = EquipAdapter.Instance.AlignMotionManager;
            Position start = stage.GetPosition(_align);
            // Moving by the target minus the start leaves the stage at (0.1, -0.05, 0.2) wherever
            // it began; for example, a start X of 0.3 gives a move of -0.2.
            stage.RelMove(_align, new Position(0.1 - start.X, -0.05 - start.Y, 0.2 - start.T));
            AlignResult result = null;
            var distancesSaved = new ManualResetEventSlim();
            // Keeps the last align result published by the run, so it can be checked after the
            // wait.
            _env.Env.EventObservable.AsObservable(VisionEventId.UPDATE_ALIGN_RESULT).Subscribe(m => result = (AlignResult)m.Param);
            // The test waits on this event and then reads result, so it relies on the align result
            // being published before the pattern distances are saved.
            _env.Env.EventObservable.AsObservable(VisionEventId.UPDATE_PATTERN_DISTANCE_RESULTS).Subscribe(_ => distancesSaved.Set());
            var viewModel = new AlignSettingViewModel(_align);
            viewModel.SetCurrentAlignInfo(eAlignId.align_1);

            viewModel.BtnCmdAlign.Execute(null);

            // Waits at most five seconds for the run; a timeout fails the test instead of hanging
            // it.
            Assert.True(distancesSaved.Wait(5000));
            Assert.Equal(AlignStatus.Ok, result.Status);
            Assert.Equal(0.1, result.Delta.X, 9);
            Assert.Equal(-0.05, result.Delta.Y, 9);
            Assert.Equal(0.2, result.Delta.T.Degree, 9);
            // The stage is still at X 0.1, so the align reported the offset as its delta without
            // moving.
            Assert.Equal(0.1, stage.GetPosition(_align).X, 9);
            // A5: the run's mark distances are in the day's pattern-distance log.
            var distance = new PatternDistanceLogViewModel(_align).PatternDistanceResultItems.Single();
            // Matches the 30 between the two FOV reference points set in the constructor.
            Assert.Equal(30.0, distance.Distance, 6);
            Assert.Equal(InspStatus.GOOD, distance.InspStatus);
        }

        [Fact]
        public void PatternLogViewModel_lists_the_rows_saved_for_the_picked_date()
        {
            // One FOUND result for fov_2 with a single finder hit at image point (12, 34).
            var patternResult = new PatternResult { FovId = eFovId.fov_2, Status = eFoundStatus.FOUND, Results = new[] { new ModelFinderResult(new ImagePoint(12, 34), new ImagePoint(), new Angle(), 1) } };
            // Writes the row to today's pattern-result CSV, which the log view model reads when it
            // is made.
            new CsvManager().SaveCsv(_align, PatternResultItemManager.GetPatternResultItem(_align, patternResult), eSaveDataType.PatternResult);

            var viewModel = new PatternLogViewModel(_align);
            var row = viewModel.PatternResultItems.Single();
            Assert.Equal(eFovId.fov_2, row.FovId);
            // Y comes from the hit's image point (12, 34).
            Assert.Equal(34, row.Y);

            // Picking the day before selects a date with no saved rows, so the list empties.
            viewModel.SelectedDate = DateTime.Now.Date.AddDays(-1);
            Assert.Empty(viewModel.PatternResultItems);
        }

        [Fact]
        public void Attach_recipe_editor_adds_specs_to_a_new_subsystems_recipe_in_microns_and_saves_millimetres_unchanged()
        {
            // A setting file whose CoordUnit is Milli makes the editor show microns while the
            // recipe stores millimetres.
            File.WriteAllText(Path.Combine(_env.Env.RecipeFolder, VisionSettingManager.FileName),
                "<VisionSetting><CoordUnit>Milli</CoordUnit></VisionSetting>");
            VisionSettingManager.Load(Path.Combine(_env.Env.RecipeFolder, VisionSettingManager.FileName));
            try
            {
                var viewModel = new AttachInspRecipeSettingViewModel(_hw);
                // Loads the hardware subsystem's attach recipe into the editor before a spec is
                // added to it.
                viewModel.UpdateRecipeFromFile();
                // As the property grid's collection editor adds a spec.
                viewModel.AttachInspRecipe.AttachInspParams.Add(new AttachInspParam { SpecW = 500, ErrRangeW = 20, SpecH = 1250, ErrRangeH = 30 });
                // Stores the new spec in millimetres, dividing each micron value by 1000: 500
                // becomes 0.5.
                viewModel.UpdateRecipeFromUI();

                // Reading the file back converts to microns again, so SpecW shows 500, not 0.5.
                viewModel.UpdateRecipeFromFile();
                Assert.Equal(500, viewModel.AttachInspRecipe.AttachInspParams[0].SpecW, 9);
                viewModel.UpdateRecipeFromUI();

                var stored = VisionRecipeManager.GetAttachInspRecipe(_hw).AttachInspParams.Single();
                // Rounding to nine places absorbs the error of the conversion: 500, 20, 1250 and
                // 30 microns are stored as 0.5, 0.02, 1.25 and 0.03.
                Assert.Equal(new[] { 0.5, 0.02, 1.25, 0.03 }, new[] { stored.SpecW, stored.ErrRangeW, stored.SpecH, stored.ErrRangeH }.Select(v => Math.Round(v, 9)));

                // A new editor, and a refreshed one, show the stored millimetres in microns, and saving keeps them.
                var reopened = new AttachInspRecipeSettingViewModel(_hw);
                // The first action does nothing, so the editor is checked as constructed; the
                // second checks it after RefreshVisionRecipes.
                foreach (Action load in new Action[] { () => { }, reopened.RefreshVisionRecipes })
                {
                    load();
                    Assert.Equal(500, reopened.AttachInspRecipe.AttachInspParams.Single().SpecW, 9);
                    reopened.UpdateRecipeFromUI();
                    // Saving twice in a row must not convert twice; the stored value stays at 0.5
                    // and does not drop to 0.0005.
                    reopened.UpdateRecipeFromUI();
                    Assert.Equal(0.5, VisionRecipeManager.GetAttachInspRecipe(_hw).AttachInspParams.Single().SpecW, 9);
                }
            }
            finally
            {
                // Runs in finally, so even after a failed assertion the settings are reloaded from
                // a file the test never wrote before the next test.
                VisionSettingManager.Load(Path.Combine(_env.Folder, "none.xml"));
            }
        }
    }
}
