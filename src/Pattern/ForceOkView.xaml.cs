using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MilUI;
using VisionCommon;

namespace VisionUI.Pattern
{
    /// <summary>
    /// Shows the find image of a Force OK request on a camera display. A click sets ForceOkPoint;
    /// Re-search has the pattern finder look inside the ROI drawn on the display (the whole image
    /// when none is drawn) and, when found, gives NewFindResult (status NOT_FOUND_RETRY) and its
    /// point; Apply, enabled once a point is set, sets IsApply and closes ParentWindow. The display
    /// stays reachable through GetDisplay after Dispose, because ForceOkWindow asks for it after
    /// closing.
    /// </summary>
    public partial class ForceOkView : UserControl, IDisposable
    {
        private readonly FovInfo _FovInfo;
        private readonly PatternInfo _PatternInfo;
        private readonly CameraView _CameraView;
        private readonly ICameraDisplay _Display;

        public Window ParentWindow { get; set; }
        public bool IsApply { get; private set; }
        public ImagePoint ForceOkPoint { get; private set; } = new ImagePoint();
        public PatternResult NewFindResult { get; private set; }

        public ForceOkView(FovInfo fovInfo, PatternInfo patternInfo, object findImage)
        {
            _FovInfo = fovInfo;
            _PatternInfo = patternInfo;
            InitializeComponent();

            _CameraView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.Fail);
            _Display = _CameraView.Display;
            _Display.ClearGraphics();
            _Display.SetImage(findImage as GrabImage);
            _CameraView.ImageClicked += (s, point) => SetForceOkPoint(point);
            gridDisplay.Children.Add(_CameraView);

            // Apply waits for a point. Without the pattern's info there is nothing to build a
            // result from: only closing (not found) is offered.
            btnApply.IsEnabled = false;
            btnResearch.IsEnabled = patternInfo != null;
            tbForceOkPoint.Text = patternInfo == null ? "The pattern is not in the pattern store." : PatternUtil.GetPatternDescription(patternInfo);
        }

        public ICameraDisplay GetDisplay()
        {
            return _Display;
        }

        private void SetForceOkPoint(ImagePoint point)
        {
            ForceOkPoint = point;
            _CameraView.SetMarker(point);
            tbForceOkPoint.Text = $"Point {point}";
            btnApply.IsEnabled = _PatternInfo != null;
        }

        /// <summary>
        /// When the finder does not find the pattern, the result stays NOT_FOUND and is not used.
        /// </summary>
        private void btnResearch_Click(object sender, RoutedEventArgs e)
        {
            List<BaseResult> found = PatternFinder.Find(_PatternInfo, _Display.Image, _Display.GetFindRoi());
            var result = new PatternResult { FovId = _FovInfo.FovId, PatternIndex = _PatternInfo.GetPatternIndex().Clone() as PatternIndex, Results = found };
            if (found != null)
            {
                result.Status = eFoundStatus.NOT_FOUND_RETRY;
                SetForceOkPoint(found[0].Position);
            }
            else
            {
                tbForceOkPoint.Text = "Re-search found nothing.";
            }
            NewFindResult = result;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            IsApply = true;
            ParentWindow?.Close();
        }

        public void Dispose()
        {
            gridDisplay.Children.Clear();
            _CameraView.Dispose();
        }
    }
}
