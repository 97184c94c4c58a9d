/*
 * Builds a two-level tab layout. There is one tab per unit, and inside each unit a settings tab
 * plus a "Distance" log tab for every Align-type subsystem. A recipe update marks the view stale
 * and also clears its tabs if it is hidden. The next time the view is shown, it rebuilds from the
 * current recipes. Error tabs appear where units or subsystems are missing or failed to build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Aurora.Api;
using VisionCommon;

namespace VisionUI.Aligner
{
    /// <summary>
    /// Interaction logic for SubMenuAlignView.xaml
    /// </summary>
    public partial class SubMenuAlignView : UserControl
    {
        #region private property
        private static readonly Logger _Logger = new Logger(nameof(SubMenuAlignView));
        /// <summary>
        /// Holds the recipe-update subscription, created only once.
        /// </summary>
        private IDisposable _EventDisposable;
        /// <summary>
        /// True after a build, reset by a recipe update, checked when the control becomes visible.
        /// </summary>
        private bool _IsViewInitialized = false;
        #endregion

        #region public method
        public SubMenuAlignView()
        {
            InitializeComponent();
            InitializeView();
            SetObservable();
        }
        #endregion
        #region private method
        private void SetObservable()
        {
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();
                _EventDisposable = observable.Subscribe(_ => ClearView());
            }
        }
        private void ClearView()
        {
            // The update may arrive off the UI thread, so the visibility is read on the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A visible view keeps its current tabs. In every case the flag is reset so the
                // next show rebuilds.
                if (IsVisible == false) unitTabControl.Items.Clear();
                _IsViewInitialized = false;
            }));
        }
        private void InitializeView()
        {
            CreateUnitTabControl();
            _IsViewInitialized = true;
        }
        private AlignSettingView CreateAlignSettingView(SubSysInfo subSysInfo)
        {
            AlignSettingView view = new AlignSettingView(subSysInfo);
            // Each settings tab gets its own view model, so align state is not shared between
            // subsystems.
            AlignSettingViewModel viewModel = new AlignSettingViewModel(subSysInfo);
            view.DataContext = viewModel;

            return view;
        }
        /// <summary>
        /// The pattern-distance log, a tab of its own beside the subsystem's align settings.
        /// </summary>
        private PatternDistanceLogView CreatePatternDistanceLogView(SubSysInfo subSysInfo)
        {
            PatternDistanceLogView view = new PatternDistanceLogView(subSysInfo);
            PatternDistanceLogViewModel viewModel = new PatternDistanceLogViewModel(subSysInfo);
            view.DataContext = viewModel;

            return view;
        }
        private void CreateUnitTabControl()
        {
            List<UnitInfo> unitInfos = VisionRecipeManager.GetUnitInfos();
            foreach (UnitInfo unitInfo in unitInfos)
            {
                TabItem item = new TabItem()
                {
                    Header = unitInfo.UnitName,
                    Content = GetSubSystemTabControl(unitInfo)
                };
                item.Style = this.FindResource("styleSubMenuRootTabItem") as Style;

                // Null content means GetSubSystemTabControl failed, so that unit is left out.
                if (item.Content != null)
                    unitTabControl.Items.Add(item);
            }
            // For example, with 3 units of which one failed, 2 tabs are fewer than 3, so an error
            // tab is appended. With no units at all, only the error tab appears.
            if (unitInfos.Count == 0 || unitTabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(typeof(UnitRecipe).Name, unitTabControl);
            }
        }
        private TabControl GetSubSystemTabControl(UnitInfo unitInfo)
        {
            try
            {
                TabControl tabControl = new TabControl();
                tabControl.Style = this.FindResource("styleSubMenuRootTabControl") as Style;
                tabControl.Margin = new Thickness(10, 0, 0, 0);
                List<SubSysInfo> subSysInfos = VisionRecipeManager.GetSubSysInfos(unitInfo.UnitId);
                foreach (SubSysInfo subSysInfo in subSysInfos)
                {
                    // Non-Align subsystems are skipped. Each Align subsystem adds two tabs,
                    // settings then distance log.
                    if (VisionRecipeManager.GetSubSysType(subSysInfo) != eSubSysType.Align)
                        continue;
                    TabItem item = new TabItem()
                    {
                        Header = subSysInfo.SubSysName,
                        Content = CreateAlignSettingView(subSysInfo)
                    };
                    item.Style = this.FindResource("styleSubMenuRootTabItem") as Style;

                    tabControl.Items.Add(item);

                    TabItem distanceItem = new TabItem()
                    {
                        Header = subSysInfo.SubSysName + " Distance",
                        Content = CreatePatternDistanceLogView(subSysInfo)
                    };
                    distanceItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;

                    tabControl.Items.Add(distanceItem);
                }
                // The error tab appears only when a unit has no subsystems at all. A unit whose
                // subsystems are all non-Align returns an empty control without an error.
                if (subSysInfos.Count == 0)
                {
                    PrintRecipeError(typeof(SubSysRecipe).Name, tabControl);
                }
                return tabControl;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(GetSubSystemTabControl));
            }
            // Returned on failure; that unit gets no tab and the error tab is shown instead.
            return null;
        }
        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            // The message names the missing recipe type, and the tab is headed "Undefined".
            string msg = string.Format(VisionCommonUI.Resources.StrTokens.RecipeErrorMessage, recipeName);
            TabItem tabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new VisionCommonUI.UCRecipeErrorTextBlock(msg)
                {
                    Margin = new Thickness(15)
                }
            };
            tabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
            tabItem.VerticalContentAlignment = VerticalAlignment.Center;
            tabItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            tabControl.Items.Add(tabItem);
        }
        /// <summary>
        /// Rebuilds tabs on show if a recipe update reset the flag since the last build.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible == true)
            {
                if (_IsViewInitialized == false)
                {
                    // InitializeView appends tabs, so the old ones are cleared first.
                    unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }
        #endregion
    }
}
