// Stand-in for the program's center-tuning sequence (VisionSequence.Setup): its parameters and a
// sequence that simulates an ideal stage carrying a misplaced material. Each step measures the
// remaining offset (X, Y in µm, T in degrees), reports it as the delta and corrects a share of it,
// so the deltas shrink towards zero; it stops after the recipe's MaxCnt steps and reports the count.
using System;
using System.Threading;
using Aurora.Api.Devices;
using VisionCommon;

namespace VisionSequence.Setup
{
    public class SetupSeqParams_CenterTuning
    {
        public SetupSeqParams_CenterTuning(SubSysInfo subSysInfo, CenterTuningRecipe centerTuningRecipe, eDisplayType displayType)
        {
            SubSysInfo = subSysInfo;
            CenterTuningRecipe = centerTuningRecipe;
            DisplayType = displayType;
        }

        public SubSysInfo SubSysInfo { get; }
        public CenterTuningRecipe CenterTuningRecipe { get; }
        public eDisplayType DisplayType { get; }

        /// <summary>Called with each delta the run measures.</summary>
        public Action<Position> CallBackAlignDelta { get; set; }
    }

    public class CenterTuningSequence : SequenceBase
    {
        public CenterTuningSequence() : base(nameof(CenterTuningSequence)) { }

        /// <summary>Where the simulated material lies off centre when a run starts.</summary>
        static readonly Position InitialOffset = new Position(120, -80, 0.5);

        /// <summary>The share of each commanded correction the simulated stage carries out.</summary>
        const double CorrectionRatio = 0.5;

        /// <summary>How long (ms) one step (grab, align and stage move) of the simulated machine takes.</summary>
        const int StepTimeMs = 50;

        protected override object Run(object param, CancellationToken token)
        {
            var p = (SetupSeqParams_CenterTuning)param;
            var offset = new Position(InitialOffset.X, InitialOffset.Y, InitialOffset.T);
            int count = 0;
            while (count < p.CenterTuningRecipe.MaxCnt)
            {
                token.WaitHandle.WaitOne(StepTimeMs);
                token.ThrowIfCancellationRequested();
                p.CallBackAlignDelta?.Invoke(new Position(offset.X, offset.Y, offset.T));
                count++;
                offset = new Position(offset.X * (1 - CorrectionRatio), offset.Y * (1 - CorrectionRatio), offset.T * (1 - CorrectionRatio));
            }
            return count;
        }
    }
}
