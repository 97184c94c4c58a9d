/*
 * Opens, closes and places the camera view windows, and starts or stops live camera feeds for each
 * field of view (FOV). A lazily created singleton subscribes once, when it is built, to two
 * events: a request to show a per-FOV camera window, and recipe activation, which closes every
 * such window. All window work is queued onto the WPF dispatcher with BeginInvoke. Callers on any
 * thread therefore return before the window exists, and an exception raised inside the queued work
 * is not seen by the surrounding try blocks. Live control looks up a camera agent per FOV and only
 * starts or stops it when its running state needs to change.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Aurora.Api;
using System.Linq;
using VisionCommon;
using System.Reactive.Linq;
using System.Windows.Forms;
using System.Drawing;
using VisionCommon.Database;
using Application = System.Windows.Application;

namespace VisionUI.Camera
{
    public class CameraUcManager
    {
        static private Logger _Logger = new Logger(nameof(CameraUcManager));
        /// <summary>
        /// Guards creation so that concurrent first reads of Instance build a single manager, and
        /// so the event subscriptions are made only once.
        /// </summary>
        private static object LockObj = new object();
        private static CameraUcManager _instance = null;
        public static CameraUcManager Instance
        {
            get
            {
                lock (LockObj)
                {
                    if (_instance == null)
                    { // 인스턴스 확인
                        _instance = new CameraUcManager();
                    }
                    return _instance; // 인스턴스 반환
                }
            }
        }
        /// <summary>
        /// The constructor is private, so the subscriptions in SetObservable are set up only
        /// through Instance.
        /// </summary>
        private CameraUcManager()
        {
            SetObservable();
        }

        private void SetObservable()
        {
            VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.SHOW_FOV_CAMERA_VIEW_WINDOW).
                Subscribe(msg => ShowFovCameraViewWindow(msg));
            var recipeActivatedObservable = VisionEventId.GetRecipeActivatedObservable();
            // Closing the windows on recipe activation makes each window's OnClosing hand its
            // camera views back to the main camera view for the new recipe.
            recipeActivatedObservable.Subscribe((msg) => CloseFovCameraViewWindows());
        }

        private void ShowFovCameraViewWindow(EventMessage msg)
        {
            var param = msg.Param as FovCameraViewWindowParam;
            this.ShowFovCameraViewWindow(param.fovInfo, param.displayType);
        }

        public void ShowFovCameraViewWindow(FovInfo fovInfo, eDisplayType displayType)
        {
            try
            {
                // The activated flag is set at once, before the window exists on the dispatcher;
                // the window's OnClosing clears it again.
                CamViewWindowUtil.SetFovCamViewWindowActivated(fovInfo, displayType, true);

                Application.Current.Dispatcher.BeginInvoke(() =>
                {

                    // A new window is built on each call; nothing here looks for an open window
                    // for the same FOV and display type.
                    var window = new CameraViewWindow(fovInfo, displayType);

                    // The title matters beyond display: CloseFovCameraViewWindows finds these
                    // windows by a key contained in their title.
                    window.Title = CamViewWindowUtil.GetFovCamViewWindowTitle(fovInfo, displayType);
                    window?.Show();
                    window.Activate();

                });
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }
        public void CloseFovCameraViewWindows()
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                foreach (Window window in Application.Current.Windows)
                {
                    // Only windows whose title contains the FOV window key are closed, so the main
                    // camera window and other windows stay open.
                    if (window.Title.Contains(VisionKeys.Title_FovCameraViewWindow))
                        window.Close();
                }
            });
        }

        /// <summary>
        /// Shows the single main camera window maximized on the monitor chosen by SetPopupMonitor.
        /// A value of -1 keeps the primary screen, -2 picks the first non-primary screen, and any
        /// other value is looked up as an index into Screen.AllScreens. A null result falls back to
        /// the primary screen. For example, with two monitors, -2 or 1 gives the second monitor. If
        /// the window is already visible, it is only brought to the front and is not moved.
        /// </summary>
        public void ShowMainCameraViewWindow()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (!MainCameraViewWindow.Instance.IsVisible)
                    {
                        var setScreen = Screen.AllScreens.FirstOrDefault(s => s.Primary);

                        if (VisionSettingManager.VisionSetting.SetPopupMonitor != -1)
                        {
                            if (VisionSettingManager.VisionSetting.SetPopupMonitor == -2)
                            {
                                // 예: 모니터 인덱스가 -2일 때, 보조 모니터 중 첫 번째를 선택
                                setScreen = Screen.AllScreens.FirstOrDefault(s => !s.Primary) ?? setScreen;
                            }
                            else
                            {
                                // 그 외의 경우, SetPopupMonitor 값을 사용하여 화면을 선택
                                Screen screen;
                                Screen.AllScreens.ToList().TryGetValue(VisionSettingManager.VisionSetting.SetPopupMonitor, out screen);
                                setScreen = screen ?? setScreen;
                            }
                        }

                        //선택된 모니터의 위치에 CameraViewWindow 생성
                        if (setScreen != null)
                        {
                            Rectangle workingArea = setScreen.WorkingArea;

                            // Manual startup is needed so that the Left and Top values set below
                            // decide the position.
                            MainCameraViewWindow.Instance.WindowStartupLocation = WindowStartupLocation.Manual;

                            //창 위치 조절
                            MainCameraViewWindow.Instance.WindowState = WindowState.Normal;
                            MainCameraViewWindow.Instance.Left = workingArea.Left;
                            MainCameraViewWindow.Instance.Top = workingArea.Top;
                            // Setting Normal, moving the window, then maximizing makes WPF
                            // maximize it on the monitor that holds the new top-left corner, not
                            // on the monitor it was on before.
                            MainCameraViewWindow.Instance.WindowState = WindowState.Maximized;
                        }
                        MainCameraViewWindow.Instance?.Show();
                        MainCameraViewWindow.Instance.Activate();
                    }
                    else
                    {
                        // Activate is only called when the window is not already active, so a
                        // visible window is never repositioned by this method.
                        if (!MainCameraViewWindow.Instance.IsActive)
                            MainCameraViewWindow.Instance.Activate();
                    }
                });
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }


        public void StartLiveAll(eDisplayType displayType)
        {
            try
            {
                // StartLive catches its own exceptions, so one failing FOV does not stop the
                // others. This catch only sees failures from GetFovInfos.
                foreach (var fovInfo in VisionRecipeManager.GetFovInfos())
                {
                    StartLive(fovInfo, displayType);
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        public void StopLiveAll()
        {
            try
            {
                // StopLive does not catch exceptions, so a throw for one FOV ends the loop and the
                // remaining FOVs keep running.
                foreach (var fovInfo in VisionRecipeManager.GetFovInfos())
                {
                    StopLive(fovInfo);
                }
            }
            catch (Exception ex) { _Logger.FuncE(ex.Message); }
        }

        public void StartLive(FovInfo fovInfo, eDisplayType displayType)
        {
            try
            {
                var cameraAgent = CameraAgentManager.GetCameraAgent(fovInfo);
                // The displayer is looked up before the null check on the agent; when a FOV has no
                // agent, nothing is started.
                var displayer = CameraDisplayManager.GetDisplay(fovInfo, displayType);
                if (cameraAgent == null)
                    return;

                // Live is only started when it is not running. A repeated call, even with another
                // display type, leaves the running live on the displayer it started with.
                if (cameraAgent.IsLiveRunning() == false)
                {
                    cameraAgent.StartLive(displayer);
                }
            }
            catch (Exception ex) { _Logger.FuncE(ex.Message); }
        }

        public void StopLive(FovInfo fovInfo)
        {
            var cameraAgent = CameraAgentManager.GetCameraAgent(fovInfo);
            if (cameraAgent == null)
                return;

            if (cameraAgent.IsLiveRunning() == true)
            {
                cameraAgent.StopLive();
            }
        }
    }
}
