// Stand-in for the program's camera side (VisionCommon): camera agents over the camera devices,
// the camera displays (which record the ROIs and texts they are asked to draw and hand back the
// ROI), the image-processing environment, and the helpers of the camera view windows.
using System;
using System.Collections.Generic;
using System.Linq;
using Aurora.Api;

namespace VisionCommon
{
    public static partial class VisionKeys
    {
        public const string Title_FovCameraViewWindow = "FOV Camera View";
    }

    public static partial class VisionEventId
    {
        public const string SHOW_FOV_CAMERA_VIEW_WINDOW = "VISION_SHOW_FOV_CAMERA_VIEW_WINDOW";
        public const string PATTERN_FORCE_OK_REQUEST = "VISION_PATTERN_FORCE_OK_REQUEST";
        public const string UPDATE_BCR_RESULT = "VISION_UPDATE_BCR_RESULT";
    }

    public enum AlignStatus { Ok, Marginal, NotMatching, Error }

    /// <summary>An image a camera grabbed: its size.</summary>
    public class GrabImage
    {
        public GrabImage(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class DisplayText
    {
        public DisplayText(eColor color, ImagePoint position, string text)
        {
            Color = color;
            Position = position;
            Text = text;
        }

        public eColor Color { get; }
        public ImagePoint Position { get; }
        public string Text { get; }
    }

    public class DisplayRoi
    {
        public DisplayRoi(ImageRoi roi, eColor color)
        {
            Roi = roi;
            Color = color;
        }

        public ImageRoi Roi { get; }
        public eColor Color { get; }
    }

    /// <summary>What a camera view draws: the shown image, the ROIs and the texts.</summary>
    public interface ICameraDisplay
    {
        FovInfo FovInfo { get; }
        eDisplayType DisplayType { get; }
        GrabImage Image { get; }
        bool IsLive { get; }
        IReadOnlyList<DisplayText> Texts { get; }
        IReadOnlyList<DisplayRoi> Rois { get; }
        /// <summary>Raised after any change; handlers may run on any thread.</summary>
        event EventHandler Changed;
        void SetImage(GrabImage image);
        void SetLive(bool isLive);
        void AddTextList(eColor color, ImagePoint position, List<string> texts);
        void AddFindRoi(ImageRoi roi, bool isFixed, eColor color);
        ImageRoi GetFindRoi();
        void ClearGraphics();
    }

    public class CameraDisplay : ICameraDisplay
    {
        readonly object _lock = new object();
        readonly List<DisplayText> _texts = new List<DisplayText>();
        readonly List<DisplayRoi> _rois = new List<DisplayRoi>();

        public CameraDisplay(FovInfo fovInfo, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            DisplayType = displayType;
        }

        public FovInfo FovInfo { get; }
        public eDisplayType DisplayType { get; }
        public GrabImage Image { get; private set; }
        public bool IsLive { get; private set; }
        public IReadOnlyList<DisplayText> Texts { get { lock (_lock) return _texts.ToList(); } }
        public IReadOnlyList<DisplayRoi> Rois { get { lock (_lock) return _rois.ToList(); } }
        public event EventHandler Changed;

        public void SetImage(GrabImage image)
        {
            Image = image;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetLive(bool isLive)
        {
            IsLive = isLive;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Draws the lines one below the other from the position.</summary>
        public void AddTextList(eColor color, ImagePoint position, List<string> texts)
        {
            lock (_lock)
            {
                for (int i = 0; i < texts.Count; i++)
                {
                    _texts.Add(new DisplayText(color, new ImagePoint(position.X, position.Y + i * 40), texts[i]));
                }
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The find ROI replaces the one drawn before.</summary>
        public void AddFindRoi(ImageRoi roi, bool isFixed, eColor color)
        {
            lock (_lock)
            {
                _rois.Clear();
                if (roi != null)
                {
                    _rois.Add(new DisplayRoi(roi, color));
                }
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A copy of the find ROI, or an empty ROI (size 0) when none is drawn.</summary>
        public ImageRoi GetFindRoi()
        {
            lock (_lock)
            {
                var roi = _rois.LastOrDefault()?.Roi;
                return roi == null ? new ImageRoi() : new ImageRoi(roi.X, roi.Y, roi.Width, roi.Height);
            }
        }

        public void ClearGraphics()
        {
            lock (_lock)
            {
                _texts.Clear();
                _rois.Clear();
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class CameraDisplayManager
    {
        static readonly Dictionary<string, ICameraDisplay> _displays = new Dictionary<string, ICameraDisplay>();

        /// <summary>One display per FOV and display type, made on first request.</summary>
        public static ICameraDisplay GetDisplay(FovInfo fovInfo, eDisplayType displayType)
        {
            string key = $"{fovInfo.GetKey()}.{displayType}";
            lock (_displays)
            {
                if (!_displays.TryGetValue(key, out var display))
                {
                    display = new CameraDisplay(fovInfo, displayType);
                    _displays[key] = display;
                }
                return display;
            }
        }
    }

    /// <summary>Drives the camera device of a FOV: live on a display, and grabs.</summary>
    public class CameraAgentBase
    {
        public CameraAgentBase(CameraBase camera)
        {
            Camera = camera;
        }

        public CameraBase Camera { get; }

        public bool IsLiveRunning() => Camera.IsLive;

        public void StartLive(ICameraDisplay display)
        {
            Camera.IsLive = true;
            Camera.LiveDisplay = display;
            display?.SetLive(true);
        }

        public void StopLive()
        {
            Camera.IsLive = false;
            Camera.LiveDisplay?.SetLive(false);
            Camera.LiveDisplay = null;
        }

        public GrabImage Grab() => new GrabImage(Camera.ImageWidth, Camera.ImageHeight);
    }

    public partial class CameraBase
    {
        /// <summary>The host announces an activated device under this id, From the device id.</summary>
        public const string DEVICE_ACTIVATED_EVENT = "AURORA_SYS_DEVICE_ACTIVATED";

        /// <summary>The display the live image goes to while live.</summary>
        public ICameraDisplay LiveDisplay { get; set; }

        public override void Activate()
        {
            base.Activate();
            VisionEnv.AuroraEnv?.EventPublisher.Publish(new EventMessage(Id, DEVICE_ACTIVATED_EVENT, this));
        }
    }

    public static class CameraAgentManager
    {
        /// <summary>The agent of the FOV's camera device, or null when there is no such device.</summary>
        public static CameraAgentBase GetCameraAgent(FovInfo fovInfo)
        {
            var camRecipe = VisionRecipeManager.GetCamRecipe(fovInfo);
            var camera = camRecipe == null ? null : VisionEnv.AuroraEnv.DeviceManager[camRecipe.CamId.ToString()] as CameraBase;
            return camera == null ? null : new CameraAgentBase(camera);
        }
    }

    public class IpEnvironment
    {
        public ImagePoint GetImageCenter(object image) =>
            image is GrabImage grab ? new ImagePoint(grab.Width / 2.0, grab.Height / 2.0) : new ImagePoint();
    }

    /// <summary>The image-processing library's entry point.</summary>
    public class IpAdapter
    {
        public static IpAdapter Instance { get; } = new IpAdapter();
        public IpEnvironment IpEnvironment { get; } = new IpEnvironment();
    }

    public class FovCameraViewWindowParam
    {
        public FovCameraViewWindowParam(FovInfo fovInfo, eDisplayType displayType)
        {
            this.fovInfo = fovInfo;
            this.displayType = displayType;
        }

        public FovInfo fovInfo;
        public eDisplayType displayType;
    }

    /// <summary>The helpers of the windows a FOV view is popped out into.</summary>
    public static class CamViewWindowUtil
    {
        /// <summary>The library tracks the FOV windows that are open; nothing here reads it, so it keeps nothing.</summary>
        public static void SetFovCamViewWindowActivated(FovInfo fovInfo, eDisplayType displayType, bool isActivated)
        {
        }

        public static string GetFovCamViewWindowTitle(FovInfo fovInfo, eDisplayType displayType) =>
            $"{VisionKeys.Title_FovCameraViewWindow} - {fovInfo.UnitName} / {fovInfo.SubSysName} / {fovInfo.FovName} ({displayType})";
    }

    /// <summary>Places windows relative to the application's main window.</summary>
    public static class WindowUtil
    {
        public static double GetLeftWithRatioOnMainWindow(double ratio)
        {
            var main = System.Windows.Application.Current?.MainWindow;
            return main == null ? 0 : main.Left + main.ActualWidth * ratio;
        }

        public static double GetTopWithRatioOnMainWindow(double ratio)
        {
            var main = System.Windows.Application.Current?.MainWindow;
            return main == null ? 0 : main.Top + main.ActualHeight * ratio;
        }
    }
}

namespace VisionCommon.Database
{
    public static class ListExtensions
    {
        /// <summary>The item at index, or default and false when the index is out of range.</summary>
        public static bool TryGetValue<T>(this List<T> list, int index, out T value)
        {
            bool ok = index >= 0 && index < list.Count;
            value = ok ? list[index] : default;
            return ok;
        }
    }
}
