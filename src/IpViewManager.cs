/*
 * Static factory that builds camera views and pattern-list view models for a FOV, passes
 * status-to-color lookups on to DisplayDrawer, and keeps the latest force-OK view in a shared
 * static property. Views arrive typed as UserControl and are cast back to CameraView with as,
 * which yields null for any other type.
 */
using System;

using VisionCommon;
using VisionInspector;

using MilUI;

using Aurora.Api;
using System.Windows.Controls;
using System.Windows;
using VisionUI.Pattern;

namespace VisionUI
{
    public static class IpViewManager
    {
        static Logger _Logger = new Logger("IpViewManager");

        public static ForceOkView ForceOkView { get; set; }

        public static CameraView CreateCameraView(FovInfo fovInfo, eDisplayType displayType)
        {
            // Every underscore is stripped from the FOV key, so key "A_1" gives "camView", then
            // the display type text, then "A1".
            string name = $"camView{displayType.ToString()}{fovInfo.GetKey().Replace("_", string.Empty)}";

            return new CameraView(fovInfo, displayType) { Name = name };
        }

        public static void DisposeCameraView(UserControl camView)
        {
            CameraView view = camView as CameraView;
            view.Dispose();
        }

        public static eColor GetGraphicColor(AlignStatus alignStatus)
        {
            return DisplayDrawer.GetGraphicColor(alignStatus);
        }

        public static eColor GetGraphicColor(InspStatus inspStatus)
        {
            return DisplayDrawer.GetGraphicColor(inspStatus);
        }

        public static FovPatternListViewModel CreateFovPatternListViewModel(FovInfo fovInfo, UserControl camView)
        {
            return new FovPatternListViewModel(fovInfo, camView as CameraView);
        }

        public static CamPatternListViewModel CreateCamPatternListViewModel(FovInfo fovInfo, UserControl camView)
        {
            return new CamPatternListViewModel(fovInfo, camView as CameraView);
        }

        public static void CreateForceOkView(FovInfo fovInfo, PatternInfo patternInfo, object findImage, ForceOkWindow forceOkWindow)
        {
            // Each call replaces the shared ForceOkView, so only the latest view is reachable
            // here; its parent window is linked right after construction.
            ForceOkView = new ForceOkView(fovInfo, patternInfo, findImage);
            ForceOkView.ParentWindow = forceOkWindow;
        }
    }
}
