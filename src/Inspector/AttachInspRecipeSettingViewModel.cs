/*
 * Holds an editable copy of one subsystem's attach-inspection recipe for binding. Loading clones
 * the stored recipe. When the coordinate unit is millimetres, it also turns each parameter's width
 * and height spec and error range into microns. Applying does the reverse on a new clone and
 * copies the values into the stored recipe object. Under millimetre storage the editor therefore
 * works in microns. The stored recipe changes only when UpdateRecipeFromUI runs.
 */
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Generic;
using VisionCommon;

namespace VisionUI.Inspector
{
    public class AttachInspRecipeSettingViewModel : NotifyPropertyChangedBase, IUpdateRecipe
    {
        private AttachInspRecipe _AttachInspRecipe;
        public AttachInspRecipe AttachInspRecipe
        {
            get => _AttachInspRecipe;
            set
            {
                this.SetProperty(ref _AttachInspRecipe, value);
            }
        }
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        public AttachInspRecipeSettingViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);
            // The editor binds to a clone (in microns when millimetres are stored) from the start.
            UpdateRecipeFromFile();
        }

        public void RefreshVisionRecipes()
        {
            // The editor gets its recipe through GetAttachInspRecipe, not through _SubSysRecipe.
            // So the order of these two lines does not change what the editor shows.
            UpdateRecipeFromFile();
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        public void UpdateRecipeFromFile()
        {
            AttachInspRecipe attachInspRecipe = VisionRecipeManager.GetAttachInspRecipe(_SubSysInfo);
            // Editing a clone keeps the shared recipe untouched until Save copies the values back.
            // With millimetres stored, the editor shows microns, as UpdateRecipeFromUI expects.
            AttachInspRecipe attachInspRecipeUM = attachInspRecipe.Clone();
            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Milli)
            {
                foreach (AttachInspParam attachInspParam in attachInspRecipeUM.AttachInspParams)
                {
                    attachInspParam.SpecW = MathUtil.ConvertUnitMilliToMicro(attachInspParam.SpecW);
                    attachInspParam.ErrRangeW = MathUtil.ConvertUnitMilliToMicro(attachInspParam.ErrRangeW);
                    attachInspParam.SpecH = MathUtil.ConvertUnitMilliToMicro(attachInspParam.SpecH);
                    attachInspParam.ErrRangeH = MathUtil.ConvertUnitMilliToMicro(attachInspParam.ErrRangeH);
                }
            }
            AttachInspRecipe = attachInspRecipeUM;
        }

        public void UpdateRecipeFromUI()
        {
            AttachInspRecipe attachInspRecipe = VisionRecipeManager.GetAttachInspRecipe(_SubSysInfo);
            // The bound copy is cloned again so that converting back does not change the values
            // shown in the editor.
            AttachInspRecipe attachInspRecipeMM = this.AttachInspRecipe.Clone();

            if (VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Milli)
            {
                foreach (AttachInspParam attachInspParam in attachInspRecipeMM.AttachInspParams)
                {
                    attachInspParam.SpecW = MathUtil.ConvertUnitMicroToMilli(attachInspParam.SpecW);
                    attachInspParam.ErrRangeW = MathUtil.ConvertUnitMicroToMilli(attachInspParam.ErrRangeW);
                    attachInspParam.SpecH = MathUtil.ConvertUnitMicroToMilli(attachInspParam.SpecH);
                    attachInspParam.ErrRangeH = MathUtil.ConvertUnitMicroToMilli(attachInspParam.ErrRangeH);
                }

                // CopyTo updates the stored recipe object in place. Any other code holding that
                // object sees the new values.
                attachInspRecipeMM.CopyTo(attachInspRecipe);
            }
            else
            {
                // Without millimetre storage no conversion is needed, and the bound copy's values
                // are copied as they are.
                AttachInspRecipe.CopyTo(attachInspRecipe);
            }
        }
    }
}
