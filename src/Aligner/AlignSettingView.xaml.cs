/*
 * Builds the align settings page for one subsystem. The page has one tab per align, each holding a
 * recipe setting view and its view model, plus a pattern log pane and an align log pane. Switching
 * tabs tells the page's AlignSettingViewModel which align is current, using the align id stored in
 * the tab. Saving pushes every tab's UI values into the stored align recipes, writes the recipe
 * file, has AlignerFactory update this subsystem's aligner and then shows a completion message.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VisionAligner;
using VisionCommon;
using VisionCommonUI;

namespace VisionUI.Aligner
{
    /// <summary>
    /// AlignSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlignSettingView : UserControl
    {
        private Logger _Logger = new Logger("AlignSettingView");

        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        /// <summary>
        /// Tabs are built before the two log panes; the align log pane loads today's saved results
        /// while it is being created.
        /// </summary>
        public AlignSettingView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            InitializeComponent();

            CreateViews();
            CreatePatternLogView();
            CreateAlignLogView();
        }

        private void CreateViews()
        {
            CreateAlignTabControl();
        }

        /// <summary>
        /// Tabs follow the order GetAlignInfos returns. When CreateAlignRecipeSettingView gives
        /// null content, the tab is built but never added.
        /// </summary>
        public void CreateAlignTabControl()
        {
            List<AlignInfo> alignInfos = VisionRecipeManager.GetAlignInfos(_SubSysInfo.UnitId, _SubSysInfo.SubSysId);
            foreach (AlignInfo align in alignInfos)
            {
                TabItem tab = new TabItem()
                {
                    Header = align.AlignName,
                    Content = CreateAlignRecipeSettingView(align),
                };
                // The tab carries its align id; selection reads it back.
                tab.TabIndex = (int)align.AlignId;
                // FindResource throws when the key is not found, so this style must be reachable
                // from the control.
                tab.Style = FindResource("styleSubMenuRootTabItem") as Style;
                if (tab.Content != null)
                    alignTabControl.Items.Add(tab);
            }
            alignTabControl.SelectionChanged += AlignTabControl_SelectionChanged;

            // With no aligns, or an align whose tab failed to build, an "Undefined" tab holding the
            // recipe error text is added.
            if (alignInfos.Count == 0 || alignTabControl.Items.Count < alignInfos.Count)
            {
                PrintRecipeError(typeof(AlignRecipe).Name, alignTabControl);
            }
        }

        /// <summary>
        /// DataContext must be an AlignSettingViewModel; the TabIndex set at creation is cast back
        /// to eAlignId.
        /// </summary>
        private void AlignTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            (DataContext as AlignSettingViewModel).SetCurrentAlignInfo((eAlignId)((TabItem)tabControl.SelectedItem).TabIndex);
        }

        private AlignRecipeSettingView CreateAlignRecipeSettingView(AlignInfo alignInfo)
        {
            try
            {
                // If building the view or its view model throws, the error is logged and null is
                // returned, so that align gets no tab.
                AlignRecipeSettingView view = new AlignRecipeSettingView(alignInfo);
                AlignRecipeSettingViewModel viewModel = new AlignRecipeSettingViewModel(alignInfo);
                view.DataContext = viewModel;
                return view;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, MethodBase.GetCurrentMethod().Name);
            }
            return null;
        }

        private void CreatePatternLogView()
        {
            PatternLogView view = new PatternLogView(_SubSysInfo);
            PatternLogViewModel viewModel = new PatternLogViewModel(_SubSysInfo);
            view.DataContext = viewModel;
            gridPatternLogView.Children.Add(view);
        }

        /// <summary>
        /// The view model takes the view itself, so a date change can ask it to load overlay
        /// images.
        /// </summary>
        private void CreateAlignLogView()
        {
            AlignLogView view = new AlignLogView(_SubSysInfo);
            AlignLogViewModel viewModel = new AlignLogViewModel(_SubSysInfo, view);
            view.DataContext = viewModel;
            gridAlignLogView.Children.Add(view);
        }

        /// <summary>
        /// Order matters: recipes are filled from the UI before the file is saved, and
        /// AlignerFactory is updated only after saving.
        /// </summary>
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            UpdateRecipeFromUI_AlignRecipe();
            RecipeFileManager.SaveVisionRecipe();

            UpdateAlignRecipe();

            MessageBoxUtil.ShowMessageBoxOk(VisionCommonUI.Resources.StrTokens.MSG_O_SaveCompleted);
        }

        private void UpdateAlignRecipe()
        {
            AlignerFactory.Update(_SubSysInfo);
        }

        private void UpdateRecipeFromUI_AlignRecipe()
        {
            // The Undefined error tab holds no AlignRecipeSettingView, so the null-conditional
            // call skips it.
            foreach (var item in alignTabControl.Items)
            {
                TabItem tabItem = (TabItem)item;
                AlignRecipeSettingView view = tabItem.Content as AlignRecipeSettingView;
                view?.UpdateRecipeFromUI();
            }
        }

        /// <summary>
        /// Formats the resource message with the recipe type name and shows it centred in a tab
        /// headed "Undefined", styled like the align tabs.
        /// </summary>
        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            string text = string.Format(VisionCommonUI.Resources.StrTokens.RecipeErrorMessage, recipeName);
            TabItem tab = new TabItem()
            {
                Header = "Undefined",
                Content = new UCRecipeErrorTextBlock(text)
                {
                    Margin = new Thickness(15),
                },
                Style = FindResource("styleSubMenuRootTabItem") as Style,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            tabControl.Items.Add(tab);
        }

        /// <summary>
        /// Each time the page becomes visible, the cached subsystem recipe is fetched again from
        /// VisionRecipeManager.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible)
            {
                UpdateVisionRecipes();
            }
        }

        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
    }
}
