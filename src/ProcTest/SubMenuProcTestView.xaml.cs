/*
 * Code-behind for the process-test submenu. The first time the view becomes visible it builds
 * nested tabs: one root tab per eTabType, then one tab per unit, then one tab per ALIGN-type
 * subsystem. Each subsystem tab hosts a MaterialToleranceTestView paired with its own view model.
 * A recipe-update event marks the tabs as stale, and the next time the view becomes visible they
 * are rebuilt from the current recipe.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;

namespace VisionUI.ProcTest
{
    /// <summary>
    /// SubMenuProcTestView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuProcTestView : UserControl
    {
        /// <summary>
        /// Static, so all instances share one logger.
        /// </summary>
        private static readonly Aurora.Api.Logger _Logger = new Aurora.Api.Logger(typeof(SubMenuProcTestView).Name);

        public SubMenuProcTestView()
        {
            InitializeComponent();
            SetObservable();
        }

        IDisposable _EventDisposable;
        private void SetObservable()
        {
            // The guard keeps a second call from adding another subscription.
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();
                _EventDisposable = observable.Subscribe(_ => ClearView());
            }
        }

        /// <summary>
        /// A recipe update clears the tabs only while this view is hidden. It also resets
        /// _IsViewInitialized, so the next time the view becomes visible the tabs are rebuilt from
        /// the new recipe.
        /// </summary>
        private void ClearView()
        {
            // The update event may arrive off the UI thread, so the visibility is read and the tab
            // items are changed through the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsVisible)
                    subMenuProcTestTabControl.Items.Clear();
                _IsViewInitialized = false;
            }));
        }


        /// <summary>
        /// False until InitializeView finishes. It is set back to false by ClearView, which forces
        /// a rebuild on the next visibility.
        /// </summary>
        private bool _IsViewInitialized = false;
        private void InitializeView()
        {
            // One root tab per enum value. A value with no case in the switch still gets a tab,
            // but with no content.
            foreach (var tabType in (eTabType[])Enum.GetValues(typeof(eTabType)))
            {
                TabItem tabItem = new TabItem();
                tabItem.Header = tabType.ToString();
                tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;

                // content
                switch (tabType)
                {
                    case eTabType.MaterialTolerance:
                        tabItem.Content = GetUnitTabControl(tabType);
                        break;
                }
                subMenuProcTestTabControl.Items.Add(tabItem);
            }

            // Selects the first root tab after every rebuild.
            subMenuProcTestTabControl.SelectedIndex = 0;
            _IsViewInitialized = true;
        }

        private enum eTabType
        {
            MaterialTolerance
        }

        /// <summary>
        /// Adds one tab per unit, each holding that unit's subsystem tabs. When there are no units,
        /// an Undefined tab with the recipe error text is appended instead.
        /// </summary>
        private TabControl GetUnitTabControl(eTabType tabType)
        {
            TabControl tabControl = new TabControl();
            tabControl.Style = FindResource("styleSubMenuRootTabControl") as Style;
            tabControl.Margin = new Thickness(10, 0, 0, 0);
            var unitInfos = VisionRecipeManager.GetUnitInfos();

            // unit data
            foreach (var unitInfo in unitInfos)
            {
                TabItem tabItem = new TabItem()
                {
                    Header = unitInfo.UnitName,
                    Content = GetSubSystemTabControl(unitInfo, tabType)
                };

                tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                tabControl.Items.Add(tabItem);
            }

            // recipe null 체크
            if (unitInfos.Count == 0 || tabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(typeof(UnitRecipe).Name, tabControl);
            }

            return tabControl;
        }

        /// <summary>
        /// Adds tabs only for subsystems of type ALIGN. The error tab appears only when the unit
        /// has no subsystems at all; a unit whose subsystems are all non-ALIGN gets an empty tab
        /// control. Any exception is logged and null is returned, which leaves the unit tab without
        /// content.
        /// </summary>
        private TabControl GetSubSystemTabControl(UnitInfo unitInfo, eTabType tabType)
        {
            try
            {
                TabControl tabControl = new TabControl();
                tabControl.Style = FindResource("styleSubMenuRootTabControl") as Style;
                tabControl.Margin = new Thickness(10, 0, 0, 0);
                var subSystemInfos = VisionRecipeManager.GetSubSysInfos(unitInfo.UnitId);

                // subsystem data
                foreach (var subSystemInfo in subSystemInfos)
                {
                    if (VisionRecipeManager.GetSubSysType(subSystemInfo) != VisionCommon.eSubSysType.ALIGN)
                        continue;

                    TabItem tabItem = new TabItem()
                    {
                        Header = subSystemInfo.SubSysName,
                        Content = CreateProcTestView(subSystemInfo, tabType)
                    };
                    tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    tabControl.Items.Add(tabItem);
                }

                // recipe null 체크
                if (subSystemInfos.Count == 0)
                {
                    PrintRecipeError(typeof(SubSysRecipe).Name, tabControl);
                }

                return tabControl;
            }
            catch (Exception err)
            {
                _Logger.FuncE(err.Message);
            }

            return null;
        }

        /// <summary>
        /// The view and its view model each receive the same SubSysInfo, and the view model becomes
        /// the view's DataContext. Tab types without a case return null.
        /// </summary>
        private UserControl CreateProcTestView(SubSysInfo subSysInfo, eTabType tabType)
        {
            switch (tabType)
            {
                case eTabType.MaterialTolerance:
                    {
                        MaterialToleranceTestView view = new MaterialToleranceTestView(subSysInfo);
                        MaterialToleranceTestViewModel viewModel = new MaterialToleranceTestViewModel(subSysInfo);
                        view.DataContext = viewModel;
                        return view;
                    }


            }
            return null;
        }

        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            // The recipe type name is inserted into the shared error message format.
            var recipeError = string.Format(VisionCommonUI.Resources.StrTokens.RecipeErrorMessage, recipeName);

            TabItem tabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new VisionCommonUI.UCRecipeErrorTextBlock(recipeError)
                {
                    Margin = new Thickness(15)
                }
            };

            // Uses the same tab style as the real tabs, with the error text centred in the tab
            // body.
            tabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
            tabItem.VerticalContentAlignment = VerticalAlignment.Center;
            tabItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            tabControl.Items.Add(tabItem);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (_IsViewInitialized == false)
                {
                    // Clearing here removes the tabs left in place when a recipe update arrived
                    // while the view was visible, since ClearView empties the control only when
                    // the view is hidden.
                    subMenuProcTestTabControl.Items.Clear();
                    InitializeView();
                    return;
                }
            }
        }

    }
}
