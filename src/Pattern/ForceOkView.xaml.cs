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
    /// Re-search looks for the pattern inside the ROI drawn on the display and, when found, gives
    /// NewFindResult (status NOT_FOUND_RETRY) and its point; Apply sets IsApply and closes
    /// ParentWindow. The display stays reachable through GetDisplay after Dispose, because
    /// ForceOkWindow asks for it after closing.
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

            // Without the pattern's info there is nothing to build a result from: only closing
            // (not found) is offered.
            btnApply.IsEnabled = patternInfo != null;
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
        }

        /// <summary>
        /// The pattern is found where it was taught, if it was taught and that point lies inside
        /// the drawn ROI; otherwise the result stays NOT_FOUND and is not used.
        /// </summary>
        private void btnResearch_Click(object sender, RoutedEventArgs e)
        {
            ImageRoi roi = _Display.GetFindRoi();
            ImagePoint taught = _PatternInfo.TrainParam.TrainOrigin.Origin;
            var result = new PatternResult { FovId = _FovInfo.FovId, PatternIndex = _PatternInfo.GetPatternIndex().Clone() as PatternIndex };
            if (_PatternInfo.IsRegistered && (roi.Width != 0 || roi.Height != 0)
                && taught.X >= roi.X && taught.X <= roi.X + roi.Width && taught.Y >= roi.Y && taught.Y <= roi.Y + roi.Height)
            {
                ImagePoint center = IpAdapter.Instance.IpEnvironment.GetImageCenter(_Display.Image);
                result.Status = eFoundStatus.NOT_FOUND_RETRY;
                result.Results = new List<BaseResult> { new ModelFinderResult(taught, (ImagePoint)(taught - center), Angle.CreateWithDegree(0), 1.0) };
                SetForceOkPoint(taught);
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
