// Stand-in for the program's pattern-finding sequence (VisionSequence.Pattern) on an ideal
// machine: PatternFinder finds a registered pattern where it was taught; a pattern not registered
// for its FOV is not found, and the sequence then asks the operator (PATTERN_FORCE_OK_REQUEST) and
// waits for the answer. A BCR find is also logged (CSV) and published (UPDATE_BCR_RESULT).
using System;
using System.Collections.Generic;
using System.Threading;
using Aurora;
using Aurora.Api;
using VisionCommon;
using VisionSequence.Grab;

namespace VisionSequence.Pattern
{
    /// <summary>A Force OK request: the requester waits until IsDone, then reads PatternResult.</summary>
    public class ForceOkReqParam
    {
        public FovInfo FovInfo { get; set; }
        public PatternIndex PatternIndex { get; set; }
        public object FindImage { get; set; }
        public PatternResult PatternResult { get; set; }
        volatile bool _isDone;
        public bool IsDone { get => _isDone; set => _isDone = value; }
    }

    public class PatternFindParam
    {
        public FovInfo FovInfo { get; set; }
        public PatternIndex PatternIndex { get; set; }
        /// <summary>The pattern is a barcode mark: the result goes to the BCR log.</summary>
        public bool IsBcr { get; set; }
    }

    public class PatternFindSequence : ISequence
    {
        readonly Logger _logger = new Logger(nameof(PatternFindSequence));
        volatile bool _stop;

        public string Name => VisionKeys.PatternFindSeqKey;
        public SequenceRunState RunState { get; private set; } = SequenceRunState.Idle;
        public event EventHandler<(string SeqName, SequenceRunState RunState)> RunStateChanged;

        /// <summary>param is a PatternFindParam; onCompleted gets the PatternResult.</summary>
        public void Start(object param, Action<SequenceActionResult> onCompleted, bool isRethrow)
        {
            var findParam = (PatternFindParam)param;
            _stop = false;
            SetRunState(SequenceRunState.Running);
            new Thread(() =>
            {
                try
                {
                    PatternResult result = Find(findParam);
                    if (result != null)
                    {
                        if (findParam.IsBcr)
                        {
                            var subSysInfo = findParam.FovInfo.ToSubSysInfo();
                            new CsvManager().SaveCsv(subSysInfo, BcrResultItemManager.GetBcrResultItem(subSysInfo, result), eSaveDataType.BCR);
                            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(subSysInfo.GetKey(), VisionEventId.UPDATE_BCR_RESULT, result));
                        }
                        onCompleted?.Invoke(new SequenceActionResult(result));
                    }
                }
                catch (Exception ex)
                {
                    _logger.E(ex.Message, nameof(Start));
                }
                SetRunState(SequenceRunState.Idle);
            }) { IsBackground = true }.Start();
        }

        /// <summary>The result, or null when stopped while waiting for the operator.</summary>
        PatternResult Find(PatternFindParam findParam)
        {
            FovInfo fovInfo = findParam.FovInfo;
            PatternAgentBase agent = findParam.PatternIndex is FovPatternIndex
                ? FovPatternAgentManager.GetAgent(fovInfo.ToSubSysInfo())
                : CamPatternAgentManager.GetAgent(VisionRecipeManager.GetCamRecipe(fovInfo).CamId);
            PatternInfo patternInfo = agent.GetPatternInfo(findParam.PatternIndex);
            var camera = CameraAgentManager.GetCameraAgent(fovInfo);
            GrabImage image = camera?.Grab() ?? new GrabImage(2448, 2048);
            var result = new PatternResult { FovId = fovInfo.FovId, PatternIndex = (PatternIndex)findParam.PatternIndex.Clone() };

            bool isOfFov = findParam.PatternIndex is not FovPatternIndex f || f.FovId == fovInfo.FovId;
            List<BaseResult> found = patternInfo != null && isOfFov ? PatternFinder.Find(patternInfo, image) : null;
            if (found != null)
            {
                result.Status = eFoundStatus.FOUND;
                result.Results = found;
                _logger.I($"{fovInfo.GetKey()} pattern {findParam.PatternIndex} found at {found[0].Position}", nameof(Find));
                return result;
            }

            _logger.I($"{fovInfo.GetKey()} pattern {findParam.PatternIndex} not found: Force OK request", nameof(Find));
            var request = new ForceOkReqParam { FovInfo = fovInfo, PatternIndex = findParam.PatternIndex, FindImage = image, PatternResult = result };
            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(fovInfo.GetKey(), VisionEventId.PATTERN_FORCE_OK_REQUEST, request));
            while (!request.IsDone)
            {
                if (_stop) return null;
                Thread.Sleep(50);
            }
            return request.PatternResult;
        }

        public void Stop() => _stop = true;

        public void EmergencyStop() => _stop = true;

        void SetRunState(SequenceRunState state)
        {
            RunState = state;
            RunStateChanged?.Invoke(this, (Name, state));
        }
    }

    public static class PatternSequences
    {
        /// <summary>Registers the pattern-finding sequence, as the program's controller does.</summary>
        public static void Register(AuroraEnvironment env)
        {
            env.SequenceEntry[VisionKeys.PatternFindSeqKey] = new PatternFindSequence();
        }
    }
}

namespace VisionCommon
{
    public static partial class VisionKeys
    {
        public const string PatternFindSeqKey = "PatternFindSeq";
    }
}
