/*
 * Runs a subsystem's align process sequence in Verify mode, either directly or inside a sequence
 * diagram window, and then offers the operator a relative motion by the measured delta.
 * SetCurrentAlignInfo must be called before either command, because both read the current recipe's
 * FOV type and align info. The FOV type chooses between the shared PN/AN pattern sequence, whose
 * params are built here, and the sequence and params that AlignProcSeqManager resolves from the
 * align info. A direct run reports back through the Start completion callback. A diagram run
 * reports through RunStateChanged, which reads the result from the sequence context. Both paths
 * hand a single result to CheckManualMoveDelta, and closing the diagram detaches its handlers.
 */
using Aurora.Api;
using Aurora.View;
using System;
using VisionCommon;
using VisionCommonUI;
using VisionDirector;
using VisionSequence;
using VisionSequence.Aligner;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using Position = Aurora.Api.Devices.Position;

namespace VisionUI.Aligner
{
    internal class AlignSettingViewModel : NotifyPropertyChangedBase
    {
        #region private properties
        /// <summary>
        /// Subsystem identity fixed at construction; it drives the recipe lookups, the motion
        /// director choice and the relative move.
        /// </summary>
        private SubSysInfo _SubSysInfo;
        /// <summary>
        /// Set only by SetCurrentAlignInfo. Until then both commands throw inside their try blocks
        /// and only log.
        /// </summary>
        private AlignInfo _CurrentAlignInfo;
        private AlignRecipe _CurrentAlignRecipe;
        /// <summary>
        /// The sequence the diagram's run-state handler is attached to, kept so SeqDiagram_Closed
        /// detaches from that same instance.
        /// </summary>
        private ISequence _DiagramSeq;
        Logger _Logger = new Logger(typeof(AlignSettingViewModel).Name);
        #endregion
        #region public properties
        public ICommand BtnCmdAlign { get; }
        public ICommand BtnCmdShowDiagram { get; }
        #endregion
        public AlignSettingViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            BtnCmdAlign = new DelegateCommand(Align);
            BtnCmdShowDiagram = new DelegateCommand(ShowDiagram);
        }
        /// <summary>
        /// The info is looked up by this subsystem's unit and subsystem ids plus the given align
        /// id, and the recipe is then derived from that info, so the two calls must stay in this
        /// order.
        /// </summary>
        public void SetCurrentAlignInfo(eAlignId alignId)
        {
            _CurrentAlignInfo = VisionRecipeManager.GetAlignInfo(_SubSysInfo.UnitId, _SubSysInfo.SubSysId, alignId);
            _CurrentAlignRecipe = VisionRecipeManager.GetAlignRecipe(_CurrentAlignInfo);
        }
        private void Align(object obj)
        {
            StartAlignProcSeq();
        }
        private void StartAlignProcSeq()
        {
            try
            {
                eDisplayType displayType = eDisplayType.Default;
                SeqParamsBase seqParams = null;
                ISequence seq = null;

                // Both pattern FOV types share one sequence registered under the PN_AN key, with
                // params built from the default reference-distance param. Any other type lets the
                // manager pick params and sequence from the align info.
                switch (_CurrentAlignRecipe.ProcParams.ProcFovType)
                {
                    case eProcFovType.PN_AN_PATTERN:
                    case eProcFovType.PN_ONLY_PATTERN:
                        {
                            RefDistParam refDistParam = AlignSeqUtil.GetDefaultRefDistParam();
                            seqParams = new AlignProcSeqParams_PN_AN(_CurrentAlignInfo, refDistParam, null, eDisplayType.Default, eSeqMode.FDM);
                            seq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.AlignProcSeqKey_PN_AN];
                            break;
                        }
                    default:
                        {
                            seqParams = AlignProcSeqManager.GetAlignProcSeqParams(_CurrentAlignInfo, null, displayType);
                            seq = AlignProcSeqManager.GetSeq(_CurrentAlignInfo);
                            break;
                        }
                }
                // Whatever mode the params were built with (FDM in the pattern case), this run is
                // switched to Verify.
                seqParams.SeqMode = eSeqMode.Verify;

                // A sequence still running is emergency-stopped before it is started again with
                // the new params.
                if (seq.RunState == SequenceRunState.Running)
                {
                    seq.EmergencyStop();
                }
                seq.Start(param: seqParams, onCompleted: OnAlignProcSeqCompleted, isRethrow: true);
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(StartAlignProcSeq));
            }
        }
        /// <summary>
        /// Param holds a Dictionary keyed by int for the two pattern types and a single AlignResult
        /// otherwise. A failed cast gives null, which CheckManualMoveDelta reports as an error box.
        /// </summary>
        private void OnAlignProcSeqCompleted(SequenceActionResult seqResult)
        {
            try
            {
                switch (_CurrentAlignRecipe.ProcParams.ProcFovType)
                {
                    case eProcFovType.PN_AN_PATTERN:
                    case eProcFovType.PN_ONLY_PATTERN:
                        {
                            var alignResults = seqResult.Param as Dictionary<int, AlignResult>;
                            break;
                        }
                    default:
                        {
                            var alignResult = seqResult.Param as AlignResult;
                            CheckManualMoveDelta(alignResult);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(OnAlignProcSeqCompleted));
            }
        }
        private void ShowDiagram(object obj)
        {
            try
            {
                // If a diagram window is already loaded, the method returns before opening another
                // or adding handlers a second time.
                if (SegDiagramManager.SeqDiagram != null && SegDiagramManager.SeqDiagram.IsLoaded)
                    return;
                eDisplayType displayType = eDisplayType.Default;
                SeqParamsBase seqParams = null;
                ISequence seq = null;
                // seqName selects what SegDiagramManager.Show displays; seq is resolved separately
                // only to watch its run state.
                string seqName;

                switch (_CurrentAlignRecipe.ProcParams.ProcFovType)
                {
                    case eProcFovType.PN_AN_PATTERN:
                    case eProcFovType.PN_ONLY_PATTERN:
                        {
                            RefDistParam refDistParam = AlignSeqUtil.GetDefaultRefDistParam();
                            seqParams = new AlignProcSeqParams_PN_AN(_CurrentAlignInfo, refDistParam, null, eDisplayType.Default, eSeqMode.FDM);
                            seqName = VisionKeys.AlignProcSeqKey_PN_AN;
                            seq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.AlignProcSeqKey_PN_AN];
                            break;
                        }
                    default:
                        {
                            seqParams = AlignProcSeqManager.GetAlignProcSeqParams(_CurrentAlignInfo, null, displayType);
                            seqName = AlignProcSeqManager.GetSeqName(_CurrentAlignInfo);
                            seq = AlignProcSeqManager.GetSeq(_CurrentAlignInfo);
                            break;
                        }
                }
                seqParams.SeqMode = eSeqMode.Verify;

                // The handler is attached and the sequence remembered before the window opens, so
                // SeqDiagram_Closed can later detach through _DiagramSeq.
                seq.RunStateChanged += DiagramRunStateChanged;
                _DiagramSeq = seq;
                SegDiagramManager.Show(seqName, seqParams);
                // SeqDiagram is read after Show, so the Closed handler is attached to the window
                // this call opened.
                SegDiagramManager.SeqDiagram.Closed += SeqDiagram_Closed;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(ShowDiagram));
            }
        }
        /// <summary>
        /// Unhooks from the sequence ShowDiagram subscribed to.
        /// </summary>
        private void SeqDiagram_Closed(object sender, EventArgs e)
        {
            _DiagramSeq.RunStateChanged -= DiagramRunStateChanged;
            SegDiagramManager.SeqDiagram.Closed -= SeqDiagram_Closed;
        }
        /// <summary>
        /// Acts only on Completed. The result is looked up in the sequence context under a key
        /// formatted with the align info's key, and the single-result case uses the WITH_OFFSET
        /// key.
        /// </summary>
        public void DiagramRunStateChanged(object sender, (string SeqName, SequenceRunState RunState) e)
        {
            if (e.RunState == SequenceRunState.Completed)
            {
                ISequence seq = sender as ISequence;

                switch (_CurrentAlignRecipe.ProcParams.ProcFovType)
                {
                    case eProcFovType.PN_AN_PATTERN:
                    case eProcFovType.PN_ONLY_PATTERN:
                        {
                            var alignResults = seq.SearchContext(string.Format(VisionContextKeys.CNTXT_KEY_ALIGN_RESULTS, _CurrentAlignInfo.GetKey())) as Dictionary<int, AlignResult>;
                            break;
                        }
                    default:
                        {
                            var alignResult = seq.SearchContext(string.Format(VisionContextKeys.CNTXT_KEY_ALIGN_RESULT_WITH_OFFSET, _CurrentAlignInfo.GetKey())) as AlignResult;
                            CheckManualMoveDelta(alignResult);
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// A null result shows an error and stops. Only the Ok, Marginal and NotMatching statuses
        /// go on to the question; any other status returns silently. On Yes, the move is made.
        /// </summary>
        private void CheckManualMoveDelta(AlignResult alignResult)
        {
            if (alignResult == null)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(VisionCommonUI.Resources.StrTokens.MSG_E_AlignResultIsNull));
                return;
            }
            if (alignResult.Status != AlignStatus.Ok && alignResult.Status != AlignStatus.Marginal && alignResult.Status != AlignStatus.NotMatching)
                return;

            AlignDelta delta = alignResult.Delta;
            MessageBoxResult res = MessageBoxUtil.ShowMessageBoxQuestion(string.Format(VisionCommonUI.Resources.StrTokens.MSG_Q_ConfirmMoveByAlignData, ConvertAlignDelta(delta)));
            if (res == MessageBoxResult.Yes)
            {
                MotionDirector director = AlignDirectorManager.Instance.GetDirector(_SubSysInfo);
                // The delta becomes a position and passes through the subsystem's motion director.
                // The move uses the director's result, not the raw delta.
                Position motionDelta = director.ApplyDirection(delta.ToPosition());
                // The relative move runs off the UI thread; its completion is not awaited here, and
                // a failure is shown to the operator.
                Task.Run(() =>
                {
                    try
                    {
                        VisionCommon.EquipAdapter.Instance.AlignMotionManager.RelMove(_SubSysInfo, motionDelta);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxUtil.ShowMessageBoxError(ex.Message);
                    }
                });
            }
        }
        /// <summary>
        /// The Um coordinate setting uses ToStringUm; every other unit falls back to ToString.
        /// </summary>
        private string ConvertAlignDelta(AlignDelta alignDelta)
        {
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Um)
                return alignDelta.ToStringUm();
            return alignDelta.ToString();
        }
    }
}
