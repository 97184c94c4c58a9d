// Stand-in for the program's pattern model (VisionCommon): pattern indexes and infos, the find
// results, the vision library's pattern finder (PatternFinder), and the pattern agents, a store of
// pattern infos per FOV (FovPatternAgent, one per subsystem) or per camera (CamPatternAgent), kept
// as an XML file in the recipe folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace VisionCommon
{
    public enum ePatternType { MODEL_FINDER, Model = MODEL_FINDER, FIBUCIAL, PATTERN_MATCHING, LINEFINDER_2, LINE_INTERSECTION }

    public enum eFoundStatus { NOT_FOUND, FOUND, NOT_FOUND_RETRY }

    /// <summary>Names a pattern: its number and its sub number (0 is the main pattern).</summary>
    [XmlInclude(typeof(FovPatternIndex)), XmlInclude(typeof(CamPatternIndex))]
    public abstract class PatternIndex : ICloneable
    {
        public int PatternId { get; set; }
        public int PatternSubId { get; set; }

        public object Clone() => MemberwiseClone();
    }

    public class FovPatternIndex : PatternIndex
    {
        public FovPatternIndex() { }

        public FovPatternIndex(SubSysInfo subSysInfo, eFovId fovId, int patternId, int patternSubId)
        {
            UnitId = subSysInfo.UnitId;
            SubSysId = subSysInfo.SubSysId;
            FovId = fovId;
            PatternId = patternId;
            PatternSubId = patternSubId;
        }

        public FovPatternIndex(FovInfo fovInfo, string fovName, int patternId, int patternSubId = 0)
            : this(fovInfo, fovInfo.FovId, patternId, patternSubId)
        {
        }

        public eUnitId UnitId { get; set; }
        public eSubSysId SubSysId { get; set; }
        public eFovId FovId { get; set; }

        public override string ToString() => $"{FovId}_{PatternId}_{PatternSubId}";
    }

    public class CamPatternIndex : PatternIndex
    {
        public CamPatternIndex() { }

        public CamPatternIndex(eCamId camId, int patternId, int patternSubId = 0)
        {
            CamId = camId;
            PatternId = patternId;
            PatternSubId = patternSubId;
        }

        public eCamId CamId { get; set; }

        public override string ToString() => $"{CamId}_{PatternId}_{PatternSubId}";
    }

    public class LightParam
    {
        public eLightId LightId { get; set; }
        public int Ch { get; set; }
    }

    public class LightInfo
    {
        public List<LightParam> LightParams { get; set; } = new List<LightParam>();
    }

    /// <summary>A rectangle in image pixels, held as its centre and size; its corner X, Y follows them.</summary>
    public class ImageRoi
    {
        public ImageRoi() { }
        public ImageRoi(double x, double y, double width, double height)
        {
            CenterX = x + width / 2;
            CenterY = y + height / 2;
            Width = width;
            Height = height;
        }

        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double X => CenterX - Width / 2;
        public double Y => CenterY - Height / 2;
        public double Width { get; set; }
        public double Height { get; set; }

        public ImagePoint Center => new ImagePoint(CenterX, CenterY);
        public override string ToString() => $"({X:0.#}, {Y:0.#}, {Width:0.#} x {Height:0.#})";
    }

    public class Cross
    {
        public ImagePoint Origin { get; set; } = new ImagePoint();
        public Angle Angle { get; set; } = new Angle();
    }

    public class ImageTrainParam
    {
        public Cross TrainOrigin { get; set; } = new Cross();
    }

    /// <summary>
    /// A pattern: its name, type, lights and, once trained, the ROI it was taught on and the train
    /// origin (the point a find reports).
    /// </summary>
    [XmlInclude(typeof(FovPatternInfo)), XmlInclude(typeof(CamPatternInfo))]
    public abstract class PatternInfo : ICloneable
    {
        public string PatternName { get; set; }
        public ePatternType PatternType { get; set; }
        public LightInfo LightInfo { get; set; } = new LightInfo();
        public ImageRoi TrainRoi { get; set; }
        public ImageTrainParam TrainParam { get; set; } = new ImageTrainParam();

        /// <summary>A pattern is registered (can be found) once it was taught on an ROI.</summary>
        public bool IsRegistered => TrainRoi != null;

        public abstract PatternIndex GetPatternIndex();
        public int GetPatternId() => GetPatternIndex().PatternId;

        /// <summary>A deep copy, made by an XML round trip.</summary>
        public object Clone()
        {
            var serializer = new XmlSerializer(typeof(PatternInfo));
            using var stream = new MemoryStream();
            serializer.Serialize(stream, this);
            stream.Position = 0;
            return serializer.Deserialize(stream);
        }
    }

    public class FovPatternInfo : PatternInfo
    {
        public FovPatternIndex PatternIndex { get; set; } = new FovPatternIndex();
        public override PatternIndex GetPatternIndex() => PatternIndex;
    }

    public class CamPatternInfo : PatternInfo
    {
        public CamPatternIndex PatternIndex { get; set; } = new CamPatternIndex();
        public override PatternIndex GetPatternIndex() => PatternIndex;
    }

    public abstract partial class BaseResult
    {
        protected BaseResult() { }
        protected BaseResult(ImagePoint position)
        {
            Position = position;
        }

        public ImagePoint Position { get; set; }
    }

    public class ModelFinderResult : BaseResult
    {
        public ModelFinderResult(ImagePoint position, ImagePoint offset, Angle angle, double score) : base(position)
        {
            Offset = offset;
            Angle = angle;
            Score = score;
        }

        public ImagePoint Offset { get; set; }
        public Angle Angle { get; set; }
        public double Score { get; set; }
    }

    public class PatternMatchingResult : ModelFinderResult
    {
        public PatternMatchingResult(ImagePoint position, ImagePoint offset, Angle angle, double score) : base(position, offset, angle, score) { }
    }

    public class LineFinderResult : BaseResult
    {
        public LineFinderResult(ImagePoint position, Angle angle, ImagePoint startPoint, ImagePoint endPoint) : base(position)
        {
            Angle = angle;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Angle Angle { get; set; }
        public ImagePoint StartPoint { get; set; }
        public ImagePoint EndPoint { get; set; }
    }

    public class LineIntersectionResult : BaseResult
    {
        public LineIntersectionResult(ImagePoint position, ImagePoint offset, LineFinderResult line1, LineFinderResult line2) : base(position)
        {
            Offset = offset;
            Line1 = line1;
            Line2 = line2;
        }

        public ImagePoint Offset { get; set; }
        public LineFinderResult Line1 { get; set; }
        public LineFinderResult Line2 { get; set; }
    }

    /// <summary>Where a fixture pattern was found relative to where it was taught.</summary>
    public class FixtureResult
    {
        public ImagePoint Origin { get; set; }
        public ImagePoint Offset { get; set; }
        public Angle Rotation { get; set; }
    }

    public class PatternResult : ICloneable
    {
        public eFovId FovId { get; set; }
        public PatternIndex PatternIndex { get; set; }
        public eFoundStatus Status { get; set; } = eFoundStatus.NOT_FOUND;
        public IEnumerable<BaseResult> Results { get; set; }
        public object MoreInfo { get; set; }
        /// <summary>The centre the line patterns were found about (SetLineCenterPoint).</summary>
        public ImagePoint LineCenterPoint { get; set; }
        public DateTime Time { get; set; } = DateTime.Now;

        public object Clone()
        {
            var clone = (PatternResult)MemberwiseClone();
            clone.PatternIndex = PatternIndex?.Clone() as PatternIndex;
            clone.Results = Results?.ToList();
            return clone;
        }
    }

    public static class PatternConstants
    {
        /// <summary>Pattern numbers a FOV or camera offers in its pattern list.</summary>
        public const int MAX_PATTERN_COUNT = 10;

        public static bool IsFixturePatternType(ePatternType patternType) =>
            patternType == ePatternType.MODEL_FINDER || patternType == ePatternType.FIBUCIAL || patternType == ePatternType.PATTERN_MATCHING;

        public static bool IsLinePatternType(ePatternType patternType) =>
            patternType == ePatternType.LINEFINDER_2 || patternType == ePatternType.LINE_INTERSECTION;
    }

    public static class PatternUtil
    {
        public static string GetPatternDescription(PatternInfo patternInfo) =>
            $"[{patternInfo.GetPatternId()}] {patternInfo.PatternName} ({patternInfo.PatternType}{(patternInfo.IsRegistered ? "" : ", not registered")})";
    }

    /// <summary>
    /// The vision library's pattern find on an ideal machine: a registered pattern is found where
    /// it was taught, when that point lies inside the ROI, if one is given and drawn (not empty).
    /// </summary>
    public static class PatternFinder
    {
        /// <summary>The found results, or null when the pattern is not found.</summary>
        public static List<BaseResult> Find(PatternInfo patternInfo, GrabImage image, ImageRoi roi = null)
        {
            ImagePoint taught = patternInfo.TrainParam.TrainOrigin.Origin;
            if (!patternInfo.IsRegistered
                || roi != null && (roi.Width != 0 || roi.Height != 0) && (taught.X < roi.X || taught.X > roi.X + roi.Width || taught.Y < roi.Y || taught.Y > roi.Y + roi.Height))
            {
                return null;
            }
            ImagePoint center = IpAdapter.Instance.IpEnvironment.GetImageCenter(image);
            return new List<BaseResult> { new ModelFinderResult(taught, (ImagePoint)(taught - center), Angle.CreateWithDegree(0), 1.0) };
        }
    }

    /// <summary>The pattern infos of one subsystem's FOVs or of one camera, kept in one XML file.</summary>
    public abstract class PatternAgentBase
    {
        readonly string _path;
        List<PatternInfo> _patternInfos = new List<PatternInfo>();

        protected PatternAgentBase(string path)
        {
            _path = path;
            LoadPatterns();
        }

        /// <summary>Whether the index names a pattern that the FOV uses.</summary>
        protected abstract bool IsOfFov(PatternIndex index, eFovId fovId);

        public void LoadPatterns()
        {
            _patternInfos = new List<PatternInfo>();
            if (File.Exists(_path))
            {
                using var stream = File.OpenRead(_path);
                _patternInfos = (List<PatternInfo>)new XmlSerializer(typeof(List<PatternInfo>)).Deserialize(stream);
            }
        }

        public PatternInfo GetPatternInfo(PatternIndex patternIndex) =>
            _patternInfos.FirstOrDefault(p => SameIndex(p.GetPatternIndex(), patternIndex));

        /// <summary>The FOV's main pattern with that number.</summary>
        public PatternInfo GetPatternInfo(FovInfo fovInfo, int patternId) =>
            _patternInfos.FirstOrDefault(p => IsOfFov(p.GetPatternIndex(), fovInfo.FovId) && p.GetPatternId() == patternId && p.GetPatternIndex().PatternSubId == 0);

        public bool IsPatternExist(FovInfo fovInfo, int patternId) => GetPatternInfo(fovInfo, patternId) != null;

        /// <summary>The FOV's main patterns in pattern-number order.</summary>
        public List<PatternInfo> GetMainPatterns(FovInfo fovInfo) => GetMainPatterns(fovInfo, fovInfo.FovId);

        public List<PatternInfo> GetMainPatterns(SubSysInfo subSysInfo, eFovId fovId) =>
            _patternInfos.Where(p => IsOfFov(p.GetPatternIndex(), fovId) && p.GetPatternIndex().PatternSubId == 0)
                .OrderBy(p => p.GetPatternId()).ToList();

        /// <summary>The main pattern and its sub patterns, in sub-number order.</summary>
        public List<PatternInfo> GetMainSubPatterns(PatternInfo patternInfo) =>
            _patternInfos.Where(p => SamePattern(p.GetPatternIndex(), patternInfo.GetPatternIndex()))
                .OrderBy(p => p.GetPatternIndex().PatternSubId).ToList();

        /// <summary>Stores the info (replacing the one with the same index) and writes the file.</summary>
        public void Save(PatternInfo patternInfo)
        {
            _patternInfos.RemoveAll(p => SameIndex(p.GetPatternIndex(), patternInfo.GetPatternIndex()));
            _patternInfos.Add((PatternInfo)patternInfo.Clone());
            Write();
        }

        /// <summary>Removes the pattern with that number, main and sub patterns, and writes the file.</summary>
        public void Remove(PatternInfo patternInfo)
        {
            _patternInfos.RemoveAll(p => SamePattern(p.GetPatternIndex(), patternInfo.GetPatternIndex()));
            Write();
        }

        /// <summary>Copies the taught data of src (name, type, lights, ROI, train origin) into dst, which keeps its index.</summary>
        public void CopyPattern(PatternInfo src, PatternInfo dst)
        {
            var copy = (PatternInfo)src.Clone();
            dst.PatternName = copy.PatternName;
            dst.PatternType = copy.PatternType;
            dst.LightInfo = copy.LightInfo;
            dst.TrainRoi = copy.TrainRoi;
            dst.TrainParam = copy.TrainParam;
        }

        public object GetTrainParam(PatternInfo patternInfo) => patternInfo.TrainParam;

        /// <summary>For line patterns: the mean of the found points becomes the result's line centre, drawn on the display.</summary>
        public void SetLineCenterPoint(PatternResult patternResult, PatternInfo patternInfo, ICameraDisplay display)
        {
            var points = patternResult.Results?.Select(r => r.Position).Where(p => p != null).ToList();
            if (!PatternConstants.IsLinePatternType(patternInfo.PatternType) || points == null || points.Count == 0)
            {
                return;
            }
            patternResult.LineCenterPoint = new ImagePoint(points.Average(p => p.X), points.Average(p => p.Y));
            display?.AddTextList(eColor.Green, patternResult.LineCenterPoint, new List<string> { $"Line center {patternResult.LineCenterPoint}" });
        }

        void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using var stream = File.Create(_path);
            new XmlSerializer(typeof(List<PatternInfo>)).Serialize(stream, _patternInfos);
        }

        static bool SamePattern(PatternIndex a, PatternIndex b) =>
            a.PatternId == b.PatternId && SameOwner(a, b);

        static bool SameIndex(PatternIndex a, PatternIndex b) => SamePattern(a, b) && a.PatternSubId == b.PatternSubId;

        static bool SameOwner(PatternIndex a, PatternIndex b) => (a, b) switch
        {
            (FovPatternIndex fa, FovPatternIndex fb) => fa.UnitId == fb.UnitId && fa.SubSysId == fb.SubSysId && fa.FovId == fb.FovId,
            (CamPatternIndex ca, CamPatternIndex cb) => ca.CamId == cb.CamId,
            _ => false
        };
    }

    public class FovPatternAgent : PatternAgentBase
    {
        public FovPatternAgent(string path) : base(path)
        {
        }

        protected override bool IsOfFov(PatternIndex index, eFovId fovId) => index is FovPatternIndex f && f.FovId == fovId;
    }

    /// <summary>A camera's patterns serve every FOV that looks through the camera.</summary>
    public class CamPatternAgent : PatternAgentBase
    {
        public CamPatternAgent(eCamId camId, string path) : base(path)
        {
            CamId = camId;
        }

        public eCamId CamId { get; }

        protected override bool IsOfFov(PatternIndex index, eFovId fovId) => index is CamPatternIndex c && c.CamId == CamId;
    }

    public static class FovPatternAgentManager
    {
        static readonly Dictionary<string, PatternAgentBase> _agents = new Dictionary<string, PatternAgentBase>();

        /// <summary>The subsystem's agent, one per recipe folder, recipe and subsystem.</summary>
        public static PatternAgentBase GetAgent(SubSysInfo subSysInfo)
        {
            string path = Path.Combine(PatternFolderOf(), $"Fov_{subSysInfo.GetKey()}.xml");
            lock (_agents)
            {
                if (!_agents.TryGetValue(path, out var agent))
                {
                    agent = new FovPatternAgent(path);
                    _agents[path] = agent;
                }
                return agent;
            }
        }

        internal static string PatternFolderOf() => Path.Combine(VisionEnv.AuroraEnv.RecipeFolder, "Pattern", VisionRecipeManager.RecipeName ?? "");
    }

    public static class CamPatternAgentManager
    {
        static readonly Dictionary<string, PatternAgentBase> _agents = new Dictionary<string, PatternAgentBase>();

        public static PatternAgentBase GetAgent(eCamId camId)
        {
            string path = Path.Combine(FovPatternAgentManager.PatternFolderOf(), $"Cam_{camId}.xml");
            lock (_agents)
            {
                if (!_agents.TryGetValue(path, out var agent))
                {
                    agent = new CamPatternAgent(camId, path);
                    _agents[path] = agent;
                }
                return agent;
            }
        }
    }
}
