/*
 * Drives the vision repeat page for one field of view. It fills a pattern combo box from the
 * field-of-view pattern agent and, when the setting allows, from the camera pattern agent, then
 * tracks the chosen pattern. When a save event for this field of view arrives, it writes that
 * pattern and the repeat count into the vision repeat recipe. Its resources live only while it is
 * shown: each show re-reads the recipe, creates the camera view, combo map and save subscription,
 * rebuilds the pattern list and has the view model load its CSV, and each hide stops running
 * repeat sequences and releases those resources. The combo items and _patternIndexes are kept
 * parallel, so a combo index picks the matching pattern index.
 */
#region Dlls
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using System.Reactive.Linq;
using Aurora.Api;
using VisionInspector;
using System.Timers;
using System.Linq;
#endregion

namespace VisionUI.Setup
{
    /// <summary>
    /// VisionRepeatView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class VisionRepeatView : UserControl, IUpdateRecipe, IDisposable
    {
        #region Fields

        private Logger _Logger;
        private VisionCommon.FovInfo _FovInfo;
        private FovRecipe _FovRecipe;
        private IDisposable _EventDisposable;

        /// <summary>
        /// Last pattern chosen in the combo box, written into the recipe on save; these start at 0
        /// and false and keep their values across hides.
        /// </summary>
        private int _patternId;
        private bool _isFovPattern;

        private const int PATTERN_NUM_1 = 1;
        /// <summary>
        /// Capacity hint for the combo map; CreateComboBoxes adds only the PATTERN_NUM_1 key.
        /// </summary>
        private const int PATTERN_MAX_COUNT = 3;
        private const string PATTERN_UNDEFINED = "Undefined";

        /// <summary>
        /// Maps a pattern slot number to its combo box; it is null between a hide and the next
        /// show.
        /// </summary>
        private Dictionary<int, ComboBox> _CbVisionRepeatPatterns;
        private bool _isShapeModelFinder;

        #endregion

        #region Properties

        /// <summary>
        /// The selection handler sets the view model's IsShapeModelFinder, not this property.
        /// </summary>
        public bool IsShapeModelFinder
        {
            get
            {
                return _isShapeModelFinder;
            }
            set
            {
                _isShapeModelFinder = value;
            }
        }

        #endregion

        #region Variables

        private PatternAgentBase _FovPatternAgent = null;
        private PatternAgentBase _CamPatternAgent = null;

        /// <summary>
        /// Null until the first InitPatternList, then refilled on every show.
        /// </summary>
        List<PatternInfo> _FovPatternInfos = null;
        /// <summary>
        /// Starts empty so AddComboBoxItems has a list to loop over when the camera agent is
        /// missing.
        /// </summary>
        List<PatternInfo> _CamPatternInfos = new List<PatternInfo>();

        /// <summary>
        /// Parallel to the combo box items: entry i describes item i, with field-of-view patterns
        /// first and camera patterns after them.
        /// </summary>
        private List<PatternIndex> _patternIndexes = new List<PatternIndex>();

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the field-of-view recipe once for the logger name and the camera id and fetches
        /// both pattern agents; view creation and the subscription wait for the first show.
        /// </summary>
        public VisionRepeatView(VisionCommon.FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);

            _Logger = new Logger("VisionRepeatView[" + _FovInfo.SubSysName + "][" + _FovRecipe.FovName + "]");

            _FovPatternAgent = FovPatternAgentManager.GetAgent(_FovInfo.ToSubSysInfo());
            _CamPatternAgent = CamPatternAgentManager.GetAgent(_FovRecipe.CamRecipe.CamId);

            InitializeComponent();
        }

        /// <summary>
        /// Runs on every show, and each run adds a new camera view and a new event subscription.
        /// Dispose, on hide, removes both.
        /// </summary>
        private void Init()
        {
            CreateCameraView();
            CreateComboBoxes();

            SetObservable();
        }

        /// <summary>
        /// Adds a new camera view to the grid on each call; RemoveCameraView disposes them on hide.
        /// </summary>
        private void CreateCameraView()
        {
            var cameraView = IpViewManager.CreateCameraView(this._FovInfo, eDisplayType.VisionRepeat);
            gridCameraView.Children.Add(cameraView);
        }

        /// <summary>
        /// Rebuilt on every show because Dispose sets the map to null.
        /// </summary>
        private void CreateComboBoxes()
        {
            _CbVisionRepeatPatterns = new Dictionary<int, ComboBox>(PATTERN_MAX_COUNT);
            _CbVisionRepeatPatterns.Add(PATTERN_NUM_1, cbVisionRepeatPattern);
        }

