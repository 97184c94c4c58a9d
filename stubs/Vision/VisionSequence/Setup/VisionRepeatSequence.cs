// Stand-in for the program's vision-repeat sequences (VisionSequence.Setup): their parameters, log
// rows and result, and two sequences that simulate an ideal camera and stage. The static run finds
// the taught pattern RepeatCount times without moving; the dynamic run moves the stage away and
// back between finds. The ideal machine finds the pattern at its train origin every time; the
// static point is that image point seen from the FOV centre through the FOV's calibrated pixel
// size X and Y. Each row is published and written to the day's CSV. A pattern that is not taught
// is not found: the run stops and reports nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using VisionCommon;

namespace VisionSequence.Setup
{
    public class SetupSeqParams_VisionRepeat
    {
        public SetupSeqParams_VisionRepeat(FovInfo fovInfo, PatternInfo patternInfo, int repeatCount, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            PatternInfo = patternInfo;
            RepeatCount = repeatCount;
            DisplayType = displayType;
        }

        public FovInfo FovInfo { get; }
        public PatternInfo PatternInfo { get; }
        public int RepeatCount { get; }
        public eDisplayType DisplayType { get; }
    }

    public class SetupSeqParams_DynamicRepeat : SetupSeqParams_VisionRepeat
    {
        public SetupSeqParams_DynamicRepeat(FovInfo fovInfo, PatternInfo patternInfo, int repeatCount, double moveDistance, eDisplayType displayType)
            : base(fovInfo, patternInfo, repeatCount, displayType)
        {
            MoveDistance = moveDistance;
        }

        /// <summary>How far (mm) the stage moves away before each find, and back.</summary>
        public double MoveDistance { get; }
    }

    public class SetupSeqResultParams_VisionRepeat
    {
        public List<ImagePoint> ImagePoints { get; } = new List<ImagePoint>();
        public List<StaticPoint> StaticPoints { get; } = new List<StaticPoint>();
    }

    public class VisionRepeatLog
    {
        public string Time { get; set; }
        public int Count { get; set; }
        public string Mode { get; set; }
        public double ImageX { get; set; }
        public double ImageY { get; set; }
        public double StaticX { get; set; }
        public double StaticY { get; set; }
    }

    public class VisionRepeatSequence : SequenceBase
    {
        readonly CsvManager _CsvManager = new CsvManager();
        readonly bool _IsDynamic;

        public VisionRepeatSequence(bool isDynamic) : base(isDynamic ? "VisionRepeatDynamicSequence" : nameof(VisionRepeatSequence))
        {
            _IsDynamic = isDynamic;
        }

        /// <summary>How long (ms) one step (grab and find) of the simulated machine takes.</summary>
        const int StepTimeMs = 50;

        protected override object Run(object param, CancellationToken token)
        {
            var p = (SetupSeqParams_VisionRepeat)param;
            if (p.PatternInfo == null || !p.PatternInfo.IsRegistered)
            {
                throw new InvalidOperationException($"{p.PatternInfo?.PatternName ?? "No pattern"} is not taught for {p.FovInfo.FovName}; nothing to find.");
            }
            var fovRecipe = VisionRecipeManager.GetFovRecipe(p.FovInfo);
            var camera = VisionEnv.AuroraEnv.DeviceManager[fovRecipe.CamRecipe.CamId.ToString()] as CameraBase;
            var imageCenter = new ImagePoint((camera?.ImageWidth ?? 0) / 2.0, (camera?.ImageHeight ?? 0) / 2.0);
            var result = new SetupSeqResultParams_VisionRepeat();

            for (int i = 1; i <= p.RepeatCount; i++)
            {
                token.WaitHandle.WaitOne(StepTimeMs);
                token.ThrowIfCancellationRequested();
                // The ideal stage comes back exactly, so a dynamic find sees what a static one sees.
                var found = (ImagePoint)p.PatternInfo.TrainParam.TrainOrigin.Origin.Clone();
                var center = fovRecipe.CalFovRecipe.FovCenter;
                var pixelSize = fovRecipe.CalFovRecipe.PixelSize;
                var staticPoint = new StaticPoint(center.X + (found.X - imageCenter.X) * pixelSize.X, center.Y + (found.Y - imageCenter.Y) * pixelSize.Y);
                result.ImagePoints.Add(found);
                result.StaticPoints.Add(staticPoint);

                var log = new VisionRepeatLog
                {
                    Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    Count = i,
                    Mode = _IsDynamic ? "Dynamic" : "Static",
                    ImageX = found.X,
                    ImageY = found.Y,
                    StaticX = staticPoint.X,
                    StaticY = staticPoint.Y,
                };
                _CsvManager.SaveCsv(p.FovInfo.ToSubSysInfo(), log, eSaveDataType.VisionRepeat);
                Publish(p.FovInfo.GetKey(), VisionEventId.UPDATE_VISION_REPEAT_LOG, log);
            }
            return result;
        }
    }
}
