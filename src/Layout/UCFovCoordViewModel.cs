/*
 * View model for the calibration coordinates of one FOV in a sub-system recipe. The constructor
 * finds the FovRecipe whose FovId matches, builds the list of selectable ids, then loads copies of
 * the center and its offset. SetFovCenterFromRecipe reloads those copies and SaveFovCenterToRecipe
 * writes the center back. Both do nothing for Undefined or when the recipe has no CalFovRecipe.
 * FovCoordData is a small holder that also keeps its own copy of a center.
 */
using Aurora.View;

using System.Collections.Generic;
using System.Windows.Input;

using VisionCommon;

namespace VisionUI.Layout
{
    public class UCFovCoordViewModel : NotifyPropertyChangedBase
    {
        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Save { get; }
        #endregion

        #region Properties
        public IEnumerable<eFovId> FovIds { get; set; } = null!;

        eFovId _selectedFovId;
        public eFovId SelectedFovId
        {
            get => _selectedFovId;
            set => SetProperty(ref _selectedFovId, value);
        }
        StaticPoint _fovCenter = new();
        public StaticPoint FovCenter
        {
            get => _fovCenter;
            set => SetProperty(ref _fovCenter, value);
        }
        StaticPoint _fovCenterOffset = new();
        public StaticPoint FovCenterOffset
        {
            get => _fovCenterOffset;
            set => SetProperty(ref _fovCenterOffset, value);
        }
        public eFovCoordPos FovCoordPos { get; set; }
        #endregion

        SubSysRecipe _subSysRecipe;
        eFovId _fovId;
        /// <summary>
        /// This stays the new instance when no entry matches the id; if several entries match, the
        /// last one wins.
        /// </summary>
        FovRecipe _fovRecipe = new();

        public UCFovCoordViewModel(SubSysRecipe subSysRecipe, eFovId fovId)
        {
            _subSysRecipe = subSysRecipe;
            _fovId = fovId;
            foreach (FovRecipe fov in _subSysRecipe.FovRecipes)
            {
                if (fov.FovId == fovId)
                {
                    _fovRecipe = fov;
                }
            }

            SetFovIds();
            UpdateRecipe();
        }

        void SetFovIds()
        {
            int fovCount = _subSysRecipe.FovRecipes.Count;
            // Undefined comes first, followed by one id per FOV recipe cast from its index 0 to
            // count minus 1; with three recipes the list is Undefined, (eFovId)0, (eFovId)1,
            // (eFovId)2.
            List<eFovId> fovIds = new() { eFovId.Undefined };
            for (int i = 0; i < fovCount; i++)
            {
                fovIds.Add((eFovId)i);
            }
            FovIds = fovIds;
        }
        void UpdateRecipe()
        {
            // A defined id with a CalFovRecipe loads all four values. Undefined sets only the
            // selection, and a defined id without a CalFovRecipe leaves everything at its
            // defaults.
            if (_fovRecipe != null && _fovId != eFovId.Undefined)
            {
                var calFovRecipe = _fovRecipe.CalFovRecipe;
                if (calFovRecipe != null)
                {
                    // The view model holds Clone() results rather than the recipe's own points.
                    FovCenter = calFovRecipe.FovCenter.Clone() as StaticPoint;
                    FovCenterOffset = calFovRecipe.FovCenterOffset.Clone() as StaticPoint;
                    SelectedFovId = _fovId;
                    FovCoordPos = calFovRecipe.FovCoordPos;
                }
            }
            else if (_fovId == eFovId.Undefined)
            {
                SelectedFovId = _fovId;
            }
        }
        public void SetFovCenterFromRecipe()
        {
            if (_fovRecipe != null && _fovId != eFovId.Undefined)
            {
                var calFovRecipe = _fovRecipe.CalFovRecipe;
                if (calFovRecipe != null)
                {
                    // This discards unsaved edits to both points by replacing them with fresh
                    // copies from the recipe.
                    FovCenter = calFovRecipe.FovCenter.Clone() as StaticPoint;
                    FovCenterOffset = calFovRecipe.FovCenterOffset.Clone() as StaticPoint;
                }
            }
        }
        public void SaveFovCenterToRecipe()
        {
            if (_fovRecipe != null && _fovId != eFovId.Undefined)
            {
                var calFovRecipe = _fovRecipe.CalFovRecipe;
                if(calFovRecipe != null)
                {
                    // Only FovCenter is written back, as a copy, so later edits here stay out of
                    // the recipe until the next save.
                    calFovRecipe.FovCenter = FovCenter.Clone() as StaticPoint;
                }
            }
        }
    }


    class FovCoordData
    {
        #region Properties
        public eFovId FovId { get; set; }
        public eFovCoordPos FovCoordPos { get; set; }
        public StaticPoint FovCenter { get; set; }
        #endregion

        public FovCoordData(eFovId fovId, eFovCoordPos fovCoordPos, StaticPoint fovCenter)
        {
            FovId = fovId;
            FovCoordPos = fovCoordPos;
            // The point is copied, so later changes to the caller's point do not reach this
            // object.
            FovCenter = fovCenter.Clone() as StaticPoint;
        }
    }
}
