/*
 * Lets an operator pick a pattern's position in a window and turns that choice into a
 * PatternResult. Show is called from a worker thread. It picks the pattern agent from the index
 * type, builds the window on the UI dispatcher and polls every 100 ms until OnClosing has stored a
 * snapshot in Result. A FOUND result either takes the view's new find result or rewrites the given
 * result with synthetic results at the chosen point. Both paths then get the FOV id, a copy of the
 * pattern index and fixture data.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using VisionCommon;
using VisionSequence;
using static VisionUI.IpViewManager;

namespace VisionUI.Pattern
{
    public partial class ForceOkWindow : Window
    {
        private static Logger _logger = new Logger(nameof(ForceOkWindow));
        private FovInfo _FovInfo;
        private ForceOkView _ForceOkView;

        public string WINDOW_TITLE => "Force OK Window";

        public ForceOkResult Result { get; private set; } = null;

        public ForceOkWindow(FovInfo fovInfo, PatternInfo patternInfo, object findImage)
        {
            this.InitializeComponent();
            _FovInfo = fovInfo;
            SetTitle();
            CreateView(patternInfo, findImage);
        }

        public void SetTitle()
        {
            this.Title = this.WINDOW_TITLE;
        }

        public void CreateView(PatternInfo patternInfo, object findImage)
        {
            // CreateForceOkView stores the new view in IpViewManager.ForceOkView, which is read on
            // the next line, so these two steps must stay in this order.
            IpViewManager.CreateForceOkView(_FovInfo, patternInfo, findImage, this);
            _ForceOkView = IpViewManager.ForceOkView;
            gridForceOkView.Children.Add(_ForceOkView);
        }

        public void ResetPosition()
        {
            this.Left = WindowUtil.GetLeftWithRatioOnMainWindow(0.1);
            this.Top = WindowUtil.GetTopWithRatioOnMainWindow(0.2);
        }

        /// <summary>
        /// Takes a snapshot of this window's view before disposing it. The point and the
        /// result are cloned so the disposal does not reach them. Setting Result is what makes
        /// IsDone true and ends the wait in Show. Closing is never cancelled, and closing without
        /// applying gives NOT_FOUND.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ForceOkResult result = new ForceOkResult();
            result.FoundStatus = _ForceOkView.IsApply ? eFoundStatus.FOUND : eFoundStatus.NOT_FOUND;
            result.ForceOkPoint = _ForceOkView.ForceOkPoint.Clone() as ImagePoint;
            result.NewFindResult = _ForceOkView.NewFindResult?.Clone() as PatternResult;
            this.Result = result;

            _ForceOkView.Dispose();
        }

        public static PatternResult Show(FovInfo fovInfo, PatternIndex patternIndex, object findImage, PatternResult patternResult)
        {
            ForceOkWindow window = null;
            PatternAgentBase patternAgent = null;
            // A FovPatternIndex means the pattern belongs to the FOV agent of its subsystem. Any
            // other index is served by the agent of the FOV's camera.
            if(patternIndex is FovPatternIndex)
            {
                patternAgent = FovPatternAgentManager.GetAgent(fovInfo.ToSubSysInfo());
            }
            else
            {
                patternAgent = CamPatternAgentManager.GetAgent(VisionRecipeManager.GetFovRecipe(fovInfo).CamRecipe.CamId);
            }
            PatternInfo patternInfo = patternAgent.GetPatternInfo(patternIndex);

            // Invoke is synchronous: when it returns, the window exists and is shown, and an
            // exception from the constructor is rethrown here.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                window = new ForceOkWindow(fovInfo, patternInfo, findImage);
                window.Show();
            }));

            if (window != null)
            {
                // Must run off the UI thread. Show waits with Thread.Sleep, and on the dispatcher
                // thread the window could never be closed, so IsDone would stay false.
                while (!window.IsDone())
                {
                    Thread.Sleep(100);
                }

                if (window.Result.FoundStatus == eFoundStatus.FOUND)
                {
                    ImagePoint forceOkPoint = window.Result.ForceOkPoint;
                    PatternResult newPatternResult = window.Result.NewFindResult;
                    // The view's own result replaces the given one only if it has results and the
                    // status NOT_FOUND_RETRY. In every other FOUND case, the passed-in
                    // patternResult is changed in place and returned.
                    if (newPatternResult != null && newPatternResult.Results != null && newPatternResult.Status == eFoundStatus.NOT_FOUND_RETRY)
                    {
                        patternResult = newPatternResult;
                    }
                    else
                    {
                        patternResult.Status = eFoundStatus.FOUND;
                        // The results are built from the chosen point and the centre of the found
                        // image. For a pattern type CreateResults does not list, Results becomes
                        // null.
                        patternResult.Results = CreateResults(patternInfo.PatternType, IpAdapter.Instance.IpEnvironment.GetImageCenter(findImage), forceOkPoint);
                        patternAgent.SetLineCenterPoint(patternResult, patternInfo, window._ForceOkView.GetDisplay());
                    }
                    patternResult.FovId = fovInfo.FovId;
                    // The index is cloned so the result does not share the pattern info's
                    // PatternIndex object.
                    patternResult.PatternIndex = patternInfo.GetPatternIndex().Clone() as PatternIndex;
                    patternResult.MoreInfo = CreateFixtureResult(patternAgent, patternInfo, forceOkPoint);
                    _logger.I($"Force OK ({window.Result.FoundStatus}) : {forceOkPoint}");
                }
                else
                {
                    // Closing without applying returns patternResult exactly as it came in.
                    _logger.I($"Force OK ({window.Result.FoundStatus})");
                }
            }
            return patternResult;
        }


        public bool IsDone()
        {
            return this.Result != null;
        }

        #region Private Methods
        private static IEnumerable<BaseResult> CreateResults(ePatternType patternType, ImagePoint imageCenter, ImagePoint forceOkPoint)
        {
            // Each listed type gets a single result at the chosen point with a zero angle, and
            // types that take an offset get the chosen point minus the image centre. MODEL_FINDER
            // and FIBUCIAL both produce a ModelFinderResult.
            if (patternType == ePatternType.MODEL_FINDER || patternType == ePatternType.FIBUCIAL)
            {
                List<ModelFinderResult> newFindResults = new List<ModelFinderResult>();
                newFindResults.Add(new ModelFinderResult(forceOkPoint, (forceOkPoint - imageCenter) as ImagePoint, Angle.CreateWithDegree(0), 0.1));
                return newFindResults;
            }
            else if (patternType == ePatternType.LINEFINDER_2)
            {
                List<LineFinderResult> newFindResults = new List<LineFinderResult>();
                newFindResults.Add(new LineFinderResult(forceOkPoint, Angle.CreateWithDegree(0), null, null));
                return newFindResults;
            }
            else if (patternType == ePatternType.LINE_INTERSECTION)
            {
                List<LineIntersectionResult> newFindResults = new List<LineIntersectionResult>();
                newFindResults.Add(new LineIntersectionResult(forceOkPoint, (forceOkPoint - imageCenter) as ImagePoint, null, null));
                return newFindResults;
            }
            else if (patternType == ePatternType.PATTERN_MATCHING)
            {
                List<PatternMatchingResult> newFindResults = new List<PatternMatchingResult>();
                newFindResults.Add(new PatternMatchingResult(forceOkPoint, (forceOkPoint - imageCenter) as ImagePoint, Angle.CreateWithDegree(0), 0.1));
                return newFindResults;
            }
            return null;
        }
        private static FixtureResult CreateFixtureResult(PatternAgentBase patternAgent, PatternInfo patternInfo, ImagePoint forceOkPoint)
        {
            // Only fixture pattern types get fixture data. Origin is the chosen point, Offset is
            // that point minus the trained origin, and Rotation is a copy of the trained angle
            // rather than a measured one.
            if (PatternConstants.IsFixturePatternType(patternInfo.PatternType))
            {
                ImageTrainParam param = patternAgent.GetTrainParam(patternInfo) as ImageTrainParam;
                Cross marksCross = param.TrainOrigin;
                return new FixtureResult()
                {
                    Origin = forceOkPoint.Clone() as ImagePoint,
                    Offset = (forceOkPoint - marksCross.Origin) as ImagePoint,
                    Rotation = marksCross.Angle.Clone() as Angle,
                };
            }
            return null;
        }
        #endregion
    }
}
