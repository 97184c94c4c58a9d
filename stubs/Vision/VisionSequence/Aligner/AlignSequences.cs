// Stand-in for the program's align sequences (VisionSequence.Aligner), simulating an ideal machine:
// each FOV mark is found where its reference point lies once moved by the stage's recorded moves
// (EquipAdapter), and the real aligner computes the delta from those points. A run publishes the
// pattern, align and pattern-distance results, writes the align and distance log rows, leaves its
// result in the sequence context and hands it to onCompleted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api.DataType;
using Aurora.Api.Devices;
using VisionAligner;
using VisionCommon;
using VisionDirector;
using VisionInspector;

namespace VisionSequence.Aligner
{
    public static class AlignSeqUtil
    {
        /// <summary>
        /// The returned parameter carries nothing, and the PN/AN parameters take it without reading
        /// it, so the PN/AN run measures once whatever is passed.
        /// </summary>
        public static RefDistParam GetDefaultRefDistParam() => new RefDistParam();

        /// <summary>One measurement of every FOV mark of the align's subsystem, and the delta from them.</summary>
        internal static AlignResult MeasureAndAlign(AlignProcSeqParams param, int alignCnt, Dictionary<eFovId, PatternResult> patternResults, List<PatternDistanceResult> distanceResults)
        {
            AlignInfo alignInfo = param.AlignInfo;
            SubSysInfo subSysInfo = param.SubSysInfo;
            AlignRecipe recipe = VisionRecipeManager.GetAlignRecipe(alignInfo);
            Position pose = AlignDirectorManager.Instance.GetDirector(subSysInfo).ToStaticFrame(EquipAdapter.Instance.AlignMotionManager.GetPosition(subSysInfo));
            StaticPoint origin = VisionRecipeManager.GetThetaOrigin(subSysInfo);

            var refPoints = new List<DoublePoint>();
            var measPoints = new List<DoublePoint>();
            foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos(subSysInfo))
            {
                StaticPoint refPoint = VisionRecipeManager.GetRefPoint(subSysInfo, fovInfo.FovId);
                DoublePoint measPoint = MathUtil.Rotate(refPoint, Angle.CreateWithDegree(pose.T), origin) + new StaticPoint(pose.X, pose.Y);
                refPoints.Add(refPoint);
                measPoints.Add(measPoint);
                patternResults[fovInfo.FovId] = MakePatternResult(fovInfo, alignInfo.AlignId, refPoint, measPoint, pose.T);
            }

            AlignResult result = AlignAgentManager.GetAlignAgent(alignInfo).Align(refPoints, measPoints, 1);
            result.Delta.X += recipe.AlignOffset.X;
            result.Delta.Y += recipe.AlignOffset.Y;
            result.Delta.T = Angle.CreateWithDegree(result.Delta.T.Degree + recipe.AlignOffset.T);
            result.AlignName = alignInfo.AlignName;
            result.AlignCnt = alignCnt;
            result.DisplayType = param.DisplayType;
            bool inLimit = Math.Abs(result.Delta.X) <= recipe.AlignLimit.X && Math.Abs(result.Delta.Y) <= recipe.AlignLimit.Y
                && Math.Abs(result.Delta.T.Degree) <= recipe.AlignLimit.T;
            result.Status = inLimit ? AlignStatus.Ok : AlignStatus.Error;

