/*
 * Code-behind for the attach-inspection recipe editor of one subsystem. It places a
 * pattern-setting view for "Inspect" in a grid and passes refresh, load and apply calls to the
 * AttachInspRecipeSettingViewModel set as its DataContext. Save applies the editor values and then
 * the pattern settings to the recipe, and only then writes the recipe file. Start picks the
 * inspection sequence for the recipe's FOV type, stops it if it is running, and starts it with the
 * View display type.
 */
using Aurora.Api;
using System;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using VisionSequence.Inspector;
using VisionUI.Pattern;

namespace VisionUI.Inspector
{
    /// <summary>
    /// Interaction logic for AttachInspRecipeSettingView.xaml
    /// </summary>
    public partial class AttachInspRecipeSettingView : UserControl, IUpdateRecipe, IDisposable
    {
        private Logger _Logger;
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private IDisposable? _EventDisposable;
        public AttachInspRecipeSettingView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);
            _Logger = new Logger($"AttachInspRecipeSettingView[" + _SubSysRecipe.SubSysName + "]");

            InitializeComponent();

            // The pattern view becomes the grid's first child, and
            // UpdateRecipeFromUI_ProcPatternSetting reads it back by index 0.
            CreateProcPatternSettingView();
        }

        public void CreateProcPatternSettingView()
        {
            gridProcPatternSettingView.Children.Add(new ProcPatternSettingView(_SubSysInfo, "Inspect"));
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // The view model's refresh already rebuilds the editor copy, and this call
                // rebuilds it again from the stored recipe. Unsaved edits are lost whenever the
                // control is shown.
                RefreshVisionRecipes();
                UpdateRecipeFromFile();
            }
        }

        public void RefreshVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            (this.DataContext as AttachInspRecipeSettingViewModel).RefreshVisionRecipes();
        }

        public void UpdateRecipeFromFile()
        {
            (this.DataContext as AttachInspRecipeSettingViewModel).UpdateRecipeFromFile();
        }

        public void UpdateRecipeFromUI()
        {
            (this.DataContext as AttachInspRecipeSettingViewModel).UpdateRecipeFromUI();
        }

        /// <summary>
        /// Releasing and then nulling makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            _EventDisposable?.Dispose();
            _EventDisposable = null;
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // Both the editor values and the pattern settings are copied into the recipe before
            // the file is written, so the saved file contains both.
            UpdateRecipeFromUI();
            UpdateRecipeFromUI_ProcPatternSetting();
            RecipeFileManager.SaveVisionRecipe();
            MessageBoxUtil.ShowMessageBoxOk(StrTokens.MSG_O_SaveCompleted);
        }

        private void UpdateRecipeFromUI_ProcPatternSetting()
        {
            // The as-cast depends on the pattern view staying the first child of the grid.
            ProcPatternSettingView procPatternSettingView = gridProcPatternSettingView.Children[0] as ProcPatternSettingView;
            procPatternSettingView.UpdateRecipeFromUI();
        }

        private void Button_Start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                eDisplayType displayType = eDisplayType.View;
                AttachInspRecipe attachInspRecipe = _SubSysRecipe.InspRecipe.AttachInspRecipe;

                if (attachInspRecipe == null)
                {
                    _Logger.FuncE($"{nameof(AttachInspRecipe)} of {_SubSysRecipe.SubSysName} is null.", nameof(Button_Start_Click));
                    return;
                }
                
                // Only the C2_F4_MV FOV type builds parameters here. Any other type leaves
                // initParam null, which is logged and skipped below.
                object initParam = null;
                switch (attachInspRecipe.AttachInspFovType)
                {
                    case eAttachInspFovType.C2_F4_MV:
                        initParam = new AttachInspSeqParams_C2_F4_MV(_SubSysInfo, null, displayType);
                        break;
                }

                if (initParam == null)
                {
                    _Logger.FuncE($"{nameof(AttachInspSeq)} InitParam of {_SubSysRecipe.SubSysName} is null.", nameof(Button_Start_Click));
                    return;
                }

                // The FOV type's enum name fills the key's format placeholder. For example,
                // C2_F4_MV is put into AttachInspSeqKey to find the registered sequence.
                string seqKey = string.Format(VisionKeys.AttachInspSeqKey, attachInspRecipe.AttachInspFovType);
                ISequence attachInspSeq = VisionEnv.AuroraEnv.SequenceEntry[seqKey];

                // A running sequence is emergency-stopped first, so pressing Start while a run is
                // in progress starts it again.
                if (attachInspSeq.RunState == SequenceRunState.Running)
                {
                    attachInspSeq.EmergencyStop();
                }

                attachInspSeq.Start(initParam, OnAttachInspSeqCompleted, true);
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(Button_Start_Click));
            }
        }

        private void OnAttachInspSeqCompleted(SequenceActionResult seqResult)
        {
            try
            {
                // A null result is logged and ignored. Any exception in this callback is logged
                // instead of being rethrown.
                if (seqResult == null)
                {
                    _Logger.FuncE("SeqResult is null.", nameof(OnAttachInspSeqCompleted));
                    return;
                }

                AttachInspResultAll attachInspResult = seqResult.Param as AttachInspResultAll;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(OnAttachInspSeqCompleted));
            }
        }
    }
}