        /// <summary>
        /// Overwrites the handle field; Dispose on hide ends the subscription and nulls the field.
        /// </summary>
        private void SetObservable()
        {
            // The save event is filtered to this field of view by its key.
            _EventDisposable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.VISION_REPEAT_SAVE_PARAMS)
                       .Where(x => x.From == _FovInfo.GetKey())
                       .Subscribe(msg =>
                       {
                           UpdatePatternId(msg);
                       });
        }

        /// <summary>
        /// Only RepeatCount comes from the message's VisionRepeatRecipe; the pattern id and the
        /// field-of-view flag come from the current combo selection. The recipe object held by the
        /// manager is changed in place, then the vision recipe file is saved.
        /// </summary>
        private void UpdatePatternId(EventMessage msg)
        {
            VisionRepeatRecipe visionRepeatRecipe = VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo);
            visionRepeatRecipe.RepeatCount = (msg.Param as VisionRepeatRecipe).RepeatCount;
            visionRepeatRecipe.PatternId = _patternId;
            visionRepeatRecipe.IsFovPattern = _isFovPattern;

            RecipeFileManager.SaveVisionRecipe();
        }

        #endregion

        #region Private Methods

        private void cbVisionRepeatPattern_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            // Clearing the combo items resets the selection to -1 and raises this event, which
            // this guard ignores.
            if (comboBox.SelectedIndex == -1)
                return;

            // The combo index maps into _patternIndexes; an entry of type FovPatternIndex marks a
            // field-of-view pattern, and any other entry a camera pattern.
            _patternId = _patternIndexes[_CbVisionRepeatPatterns[PATTERN_NUM_1].SelectedIndex].PatternId;
            _isFovPattern = _patternIndexes[_CbVisionRepeatPatterns[PATTERN_NUM_1].SelectedIndex] is FovPatternIndex;

            // The pattern info comes from the agent that owns the pattern; a Model pattern type
            // sets the view model's IsShapeModelFinder to true, and any other type sets it to
            // false.
            if (_isFovPattern == true)
            {
                PatternInfo patternInfo = _FovPatternAgent.GetPatternInfo(_patternIndexes[_CbVisionRepeatPatterns[PATTERN_NUM_1].SelectedIndex]);
                (this.DataContext as VisionRepeatViewModel).SelectedPatternInfo = patternInfo;

                if (patternInfo.PatternType == ePatternType.Model)
                {
                    (this.DataContext as VisionRepeatViewModel).IsShapeModelFinder = true;
                }
                else
                {
                    (this.DataContext as VisionRepeatViewModel).IsShapeModelFinder = false;
                }
            }
            else
            {
                PatternInfo patternInfo = _CamPatternAgent.GetPatternInfo(_patternIndexes[_CbVisionRepeatPatterns[PATTERN_NUM_1].SelectedIndex]);
                (this.DataContext as VisionRepeatViewModel).SelectedPatternInfo = patternInfo;

                if (patternInfo.PatternType == ePatternType.Model)
                {
                    (this.DataContext as VisionRepeatViewModel).IsShapeModelFinder = true;
                }
                else
                {
                    (this.DataContext as VisionRepeatViewModel).IsShapeModelFinder = false;
                }
            }

        }

        /// <summary>
        /// Reloads both pattern lists and rebuilds the combo items and _patternIndexes together so
        /// they stay parallel, then selects the recipe's stored pattern. An exception is logged and
        /// leaves the combo as far as it had got.
        /// </summary>
        private void InitPatternList()
        {
            try
            {
                // Get Pattern List
                _FovPatternInfos = _FovPatternAgent.GetMainPatterns(_FovInfo);

                if (VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    // With a null camera agent, _CamPatternInfos keeps its previous contents,
                    // which are empty on first use.
                    if (_CamPatternAgent != null) _CamPatternInfos = _CamPatternAgent.GetMainPatterns(_FovInfo);
                }

                // Init ComboBox
                ClearComboBoxItems(_CbVisionRepeatPatterns);
                _patternIndexes.Clear();
                AddComboBoxItems(_CbVisionRepeatPatterns);
                SelectComboBoxItem(_CbVisionRepeatPatterns);
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// For every combo in the map, appends field-of-view patterns and then, when enabled,
        /// camera patterns, adding to _patternIndexes in the same order. Example: two field-of-view
        /// patterns and one camera pattern make items 0 and 1 FovPatternIndex entries and item 2 a
        /// CamPatternIndex entry.
        /// </summary>
        private void AddComboBoxItems(Dictionary<int, ComboBox> cbPatterns)
        {
            try
            {
                foreach (var cbPattern in cbPatterns)
                {
                    ComboBox current = cbPattern.Value;

                    for(int i = 0; i < _FovPatternInfos.Count(); i++)
                    {
                        _patternIndexes.Add(new FovPatternIndex(_FovInfo, _FovRecipe.FovName, _FovPatternInfos[i].GetPatternId()));
                        current.Items.Add(VisionCommon.PatternUtil.GetPatternDescription(_FovPatternInfos[i]));
                    }

                    if (VisionSettingManager.VisionSetting.UseCamPattern)
                    {
                        for (int i = 0; i < _CamPatternInfos.Count(); i++)
                        {
                            _patternIndexes.Add(new CamPatternIndex(_FovRecipe.CamRecipe.CamId, _CamPatternInfos[i].GetPatternId()));
                            current.Items.Add(VisionCommon.PatternUtil.GetPatternDescription(_CamPatternInfos[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Selects the combo item whose pattern id equals the recipe's PatternId; if several match,
        /// the last one wins because the loop does not stop, and if none match the selection stays
        /// at -1.
        /// </summary>
        private void SelectComboBoxItem(Dictionary<int, ComboBox> cbPatterns)
        {
            try
            {
                if(VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    // With camera patterns on, only the part that the recipe's IsFovPattern names
                    // is searched, so a matching id in the other list is not chosen. Example:
                    // three field-of-view and two camera patterns with IsFovPattern false search
                    // indexes 3 and 4 only.
                    int startIndex = 0;
                    int endIndex = _FovPatternInfos.Count();

                    if(VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo).IsFovPattern == false)
                    {
                        startIndex = _FovPatternInfos.Count();
                        endIndex =  _patternIndexes.Count();
                    }

                    for (int i = startIndex; i < endIndex; i++)
                    {
                        if (_patternIndexes[i].PatternId == VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo).PatternId)
                        {
                            cbPatterns[PATTERN_NUM_1].SelectedIndex = i;
                        }
                    }
                }
                else
                {
                    // Without camera patterns, the list holds only field-of-view patterns and is
                    // searched whole.
                    for (int i = 0; i < _patternIndexes.Count(); i++)
                    {
                        if (_patternIndexes[i].PatternId == VisionRecipeManager.GetVisionRepeatRecipe(_FovInfo).PatternId)
                        {
                            cbPatterns[PATTERN_NUM_1].SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Clears only the items; the map itself is kept.
        /// </summary>
        private void ClearComboBoxItems(Dictionary<int, ComboBox> cbPatterns)
        {
            foreach (var cbPattern in cbPatterns)
            {
                ComboBox current = cbPattern.Value;

                current.Items.Clear();
            }
        }

        #endregion

        #region UserControl Event Handlers

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Order matters on show: the recipe is re-read first, and Init must run before
                // UpdateRecipeFromFile because InitPatternList needs the combo map that Dispose
                // nulled on the last hide; the view model loads its CSV last.
                RefreshVisionRecipes();

                Init();

                UpdateRecipeFromFile();

                (this.DataContext as VisionRepeatViewModel).LoadCsvNow();
            }
            else
            {
                // On hide, each repeat sequence that is registered and not idle is stopped with
                // EmergencyStop before the camera view is torn down.
                var visionRepeatManualRun = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.VisionRepeatSeqKey];
                if (visionRepeatManualRun != null)
                {
                    if (visionRepeatManualRun.RunState != SequenceRunState.Idle)
                    {
                        visionRepeatManualRun.EmergencyStop();
                    }
                
                }

                var visionRepeatDynamicManualRun = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.VisionRepeatDynamicSeqKey];
                if (visionRepeatDynamicManualRun != null)
                {
                    if (visionRepeatDynamicManualRun.RunState != SequenceRunState.Idle)
                    {
                        visionRepeatDynamicManualRun.EmergencyStop();
                    }

                }


                // Dispose runs on hide, not at end of life. Init recreates the camera view, combo
                // map and save subscription the next time the page is shown.
                Dispose();
            }
        }

        #endregion

        #region IUpdateRecipe Implements

        /// <summary>
        /// Takes the recipe object the manager holds now, then has the view model refresh as well.
        /// </summary>
        public void RefreshVisionRecipes()
        {
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);

            (this.DataContext as VisionRepeatViewModel).RefreshVisionRecipes();
        }

        public void UpdateRecipeFromFile()
        {
            InitPatternList();
        }

        public void UpdateRecipeFromUI()
        {
        }

        #endregion

        #region IDisposable Implements

        /// <summary>
        /// Undoes Init: empties and drops the combo map, disposes the camera views and ends the
        /// save subscription. The combo items themselves stay until the next InitPatternList clears
        /// them.
        /// </summary>
        public void Dispose()
        {
            RemoveComboBoxes();
            RemoveCameraView();
            _EventDisposable?.Dispose();
            _EventDisposable = null;
        }

        private void RemoveComboBoxes()
        {
            this._CbVisionRepeatPatterns.Clear();
            this._CbVisionRepeatPatterns = null;
        }

        private void RemoveCameraView()
        {
            // Each UserControl child is handed back to IpViewManager for disposal before the grid
            // is emptied.
            foreach (var child in gridCameraView.Children)
            {
                if (child is UserControl CamView)
                    IpViewManager.DisposeCameraView(CamView);
            }

            gridCameraView.Children.Clear();
        }

        #endregion
    }
}
