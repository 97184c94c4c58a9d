// Stand-in for the program's autofocus sequence (VisionSequence.Setup): its parameters, log rows
// and result, and a sequence that simulates an ideal lens. It steps Z through the recipe's range
// with the rough pitch, then around the best rough Z with the fine pitch; the sharpness in the
// ROI peaks where the lens is in focus. Each row is published and written to the day's CSV.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VisionCommon;

namespace VisionSequence.Setup
{
    public enum eFocusMode { Roughly, Delicately }

    public class SetupSeqParams_AutoFocus
    {
        public SetupSeqParams_AutoFocus(FovInfo fovInfo, AutoFocusRecipe autoFocusRecipe, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            AutoFocusRecipe = autoFocusRecipe;
            DisplayType = displayType;
        }

        public FovInfo FovInfo { get; }
        public AutoFocusRecipe AutoFocusRecipe { get; }
        public eDisplayType DisplayType { get; }
    }

    public class SetupSeqResultParams_AutoFocus
    {
        public int BestStep { get; set; }
        public double BestSharpness { get; set; }
        public double BestPosZ { get; set; }
    }

    /// <summary>One measured Z: its 1-based step over the whole run, the pass it belongs to, Z and the sharpness.</summary>
    public class AutoFocusLog
    {
        public string Time { get; set; }
        public int Step { get; set; }
        public string Mode { get; set; }
        public double PosZ { get; set; }
        public double Sharpness { get; set; }
    }

    public class AutoFocusSequence : SequenceBase
    {
        readonly CsvManager _CsvManager = new CsvManager();

        public AutoFocusSequence() : base(nameof(AutoFocusSequence)) { }

        /// <summary>The Z (µm) at which the simulated lens is in focus.</summary>
        const double FocusPosZ = 130;

        /// <summary>The simulated lens's depth of field (µm): the sharpness halves this far from focus.</summary>
        const double DepthOfField = 50;

        /// <summary>How long (ms) one step (Z move and grab) of the simulated machine takes.</summary>
        const int StepTimeMs = 50;

        protected override object Run(object param, CancellationToken token)
        {
            var p = (SetupSeqParams_AutoFocus)param;
            var recipe = p.AutoFocusRecipe;
            string from = p.FovInfo.GetKey();
            var logs = new List<AutoFocusLog>();

            Publish(from, VisionEventId.CLEAR_AUTO_FOCUS_LOG, null);
            Pass(p, eFocusMode.Roughly, recipe.StartPos, recipe.EndPos, recipe.RoughPitch, logs, token);
            double roughBest = logs.OrderByDescending(l => l.Sharpness).First().PosZ;
            Pass(p, eFocusMode.Delicately, Math.Max(recipe.StartPos, roughBest - recipe.RoughPitch),
                Math.Min(recipe.EndPos, roughBest + recipe.RoughPitch), recipe.FinePitch, logs, token);

            var best = logs.OrderByDescending(l => l.Sharpness).First();
            Publish(from, VisionEventId.UPDATE_AUTO_FOCUS_BEST_POS, best);
            return new SetupSeqResultParams_AutoFocus { BestStep = best.Step, BestSharpness = best.Sharpness, BestPosZ = best.PosZ };
        }

        void Pass(SetupSeqParams_AutoFocus p, eFocusMode mode, double start, double end, double pitch, List<AutoFocusLog> logs, CancellationToken token)
        {
            if (pitch <= 0 || end < start)
            {
                throw new ArgumentException($"Autofocus range {start}..{end} with pitch {pitch} is empty.");
            }
            for (int i = 0; start + i * pitch <= end + 1e-9; i++)
            {
                token.WaitHandle.WaitOne(StepTimeMs);
                token.ThrowIfCancellationRequested();
                double z = start + i * pitch;
                var log = new AutoFocusLog
                {
                    Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    Step = logs.Count + 1,
                    Mode = mode.ToString(),
                    PosZ = z,
                    Sharpness = Sharpness(p.AutoFocusRecipe.SharpnessRoi, z),
                };
                logs.Add(log);
                _CsvManager.SaveCsv(p.FovInfo.ToSubSysInfo(), log, eSaveDataType.AutoFocus);
                Publish(p.FovInfo.GetKey(), VisionEventId.UPDATE_AUTO_FOCUS_LOG, log);
            }
        }

        /// <summary>The edge energy in the ROI: its area, weighted by how far Z is from focus.</summary>
        double Sharpness(ImageRoi roi, double z)
        {
            double area = roi == null || roi.Width * roi.Height <= 0 ? 1 : roi.Width * roi.Height;
            double d = (z - FocusPosZ) / DepthOfField;
            return Math.Round(area / (1 + d * d), 3);
        }
    }
}
