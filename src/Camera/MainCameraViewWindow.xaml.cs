/*
 * Window singleton that hosts the MainCameraView for the Edge display type, obtained from
 * MainCameraViewManager. The constructor queues the first view to be added, and then each
 * recipe-activation event swaps in whatever view the manager returns at that point. Closing while
 * the application has a main window is cancelled and becomes stopping all live cameras and hiding,
 * so the same instance can be shown again.
 */
using Aurora.Api;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using VisionCommon;

namespace VisionUI.Camera
{
    /// <summary>
    /// MainCameraViewWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainCameraViewWindow : Window
    {
        /// <summary>
        /// Public, and also assigned by the constructor, so a window created directly with new
        /// becomes the instance that the property returns.
        /// </summary>
        public static MainCameraViewWindow _Instance = null;
        private static readonly object _Lock = new object();

        private IDisposable _EventDisposable;

        private static Logger _Logger = new Logger("MainCameraViewWindow");
        public static MainCameraViewWindow Instance
        {
            get
            {
                // The lock covers only the check-and-create step of the property.
                lock (_Lock)
                {
                    if (_Instance == null)
                    {
                        _Instance = new MainCameraViewWindow();
                    }
                    return _Instance;
                }
            }
        }

        private bool _IsViewInitialized = false;
        private eDisplayType _displayType = eDisplayType.Edge;

        public MainCameraViewWindow()
        {
            // Each newly constructed window replaces the stored instance.
            _Instance=this;
            InitializeComponent();
            // The view is added in a queued action, so it appears only after the constructor
            // returns and the dispatcher runs.
            CreateView();
            SetObservable();
        }

        private void SetObservable()
        {
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeActivatedObservable();
                this._EventDisposable = observable.Subscribe(_ => UpdateView());
            }
        }

        /// <summary>
        /// On recipe activation, adopts whatever view the manager now returns for this display
        /// type. The view it replaces is disposed before this grid is cleared and the new view is
        /// added; nothing is done if the same view is already hosted.
        /// </summary>
        private void UpdateView()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainCameraView = MainCameraViewManager.Instance.GetMainCameraView(_displayType);

                if (!gridMainCameraViewWindow.Children.Contains(mainCameraView))
                {
                    gridMainCameraViewWindow.Children.OfType<MainCameraView>().FirstOrDefault()?.Dispose();
                    gridMainCameraViewWindow.Children.Clear();
                    gridMainCameraViewWindow.Children.Add(mainCameraView);
                }
            }));
        }

        public void CreateView()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag stops a second CreateView call from adding the view twice.
                if (!_IsViewInitialized)
                {
                    gridMainCameraViewWindow.Children.Add(MainCameraViewManager.Instance.GetMainCameraView(_displayType));
                    _IsViewInitialized = true;
                }
            }));
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // With no main window the close goes ahead normally.
            if (Application.Current.MainWindow != null)
            {
                e.Cancel = true;
                // The hide is posted at Normal priority instead of running inside OnClosing.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal
                    , new HideWindow(_HideWindow));
            }
        }
        private delegate void HideWindow();
        private void _HideWindow()
        {
            // Live cameras are stopped before the window is hidden.
            CameraUcManager.Instance.StopLiveAll();

            Hide();
        }
    }
}
