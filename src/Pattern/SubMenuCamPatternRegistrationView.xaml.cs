using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using VisionCommon;

namespace VisionUI.Pattern
{
    /// <summary>
    /// SubMenuCamPatternRegistrationView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuCamPatternRegistrationView : UserControl
    {
        public SubMenuCamPatternRegistrationView()
        {
            InitializeComponent();
            SetObservable();
        }


        IDisposable _EventDisposable;
        void SetObservable()
        {
            //Recipe변경시
            if (_EventDisposable == null)
            {
                var obs = VisionEventId.GetRecipeUpdateObservable();
                _EventDisposable = obs.Subscribe(_ => // lamda로 Close안하면 EventHandler Memory Leak으로 인해 ViewModel Clear가 안됨.
                {
                    ClearView();
                });
            }
        }
        void ClearView()
        {
            //UI 갱신
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The tab items and the visibility belong to the UI thread, so the check and the
                // clear are queued on the dispatcher and run after ClearView returns. The flag is
                // reset in the same queued action, so the next show rebuilds the tabs.
                //해당 View가 Visible시 갱신하지않음.
                if (!IsVisible)
                    camTabControl.Items.Clear();
                _IsViewInitialized = false;
            }));
        }

        void InitializeView()
        {
            Dictionary<eCamId, FovInfo> camFovDic = new Dictionary<eCamId, FovInfo>();

            foreach (var fov in VisionRecipeManager.GetFovInfos())
            {
                var camRecipe = VisionRecipeManager.GetCamRecipe(fov);
                eCamId camId = camRecipe.CamId;

                // Only the first field of view met for each camera gets a tab. Later ones for the
                // same camera are skipped.
                if (!camFovDic.ContainsKey(camId))
                {
                    camFovDic.Add(camId, fov);
                }
            }

            foreach (var pair in camFovDic)
            {
                TabItem tabItem = new TabItem()
                {
                    Header = pair.Key.ToString(),
                    Content = CreatePatternRegistrationView(pair.Value),
                };

                // FindResource throws if the style key cannot be found.
                tabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;

                camTabControl.Items.Add(tabItem);
            }
            camTabControl.SelectedIndex = 0;
            _IsViewInitialized = true;
        }

        private PatternRegistrationView CreatePatternRegistrationView(FovInfo fovInfo)
        {
            PatternRegistrationView view = new PatternRegistrationView(fovInfo);
            // PatternRegistrationViewModel에 대한 DataContext 설정
            PatternRegistrationViewModel viewmodel = new PatternRegistrationViewModel(fovInfo);
            view.DataContext = viewmodel;
            return view;
        }

        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var visible = (bool)e.NewValue;
            if (visible)
            {
                // Tabs are built on the first show and again on the first show after a reset.
                if (_IsViewInitialized == false)
                {
                    camTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }

        private bool _IsViewInitialized = false; // 초기화 상태를 확인하는 변수
        private static readonly Logger _Logger = new Logger("SubMenuCamPatternRegistrationView");
    }
}
