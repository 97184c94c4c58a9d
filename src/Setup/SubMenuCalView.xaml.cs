/*
 * Builds a two-level tab tree of units and subsystems, placing a CalView with its own CalViewModel
 * on each subsystem that has a calibration setup recipe. It follows the auto-focus menu's life
 * cycle: built on the first show, marked stale by the recipe-update event, and rebuilt with the
 * old view models disposed on the next show. Light subsystems and subsystems without
 * CalSetupRecipe get no tab. Undefined error tabs appear only when the unit list or a unit's
 * subsystem list is empty.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    /// <summary>
    /// SubMenuCalView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuCalView : UserControl
    {
        private static readonly Logger _Logger = new Logger("SubMenuCalView");
        private IDisposable _EventDisposable;
        private bool _IsViewInitialized = false;
        /// <summary>
        /// CalViewModels of the current tree, held so that a rebuild can dispose them.
        /// </summary>
        private List<CalViewModel> _CalViewModels = new List<CalViewModel>();
        public SubMenuCalView()
        {
            InitializeComponent();
            SetObservable();
        }

        private void SetObservable()
        {
            // The null check makes the subscription happen only once.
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
            // The recipe event may arrive off the UI thread, so the check and the clear are
            // marshalled to the dispatcher. Resetting the flag makes the next show rebuild every tab.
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
            _CalViewModels.ForEach(vm => vm.Dispose());
            _CalViewModels.Clear();

            var unitInfos = VisionRecipeManager.GetUnitInfos();
            foreach (var unitInfo in unitInfos)
            {
                var tabItem = new TabItem()
                {
                    Header = unitInfo.UnitName,
                    Content = GetSubSystemTabControl(unitInfo.UnitId)
                };
                tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                unitTabControl.Items.Add(tabItem);
            }
            unitTabControl.SelectedIndex = 0;

            _IsViewInitialized = true;

            // Each unit adds one tab to a control that was cleared before this call, so an
            // Undefined tab is added only when the recipe holds no units.
            if (unitInfos.Count == 0 || unitTabControl.Items.Count < unitInfos.Count)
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

                List<SubSysInfo> subSysInfos = VisionRecipeManager.GetSubSysInfos(unitId);
                foreach (var subSysInfo in subSysInfos)
                {   
                        if (VisionRecipeManager.GetSubSysType(subSysInfo) == eSubSysType.Light)
                            continue;

                        // A subsystem without CalSetupRecipe is skipped before any CalView or
                        // CalViewModel is built for it.
                        var subSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

                        if (subSysRecipe.SubSysSetupRecipe.CalSetupRecipe == null)
                            continue;

                        var tabItem = new TabItem()
                        {
                            Header = subSysInfo.SubSysName,
                            Content = CreateCalView(subSysInfo)
                        };
                        tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                        subSystemTabControl.Items.Add(tabItem);
                }
                

                // The check counts the recipe's subsystems, not the tabs built. A unit whose
                // subsystems are all Light or lack a calibration recipe shows an empty tab control
                // with no error tab.
                if (subSysInfos.Count == 0)
                {
                    PrintRecipeError(nameof(SubSysRecipe), subSystemTabControl);
                }

                return subSystemTabControl;
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message, nameof(GetSubSystemTabControl));
            }

            // On an exception the unit tab gets null content.
            return null;
        }

        /// <summary>
        /// The CalViewModel becomes the view's DataContext and is recorded for disposal at the next
        /// rebuild.
        /// </summary>
        private CalView CreateCalView(SubSysInfo subSysInfo)
        {
            var calView = new CalView(subSysInfo);
            var calViewModel = new CalViewModel(subSysInfo);

            calView.DataContext = calViewModel;
            _CalViewModels.Add(calViewModel);

            return calView;
        }

        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            var errString = string.Format(StrTokens.RecipeErrorMessage, recipeName);
            var tabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new VisionCommonUI.UCRecipeErrorTextBlock(errString) { Margin = new Thickness(15) }
            };
            tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
            tabItem.VerticalContentAlignment = VerticalAlignment.Center;
            tabItem.HorizontalContentAlignment = HorizontalAlignment.Center;

            tabControl.Items.Add(tabItem);
        }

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
