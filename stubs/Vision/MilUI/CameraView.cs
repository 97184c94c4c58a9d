// Stand-in for the camera display library's view (MilUI.CameraView, ICameraView,
// CameraViewManager): a UserControl that shows its FOV and what its camera display was asked to
// draw (the ROIs and texts), where a drag draws the find ROI and a click reports an image point,
// and whose menu pops the FOV out into its own window (SHOW_FOV_CAMERA_VIEW_WINDOW).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Aurora.Api;
using VisionCommon;

namespace MilUI
{
    public interface ICameraView
    {
        int Row { get; set; }
        int Col { get; set; }
        MenuItem MenuShowCamWindow { get; }
        FovInfo GetFovInfo();
    }

    public class CameraView : UserControl, ICameraView, IDisposable
    {
        readonly FovInfo _fovInfo;
        readonly eDisplayType _displayType;
        readonly ICameraDisplay _display;
        readonly TextBlock _header = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };
        readonly Canvas _canvas = new Canvas { Background = Brushes.DimGray, ClipToBounds = true };
        Point? _dragStart;
        bool _isDisposed;

        public CameraView(FovInfo fovInfo, eDisplayType displayType)
        {
            _fovInfo = fovInfo;
            _displayType = displayType;
            _display = CameraDisplayManager.GetDisplay(fovInfo, displayType);

            var camera = CameraAgentManager.GetCameraAgent(fovInfo)?.Camera;
            _canvas.Width = camera?.ImageWidth ?? 2448;
            _canvas.Height = camera?.ImageHeight ?? 2048;
            _canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            _canvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;

            MenuShowCamWindow = new MenuItem { Header = "Show in own window" };
            MenuShowCamWindow.Click += (s, e) => VisionEnv.AuroraEnv.EventPublisher.Publish(
                new EventMessage(fovInfo.GetKey(), VisionEventId.SHOW_FOV_CAMERA_VIEW_WINDOW, new FovCameraViewWindowParam(fovInfo, displayType)));
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(MenuShowCamWindow);

            var panel = new DockPanel();
            DockPanel.SetDock(_header, Dock.Top);
            panel.Children.Add(_header);
            panel.Children.Add(new Viewbox { Child = _canvas, Stretch = Stretch.Uniform });
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };

            _display.Changed += Display_Changed;
            CameraViewManager.Instance.Add(this);
            Redraw();
        }

        public int Row { get; set; }
        public int Col { get; set; }
        public MenuItem MenuShowCamWindow { get; }
        public eDisplayType DisplayType => _displayType;
        public ICameraDisplay Display => _display;

        /// <summary>A click (no drag) on the image, in image pixels.</summary>
        public event EventHandler<ImagePoint> ImageClicked;

        public FovInfo GetFovInfo() => _fovInfo;

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _display.Changed -= Display_Changed;
            CameraViewManager.Instance.Remove(this);
        }

        /// <summary>Marks a point on the image (a cross), or clears it with null.</summary>
        public void SetMarker(ImagePoint point)
        {
            _marker = point;
            Redraw();
        }

        ImagePoint _marker;

        void Display_Changed(object sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(Redraw));

        void Redraw()
        {
            _header.Text = $"{_fovInfo.SubSysName} / {_fovInfo.FovName} [{_displayType}]{(_display.IsLive ? " LIVE" : "")}";
            _canvas.Children.Clear();
            foreach (var roi in _display.Rois)
            {
                var rect = new Rectangle { Width = roi.Roi.Width, Height = roi.Roi.Height, Stroke = ToBrush(roi.Color), StrokeThickness = 6 };
                Canvas.SetLeft(rect, roi.Roi.X);
                Canvas.SetTop(rect, roi.Roi.Y);
                _canvas.Children.Add(rect);
            }
            foreach (var text in _display.Texts)
            {
                var block = new TextBlock { Text = text.Text, Foreground = ToBrush(text.Color), FontSize = 36 };
                Canvas.SetLeft(block, text.Position.X);
                Canvas.SetTop(block, text.Position.Y);
                _canvas.Children.Add(block);
            }
            if (_marker != null)
            {
                _canvas.Children.Add(new Line { X1 = _marker.X - 40, X2 = _marker.X + 40, Y1 = _marker.Y, Y2 = _marker.Y, Stroke = Brushes.Lime, StrokeThickness = 4 });
                _canvas.Children.Add(new Line { X1 = _marker.X, X2 = _marker.X, Y1 = _marker.Y - 40, Y2 = _marker.Y + 40, Stroke = Brushes.Lime, StrokeThickness = 4 });
            }
        }

        void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(_canvas);
            _canvas.CaptureMouse();
        }

        /// <summary>A drag draws the find ROI on the display; a click reports the point.</summary>
        void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _canvas.ReleaseMouseCapture();
            if (_dragStart == null) return;
            Point start = _dragStart.Value, end = e.GetPosition(_canvas);
            _dragStart = null;
            if (Math.Abs(end.X - start.X) < 10 && Math.Abs(end.Y - start.Y) < 10)
            {
                ImageClicked?.Invoke(this, new ImagePoint(end.X, end.Y));
            }
            else
            {
                _display.AddFindRoi(new ImageRoi(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)), false, eColor.Magenta);
            }
        }

        static Brush ToBrush(eColor color) => color switch
        {
            eColor.RED => Brushes.Red,
            eColor.BLUE => Brushes.DeepSkyBlue,
            eColor.Magenta => Brushes.Magenta,
            eColor.Green => Brushes.Lime,
            eColor.Yellow => Brushes.Yellow,
            _ => Brushes.White
        };
    }

    /// <summary>Knows every camera view that is not disposed.</summary>
    public class CameraViewManager
    {
        readonly List<CameraView> _views = new List<CameraView>();

        public static CameraViewManager Instance { get; } = new CameraViewManager();

        internal void Add(CameraView view) => _views.Add(view);
        internal void Remove(CameraView view) => _views.Remove(view);

        /// <summary>The newest view of that FOV and display type, or null.</summary>
        public CameraView GetCameraView(eDisplayType displayType, FovInfo fovInfo) =>
            _views.LastOrDefault(v => v.DisplayType == displayType && v.GetFovInfo().Equals(fovInfo));

        /// <summary>Of the views that share a grid cell, the first is shown and the others are collapsed.</summary>
        public void InitVisibilities()
        {
            foreach (var cell in _views.Where(v => v.Parent is Grid).GroupBy(v => (v.Parent, Grid.GetRow(v), Grid.GetColumn(v))))
            {
                bool first = true;
                foreach (var view in cell)
                {
                    view.Visibility = first ? Visibility.Visible : Visibility.Collapsed;
                    first = false;
                }
            }
        }
    }
}
