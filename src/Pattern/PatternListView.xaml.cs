/*
 * Lists the patterns of one FOV and offers a context menu for copying the selected pattern to
 * another FOV. The menu is a tree of units, subsystems and FOVs, built once in the constructor. A
 * click on a FOV entry takes the selected row's index as the pattern index and chooses camera or
 * FOV pattern agents from UseCamPattern. It asks before overwriting an existing pattern.
 * CopyPatterns then copies the main pattern and its sub patterns, remaps lights to the target
 * camera and saves them.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;

namespace VisionUI.Pattern
{
    /// <summary>
    /// PatternListView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatternListView : UserControl
    {
        private Aurora.Api.Logger _Logger = new Aurora.Api.Logger(nameof(PatternListView));
        private FovInfo _FovInfo;
        /// <summary>
        /// Re-read on every show, so a copy uses this FOV's current camera.
        /// </summary>
        private FovRecipe _FovRecipe;

        private ContextMenu _ContextMenu_Root = new ContextMenu();

        public PatternListView(FovInfo fovInfo)
        {
            _FovInfo = fovInfo;
            _FovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
            this.InitializeComponent();

            AddContextMenu();
        }

        private void AddContextMenu()
        {
            AddContextMenu_CopyPattern();
        }

        private void AddContextMenu_CopyPattern()
        {
            MenuItem mnuitem_Root = new MenuItem { Header = VisionCommonUI.Resources.StrTokens.Copy };

            foreach (UnitInfo unitInfo in VisionRecipeManager.GetUnitInfos())
            {
                MenuItem mnuitem_UnitInfo = new MenuItem { Header = unitInfo.UnitName };

                foreach (SubSysInfo subSysInfo in VisionRecipeManager.GetSubSysInfos(unitInfo))
                {
                    MenuItem mnuitem_SubSys = new MenuItem { Header = subSysInfo.SubSysName };

                    foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos(subSysInfo))
                    {
                        // The current FOV is left out so a pattern cannot be copied onto itself. A
                        // subsystem whose only FOV is this one still gets an empty submenu.
                        if (_FovInfo.Equals(fovInfo))
                            continue;

                        MenuItem mnuitem_Fov = new MenuItem { Header = fovInfo.FovName, CommandParameter = fovInfo };

                        mnuitem_Fov.Click += MenuItem_Fov_Click;

                        mnuitem_SubSys.Items.Add(mnuitem_Fov);
                    }

                    mnuitem_UnitInfo.Items.Add(mnuitem_SubSys);
                }

                mnuitem_Root.Items.Add(mnuitem_UnitInfo);
            }

            _ContextMenu_Root.Items.Add(mnuitem_Root);
            lbPatternList.ContextMenu = _ContextMenu_Root;
        }

        private void MenuItem_Fov_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The row position is the pattern index on both sides, so a pattern copied from
                // row 2 lands at index 2 of the target.
                int patternIndex = lbPatternList.SelectedIndex;

                MenuItem mnuItem = sender as MenuItem;
                FovInfo srcFovInfo = this._FovInfo;
                FovRecipe srcFovRecipe = this._FovRecipe;
                FovInfo dstFovInfo = mnuItem.CommandParameter as FovInfo;
                FovRecipe dstFovRecipe = VisionRecipeManager.GetFovRecipe(dstFovInfo);
                PatternAgentBase srcPatternAgent = null;
                PatternAgentBase dstPatternAgent = null;

                PatternInfo srcPatternInfo = null;
                PatternInfo dstPatternInfo = null;
                if (VisionSettingManager.VisionSetting.UseCamPattern)
                {
                    srcPatternAgent = CamPatternAgentManager.GetAgent(srcFovRecipe.CamRecipe.CamId);
                    srcPatternInfo = srcPatternAgent.GetPatternInfo(srcFovInfo, patternIndex);

                    dstPatternAgent = CamPatternAgentManager.GetAgent(dstFovRecipe.CamRecipe.CamId);
                    // A FOV on the same camera already shares the camera's patterns: nothing to copy.
                    if (dstPatternAgent == srcPatternAgent)
                        return;
                    // The clone is re-keyed to the target camera with sub id 0; CopyPatterns later
                    // sets the sub id of each copied pattern.
                    dstPatternInfo = srcPatternInfo.Clone() as PatternInfo;
                    (dstPatternInfo as CamPatternInfo).PatternIndex = new CamPatternIndex(dstFovRecipe.CamRecipe.CamId, patternIndex, 0);
                }
                else
                {
                    srcPatternAgent = FovPatternAgentManager.GetAgent(srcFovInfo.ToSubSysInfo());
                    srcPatternInfo = srcPatternAgent.GetPatternInfo(srcFovInfo, patternIndex);

                    dstPatternAgent = FovPatternAgentManager.GetAgent(dstFovInfo.ToSubSysInfo());
                    // In FOV mode, the key holds the target subsystem and FovId, with sub id 0
                    // until CopyPatterns sets each one.
                    dstPatternInfo = srcPatternInfo.Clone() as PatternInfo;
                    (dstPatternInfo as FovPatternInfo).PatternIndex = new FovPatternIndex(dstFovInfo.ToSubSysInfo(), dstFovInfo.FovId, patternIndex, 0);
                }

                MessageBoxResult mbResult = MessageBoxResult.None;
                // If the target already has a pattern at this index, the user is asked. Yes
                // removes that pattern first, and No stops the copy.
                if (dstPatternAgent.IsPatternExist(dstFovInfo, patternIndex))
                {
                    mbResult = MessageBoxUtil.ShowMessageBoxQuestion(string.Format(VisionCommonUI.Resources.StrTokens.MSG_Q_DeleteAndCopyPattern, patternIndex, dstFovInfo.FovName, dstFovInfo.SubSysName));
                    if (mbResult == MessageBoxResult.Yes)
                    {
                        dstPatternAgent.Remove(dstPatternInfo);
                    }
                }

                // None, meaning no existing pattern, and Yes both lead to the copy; only No stops
                // here.
                if (mbResult != MessageBoxResult.No)
                {
                    this.CopyPatterns(srcPatternAgent, dstPatternAgent, srcPatternInfo, dstPatternInfo, dstFovRecipe);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so a failure partway through CopyPatterns can leave some
                // sub patterns copied and no completion message shown.
                _Logger.FuncE(ex.Message);
            }
        }

        private void ResetLightInfo(PatternInfo dstPatternInfo, FovRecipe dstFovRecipe)
        {
            // Light parameters are matched to the target camera's light configuration by position.
            // For three parameters and a configuration of two lights, only the first two are
            // checked and the third keeps its ids. A parameter whose LightId already matches also
            // keeps its channel.
            for (int i = 0; i < dstPatternInfo.LightInfo.LightParams.Count; i++)
            {
                var camRecipeLights = VisionLight.LightHub.Instance.GetLightConfigInfo(dstFovRecipe.CamRecipe.CamId);
                if (camRecipeLights?.Count > i)
                {
                    var lightParam = dstPatternInfo.LightInfo.LightParams[i];
                    if (lightParam.LightId != camRecipeLights[i].LightId)
                    {
                        lightParam.LightId = camRecipeLights[i].LightId;
                        lightParam.Ch = camRecipeLights[i].ChConfig.Ch;
                    }
                }
            }
        }

        private void CopyPatterns(PatternAgentBase srcPatternAgent,
                                    PatternAgentBase dstPatternAgent,
                                    PatternInfo srcPatternInfo,
                                    PatternInfo dstPatternInfo,
                                    FovRecipe dstFovRecipe)
        {
            // The source agent supplies the main pattern and its sub patterns. For a main pattern
            // and two subs, the targets get sub ids 0, 1 and 2.
            List<PatternInfo> srcPatternInfos = srcPatternAgent.GetMainSubPatterns(srcPatternInfo);

            for (int i = 0; i < srcPatternInfos.Count; i++)
            {
                PatternInfo srcPi = srcPatternInfos[i];
                // Each target is a clone of dstPatternInfo with only the sub id changed, so all of
                // them carry the key of the target FOV or camera.
                PatternInfo dstPi = dstPatternInfo.Clone() as PatternInfo;
                dstPi.GetPatternIndex().PatternSubId = i;
                // The copy is done by the source agent. The target agent then reloads its patterns
                // before the lights are remapped and the entry is saved through it.
                srcPatternAgent.CopyPattern(srcPi, dstPi);
                dstPatternAgent.LoadPatterns();
                ResetLightInfo(dstPi, dstFovRecipe);
                dstPatternAgent.Save(dstPi);
            }

            MessageBoxUtil.ShowMessageBoxOk(VisionCommonUI.Resources.StrTokens.MSG_O_CopyCompleted);
        }

        private void uc_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                this.UpdateVisionRecipes();
            }
        }

        private void UpdateVisionRecipes()
        {
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
        }

    }
}
