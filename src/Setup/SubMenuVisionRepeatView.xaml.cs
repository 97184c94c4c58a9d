/*
 * Builds the vision repeat setup page as three levels of tabs: unit, then sub system, then field
 * of view. Each field of view with a vision repeat recipe holds a VisionRepeatView bound to a new
 * VisionRepeatViewModel. A recipe-update subscription made at construction marks the tabs stale
 * and clears them if the page is hidden, and the next show rebuilds them. Every view model created
 * in a build is kept in a list and disposed at the start of the next build. A level that ends up
 * short of tabs gets an 'Undefined' error tab.
 */
#region DLLs
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using System.Reactive.Linq;
using Aurora.Api;
using VisionInspector;
using Microsoft.Win32;
using VisionCommonUI;
#endregion

namespace VisionUI.Setup
{
    /// <summary>
    /// SubMenuVisionRepeatView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuVisionRepeatView : UserControl
    {

        #region Fields

        private static readonly Logger _Logger = new Logger("SubMenuVisionRepeatView");
        /// <summary>
        /// Recipe-update subscription; when it is non-null, SetObservable does not subscribe again.
        /// </summary>
        private IDisposable _EventDisposable;

        #endregion

        #region Constructor

        public SubMenuVisionRepeatView()
        {
            InitializeComponent();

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
        /// Runs for each recipe update; it only clears and resets the flag, and the rebuild waits
        /// for the next show.
        /// </summary>
        private void ClearView()
        {
            // The check and the clear are marshalled to the UI thread because the event source
            // thread is not fixed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A recipe update while the page is shown leaves its tabs in place until the page is
                // next shown.
                if (!IsVisible)
                    unitTabControl.Items.Clear();
                // Reset even while visible, so the next show runs InitializeView.
                _IsViewInitialized = false;
            }));
        }

        /// <summary>
        /// Rebuilds every tab and expects unitTabControl to be empty, which the visibility handler
        /// makes sure of before calling.
        /// </summary>
        private void InitializeView()
        {
            // The view models of tabs that a recipe update cleared end their subscriptions here.
            _VisionRepeatViewModels.ForEach(vm => vm.Dispose());
            // Emptied so that the list holds only the view models of the build about to run.
            _VisionRepeatViewModels.Clear();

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

            // Set before the error checks, so a build that shows error tabs is not repeated until
            // a recipe update.
            _IsViewInitialized = true;

            // No units gives a lone UnitRecipe error tab; fewer tabs than unit infos appends that
            // tab after the built ones.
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
        /// Adds one tab for each non-calibration sub system of the unit, each holding that sub
        /// system's field-of-view tabs; no sub-system recipe is checked at this level. An exception
        /// is logged and yields null, so the unit tab shows no content.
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

                    TabItem subSysTabItem = new TabItem()
                    {
                        Header = subSysInfo.SubSysName,
                        TabIndex = subSysTabIndex++,
                        Content = GetFovTabControl(subSysInfo),
                    };

                    subSysTabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    unitSubSysTab.Items.Add(subSysTabItem);
                }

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
        /// Field-of-view tabs for one sub system; a field of view whose vision repeat recipe is
        /// null gets no tab, and an exception is logged and yields null.
        /// </summary>
        private TabControl GetFovTabControl(SubSysInfo subSysInfo)
        {
            try
            {
                var fovTabControl = new TabControl();
                fovTabControl.Style = FindResource("styleSubMenuRootTabControl") as Style;
                fovTabControl.Margin = new Thickness(10, 0, 0, 0);

                int fovTabIndex = 0;
                var fovInfos = VisionRecipeManager.GetFovInfos(subSysInfo);

                foreach (var fovInfo in fovInfos)
                {
                    var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);

                    if (fovRecipe.FovSetupRecipe.VisionRepeatRecipe == null)
                        continue;

                    TabItem fovTabItem = new TabItem()
                    {
                        Header = fovRecipe.FovName,
                        TabIndex = fovTabIndex++,
                        Content = CreateVisionRepeatView(fovInfo),
                    };

                    fovTabItem.Style = FindResource("styleSubMenuRootTabItem") as Style;
                    fovTabControl.Items.Add(fovTabItem);
                }

                // Example: four field-of-view infos, one lacking a vision repeat recipe, give
                // three tabs; 3 < 4, so an error tab naming FovSetupRecipe is appended after them,
                // and with none it is the only tab.
                if (fovTabControl.Items.Count == 0 || fovTabControl.Items.Count < fovInfos.Count)
                {
                    PrintRecipeError(typeof(FovSetupRecipe).Name, fovTabControl);
                }

                return fovTabControl;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Each view model is recorded in _VisionRepeatViewModels so the next InitializeView can
        /// dispose it.
        /// </summary>
        private VisionRepeatView CreateVisionRepeatView(FovInfo fovInfo)
        {
            var visionRepeatView = new VisionRepeatView(fovInfo);
            var visionRepeatViewModel = new VisionRepeatViewModel(fovInfo);

            visionRepeatView.DataContext = visionRepeatViewModel;
            _VisionRepeatViewModels.Add(visionRepeatViewModel);

            return visionRepeatView;
        }

        /// <summary>
        /// Appends an 'Undefined' tab carrying the formatted recipe error message for recipeName,
        /// centred in the tab.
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
        /// Only a show with the flag reset rebuilds the tabs; hides are ignored here.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (!_IsViewInitialized)
                {
                    // Removes tabs left in place by an update that arrived while the page was
                    // visible.
                    unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }

        #endregion

        #region Field

        /// <summary>
        /// False until the first build, and reset by every recipe update.
        /// </summary>
        bool _IsViewInitialized = false;
        /// <summary>
        /// View models from the latest build in creation order; this page disposes them when it
        /// rebuilds.
        /// </summary>
        private List<VisionRepeatViewModel> _VisionRepeatViewModels = new List<VisionRepeatViewModel>();

        #endregion
    }
}