            if (recipe.InspParams.UseInspection)
            {
                var fovIds = patternResults.Keys.ToList();
                for (int i = 0; i + 1 < refPoints.Count; i++)
                {
                    double distance = MathUtil.CalculateDistance(measPoints[i], measPoints[i + 1]);
                    double err = Math.Abs(distance - MathUtil.CalculateDistance(refPoints[i], refPoints[i + 1]));
                    distanceResults.Add(new PatternDistanceResult
                    {
                        StartFov = fovIds[i],
                        EndFov = fovIds[i + 1],
                        Distance = distance,
                        ErrRange = err,
                        InspStatus = err <= recipe.AlignTgtDist.ErrRange ? InspStatus.GOOD : InspStatus.NG
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The mark as the FOV's camera sees it: the stand-in camera looks at the FOV centre with
        /// 1 µm a pixel. The pattern is the align's main process pattern of the FOV.
        /// </summary>
        static PatternResult MakePatternResult(FovInfo fovInfo, eAlignId alignId, DoublePoint refPoint, DoublePoint measPoint, double degree)
        {
            FovRecipe fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
            StaticPoint center = fovRecipe.CalFovRecipe.FovCenter;
            ImageSize size = CameraAgentManager.GetCameraAgent(fovInfo)?.GetImageSize() ?? new ImageSize(0, 0);
            var position = new ImagePoint(size.Width / 2.0 + MathUtil.ConvertUnitMilliToMicro(measPoint.X - center.X),
                size.Height / 2.0 + MathUtil.ConvertUnitMilliToMicro(measPoint.Y - center.Y));
            var offset = new ImagePoint(MathUtil.ConvertUnitMilliToMicro(measPoint.X - refPoint.X), MathUtil.ConvertUnitMilliToMicro(measPoint.Y - refPoint.Y));
            int patternId = fovRecipe.PatternRecipe.ProcPatternInfos
                .FirstOrDefault(p => p.ProcId == alignId.ToString() && p.ProcPatternId == eProcPatternId.Main)?.PatternId ?? 0;
            return new PatternResult
            {
                FovId = fovInfo.FovId,
                PatternIndex = new FovPatternIndex(fovInfo.ToSubSysInfo(), fovInfo.FovId, patternId, 0),
                Status = eFoundStatus.FOUND,
                Results = new List<BaseResult> { new ModelFinderResult(position, offset, Angle.CreateWithDegree(degree), 1.0) }
            };
        }

        internal static void PublishDistances(SubSysInfo subSysInfo, List<PatternDistanceResult> distanceResults)
        {
            if (distanceResults.Count == 0)
            {
                return;
            }
            new CsvManager().SaveCsv(subSysInfo, distanceResults.Select(r => PatternDistanceResultItemManager.GetPatternDistanceResultItem(subSysInfo, r)).ToList(), eSaveDataType.PatternDistanceResults);
            AlignProcSeq.PublishResult(subSysInfo.GetKey(), VisionEventId.UPDATE_PATTERN_DISTANCE_RESULTS, distanceResults);
        }
    }

    /// <summary>Measures and aligns once; moves nothing (both screens start it in Verify mode).</summary>
    public class AlignProcSeq : SequenceBase
    {
        public AlignProcSeq(string name) : base(name) { }

        internal static void PublishResult(string from, string eventId, object param) => Publish(from, eventId, param);

        protected override object Run(object param, CancellationToken token)
        {
            var seqParams = (AlignProcSeqParams)param;
            SubSysInfo subSysInfo = seqParams.SubSysInfo;
            var patternResults = new Dictionary<eFovId, PatternResult>();
            var distanceResults = new List<PatternDistanceResult>();
            AlignResult result = AlignSeqUtil.MeasureAndAlign(seqParams, 1, patternResults, distanceResults);
            foreach (var pair in patternResults)
            {
                FovInfo fovInfo = VisionRecipeManager.GetFovInfo(subSysInfo, pair.Key);
                Publish(fovInfo.GetKey(), VisionEventId.UPDATE_PATTERN_RESULT, pair.Value);
            }
            new CsvManager().SaveCsv(subSysInfo, AlignResultItemManager.GetAlignResultItem(subSysInfo, result), eSaveDataType.OffsetResult);
            Publish(subSysInfo.GetKey(), VisionEventId.UPDATE_ALIGN_RESULT, result);
            AlignSeqUtil.PublishDistances(subSysInfo, distanceResults);
            SequenceContext.SetContext(this, string.Format(VisionContextKeys.CNTXT_KEY_ALIGN_RESULT_WITH_OFFSET, seqParams.AlignInfo.GetKey()), result);
            return result;
        }
    }

    /// <summary>Measures and aligns once, as index 0 of its results; moves nothing.</summary>
    public class AlignProcSeq_PN_AN : SequenceBase
    {
        public AlignProcSeq_PN_AN() : base(VisionKeys.AlignProcSeqKey_PN_AN) { }

        /// <summary>
        /// As in AlignProcSeq, token is never checked. The result sits only at index 0, with
        /// alignCnt 0, and MeasureResults[0] holds just the first found result of the first FOV
        /// that the dictionary enumerates.
        /// </summary>
        protected override object Run(object param, CancellationToken token)
        {
            var seqParams = (AlignProcSeqParams_PN_AN)param;
            SubSysInfo subSysInfo = seqParams.SubSysInfo;
            var resultsParam = new AlignResultsParam();
            var patternResults = new Dictionary<eFovId, PatternResult>();
            var distanceResults = new List<PatternDistanceResult>();
            resultsParam.AlignResults[0] = AlignSeqUtil.MeasureAndAlign(seqParams, 0, patternResults, distanceResults);
            resultsParam.MeasureResults[0] = patternResults.Values.FirstOrDefault()?.Results.FirstOrDefault();
            foreach (var pair in patternResults)
            {
                FovInfo fovInfo = VisionRecipeManager.GetFovInfo(subSysInfo, pair.Key);
                Publish(fovInfo.GetKey(), VisionEventId.UPDATE_PATTERN_RESULTS, new Dictionary<int, PatternResult> { [0] = pair.Value });
            }
            new CsvManager().SaveCsv(subSysInfo, resultsParam.AlignResults.Values.Select(r => AlignResultItemManager.GetAlignResultItem(subSysInfo, r)).ToList(), eSaveDataType.OffsetResult);
            Publish(subSysInfo.GetKey(), VisionEventId.UPDATE_ALIGN_RESULTS, resultsParam);
            AlignSeqUtil.PublishDistances(subSysInfo, distanceResults);
            SequenceContext.SetContext(this, string.Format(VisionContextKeys.CNTXT_KEY_ALIGN_RESULTS, seqParams.AlignInfo.GetKey()), resultsParam.AlignResults);
            return resultsParam.AlignResults;
        }
    }

    public static class AlignProcSeqManager
    {
        /// <summary>The sequence of the align recipe's process FOV type.</summary>
        public static string GetSeqName(AlignInfo alignInfo) =>
            string.Format(VisionKeys.AlignProcSeqKey, VisionRecipeManager.GetAlignRecipe(alignInfo).ProcParams.ProcFovType);

        public static Aurora.Api.ISequence GetSeq(AlignInfo alignInfo) => VisionEnv.AuroraEnv.SequenceEntry[GetSeqName(alignInfo)];

        /// <summary>
        /// The parameters do not keep requester, and the mode is the constructor's default, Auto.
        /// </summary>
        public static SeqParamsBase GetAlignProcSeqParams(AlignInfo alignInfo, object requester, eDisplayType displayType) =>
            new AlignProcSeqParams(alignInfo, requester, displayType);
    }

    public static class AlignSequences
    {
        /// <summary>Registers the PN/AN align sequence and one align sequence per other process FOV type.</summary>
        public static void Register(AuroraEnvironment env)
        {
            foreach (eProcFovType fovType in Enum.GetValues(typeof(eProcFovType)))
            {
                if (fovType == eProcFovType.PN_AN_PATTERN || fovType == eProcFovType.PN_ONLY_PATTERN)
                {
                    continue;
                }
                string name = string.Format(VisionKeys.AlignProcSeqKey, fovType);
                env.SequenceEntry[name] = new AlignProcSeq(name);
            }
            env.SequenceEntry[VisionKeys.AlignProcSeqKey_PN_AN] = new AlignProcSeq_PN_AN();
        }
    }
}
