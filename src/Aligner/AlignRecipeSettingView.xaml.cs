/*
 * Hosts one align's parameter sections and its pattern setting view, and keeps a single IsAllOpen
 * flag in step with the sections' folding. Recipe calls go first to the
 * AlignRecipeSettingViewModel set as DataContext and then to the pattern view. Each time the
 * control becomes visible, it re-fetches the recipe, reloads the values and unfolds every section.
 */
using AuroraUIComponent.UserControls;
using AuroraUIComponent.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VisionCommon;
using VisionUI.Pattern;

namespace VisionUI.Aligner
{
    /// <summary>
    /// AlignRecipeSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlignRecipeSettingView : UserControl, IUpdateRecipe
    {
        private Aurora.Api.Logger _Logger;

        /// <summary>
        /// Set while the fold button changes every section, so the per-section handler does not
        /// recompute IsAllOpen from a half-changed set.
        /// </summary>
        private bool _foldingEventLock = false;
        public static readonly DependencyProperty IsAllOpenProperty
        = DependencyProperty.Register("IsAllOpen",
            typeof(bool), typeof(AlignRecipeSettingView), new PropertyMetadata(false));
        /// <summary>
        /// The pattern view is built before InitializeComponent but can only be added to its grid
        /// afterwards. Sections are then gathered from the logical tree once, so only sections
        /// present at this point get the folding handler.
        /// </summary>
        public AlignRecipeSettingView(AlignInfo alignInfo)
        {
            _Logger = new Aurora.Api.Logger("AlignRecipeSettingView[" + alignInfo.AlignName + "]");

            _AlignInfo = alignInfo;
            _AlignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo);

            ProcPatternSettingView = new ProcPatternSettingView(_AlignInfo.ToSubSysInfo(), _AlignRecipe.AlignId.ToString());

            InitializeComponent();

            CreateProcPatternSettingView();

            ParamContents = WpfUtil.GetLogicalChildCollection<UCKeyContentView>(this).ToList();
            foreach (var content in ParamContents)
            {
                content.SetFoldingChangedEventHandler(FoldingChangedNotifyEventHandler);
            }
        }

        List<UCKeyContentView> ParamContents = new List<UCKeyContentView>();

        private void FoldingChangedNotifyEventHandler(object sender, RoutedEventArgs e)
        {
            if (_foldingEventLock == true)
                return;

            // True only when no section is folded; an empty list also gives true, since All over
            // no items is true.
            IsAllOpen = (ParamContents?.All(x => x.IsFolding == false)) == true;
        }
        private AlignInfo _AlignInfo;
        private AlignRecipe _AlignRecipe;

        ProcPatternSettingView _ProcPatternSettingView;
        public ProcPatternSettingView ProcPatternSettingView
        {
            get
            {
                return _ProcPatternSettingView;
            }
            set
            {
                _ProcPatternSettingView = value;
            }
        }

        public void CreateProcPatternSettingView()
        {
            gridProcPatternSettingView.Children.Add(ProcPatternSettingView);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible)
            {
                RefreshVisionRecipes();
                UpdateRecipeFromFile();

                RefreshView();
            }
        }

        /// <summary>
        /// Like the next two methods, this casts DataContext with as and uses it at once, so
        /// DataContext must already be an AlignRecipeSettingViewModel or the call throws.
        /// </summary>
        public void RefreshVisionRecipes()
        {
            _AlignRecipe = VisionRecipeManager.GetAlignRecipe(_AlignInfo);

            (DataContext as AlignRecipeSettingViewModel).RefreshVisionRecipes();
        }

        public void UpdateRecipeFromFile()
        {
            (DataContext as AlignRecipeSettingViewModel).UpdateRecipeFromFile();

            UpdateRecipeFromUI_ProcPatternSetting();
        }

        private void UpdateRecipeFromUI_ProcPatternSetting()
        {
            ProcPatternSettingView.UpdateRecipeFromUI();
        }

        public void UpdateRecipeFromUI()
        {
            (DataContext as AlignRecipeSettingViewModel).UpdateRecipeFromUI();

            UpdateRecipeFromUI_ProcPatternSetting();
        }

        /// <summary>
        /// Unfolding every section always leaves IsAllOpen true afterwards.
        /// </summary>
        public void RefreshView()
        {
            foreach (var content in ParamContents)
            {
                content.ChangeFold(false);
            }
            IsAllOpen = (ParamContents?.All(x => x.IsFolding == false)) == true;
        }

        public bool IsAllOpen
        {
            get { return (bool)GetValue(IsAllOpenProperty); }
            set { SetValue(IsAllOpenProperty, value); }
        }

        /// <summary>
        /// Toggles the sections: when all are open every section folds, otherwise every section
        /// opens, and then the flag flips. With one section folded, IsAllOpen is false, so all
        /// sections open and the flag becomes true.
        /// </summary>
        private void BtnClick_Fold(object sender, RoutedEventArgs e)
        {
            _foldingEventLock = true;

            if (IsAllOpen)
            {
                foreach (var content in ParamContents)
                {
                    content.ChangeFold(true);
                }
            }
            else
            {
                foreach (var content in ParamContents)
                {
                    content.ChangeFold(false);
                }
            }

            IsAllOpen = !IsAllOpen;

            _foldingEventLock = false;
        }
    }
}
