/*
 * Builds, for one process id, a scrollable list of combo boxes where the user picks which
 * registered pattern each Main or Ref process pattern of every FOV uses, and writes the picks back
 * into the pattern recipe. The constructor loads the subsystem recipe and the FOV pattern agent,
 * then builds one row per matching ProcPatternInfo and records its combo box in _PatternCbInfos.
 * Each time the control becomes visible, the recipe is reloaded and every combo box is refilled
 * with FOV patterns, followed by camera patterns when those are enabled. A parallel list of
 * pattern indexes in _PatternIndexesAll maps each combo position to a pattern. UpdateRecipeFromUI
 * reads the selected positions through that list and stores the pattern id and its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;

namespace VisionUI.Pattern
{
    /// <summary>
    /// Names one row: an FOV id together with the Main or Ref kind of process pattern.
    /// </summary>
    public class PatternCbInfoKey
    {
        public eFovId FovId { get; set; }
        public eProcPatternId ProcPatternId { get; set; }

        public PatternCbInfoKey(eFovId fovId, eProcPatternId procPatternId)
        {
            FovId = fovId;
            ProcPatternId = procPatternId;
        }
    }

    /// <summary>
    /// Holds the pattern name a row was built for, which is checked again before writing back, and
    /// the row's combo box.
    /// </summary>
    public class PatternCbInfoValue
    {
        public string PatternName { get; set; }
        public ComboBox PatternComboBox { get; set; }

        public PatternCbInfoValue(string patternName, ComboBox patternComboBox)
        {
            PatternName = patternName;
            PatternComboBox = patternComboBox;
        }
    }

    /// <summary>
    /// ProcPatternSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProcPatternSettingView : UserControl
    {
        private const string PATTERN_UNDEFINED = "Undefined";
        private Aurora.Api.Logger _Logger;
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        /// <summary>
        /// One entry per row, filled while the rows are built and read when combo boxes are filled
        /// and when the recipe is updated.
        /// </summary>
        private Dictionary<PatternCbInfoKey, PatternCbInfoValue> _PatternCbInfos = new Dictionary<PatternCbInfoKey, PatternCbInfoValue>();
        private PatternAgentBase _FovPatternAgent = null;
        /// <summary>
        /// For each row, the pattern indexes in the same order as its combo box items, so that item
        /// i corresponds to list element i.
        /// </summary>
        private Dictionary<PatternCbInfoKey, List<PatternIndex>> _PatternIndexesAll = new Dictionary<PatternCbInfoKey, List<PatternIndex>>();
        private string _ProcId;

        public ProcPatternSettingView(SubSysInfo subSysInfo, string procId)
        {
            _Logger = new Aurora.Api.Logger(typeof(ProcPatternSettingView).Name);
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            _FovPatternAgent = FovPatternAgentManager.GetAgent(_SubSysInfo);
            _ProcId = procId;

            InitializeComponent();
            // Rows are built after InitializeComponent because they are added to gridProcPatterns
            // from the XAML.
            CreateViews();
        }

        private void CreateViews()
        {
            gridProcPatterns.Children.Add(CreateProcPatternScrollView());
        }

        private ScrollViewer CreateProcPatternScrollView()
        {
            ScrollViewer scrollViewer = new ScrollViewer()
            {
                Visibility = Visibility.Visible,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Margin = new Thickness(5),
            };

            StackPanel stackPanelAll = new StackPanel();
            stackPanelAll.Orientation = Orientation.Vertical;
            // An exception is logged, and the scroll viewer is still returned with the rows built
            // so far.
            try
            {
                foreach (FovRecipe fovRecipe in _SubSysRecipe.FovRecipes)
                {
                    eFovId fovId = fovRecipe.FovId;
                    StackPanel stackPanelSameFov = new StackPanel();
                    stackPanelSameFov.Orientation = Orientation.Vertical;

                    if (fovRecipe.PatternRecipe.ProcPatternInfos.Count > 0)
                    {
                        AlignRecipe procRecipe = new AlignRecipe();
                        foreach (var align in _SubSysRecipe.AlignRecipes)
                        {
                            // The last align recipe whose id text equals the process id is used;
                            // if none matches, procRecipe stays a new AlignRecipe.
                            if (align.AlignId.ToString().Equals(_ProcId))
                            {
                                procRecipe = align;
                            }
                        }

                        //Main
                        foreach (ProcPatternInfo procPatternInfo in fovRecipe.PatternRecipe.ProcPatternInfos)
                        {
                            // Within each FOV, Main rows are added before Ref rows, and only
                            // entries for this process id get a row.
                            if (procPatternInfo.ProcPatternId == eProcPatternId.Main && procPatternInfo.ProcId.Equals(_ProcId))
                                AddNewCb(procPatternInfo, fovId, stackPanelSameFov);
                        }

                        //Ref
                        if ((procRecipe.ProcParams.ProcFovType == eProcFovType.Ipvpp || procRecipe.ProcParams.ProcFovType == eProcFovType.Particle) ||
                                _SubSysRecipe.SubSysType == eSubSysType.Saligner)
                        {
                            // Ref rows are added only when the process FOV type is Ipvpp or
                            // Particle, or when the subsystem is a Saligner.
                            foreach (ProcPatternInfo procPatternInfo in fovRecipe.PatternRecipe.ProcPatternInfos)
                            {
                                if (procPatternInfo.ProcPatternId == eProcPatternId.Ref && procPatternInfo.ProcId.Equals(_ProcId))
                                    AddNewCb(procPatternInfo, fovId, stackPanelSameFov);
                            }
                        }
                    }
                    else
                    {
                        // An FOV without any ProcPatternInfos shows an error text in place of
                        // rows.
                        PrintRecipeError(fovRecipe, stackPanelSameFov);
                    }
                    stackPanelAll.Children.Add(stackPanelSameFov);
                }
            }
            catch (Exception exception)
            {
                _Logger.FuncE(exception.Message);
            }

            scrollViewer.Content = stackPanelAll;
            return scrollViewer;
        }

        private void AddNewCb(ProcPatternInfo procPatternInfo, eFovId fovId, StackPanel spSameFov)
        {
            StackPanel sectionPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5, 3, 5, 3)
            };

            TextBlock textBlock = CreatePatternNameTextBlock(procPatternInfo.PatternName);
            textBlock.TextAlignment = TextAlignment.Left;
            sectionPanel.Children.Add(textBlock);

            ComboBox patternComboBox = new ComboBox();
            sectionPanel.Children.Add(patternComboBox);

            // Registers the combo box under its FOV and pattern kind so that later filling,
            // selecting and writing back can find it.
            SetPatternCbInfos(fovId, procPatternInfo, patternComboBox);

            spSameFov.Children.Add(sectionPanel);
        }

        private TextBlock CreatePatternNameTextBlock(string patternName)
        {
            TextBlock textBlockTitle = new TextBlock()
            {
                FontSize = 13,
                Style = this.FindResource("styleTextBlockSubTitleSmall") as Style,
                Margin = new Thickness(5, 5, 15, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            textBlockTitle.Text = patternName;
            return textBlockTitle;
        }

        private void SetPatternCbInfos(eFovId fovId, ProcPatternInfo procPatternInfo, ComboBox patternComboBox)
        {
            var patternCbInfoKey = new PatternCbInfoKey(fovId, procPatternInfo.ProcPatternId);
            if (!_PatternCbInfos.ContainsKey(patternCbInfoKey))
            {
                _PatternCbInfos.Add(patternCbInfoKey, new PatternCbInfoValue(procPatternInfo.PatternName, patternComboBox));
            }
        }

        private void InitPatternItemsList()
        {
            try
            {
                // Each key is paired with its position in the key sequence while filling and
                // selecting.
                foreach (var indexKeyValue in _PatternCbInfos.Keys.Select((value, index) => (value, index)))
                {
                    var infoKey = indexKeyValue.value;
                    var index = indexKeyValue.index;
                    // The items must be filled before selecting, because the selection uses the
                    // index list that AddComboBoxItems builds.
                    AddComboBoxItems(infoKey);
                    SelectComboBoxItem(infoKey, index);
                }
            }
            catch (Exception exception)
            {
                _Logger.FuncE(exception.Message);
            }
        }

        private void AddComboBoxItems(PatternCbInfoKey infoKey)
        {
            try
            {
                ComboBox comboBox = _PatternCbInfos[infoKey].PatternComboBox;
                // Clearing first keeps repeated shows from appending the same patterns again.
                comboBox.Items.Clear();

                FovInfo fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo.UnitId, _SubSysInfo.SubSysId, infoKey.FovId);
                FovRecipe fovRecipe = VisionRecipeManager.GetFovRecipe(_SubSysInfo.UnitId, _SubSysInfo.SubSysId, infoKey.FovId);
                List<PatternInfo> patternInfosMain = _FovPatternAgent.GetMainPatterns(_SubSysInfo, infoKey.FovId);
                List<PatternIndex> patternIndexes = new List<PatternIndex>();

                // FOV patterns take the first positions, and each item is added together with a
                // FovPatternIndex at the same position. For example, with 3 FOV patterns they
                // occupy items 0 to 2.
                for(int i = 0; i < patternInfosMain.Count; i++)
                {
                    patternIndexes.Add(new FovPatternIndex(_SubSysInfo, fovRecipe.FovId, patternInfosMain[i].GetPatternId(), 0));
                    comboBox.Items.Add(PatternUtil.GetPatternDescription(patternInfosMain[i]));
                }
                if (VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    PatternAgentBase camAgent = CamPatternAgentManager.GetAgent(fovRecipe.CamRecipe.CamId);
                    // Without a camera agent for the FOV's camera, only FOV patterns are listed.
                    // Otherwise camera patterns follow as CamPatternIndex entries, for example at
                    // items 3 and 4 after 3 FOV patterns.
                    if (camAgent != null)
                    {
                        var patternInfosCam = camAgent.GetMainPatterns(fovInfo);
                        for (int i = 0; i < patternInfosCam.Count; i++)
                        {
                            patternIndexes.Add(new CamPatternIndex(fovRecipe.CamRecipe.CamId, patternInfosCam[i].GetPatternId(), 0));
                            comboBox.Items.Add(PatternUtil.GetPatternDescription(patternInfosCam[i]));
                        }
                    }
                }
                // The stored list is replaced so that it matches the combo items just added.
                if (!_PatternIndexesAll.ContainsKey(infoKey))
                {
                    _PatternIndexesAll.Add(infoKey, patternIndexes);
                }
                else
                {
                    _PatternIndexesAll[infoKey] = patternIndexes;
                }
            }
            catch (Exception exception)
            {
                _Logger.FuncE(exception.Message);
            }
        }

        private void SelectComboBoxItem(PatternCbInfoKey infoKey, int index)
        {
            try
            {
                // The FOV recipe is found by using the FOV id's numeric value as its position in
                // FovRecipes.
                var procPatternInfos = _SubSysRecipe.FovRecipes[(int)infoKey.FovId].PatternRecipe.ProcPatternInfos;
                // If no entry matches, FirstOrDefault returns null and Clone throws a
                // NullReferenceException, which is handled below with an error toast.
                ProcPatternInfo procPatternInfo = procPatternInfos.Where(p => p.ProcPatternId.Equals(infoKey.ProcPatternId)
                && p.ProcId.Equals(_ProcId)).FirstOrDefault().Clone();

                List<PatternInfo> patternInfosMain = _FovPatternAgent.GetMainPatterns(_SubSysInfo, infoKey.FovId);
                if (VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    int start = 0;
                    int end = patternInfosMain.Count;
                    
                    // With camera patterns listed, the search covers only the part of the list
                    // that matches the stored kind. With 3 FOV and 2 camera patterns, an FOV
                    // pattern is searched at positions 0 to 2 and a camera pattern at 3 to 4.
                    if(procPatternInfo.IsFovPattern == false)
                    {
                        start = patternInfosMain.Count;
                        end = _PatternIndexesAll[infoKey].Count();
                    }
                    // The loop does not stop at a match, so if an id appears more than once in the
                    // range, the last position is selected; if none matches, the selection is left
                    // unchanged.
                    for (int i = start; i < end; i++)
                    {
                        if (_PatternIndexesAll[infoKey][i].PatternId == procPatternInfo.PatternId)
                        {
                            _PatternCbInfos[infoKey].PatternComboBox.SelectedIndex = i;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < _PatternIndexesAll[infoKey].Count(); i++)
                    {
                        if (_PatternIndexesAll[infoKey][i].PatternId == procPatternInfo.PatternId)
                        {
                            _PatternCbInfos[infoKey].PatternComboBox.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (NullReferenceException exception)
            {
                Aurora.View.MessageUtil.ShowErrorToast($"[{_SubSysInfo.SubSysId}][{infoKey.FovId}][{infoKey.ProcPatternId}] Not Found in ProcPatternInfos.");
                _Logger.FuncE(exception.Message);
            }
            catch (Exception exception)
            {
                _Logger.FuncE(exception.Message);
            }
        }

        private void PrintRecipeError(FovRecipe fovRecipe, StackPanel spSameFov)
        {
            // Fills the recipe error message with the path of the empty list for this FOV.
            string recipeErrorString = string.Format(StrTokens.RecipeErrorMessage, $"PatternRecipe.ProcPatternInfos of {fovRecipe.FovId}");
            UCRecipeErrorTextBlock recipeErrorTextBlock = new UCRecipeErrorTextBlock(recipeErrorString)
            {
                Margin = new Thickness(5),
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            spSameFov.Children.Add(recipeErrorTextBlock);
        }

        /// <summary>
        /// Only becoming visible triggers work; hiding keeps the rows and their selections.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                RefreshVisionRecipes();
                InitPatternItemsList();
            }
        }

        public void RefreshVisionRecipes()
        {
            // Only the cached recipe is replaced; the rows built in the constructor are not
            // rebuilt here.
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        public void UpdateRecipeFromUI()
        {
            try
            {
                foreach (var indexKeyValue in _PatternCbInfos.Keys.Select((value, index) => (value, index)))
                {
                    var infoKey = indexKeyValue.value;
                    // Assignments below go to the ProcPatternInfo found in the list returned by
                    // GetPatternRecipe, without the Clone used when selecting.
                    PatternRecipe patternRecipe = VisionRecipeManager.GetPatternRecipe(_SubSysInfo, infoKey.FovId);
                    var procPatternInfos = patternRecipe.ProcPatternInfos;
                    ProcPatternInfo procPatternInfo = procPatternInfos.Where(p => p.ProcPatternId.Equals(infoKey.ProcPatternId) && p.ProcId.Equals(_ProcId)).FirstOrDefault();
                    // A row is written back only if the recipe still has this entry and names the
                    // same pattern as when the row was built. Otherwise the row no longer matches
                    // this entry and is skipped.
                    if (procPatternInfo != null && _PatternCbInfos[infoKey].PatternName == procPatternInfo.PatternName)
                    {
                        int index = _PatternCbInfos[infoKey].PatternComboBox.SelectedIndex;
                        // With nothing selected, the recipe keeps its pattern.
                        if (index < 0)
                        {
                            continue;
                        }
                        // If the index list for this row is missing or shorter than the selected
                        // position, it is rebuilt before element index is read.
                        if (!_PatternIndexesAll.ContainsKey(infoKey) || !(_PatternIndexesAll[infoKey].Count > index))
                        {
                            AddComboBoxItems(infoKey);
                        }
                        var list = _PatternIndexesAll[infoKey];
                        var patternIndex = list[index];
                        procPatternInfo.PatternId = patternIndex.PatternId;
                        // A FovPatternIndex marks an FOV pattern; any other index type, such as a
                        // CamPatternIndex, marks a camera pattern.
                        if (patternIndex is FovPatternIndex)
                        {
                            procPatternInfo.IsFovPattern = true;
                        }
                        else
                        {
                            procPatternInfo.IsFovPattern = false;
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                // Any exception ends the loop. Rows written before it keep their new values, and
                // the toast reports that the selections were not stored.
                Aurora.View.MessageUtil.ShowErrorToast($"[{_SubSysInfo.SubSysId}] Process pattern selections not stored: {exception.Message}");
                _Logger.FuncE(exception.Message);
            }
        }
    }
}
