/*
 * Drives a center-tuning run from the setting panel. Start checks MaxCnt and starts the shared
 * center-tuning sequence with the edited recipe copy, then forwards each align delta the sequence
 * reports through AlignDelta. On completion it publishes CENTERTUNING_COMPLETE with the pass
 * count. Cancel stops that sequence, and Save copies the edited copy back into the stored recipe
 * before the recipe files are written. The panel edits a clone made by UpdateRecipeFromFile, so
 * changes reach the stored recipe only through Save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using VisionCommon;
using Aurora.View;
using VisionSequence.Setup;
using VisionSequence;
using Aurora;
using Aurora.Api;
using VisionCommonUI.Resources;
using VisionCommonUI;
using Aurora.Api.Devices;

namespace VisionUI.Setup
{
    class CenterTuningSettingViewModel : NotifyPropertyChangedBase, VisionCommon.IUpdateRecipe
    {
        public event EventHandler<Position> AlignDelta;
        public event EventHandler SequenceStart;

        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private ISequence _Seq;

        private CenterTuningRecipe _CenterTuningRecipe;
        public CenterTuningRecipe CenterTuningRecipe
        {
            get => _CenterTuningRecipe;
            set => SetProperty(ref _CenterTuningRecipe, value);
        }

        public ICommand ButtonCommandStart { get; set; }
        public ICommand ButtonCommandCancel { get; set; }
        public ICommand ButtonCommandSave { get; set; }

        public CenterTuningSettingViewModel(SubSysInfo subSysInfo)
        { 
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

            ButtonCommandStart = new DelegateCommand(DoStart);
            ButtonCommandCancel = new DelegateCommand(DoCancel);
            ButtonCommandSave = new DelegateCommand(DoSave);
        }

        public void DoStart(object obj)
        {
            // MaxCnt must lie between 1 and 30; a value such as 0 or 31 shows a warning and no
            // sequence starts.
            if (CenterTuningRecipe.MaxCnt < 1)
            {
                MessageBoxUtil.ShowMessageBoxWarning(string.Format(StrTokens.MSG_W_NumberUnderMinFormat, "MaxCnt", 1));
                return;
            }
            else if (CenterTuningRecipe.MaxCnt > 30)
            {
                MessageBoxUtil.ShowMessageBoxWarning(string.Format(StrTokens.MSG_W_NumberOverMaxFormat, "MaxCnt", 30));
                return;
            }

            this._Seq = System.Windows.Application.Current.AuroraEnv().SequenceEntry[VisionKeys.CenterTuningSeqKey];
            SetupSeqParams_CenterTuning p = new SetupSeqParams_CenterTuning(_SubSysInfo, CenterTuningRecipe, eDisplayType.SETUP);
            p.CallBackAlignDelta = AddAlignDelta;
            // OnSeqCompleted gets the result when the run ends. SequenceStart is raised once Start
            // returns, so the parent view model can reset its count and clear the log.
            this._Seq.Start(p, OnSeqCompleted, true);

            SequenceStart(this, null);
        }

        public void DoCancel(object obj)
        {
            // Does nothing if no run was started from this instance.
            _Seq?.Stop();
        }

        public void DoSave(object obj)
        {
            UpdateRecipeFromUI();
            RecipeFileManager.SaveVisionRecipe();
        }

        private void OnSeqCompleted(SequenceActionResult seqResult)
        {
            // The result's Param is taken as the pass count, and the log view turns that count
            // into a selected row.
            int CurrentCnt = (int)seqResult.Param;
            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(_SubSysInfo.GetKey(), VisionEventId.CENTERTUNING_COMPLETE, CurrentCnt));
        }

        private void AddAlignDelta(Position position)
        {
            AlignDelta(this, position);
        }

        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        public void UpdateRecipeFromFile()
        {
            CenterTuningRecipe recipe = VisionRecipeManager.GetCenterTuningRecipe(_SubSysInfo);
            CenterTuningRecipe = recipe?.Clone();
        }

        public void UpdateRecipeFromUI()
        {
            CenterTuningRecipe recipe = VisionRecipeManager.GetCenterTuningRecipe(_SubSysInfo);
            // Writes the edited clone into the stored recipe object in place; nothing happens when
            // no clone is loaded.
            CenterTuningRecipe?.CopyTo(recipe);
        }
    }

}
