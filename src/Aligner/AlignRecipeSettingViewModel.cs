/*
 * Holds editable copies of one align's recipe parts for binding. UpdateRecipeFromFile, which the
 * constructor also runs, exposes the parts of a clone of the stored recipe, so UI edits change
 * only the clone. UpdateRecipeFromUI writes clones of those parts back into the stored recipe.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using VisionCommon;

namespace VisionUI.Aligner
{
    internal class AlignRecipeSettingViewModel : NotifyPropertyChangedBase, IUpdateRecipe
    {
        private Logger _Logger;

        private SubSysInfo _SubSysInfo;

        private AlignInfo _AlignInfo;
        private AlignRecipe _AlignRecipe;

        #region Property<Unit>
        private AlignLimit _AlignLimit;
        public AlignLimit AlignLimit
        {
            get { return _AlignLimit; }
            set { SetProperty(ref _AlignLimit, value); }
        }

        private AlignOffset _AlignOffset;
        public AlignOffset AlignOffset
        {
            get { return _AlignOffset; }
            set { SetProperty(ref _AlignOffset, value); }
        }

        private AlignRetry _AlignRetry;
        public AlignRetry AlignRetry
        {
            get { return _AlignRetry; }
            set { SetProperty(ref _AlignRetry, value); }
        }

        private AlignTgtDist _AlignTgtDist;
        public AlignTgtDist AlignTgtDist
        {
            get { return _AlignTgtDist; }
            set { SetProperty(ref _AlignTgtDist, value); }
        }

        // procParams
        private ProcParams _ProcParams;
        public ProcParams ProcParams
        {
            get { return _ProcParams; }
            set { SetProperty(ref _ProcParams, value); }
        }

        // inspParams
        private InspParams _InspParams;
        public InspParams InspParams
        {
            get { return _InspParams; }
            set { SetProperty(ref _InspParams, value); }
        }

        #endregion Property<Unit>

        /// <summary>
        /// The logger name carries the align name, so entries can be told apart per align.
        /// </summary>
        public AlignRecipeSettingViewModel(AlignInfo alignInfo)
        {
            _Logger = new Logger("AlignRecipeSettingViewModel[" + alignInfo.AlignName + "]");

            _SubSysInfo = alignInfo.ToSubSysInfo();
            _AlignInfo = alignInfo;
            _AlignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo);

            UpdateRecipeFromFile();
        }

        /// <summary>
        /// Only the cached field is refreshed; the bound properties keep their values until
        /// UpdateRecipeFromFile runs.
        /// </summary>
        public void RefreshVisionRecipes()
        {
            _AlignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo);
        }

        public void UpdateRecipeFromFile()
        {
            // Each call replaces all six properties with new objects, so edits not yet applied
            // through UpdateRecipeFromUI are dropped.
            AlignRecipe alignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo).Clone();

            AlignRetry = alignRecipe.AlignRetry;
            AlignOffset = alignRecipe.AlignOffset;
            AlignLimit = alignRecipe.AlignLimit;
            AlignTgtDist = alignRecipe.AlignTgtDist;
            ProcParams = alignRecipe.ProcParams;
            InspParams = alignRecipe.InspParams;
        }

        public void UpdateRecipeFromUI()
        {
            // Copies of the UI's objects go into the stored recipe, so later edits in the UI don't
            // touch it until the next UpdateRecipeFromUI.
            AlignRecipe alignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo);

            // Each property is cloned here, so all six must be non-null; the constructor's
            // UpdateRecipeFromFile sets them from the stored recipe before this can run.
            alignRecipe.AlignRetry = AlignRetry.Clone();
            alignRecipe.AlignOffset = AlignOffset.Clone();
            alignRecipe.AlignLimit = AlignLimit.Clone();
            alignRecipe.AlignTgtDist = AlignTgtDist.Clone();
            alignRecipe.ProcParams = ProcParams.Clone();
            alignRecipe.InspParams = InspParams.Clone();
        }

    }
}
