/*
 * View model behind the calibration settings panel. It holds an editable clone of the calibration
 * setup recipe and exposes Start, Stop and Save commands. Start asks for confirmation and
 * validates the distance and rotation units. It then builds a CalPlan from the recipe's steps and
 * axis flags, flattens the plan's nested dictionaries into PlanItem rows, and raises
 * CalPlanCreated with them. Stop raises CancelSequence. CalViewModel subscribes to both events and
 * runs or stops the sequence. Save copies the clone into the stored recipe and then writes the
 * recipe file.
 */
using Aurora.Api;
using Aurora.View;
using VisionCommon;
using VisionSequence.Setup;
using VisionCommonUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    //-----------------------------------------------------------------------
    public class CalSettingViewModel : NotifyPropertyChangedBase, IUpdateRecipe
    {
        /// <summary>
        /// Raised by StartCalSeq once the plan rows are built. CalViewModel subscribes in
        /// SetCalSettingViewModel and starts the calibration sequence from these parameters.
        /// </summary>
        public event EventHandler<CalSeqParams> CalPlanCreated;
        public event EventHandler CancelSequence;

        /// <summary>
        /// Rebuilt by MakePlanItems on every start. The event receives a ToList copy, not this
        /// collection.
        /// </summary>
        public ObservableCollection<PlanItem> _PlanItems;
        //-----------------------------------------------------------------------
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        /// <summary>
        /// Holds a clone made in UpdateRecipeFromFile, so UI edits stay apart from the stored
        /// recipe until Save. It stays null until the view first becomes visible and loads it.
        /// </summary>
        private CalSetupRecipe _CalSetupRecipe;

        /// <summary>
        /// SetProperty raises change notification, so bindings follow when UpdateRecipeFromFile
        /// swaps in a new clone.
        /// </summary>
        public CalSetupRecipe CalSetupRecipe { get => _CalSetupRecipe; set => SetProperty(ref _CalSetupRecipe, value); }
        //-----------------------------------------------------------------------
        private Logger _Logger = new Logger(typeof(CalSettingViewModel).Name);
        private IEventObservable _EventObservable = VisionEnv.AuroraEnv.EventObservable;
        //-----------------------------------------------------------------------
        public ICommand ButtonCommandStart { get; set; }
        public ICommand ButtonCommandStop { get; set; }
        public ICommand ButtonCommandSave { get; set; }
        //-----------------------------------------------------------------------
        public CalSettingViewModel( SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            _PlanItems = new ObservableCollection<PlanItem>();
            ButtonCommandStart = new DelegateCommand(DoStart);
            ButtonCommandStop = new DelegateCommand(DoStop);
            ButtonCommandSave = new DelegateCommand(DoSave);
        }
        //-----------------------------------------------------------------------
        public void DoStart(object o = null)
        {
            var result = MessageBoxUtil.ShowMessageBoxQuestion(string.Format(StrTokens.MSG_Q_ConfirmRunCalibration));
            // Any answer other than Yes ends here, and validation runs only after the user
            // confirms.
            if (result == MessageBoxResult.Yes)
            {
                if (!IsCalSettingParamsValid())
                {
                    return;
                }

                StartCalSeq();
            }
        }
        public void DoStop(object o = null)
        {
            // CalViewModel handles this by emergency-stopping the sequence it started, if one
            // exists.
            CancelSequence(this, new System.EventArgs());
        }
        public void DoSave(object o = null)
        {
            // The clone is copied into the stored recipe first, so that SaveVisionRecipe writes
            // the edited values.
            UpdateRecipeFromUI();
            RecipeFileManager.SaveVisionRecipe();
            MessageBoxUtil.ShowMessageBoxOk(StrTokens.MSG_O_SaveCompleted);
        }
        //-----------------------------------------------------------------------
        private void StartCalSeq()
        {
            try
            {
                var plan = new CalPlan((int)CalSetupRecipe.DistanceStep, CalSetupRecipe.DistanceUnit, (int)CalSetupRecipe.RotationStep, CalSetupRecipe.RotationUnit  );

                // MakeCalPlan returns a nested dictionary typed as object. The isX, isY and isT
                // flags from the recipe decide which axes the plan covers.
                MakePlanItems((Dictionary<string, object>)plan.MakeCalPlan(true, CalSetupRecipe.isX(), CalSetupRecipe.isY(), CalSetupRecipe.isT()));
                // The plan rows go out as a list copy together with the current setup clone.
                // CalViewModel builds its own sequence parameters from them.
                CalPlanCreated(this, new CalSeqParams
                {
                    SubSysInfo = _SubSysInfo,
                    DisplayType = eDisplayType.SETUP_MANUAL,
                    PlanItems = _PlanItems.ToList(),
                    CalSetupRecipe = CalSetupRecipe
                });
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast of the plan structure, is logged here. In
                // that case no event is raised and no message is shown.
                _Logger.FuncE(e.Message, "StartCalSeq");
            }
        }

        private bool IsCalSettingParamsValid()
        {
            // Accepted ranges are 0 < DistanceUnit <= 3 and 0 < RotationUnit <= 90. For example,
            // DistanceUnit 3 passes, 0 fails, and RotationUnit 91 fails.
            int maxDistanceUnit = 3;
            int maxRotationUnit = 90;

            // The checks run in order: a bad DistanceUnit shows its error and returns before
            // RotationUnit is looked at, so at most one message appears.
            if (CalSetupRecipe.DistanceUnit <= 0 || CalSetupRecipe.DistanceUnit > maxDistanceUnit)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_NumberInvalid, "DistanceUnit", 0, maxDistanceUnit));
                return false;
            }
            else if (CalSetupRecipe.RotationUnit <= 0 || CalSetupRecipe.RotationUnit > maxRotationUnit)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_NumberInvalid, "RotationUnit", 0, maxRotationUnit));
                return false;
            }

            return true;
        }

        /// <summary>
        /// The plan is nested as MoveCount -&gt; XY key -&gt; count -&gt; index -&gt; {x, y, t}.
        /// One PlanItem is created per top-level entry. The inner loops overwrite the holders, so a
        /// row carries the last keys and values met inside its entry. The holders are declared
        /// outside the loop, so a value an entry lacks keeps the one from the previous entry.
        /// </summary>
        private void MakePlanItems(Dictionary<string, object> plan)
        {
            // Cleared first so that a second start does not append to the previous plan's rows.
            _PlanItems.Clear();
            string VALUE = "";
            string strTheta = VALUE, strIndex = VALUE, strx = VALUE, stry = VALUE, strcount = VALUE, sMoveCount = VALUE, sXY = VALUE;

            foreach (var item in plan)
            {
                sMoveCount = item.Key; //MoveCount
                foreach (var xyItem in (Dictionary<string, object>)item.Value) //sXY
                {
                    sXY = xyItem.Key;
                    foreach (var countItem in (Dictionary<string, object>)xyItem.Value) //n
                    {
                        strcount = countItem.Key;
                        foreach (var indexItem in (Dictionary<string, object>)countItem.Value) //index
                        {
                            strIndex = indexItem.Key;
                            foreach (var valueItem in (Dictionary<string, object>)indexItem.Value) //x,y,t
                            {
                                // Keys other than x, y and t are ignored.
                                if (valueItem.Key == "x")
                                {
                                    strx = valueItem.Value.ToString();
                                }
                                else if (valueItem.Key == "y")
                                {
                                    stry = valueItem.Value.ToString();
                                }
                                else if (valueItem.Key == "t")
                                {
                                    strTheta = valueItem.Value.ToString();
                                }
                                
                            }
                        }
                    }
                }
                var planItem = new PlanItem(sMoveCount, sXY, strcount, strIndex, strx, stry, strTheta);
                _PlanItems.Add(planItem);
                
            }
        }

        //-----------------------------------------------------------------------
        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }
        //-----------------------------------------------------------------------
        public void UpdateRecipeFromFile()
        {
            var recipe = VisionRecipeManager.GetCalSetupRecipe(_SubSysInfo);
            // A clone is bound rather than the stored instance, so edits reach the recipe only
            // through UpdateRecipeFromUI.
            CalSetupRecipe = recipe.Clone();
        }
        public void UpdateRecipeFromUI()
        {
            var recipe = VisionRecipeManager.GetCalSetupRecipe(_SubSysInfo);
            // CopyTo writes the edited clone's values into the stored instance returned by the
            // manager. RecipeFileManager then persists that instance.
            CalSetupRecipe.CopyTo(recipe);
        }
        //-----------------------------------------------------------------------
    }
}
