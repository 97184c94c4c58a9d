/*
 * View model for the calibration parameters of one FOV. It holds cloned copies of the subsystem
 * calibration recipe and the FOV's calibration and reference-point recipes for binding;
 * UpdateRecipeFromFile refreshes the copies from the shared recipes and UpdateRecipeFromUI copies
 * them back, so edits reach the shared recipes only then. SetCalResult shows a before/after dialog
 * for new calibration results and, if confirmed, writes them into every FOV recipe of the
 * subsystem whose camera matches, saves the recipe file and reclones the copies.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using Aurora.View;

using VisionCommon;
using VisionCalibrator;
using VisionCommonUI;
using VisionCommonUI.Resources;

using VisionSequence.Setup;

namespace VisionUI.Setup
{
    class CalParamViewModel : NotifyPropertyChangedBase, IUpdateRecipe
    {
        private SubSysInfo _SubSysInfo;

        private FovInfo _FovInfo;
        private FovRecipe _FovRecipe;

        /// <summary>
        /// Calibrator for this FOV, used only to receive the refreshed FOV recipe in
        /// RefreshVisionRecipes.
        /// </summary>
        private Calibrator _Calibrator;

        ObservableCollection<PlanItem> _PlanListItems;

        #region #.Binding Properties

        public CalRecipe CalRecipe
        {
            get => _CalRecipe;
            set => SetProperty(ref _CalRecipe, value);
        }
        private CalRecipe _CalRecipe;

        public CalFovRecipe CalFovRecipe
        {
            get => _CalFovRecipe;
            set => SetProperty(ref _CalFovRecipe, value);
        }
        private CalFovRecipe _CalFovRecipe;

        public RefPointRecipe RefPointRecipe
        {
            get => _RefPointRecipe;
            set => SetProperty(ref _RefPointRecipe, value);
        }
        private RefPointRecipe _RefPointRecipe;
        #endregion

        public CalParamViewModel(FovInfo fovInfo)
        {
            _SubSysInfo = fovInfo.ToSubSysInfo();
            _FovInfo = fovInfo;

            // Until UpdateRecipeFromFile runs, CalRecipe is the object returned by the manager,
            // not a clone made here, and CalFovRecipe and RefPointRecipe are still null.
            _CalRecipe = VisionRecipeManager.GetCalRecipe(_SubSysInfo);
            _FovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);

            _Calibrator = CalibratorManager.GetCalibrator(_FovInfo);

            _PlanListItems = new ObservableCollection<PlanItem>();
        }

        /// <summary>
        /// Copies the bound copies into the shared recipes first, then saves the recipe file, so
        /// the saved recipes include the edits.
        /// </summary>
        public void DoSave(object o = null)
        {
            UpdateRecipeFromUI();
            RecipeFileManager.SaveVisionRecipe();
        }

        /// <summary>
        /// calResults is read in step with camIds: entry i belongs to the i-th camera id of the
        /// subsystem, and the theta origin comes from entry 0, so the list needs one entry per
        /// camera when X or Y is set and at least one when T is set.
        /// </summary>
        public void SetCalResult(List<CalCalculateResult> calResults, CalSetupRecipe calSetupRecipe)
        {
            var dataBefore = new Dictionary<string, object>();
            var dataAfter = new Dictionary<string, object>();

            var fovCount = VisionRecipeManager.GetFovCnt(_SubSysInfo);
            var fovInfos = VisionRecipeManager.GetFovInfos(_SubSysInfo);
            var fovRecipes = VisionRecipeManager.GetFovRecipes(fovInfos);
            var camIds = VisionRecipeManager.GetCamIds(fovRecipes);

            // Before and after comparison data
            if (calSetupRecipe.isX() && calSetupRecipe.isY())
            {
                // Which rows appear follows the axis flags: X and Y together show rotation and
                // both pixel sizes, X alone rotation and pixel size X, Y alone rotation and pixel
                // size Y; with neither set only the theta rows, if any, are shown.
                for (int i = 0; i < camIds.Count; i++)
                {
                    for (int j = 0; j < fovCount; j++)
                    {
                        // FOVs are looked up by casting the loop counter to eFovId, so this relies
                        // on eFovId values 0 to fovCount - 1 naming the subsystem's FOVs.
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)j);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var currentCamId = fovRecipe.CamRecipe.CamId;
                        // The first FOV using this camera supplies the "before" values; setting j
                        // to fovCount ends the scan, so each camera adds its keys once and
                        // Dictionary.Add never meets a duplicate key. Example: with FOVs 0 and 1
                        // both on camera A, only FOV 0 is read for A.
                        if (currentCamId == camIds[i])
                        {
                            dataBefore.Add(camIds[i].ToString() + " ErrRotation", fovRecipe.CalFovRecipe.ErrRotationX.Degree.ToString("F5"));
                            dataBefore.Add(camIds[i].ToString() + " PixelSizeX", CoordUnitValueConverter.GetCoordUnitString(fovRecipe.CalFovRecipe.PixelSize.X));
                            dataBefore.Add(camIds[i].ToString() + " PixelSizeY", CoordUnitValueConverter.GetCoordUnitString(fovRecipe.CalFovRecipe.PixelSize.Y));

                            dataAfter.Add(camIds[i].ToString() + " ErrRotation", calResults[i].ErrorRot.Degree.ToString("F5"));
                            dataAfter.Add(camIds[i].ToString() + " PixelSizeX", CoordUnitValueConverter.GetCoordUnitString(calResults[i].PixelSizeX));
                            dataAfter.Add(camIds[i].ToString() + " PixelSizeY", CoordUnitValueConverter.GetCoordUnitString(calResults[i].PixelSizeY));

                            j = fovCount;
                        }
                    }
                }
            }
            else if (calSetupRecipe.isX())
            {
                for (int i = 0; i < camIds.Count; i++)
                {
                    for (int j = 0; j < fovCount; j++)
                    {
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)j);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var currentCamId = fovRecipe.CamRecipe.CamId;
                        if (currentCamId == camIds[i])
                        {
                            dataBefore.Add(camIds[i].ToString() + " ErrRotation", fovRecipe.CalFovRecipe.ErrRotationX.Degree.ToString("F5"));
                            dataBefore.Add(camIds[i].ToString() + " PixelSizeX", CoordUnitValueConverter.GetCoordUnitString(fovRecipe.CalFovRecipe.PixelSize.X));

                            dataAfter.Add(camIds[i].ToString() + " ErrRotation", calResults[i].ErrorRot.Degree.ToString("F5"));
                            dataAfter.Add(camIds[i].ToString() + " PixelSizeX", CoordUnitValueConverter.GetCoordUnitString(calResults[i].PixelSizeX));

                            j = fovCount;
                        }
                    }
                }
            }
            else if (calSetupRecipe.isY())
            {
                for (int i = 0; i < camIds.Count; i++)
                {
                    for (int j = 0; j < fovCount; j++)
                    {
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)j);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var currentCamId = fovRecipe.CamRecipe.CamId;
                        if (currentCamId == camIds[i])
                        {
                            dataBefore.Add(camIds[i].ToString() + " ErrRotation", fovRecipe.CalFovRecipe.ErrRotationX.Degree.ToString("F5"));
                            dataBefore.Add(camIds[i].ToString() + " PixelSizeY", CoordUnitValueConverter.GetCoordUnitString(fovRecipe.CalFovRecipe.PixelSize.Y));

                            dataAfter.Add(camIds[i].ToString() + " ErrRotation", calResults[i].ErrorRot.Degree.ToString("F5"));
                            dataAfter.Add(camIds[i].ToString() + " PixelSizeY", CoordUnitValueConverter.GetCoordUnitString(calResults[i].PixelSizeY));

                            j = fovCount;
                        }
                    }
                }
            }

            if (calSetupRecipe.isT())
            {
                // Theta "before" values come from the bound CalRecipe property, and "after" values
                // from the first result only.
                dataBefore.Add("ThetaOriginX", CoordUnitValueConverter.GetCoordUnitString(CalRecipe.ThetaOrigin.X));
                dataBefore.Add("ThetaOriginY", CoordUnitValueConverter.GetCoordUnitString(CalRecipe.ThetaOrigin.Y));
                dataAfter.Add("ThetaOriginX", CoordUnitValueConverter.GetCoordUnitString(calResults[0].ThetaOrigin.X));
                dataAfter.Add("ThetaOriginY", CoordUnitValueConverter.GetCoordUnitString(calResults[0].ThetaOrigin.Y));
            }

            // To check changed values, show dialog
            var result = MessageBoxUtil.ShowMessageBoxSaveData(dataBefore, dataAfter, string.Format(StrTokens.MSG_S_ConfirmSaveCalData));
            // Nothing is written unless the user confirms with Yes.
            if (result == MessageBoxResult.Yes)
            {
                // Write new data
                if (calSetupRecipe.isX() && calSetupRecipe.isY())
                {
                    // Unlike the preview, writing visits every FOV, so all FOVs sharing a camera
                    // receive that camera's results. Example: FOVs 0 and 1 both on camera A both
                    // get the result at A's index in camIds.
                    for (int i = 0; i < fovCount; i++)
                    {
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)i);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var calFovRecipe = fovRecipe.CalFovRecipe;

                        for (int j = 0; j < camIds.Count; j++)
                        {
                            if (fovRecipe.CamRecipe.CamId == camIds[j])
                            {
                                calFovRecipe.ErrRotationX = calResults[j].ErrorRot.Clone() as Angle;
                                calFovRecipe.PixelSize.X = calResults[j].PixelSizeX;
                                calFovRecipe.PixelSize.Y = calResults[j].PixelSizeY;
                            }
                        }
                    }
                }
                else if (calSetupRecipe.isX())
                {
                    for (int i = 0; i < fovCount; i++)
                    {
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)i);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var calFovRecipe = fovRecipe.CalFovRecipe;

                        for (int j = 0; j < camIds.Count; j++)
                        {
                            if (fovRecipe.CamRecipe.CamId == camIds[j])
                            {
                                calFovRecipe.ErrRotationX = calResults[j].ErrorRot.Clone() as Angle;
                                calFovRecipe.PixelSize.X = calResults[j].PixelSizeX;
                            }
                        }
                    }
                }
                else if (calSetupRecipe.isY())
                {
                    for (int i = 0; i < fovCount; i++)
                    {
                        var fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, (eFovId)i);
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        var calFovRecipe = fovRecipe.CalFovRecipe;

                        for (int j = 0; j < camIds.Count; j++)
                        {
                            if (fovRecipe.CamRecipe.CamId == camIds[j])
                            {
                                // In the Y-only case the rotation is written into ErrRotationX as
                                // well, the same field the dialog showed.
                                calFovRecipe.ErrRotationX = calResults[j].ErrorRot.Clone() as Angle;
                                calFovRecipe.PixelSize.Y = calResults[j].PixelSizeY;
                            }
                        }
                    }
                }

                if (calSetupRecipe.isT())
                {
                    // The theta origin is written into the recipe object the manager returns, not
                    // into the bound CalRecipe copy.
                    var newCalRecipe = VisionRecipeManager.GetCalRecipe(_SubSysInfo);
                    newCalRecipe.ThetaOrigin.X = calResults[0].ThetaOrigin.X;
                    newCalRecipe.ThetaOrigin.Y = calResults[0].ThetaOrigin.Y;
                }

                // After saving, the bound copies are recloned from the shared recipes so the view
                // shows the written values.
                RecipeFileManager.SaveVisionRecipe();
                UpdateRecipeFromFile();
            }
        }

        #region IUpdateRecipe
        public void RefreshVisionRecipes()
        {
            // The field is assigned directly, so the CalRecipe property setter is not run for this
            // change.
            _CalRecipe = VisionRecipeManager.GetCalRecipe(_SubSysInfo);
            _FovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);

            // The calibrator, if one exists, receives the newly read FOV recipe.
            _Calibrator?.RefreshFovRecipe(_FovRecipe);
            
            var currentCamId = _FovRecipe.CamRecipe.CamId;
        }

        public void UpdateRecipeFromFile()
        {
            var srcCalRecipe = VisionRecipeManager.GetCalRecipe(_SubSysInfo);
            // Clones give the view its own editable copies; changes stay out of the shared recipes
            // until UpdateRecipeFromUI copies them back.
            CalRecipe = srcCalRecipe.Clone();

            var fovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);
            CalFovRecipe = fovRecipe.CalFovRecipe.Clone();
            RefPointRecipe = fovRecipe.RefPointRecipe.Clone();
        }

        public void UpdateRecipeFromUI()
        {
            var srcCalRecipe = VisionRecipeManager.GetCalRecipe(_SubSysInfo);
            // CopyTo writes the working copies' values into the objects held by the manager;
            // callers save the file afterwards.
            CalRecipe.CopyTo(srcCalRecipe);

            var fovRecipe = VisionRecipeManager.GetFovRecipe(_FovInfo);

            CalFovRecipe.CopyTo(fovRecipe.CalFovRecipe);
            RefPointRecipe.CopyTo(fovRecipe.RefPointRecipe);
        }

        #endregion
    }
}
