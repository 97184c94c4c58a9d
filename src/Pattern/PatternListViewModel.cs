using Aurora.View;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MilUI;
using VisionCommon;

namespace VisionUI.Pattern
{
    /// <summary>
    /// One line of a pattern list: the pattern number and the main pattern registered under it,
    /// or none.
    /// </summary>
    public class PatternListItem
    {
        public PatternListItem(int patternId, PatternInfo patternInfo)
        {
            PatternId = patternId;
            PatternInfo = patternInfo;
        }

        public int PatternId { get; }
        public PatternInfo PatternInfo { get; }
        public string Description => PatternInfo == null ? $"[{PatternId}] -" : PatternUtil.GetPatternDescription(PatternInfo);
        public override string ToString() => Description;
    }

    /// <summary>
    /// The patterns of a FOV, or of its camera, in pattern-number order, one line per number, so a
    /// line's position in the list is its pattern number (PatternListView copies by that
    /// position). Register saves the selected number's main pattern, taught on the find ROI drawn
    /// on the camera display when there is one (else it is kept as not registered).
    /// </summary>
    public class PatternListViewModel : NotifyPropertyChangedBase
    {
        private readonly bool _IsCamPattern;
        private PatternListItem _SelectedPattern;

        public PatternListViewModel(FovInfo fovInfo, ICameraDisplay display, bool isCamPattern)
        {
            FovInfo = fovInfo;
            Display = display;
            _IsCamPattern = isCamPattern;
            CamId = VisionRecipeManager.GetCamRecipe(fovInfo).CamId;
            CMD_RegisterPattern = new DelegateCommand(_ => RegisterPattern());
            LoadPatterns();
        }

        public FovInfo FovInfo { get; }
        public eCamId CamId { get; }
        public ICameraDisplay Display { get; }
        public ObservableCollection<PatternListItem> Patterns { get; } = new ObservableCollection<PatternListItem>();
        public ICommand CMD_RegisterPattern { get; }

        /// <summary>Selecting a registered pattern draws the ROI it was taught on.</summary>
        public PatternListItem SelectedPattern
        {
            get => _SelectedPattern;
            set
            {
                SetProperty(ref _SelectedPattern, value);
                if (value?.PatternInfo?.TrainRoi != null)
                {
                    Display?.AddFindRoi(value.PatternInfo.TrainRoi, true, eColor.BLUE);
                }
            }
        }

        public void LoadPatterns()
        {
            var mainPatterns = GetAgent().GetMainPatterns(FovInfo);
            int count = System.Math.Max(PatternConstants.MAX_PATTERN_COUNT, mainPatterns.Select(p => p.GetPatternId() + 1).DefaultIfEmpty(0).Max());
            Patterns.Clear();
            for (int i = 0; i < count; i++)
            {
                Patterns.Add(new PatternListItem(i, mainPatterns.FirstOrDefault(p => p.GetPatternId() == i)));
            }
        }

        private PatternAgentBase GetAgent()
        {
            return _IsCamPattern ? CamPatternAgentManager.GetAgent(CamId) : FovPatternAgentManager.GetAgent(FovInfo.ToSubSysInfo());
        }

        private PatternInfo CreatePatternInfo(int patternId)
        {
            if (_IsCamPattern)
            {
                return new CamPatternInfo { PatternName = $"{CamId} pattern {patternId}", PatternIndex = new CamPatternIndex(CamId, patternId, 0) };
            }
            return new FovPatternInfo { PatternName = $"{FovInfo.FovName} pattern {patternId}", PatternIndex = new FovPatternIndex(FovInfo.ToSubSysInfo(), FovInfo.FovId, patternId, 0) };
        }

        private void RegisterPattern()
        {
            if (SelectedPattern == null)
            {
                MessageUtil.ShowErrorToast("Select a pattern number first.");
                return;
            }
            int patternId = SelectedPattern.PatternId;
            PatternInfo patternInfo = SelectedPattern.PatternInfo ?? CreatePatternInfo(patternId);
            ImageRoi roi = Display?.GetFindRoi();
            if (roi != null && (roi.Width != 0 || roi.Height != 0))
            {
                patternInfo.TrainRoi = roi;
                patternInfo.TrainParam.TrainOrigin.Origin = roi.Center;
            }
            GetAgent().Save(patternInfo);
            LoadPatterns();
            SelectedPattern = Patterns[patternId];
        }
    }

    /// <summary>The FOV's own patterns, for the pattern list beside the FOV's camera view.</summary>
    public class FovPatternListViewModel : PatternListViewModel
    {
        public FovPatternListViewModel(FovInfo fovInfo, CameraView cameraView) : base(fovInfo, cameraView?.Display, false)
        {
        }
    }

    /// <summary>The patterns of the FOV's camera, shared by every FOV on that camera.</summary>
    public class CamPatternListViewModel : PatternListViewModel
    {
        public CamPatternListViewModel(FovInfo fovInfo, CameraView cameraView) : base(fovInfo, cameraView?.Display, true)
        {
        }
    }
}
