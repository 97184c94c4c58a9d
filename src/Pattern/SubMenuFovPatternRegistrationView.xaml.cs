/*
 * Builds a three-level tab view from the recipe manager: units, then sub-systems, then FOVs, with
 * a pattern registration view and view model for each FOV. The tree is built when the control
 * becomes visible and _IsViewInitialized is false. A recipe update subscription resets that flag,
 * so the next time the control is shown the old tabs are cleared and rebuilt from the current
 * recipe. Where a level has no entries, an Undefined tab with an error message is added; at the
 * unit and FOV levels this also happens when there are fewer tabs than entries.
 */
using Aurora.Api;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using VisionCommon;

namespace VisionUI.Pattern
{
    /// <summary>
    /// SubMenuFovPatternRegistrationView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuFovPatternRegistrationView : UserControl
    {
        static readonly
        Logger _Logger = new Logger("SubMenuPatternRegistrationView");
        /// <summary>
        /// This is false until InitializeView has filled the tabs. Every recipe update sets it back
        /// to false, which marks the tree as stale.
        /// </summary>
        bool _IsViewInitialized = false;
        IDisposable? _EventDisposable;

        public SubMenuFovPatternRegistrationView()
        {
            InitializeComponent();
            SetObservable();          
        }

        void SetObservable()
        {
            // The null check keeps a second call from adding another subscription.
            if(_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();
                _EventDisposable = observable.Subscribe(_ =>
                    {
                        ClearView();
                    }
                );
            }
        }


        void ClearView()
        {
            // This is queued on the UI dispatcher so the visibility and the tab items are read on
            // the UI thread, whatever thread raises the update.
            Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    // A recipe update while the view is shown leaves the tabs as they are. Only a
                    // hidden view is cleared; either is rebuilt the next time it becomes visible.
                    if(!this.IsVisible)
                        this.unitTabControl.Items.Clear();
                    _IsViewInitialized = false;
                }
            );
        }
        void InitializeView()
        {
            List<UnitInfo> unitInfos = VisionRecipeManager.GetUnitInfos();
            foreach (UnitInfo unitInfo in unitInfos)
            {
                TabItem tabUnit = new()
                {
                    Header = unitInfo.UnitName,
                    Content = GetSubSystemTabControl(unitInfo.UnitId)
                };

                // Each tab looks up its style in resources. FindResource throws if the key is
                // missing, and at this level that exception is not caught.
                tabUnit.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                this.unitTabControl.Items.Add(tabUnit);
            }

            this.unitTabControl.SelectedIndex = 0;
            _IsViewInitialized = true;

            // With zero units the control shows a single Undefined error tab.
            if (unitInfos.Count == 0 || this.unitTabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(nameof(UnitRecipe), this.unitTabControl);
            }
        }

        TabControl? GetSubSystemTabControl(eUnitId unitId)
        {
            try
            {
                // Any exception while building this level is logged by its message and null is
                // returned, so the unit tab is added with empty content rather than the whole view
                // failing.
                TabControl tabControl = new();
                tabControl.Style = this.FindResource("styleSubMenuRootTabControl") as Style;
                tabControl.Margin = new Thickness(10, 0, 0, 0);

                List<SubSysInfo> subSysInfos = VisionRecipeManager.GetSubSysInfos(unitId);
                foreach (var subSysInfo in subSysInfos)
                {
                    // Align Sub 시스템은 FOV 패턴 등록 화면에 표시하지 않는다.
                    eSubSysType eType = VisionRecipeManager.GetSubSysType(subSysInfo);
                    // Skipped sub-systems still count in subSysInfos, so only an empty list, not
                    // skipped entries, produces the error tab.
                    if (eType == eSubSysType.ALIGN)
                    {
                        continue;
                    }

                    TabItem tabSubSys = new()
                    {
                        Header = subSysInfo.SubSysName,
                        Content = GetFovTabControl(subSysInfo)
                    };

                    tabSubSys.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                    tabControl.Items.Add(tabSubSys);
                }

                if (subSysInfos.Count == 0)
                {
                    PrintRecipeError(nameof(SubSysRecipe), tabControl);
                }

                return tabControl;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }

            return null;
        }

        TabControl? GetFovTabControl(SubSysInfo subSysInfo)
        {
            try
            {
                TabControl tabControl = new();
                tabControl.Style = this.FindResource("styleSubMenuRootTabControl") as Style;
                tabControl.Margin = new Thickness(10, 0, 0, 0);

                List<FovInfo> fovInfos = VisionRecipeManager.GetFovInfos(subSysInfo);
                foreach (var fovInfo in fovInfos)
                {
                    // The tab header is the FovName of the FOV recipe, not a name from FovInfo.
                    FovRecipe fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                    TabItem tabFov = new()
                    {
                        Header = fovRecipe.FovName,
                        Content = CreatePatternRegistrationView(fovInfo)
                    };

                    tabFov.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                    tabControl.Items.Add(tabFov);
                }

                // As at the unit level, an empty FOV list adds an Undefined error tab inside this
                // sub-system's tab.
                if (fovInfos.Count == 0 || tabControl.Items.Count < fovInfos.Count)
                {
                    PrintRecipeError(nameof(FovRecipe), tabControl);
                }

                return tabControl;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Each FOV gets its own view and view model, both built from the same FovInfo; a rebuild
        /// creates new instances.
        /// </summary>
        PatternRegistrationView CreatePatternRegistrationView(FovInfo fovInfo)
        {
            PatternRegistrationView view = new(fovInfo);
            PatternRegistrationViewModel viewModel = new(fovInfo);
            view.DataContext = viewModel;

            return view;
        }
        void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            // The recipe type name is formatted into the localized message; for example,
            // nameof(FovRecipe) gives "FovRecipe".
            string errorMessage = string.Format(VisionCommonUI.Resources.StrTokens.RecipeErrorMessage, recipeName);
            TabItem tabError = new()
            {
                Header = "Undefined",
                Content = new VisionCommonUI.UCRecipeErrorTextBlock(errorMessage) { Margin = new Thickness(15) }
            };

            tabError.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
            tabError.VerticalContentAlignment = VerticalAlignment.Center;
            tabError.HorizontalContentAlignment = HorizontalAlignment.Center;
            tabControl.Items.Add(tabError);
        }
        /// <summary>
        /// Only the change to visible matters. Items are cleared first because ClearView leaves the
        /// tabs in place when a recipe update arrives while the view is shown.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool visible = (bool)e.NewValue;
            if (visible)
            {
                if (!_IsViewInitialized)
                {
                    this.unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }
    }
}
