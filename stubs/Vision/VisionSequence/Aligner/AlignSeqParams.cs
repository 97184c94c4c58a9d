// Stand-in for the program's align sequence parameters (VisionSequence.Aligner): the run modes, the
// parameters of an align run, the reference-distance parameter of the PN/AN run, the context keys
// a finished run leaves its result under, and the log row of a pattern result.
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Aurora.Api;
using VisionCommon;

namespace VisionSequence
{
    /// <summary>The run mode; the screens start align runs in Verify, and the stand-in's runs measure once in any mode.</summary>
    public enum eSeqMode { Auto, FDM, Verify }

    public abstract class SeqParamsBase
    {
        protected SeqParamsBase(SubSysInfo subSysInfo, eDisplayType displayType, eSeqMode seqMode)
        {
            SubSysInfo = subSysInfo;
            DisplayType = displayType;
            SeqMode = seqMode;
        }

        public SubSysInfo SubSysInfo { get; }
        public eDisplayType DisplayType { get; }
        public eSeqMode SeqMode { get; set; }
    }

    public static class VisionContextKeys
    {
        /// <summary>The PN/AN run's Dictionary&lt;int, AlignResult&gt;, per align key ({0}).</summary>
        public const string CNTXT_KEY_ALIGN_RESULTS = "AlignResults_{0}";
        /// <summary>The align run's AlignResult with the recipe's offset added, per align key ({0}).</summary>
        public const string CNTXT_KEY_ALIGN_RESULT_WITH_OFFSET = "AlignResultWithOffset_{0}";
    }

    /// <summary>What each sequence left in its context, looked up by key.</summary>
    public static class SequenceContext
    {
        static readonly ConditionalWeakTable<ISequence, Dictionary<string, object>> _Contexts = new ConditionalWeakTable<ISequence, Dictionary<string, object>>();

        public static void SetContext(ISequence seq, string key, object value)
        {
            var context = _Contexts.GetOrCreateValue(seq);
            lock (context)
            {
                context[key] = value;
            }
        }

        public static object SearchContext(this ISequence seq, string key)
        {
            var context = _Contexts.GetOrCreateValue(seq);
            lock (context)
            {
                return context.TryGetValue(key, out object value) ? value : null;
            }
        }
    }
}

namespace VisionSequence.Aligner
{
    public class AlignProcSeqParams : SeqParamsBase
    {
        public AlignProcSeqParams(AlignInfo alignInfo, object requester, eDisplayType displayType, eSeqMode seqMode = eSeqMode.Auto)
            : base(alignInfo.ToSubSysInfo(), displayType, seqMode)
        {
            AlignInfo = alignInfo;
        }

        public AlignInfo AlignInfo { get; }
    }

    /// <summary>The PN/AN run's reference-distance parameter; the stand-in's run measures once.</summary>
    public class RefDistParam
    {
    }

    public class AlignProcSeqParams_PN_AN : AlignProcSeqParams
    {
        public AlignProcSeqParams_PN_AN(AlignInfo alignInfo, RefDistParam refDistParam, object requester, eDisplayType displayType, eSeqMode seqMode)
            : base(alignInfo, requester, displayType, seqMode)
        {
        }
    }

    public class PatternResultItem
    {
        public string Time { get; set; }
        public eFovId FovId { get; set; }
        public int PatternId { get; set; }
        public eFoundStatus Status { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() =>
            string.Join(", ", Time, FovId, PatternId, Status, X.ToString("0.000", CultureInfo.InvariantCulture), Y.ToString("0.000", CultureInfo.InvariantCulture));
    }

    public class PatternResultItemManager : ItemManagerBase
    {
        /// <summary>The row of a pattern result: its first found position in the image.</summary>
        public static PatternResultItem GetPatternResultItem(SubSysInfo subSysInfo, PatternResult patternResult)
        {
            ImagePoint position = patternResult.Results?.FirstOrDefault()?.Position ?? new ImagePoint();
            return new PatternResultItem
            {
                Time = GetTimeStamp(subSysInfo, patternResult),
                FovId = patternResult.FovId,
                PatternId = patternResult.PatternIndex?.PatternId ?? 0,
                Status = patternResult.Status,
                X = position.X,
                Y = position.Y
            };
        }
    }
}
