/*
 * Builds a two-level tab page for center tuning: an outer tab for each unit from the recipe
 * manager, each holding an inner tab for each sub system that has a center tuning recipe, and each
 * of those holding a CenterTuningView bound to its own view model. The tabs are built lazily on
 * the first show. They are built again on a later show once a recipe update has marked them stale
 * through the shared _IsViewInitialized flag. The recipe-update subscription made in the
 * constructor only resets that flag and, when the page is hidden, empties the tabs. Where a level
 * ends up short of tabs, an 'Undefined' tab holding an error message is appended.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using System.Reactive.Linq;
using Aurora.Api;
using VisionCommonUI;

namespace VisionUI.Setup
{
    /// <summary>
    /// SubMenuCenterTuningView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuCenterTuningView : UserControl
    {
        #region Fields

        private static readonly Logger _Logger = new Logger("SubMenuCenterTuningView");
        /// <summary>
        /// Holds the recipe-update subscription; a non-null value keeps SetObservable from
        /// subscribing a second time.
        /// </summary>
        private IDisposable _EventDisposable;
        
        #endregion

        #region Constructor
        
        public SubMenuCenterTuningView()
        {
            InitializeComponent();

            // Subscribing at construction means recipe updates are noticed even before the page is
            // first shown.
            SetObservable();
        }

        #endregion

        #region Event Observable

        private void SetObservable()
        {
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();

                _EventDisposable = observable.Subscribe(x => ClearView());
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handler for each recipe update; it rebuilds nothing itself and leaves the rebuild to the
        /// next show.
        /// </summary>
        private void ClearView()
        {
            // The recipe event may arrive off the UI thread, so the visibility is read and the tab
            // items are cleared through the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // While the page is on screen its tabs are left alone; they are rebuilt when it is
                // next shown.
                if (!IsVisible)
                    unitTabControl.Items.Clear();
                // Reset even while the page is visible, so the next time it becomes visible
                // InitializeView runs.
                _IsViewInitialized = false;
            }));
        }

        /// <summary>
        /// Adds one unit tab for each unit info in recipe manager order, numbering TabIndex from 0;
        /// it expects unitTabControl to be empty, which the visibility handler ensures.
        /// </summary>
        private void InitializeView()
        {
            int unitTabIndex = 0;
            var unitInfos = VisionRecipeManager.GetUnitInfos();

            foreach (var unitInfo in unitInfos)
            {
                TabItem unitTabItem = new TabItem()
                {
                    Header = unitInfo.UnitName,
                    TabIndex = unitTabIndex++,
                    Content = GetSubSystemTabControl(unitInfo.UnitId),
                };

                unitTabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                this.unitTabControl.Items.Add(unitTabItem);
            }

            unitTabControl.SelectedIndex = 0;

            // Marked initialized before the error checks, so a page showing recipe errors is not
            // rebuilt on every show; only a recipe update resets the flag.
            _IsViewInitialized = true;


            // With no units, an error tab naming UnitRecipe is the only tab; with fewer tabs than
            // unit infos, the same tab is appended after the built ones.
            if (this.unitTabControl.Items.Count == 0)
            {
                PrintRecipeError(typeof(UnitRecipe).Name, this.unitTabControl);
            }
            else if (this.unitTabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(typeof(UnitRecipe).Name, this.unitTabControl);
            }
        }

        /// <summary>
        /// Returns the inner tab control for one unit, skipping calibration sub systems and those
        /// without a center tuning recipe. On any exception the message is logged and null is
        /// returned, leaving that unit's tab without content.
        /// </summary>
        private TabControl GetSubSystemTabControl(eUnitId unitId)
        {
            try
            {
                var unitSubSysTab = new TabControl();
                unitSubSysTab.Style = FindResource("styleSubMenuRootTabControl") as Style;
                unitSubSysTab.Margin = new Thickness(10, 0, 0, 0);

                int subSysTabIndex = 0;
                var subSysInfos = VisionRecipeManager.GetSubSysInfos(unitId);

                foreach (var subSysInfo in subSysInfos)
                {
                    if (VisionRecipeManager.GetSubSysType(subSysInfo) == eSubSysType.CALIBRATION)
                        continue;

                    var subSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);
                    if (subSysRecipe.SubSysSetupRecipe.CenterTuningRecipe == null)
                        continue;

                    TabItem subSysTabItem = new TabItem()
                    {
                        Header = subSysInfo.SubSysName,
                        TabIndex = subSysTabIndex++,
                        Content = CreateCenterTuningView(subSysInfo),
                    };

                    subSysTabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    unitSubSysTab.Items.Add(subSysTabItem);
                }

                // Example: a unit with one calibration sub system and one lacking a center tuning
                // recipe gets no tabs, so only the error tab naming SubSysRecipe is shown.
                if (unitSubSysTab.Items.Count == 0)
                {
                    PrintRecipeError(typeof(SubSysRecipe).Name, unitSubSysTab);
                }


                return unitSubSysTab;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The view and its view model are each built from the same sub system info, and the view
        /// model becomes the view's DataContext.
        /// </summary>
        private CenterTuningView CreateCenterTuningView(SubSysInfo subSysInfo)
        {
            var centerTuningView = new CenterTuningView(subSysInfo);
            var centerTuningViewModel = new CenterTuningViewModel(subSysInfo);

            centerTuningView.DataContext = centerTuningViewModel;

            return centerTuningView;
        }

        /// <summary>
        /// Appends a tab headed 'Undefined' whose content is the shared recipe error message with
        /// recipeName filled in, centred within the tab.
        /// </summary>
        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            string errorMessage = string.Format(VisionCommonUI.Resources.StrTokens.RecipeErrorMessage, recipeName);
            TabItem missingRecipeTabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new UCRecipeErrorTextBlock(errorMessage)
                {
                    Margin = new Thickness(15),
                }
            };

            missingRecipeTabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
            missingRecipeTabItem.VerticalContentAlignment = VerticalAlignment.Center;
            missingRecipeTabItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            tabControl.Items.Add(missingRecipeTabItem);
        }

        #endregion

        #region UserControl Event Handlers

        /// <summary>
        /// Rebuilds only when the page becomes visible and the flag is false; hiding the page, or
        /// showing one that is already built, changes nothing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (!_IsViewInitialized)
                {
                    // Needed because ClearView leaves the tabs in place when an update arrives
                    // while the page is visible.
                    unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }

        #endregion

        /// <summary>
        /// False until the first time the page is shown, and set back to false by a recipe update.
        /// </summary>
        bool _IsViewInitialized = false;
    }
}
