/*
 * Code-behind for the calibration parameter panel: it fills one combo box with the FOV's main
 * patterns, then the camera's main patterns when camera patterns are enabled, and keeps a parallel
 * _patternIndexes list mapping each combo index to a pattern id and its kind. On becoming visible
 * it reloads recipes, has CalParamViewModel reclone them, rebuilds the list and selects the stored
 * pattern. Save writes the choice into the view model's copy, copies it into the shared recipe and
 * saves the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Aurora.Api;
using VisionCalibrator;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    /// <summary>
    /// Interaction logic for CalParamView.xaml
    /// </summary>
    public partial class CalParamView : UserControl, IUpdateRecipe, IDisposable
    {
        private const int PATTERN_NUM_1 = 1;
        private const int PATTERN_MAX_COUNT = 3;
        private const string PATTERN_UNDEFINED = "Undefined";

        private Logger _Logger;
        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;

        private IDisposable _EventDisposable;

        /// <summary>
        /// Combo boxes keyed by pattern number; only PATTERN_NUM_1 is registered, so one box is
        /// filled.
        /// </summary>
        private Dictionary<int, ComboBox> _CbCalPatterns;

        private PatternAgentBase _FovPatternAgent = null;
        private PatternAgentBase _CamPatternAgent = null;
        private List<PatternInfo> _FovPatternInfos = null;
        private List<PatternInfo> _CamPatternInfos = new List<PatternInfo>();

        /// <summary>
        /// Holds one entry per combo item, in the same order, FOV patterns first and camera
        /// patterns after them; the combo's SelectedIndex is used directly as an index into it.
        /// </summary>
        List<PatternIndex> _patternIndexes = new List<PatternIndex>();

        public CalParamView(FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
            _Logger = new Logger("CalParamView[" + _FovRecipe.FovName + "]");

            _FovPatternAgent = FovPatternAgentManager.GetAgent(fovInfo.ToSubSysInfo());
            _CamPatternAgent = CamPatternAgentManager.GetAgent(_FovRecipe.CamRecipe.CamId);

            InitializeComponent();
            CreateComboBoxes();
        }

        private void InitPatternList()
        {
            try
            {
                _FovPatternInfos = _FovPatternAgent.GetMainPatterns(_FovInfo);
                // Camera patterns are read only when the setting is on and a camera agent was
                // found.
                if (VisionSettingManager.VisionSetting.UseCamPattern && _CamPatternAgent != null)
                {
                    _CamPatternInfos = _CamPatternAgent.GetMainPatterns(_FovInfo);
                }

                // Items and the index list are cleared together and refilled in the same pass,
                // which keeps the two in step; selection comes last because it searches the
                // rebuilt index list.
                ClearComboBoxItems(_CbCalPatterns);
                _patternIndexes.Clear();
                AddComboBoxItems(_CbCalPatterns);

                SelectComboBoxItem(_CbCalPatterns);
            }
            catch (Exception e)
            {
                _Logger.FuncE(e.Message);
            }
        }
        private void ClearComboBoxItems(Dictionary<int, ComboBox> cbPatterns)
        {
            foreach (var item in cbPatterns)
            {
                var comboBox = item.Value;
                comboBox.Items.Clear();
            }
        }
        private void CreateComboBoxes()
        {
            _CbCalPatterns = new Dictionary<int, ComboBox>(PATTERN_MAX_COUNT);
            _CbCalPatterns.Add(PATTERN_NUM_1, cbCalPattern);
        }
        private void AddComboBoxItems(Dictionary<int, ComboBox> cbPatterns)
        {
            try
            {
                foreach (var item in cbPatterns)
                {
                    var comboBox = item.Value;

                    for (int pttnNum = 0; pttnNum < _FovPatternInfos.Count(); pttnNum++)
                    {
                        _patternIndexes.Add(new FovPatternIndex(_FovInfo, _FovRecipe.FovName, _FovPatternInfos[pttnNum].GetPatternId(), 0));
                        comboBox.Items.Add(PatternUtil.GetPatternDescription(_FovPatternInfos[pttnNum]));
                    }

                    if (VisionSettingManager.VisionSetting.UseCamPattern && _CamPatternAgent != null)
                    {
                        for (int pttnNum = 0; pttnNum < _CamPatternInfos.Count(); pttnNum++)
                        {
                            _patternIndexes.Add(new CamPatternIndex(_FovRecipe.CamRecipe.CamId, _CamPatternInfos[pttnNum].GetPatternId(), 0));
                            comboBox.Items.Add(PatternUtil.GetPatternDescription(_CamPatternInfos[pttnNum]));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.FuncE(e.Message);
            }
        }
        private void SelectComboBoxItem(Dictionary<int, ComboBox> cbPatterns)
        {
            try
            {
                if (VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    // With camera patterns on, the search covers only the part matching
                    // IsFovPattern. Example: 3 FOV and 2 camera patterns give FOV entries 0 to 2
                    // and camera entries 3 to 4; a FOV pattern is searched in 0 to 2, a camera one
                    // in 3 to 4.
                    int index = 0;
                    
                    int fovEnd = _FovPatternInfos.Count();
                    if (!_FovRecipe.CalFovRecipe.IsFovPattern)
                    {
                        index = _FovPatternInfos.Count();
                        fovEnd = _patternIndexes.Count();
                    }

                    for (int pttnNum = index; pttnNum < fovEnd; pttnNum++)
                    {
                        // The loop does not stop at a match, so if several entries share the id
                        // the last one is selected; with no match this method sets no selection.
                        if (_patternIndexes[pttnNum].PatternId == _FovRecipe.CalFovRecipe.PatternId)
                        {
                            cbPatterns[PATTERN_NUM_1].SelectedIndex = pttnNum;
                        }
                    }
                }
                else
                {
                    for (int pttnNum = 0; pttnNum < _patternIndexes.Count(); pttnNum++)
                    {
                        if (_patternIndexes[pttnNum].PatternId == _FovRecipe.CalFovRecipe.PatternId)
                        {
                            cbPatterns[PATTERN_NUM_1].SelectedIndex = pttnNum;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.FuncE(e.Message);
            }
        }
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // No selection means nothing is saved; this also keeps UpdateRecipeFromUI from
            // indexing _patternIndexes with -1.
            if (cbCalPattern.SelectedIndex == -1)
                return;

            // Save
            UpdateRecipeFromUI();
            RecipeFileManager.SaveVisionRecipe();
            MessageBoxUtil.ShowMessageBoxOk(StrTokens.MSG_O_SaveCompleted);
        }
        #region IUpdateRecipe

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool curState = (bool)e.NewValue;
            if (curState)
            {
                // The view's own _FovRecipe is reloaded first because InitPatternList, reached
                // from UpdateRecipeFromFile, reads its stored pattern id to choose the selection.
                RefreshVisionRecipes();
                UpdateRecipeFromFile();
            }
        }

        public void RefreshVisionRecipes()
        {
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            var viewModel = this.DataContext as CalParamViewModel;
            viewModel.RefreshVisionRecipes();
        }

        public void UpdateRecipeFromFile()
        {
            var viewModel = this.DataContext as CalParamViewModel;

            viewModel.UpdateRecipeFromFile();
            InitPatternList();
        }

        public void UpdateRecipeFromUI()
        {
            var viewModel = this.DataContext as CalParamViewModel;
            // The selected combo index picks the matching _patternIndexes entry; its id and its
            // kind (FOV entry or camera entry) go into the view model's working copy before that
            // copy is written back to the shared recipe.
            viewModel.CalFovRecipe.PatternId = _patternIndexes[_CbCalPatterns[PATTERN_NUM_1].SelectedIndex].PatternId;

            if (_patternIndexes[_CbCalPatterns[PATTERN_NUM_1].SelectedIndex] is FovPatternIndex)
            {
                viewModel.CalFovRecipe.IsFovPattern = true;
            }
            else
            {
                viewModel.CalFovRecipe.IsFovPattern = false;
            }

            viewModel.UpdateRecipeFromUI();
        }

        /// <summary>
        /// The text the box would hold after the input is parsed, with a trailing 0 so that a
        /// number still being typed ("-", ".", "1.") passes.
        /// </summary>
        private void IsDecimalNumber(object sender, TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Builds the text as it would look after the keystroke: the selected span is removed
            // and the typed text inserted at the caret.
            string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
            // The null format provider means the current culture's decimal separator applies; only
            // a leading sign and a decimal point are allowed, so with '.' as separator "1.2"
            // passes but "1.2." and "1e5" are rejected.
            if (!decimal.TryParse(text + "0", NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, null, out _))
            {
                // Marking the event handled stops the character from reaching the text box.
                e.Handled = true;
            }
        }

        #endregion

        public void Dispose()
        {
            _EventDisposable?.Dispose();
            _EventDisposable = null;
        }
    }
}
