/*
 * Builds a three-level tab tree of units, subsystems and FOVs, with an AutoFocusView and its view
 * model on each FOV leaf that has an auto-focus recipe. The tree is built on the first show and
 * then kept. A recipe-update event resets the init flag, and the next show disposes the old view
 * models and builds the tree again. Light subsystems and FOVs without an AutoFocusRecipe get no
 * tab, and an Undefined tab with error text marks a level that came out empty or short.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    /// <summary>
    /// SubMenuAutoFocusView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuAutoFocusView : UserControl
    {
        private static readonly Logger _Logger = new Logger("SubMenuAutoFocusView");
        private IDisposable _EventDisposable;
        private bool _IsViewInitialized = false;
        /// <summary>
        /// View models of the current tree are kept here so a rebuild can dispose them. The views
        /// dispose their own camera view and subscription on hide.
        /// </summary>
        private List<AutoFocusViewModel> _AutoFocusViewModels = new List<AutoFocusViewModel>();
        public SubMenuAutoFocusView()
        {
            InitializeComponent();
            SetObservable();
        }

        private void SetObservable()
        {
            // The null check keeps a second call from adding another subscription.
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();

                _EventDisposable = observable.Subscribe(_ =>
                {
                    ClearView();
                });
            }
        }

        private void ClearView()
        {
            // While hidden, the tabs are dropped at once. While visible they stay on screen, and
            // the reset flag makes the next show clear and rebuild them.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!IsVisible)
                    unitTabControl.Items.Clear();
                _IsViewInitialized = false;
            });
        }

        private void InitializeView()
        {
            // The view models of tabs that a recipe update cleared end their subscriptions here.
            _AutoFocusViewModels.ForEach(vm => vm.Dispose());
            _AutoFocusViewModels.Clear();

            int unitIndex = 0;
            var unitInfos = VisionRecipeManager.GetUnitInfos();
            foreach (var unitInfo in unitInfos)
            {
                var tabItem = new TabItem()
                {
                    Header = unitInfo.UnitName,
                    TabIndex = unitIndex++,
                    Content = GetSubSystemTabControl(unitInfo.UnitId)
                };
                tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                unitTabControl.Items.Add(tabItem);
            }
            unitTabControl.SelectedIndex = 0;

            _IsViewInitialized = true;

            // Each unit adds one tab to a control that was cleared before this call, so the check
            // fires when the recipe holds no units. The flag is already set, so an error tree is
            // not rebuilt until the next recipe update.
            if (unitTabControl.Items.Count == 0 || unitTabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(nameof(UnitRecipe), unitTabControl);
            }
        }

        private TabControl GetSubSystemTabControl(eUnitId unitId)
        {
            try
            {
                var subSystemTabControl = new TabControl();
                subSystemTabControl.Style = FindResource("styleSubMenuRootTabControl") as Style;
                subSystemTabControl.Margin = new Thickness(10, 0, 0, 0);

                int subSysIndex = 0;
                List<SubSysInfo> subSysInfos = VisionRecipeManager.GetSubSysInfos(unitId);

                foreach (var subSysInfo in subSysInfos)
                {
                    if (VisionRecipeManager.GetSubSysType(subSysInfo) == eSubSysType.Light)
                        continue;

                    var tabItem = new TabItem()
                    {
                        Header = subSysInfo.SubSysName,
                        TabIndex = subSysIndex++,
                        Content = GetFovTabControl(subSysInfo)
                    };
                    tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    subSystemTabControl.Items.Add(tabItem);
                }

                // Only an empty result is flagged, so Light subsystems that were skipped do not
                // add an error tab.
                if (subSystemTabControl.Items.Count == 0)
                {
                    PrintRecipeError(nameof(SubSysRecipe), subSystemTabControl);
                }

                return subSystemTabControl;
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message, nameof(GetSubSystemTabControl));
            }

            // After an exception the caller gets null, and that unit's tab shows no content.
            return null;
        }

        private TabControl GetFovTabControl(SubSysInfo subSysInfo)
        {
            try
            {
                var fovTabControl = new TabControl();
                fovTabControl.Style = FindResource("styleSubMenuRootTabControl") as Style;
                fovTabControl.Margin = new Thickness(10, 0, 0, 0);

                int fovIndex = 0;
                List<FovInfo> fovInfos = VisionRecipeManager.GetFovInfos(subSysInfo);

                foreach (var fovInfo in fovInfos)
                {
                    var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);

                    // FOVs without an auto-focus recipe get no tab, and no view or view model is
                    // built for them.
                    if (fovRecipe.FovSetupRecipe.AutoFocusRecipe == null)
                        continue;

                    var tabItem = new TabItem()
                    {
                        Header = fovRecipe.FovName,
                        TabIndex = fovIndex++,
                        Content = CreateAutoFocusView(fovInfo)
                    };
                    tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    fovTabControl.Items.Add(tabItem);
                }

                // Any skipped FOV adds the error tab after the valid ones: 3 FOVs with 1 lacking a
                // recipe give 2 FOV tabs plus one Undefined tab.
                if (fovTabControl.Items.Count == 0 || fovTabControl.Items.Count < fovInfos.Count)
                {
                    PrintRecipeError(nameof(FovSetupRecipe), fovTabControl);
                }

                return fovTabControl;
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message, nameof(GetFovTabControl));
            }

            return null;
        }

        /// <summary>
        /// The view model becomes the view's DataContext, which AutoFocusView needs before its
        /// first show, and is registered so the next rebuild disposes it.
        /// </summary>
        private AutoFocusView CreateAutoFocusView(FovInfo fovInfo)
        {
            var autoFocusView = new AutoFocusView(fovInfo);
            var autoFocusViewModel = new AutoFocusViewModel(fovInfo);

            autoFocusView.DataContext = autoFocusViewModel;
            _AutoFocusViewModels.Add(autoFocusViewModel);

            return autoFocusView;
        }

        /// <summary>
        /// Appends a centred tab headed Undefined, whose text is StrTokens.RecipeErrorMessage
        /// filled with the recipe type name.
        /// </summary>
        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            var errString = string.Format(StrTokens.RecipeErrorMessage, recipeName);
            var tabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new UCRecipeErrorTextBlock(errString) { Margin = new Thickness(15) }
            };
            tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
            tabItem.VerticalContentAlignment = VerticalAlignment.Center;
            tabItem.HorizontalContentAlignment = HorizontalAlignment.Center;

            tabControl.Items.Add(tabItem);
        }

        /// <summary>
        /// Tabs are built on the first show, and rebuilt only after a recipe update reset the flag.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isShow = (bool)e.NewValue;

            if (isShow)
            {
                if (!_IsViewInitialized)
                {
                    // The clear removes tabs that a recipe update left in place while the control
                    // was visible.
                    unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }
    }
}
