/*
 * Edits the static calibration layout of up to four fields of view (FOVs) placed at the corners of
 * a rectangle. The editable values are the X and Y spacing, a centre type that moves every default
 * centre by half the spacing, and a coordinate-system type that rotates and mirrors the layout.
 * Any change rebuilds the four corner view models, each told which FOV recipe sits at its corner
 * under the current type, and recomputes the rotated outline for display. Saving first checks that
 * the count of valid selections equals the FOV recipe count and that no id repeats. It then writes
 * the spacing, the centre type and each corner's position, centre and offset back into the shared
 * SubSysRecipe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VisionCommon;
using Aurora.View;
using Aurora.Api;
using System.Windows.Media;
using VisionCommonUI.Resources;

namespace VisionUI.Layout
{
    public class StaticCoordSettingViewModel : NotifyPropertyChangedBase
    {

        #region Command

        /// <summary>
        /// Bound to the view's visibility change. Its parameter is cast straight to bool, so the
        /// binding must pass a boolean.
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Close { get; }
        #endregion Command

        #region Property
        private double _FovDistX;
        /// <summary>
        /// Each assignment recalculates the outline and rebuilds all four corner view models, even
        /// when the value is unchanged, because the result of SetProperty is ignored.
        /// </summary>
        public double FovDistX
        {
            get => _FovDistX;
            set
            {
                SetProperty(ref _FovDistX, value);
                SetPolygonPoints();
                SetViewModelsSettingChanged();
            }
        }

        private double _FovDistY;
        public double FovDistY
        {
            get => _FovDistY;
            set
            {
                SetProperty(ref _FovDistY, value);
                SetPolygonPoints();
                SetViewModelsSettingChanged();
            }
        }

        private eStaticCenterType _StaticCenterType;
        /// <summary>
        /// Besides rebuilding like the spacing setters, this value decides whether default corner
        /// centres start at (0, 0) or at minus half the spacing.
        /// </summary>
        public eStaticCenterType StaticCenterType
        {
            get => _StaticCenterType;
            set
            {
                SetProperty(ref _StaticCenterType, value);
                SetPolygonPoints();
                SetViewModelsSettingChanged();
            }
        }

        private PointCollection _PolygonPoints;
        /// <summary>
        /// Always holds four points in the order LL, HL, HH, LH once SetPolygonPoints has run.
        /// UCStaticCoordinate splits them into corners by that order.
        /// </summary>
        public PointCollection PolygonPoints
        {
            get => _PolygonPoints;
            set => SetProperty(ref _PolygonPoints, value);
        }

        private eCoordSysType _CSTypeStaticCoord;

        /// <summary>
        /// The setter writes the new type straight into the recipe's CoordSystem, keeping its
        /// DirectionT, before any save. SetFovSetting then reloads spacing and centre type from the
        /// recipe, which drops unsaved edits of those values.
        /// </summary>
        public eCoordSysType CSTypeStaticCoord
        {
            get => _CSTypeStaticCoord;
            set
            {
                SetProperty(ref _CSTypeStaticCoord, value);
                _SubSysRecipe.CalRecipe.CoordSystem = CoordSystem.ToCoordSystem(value, _SubSysRecipe.CalRecipe.CoordSystem.DirectionT, eDirection.X);
                SetViewModels();
                SetPolygonPoints();
                SetFovSetting();
            }
        }

        /// <summary>
        /// Replaced by a new instance on every rebuild, so bindings must follow the property, not
        /// hold the old object.
        /// </summary>
        private UCFovCoordViewModel _UCFovCoordVM_LT;
        public UCFovCoordViewModel UCFovCoordVM_LT
        {
            get => _UCFovCoordVM_LT;
            set => SetProperty(ref _UCFovCoordVM_LT, value);
        }

        private UCFovCoordViewModel _UCFovCoordVM_RT;
        public UCFovCoordViewModel UCFovCoordVM_RT
        {
            get => _UCFovCoordVM_RT;
            set => SetProperty(ref _UCFovCoordVM_RT, value);
        }

        private UCFovCoordViewModel _UCFovCoordVM_RB;
        public UCFovCoordViewModel UCFovCoordVM_RB
        {
            get => _UCFovCoordVM_RB;
            set => SetProperty(ref _UCFovCoordVM_RB, value);
        }

        private UCFovCoordViewModel _UCFovCoordVM_LB;
        public UCFovCoordViewModel UCFovCoordVM_LB
        {
            get => _UCFovCoordVM_LB;
            set => SetProperty(ref _UCFovCoordVM_LB, value);
        }

        /// <summary>
        /// Holds the same four instances as the corner properties, in the order LT, RT, RB, LB. It
        /// is null until SetViewModels runs, which the constructor triggers through UpdateRecipe.
        /// </summary>
        private List<UCFovCoordViewModel> UCFovCoordVMs;
        /// <summary>
        /// A plain auto-property with no change notification, copied once from the global vision
        /// setting.
        /// </summary>
        public eCoordUnit CoordUnit { get; set; }
        #endregion Property

        #region Ctor
        private SubSysRecipe _SubSysRecipe;

        /// <summary>
        /// UpdateRecipe assigns CSTypeStaticCoord, whose setter builds the corner view models and
        /// the outline and loads the spacing. This must happen before anything reads UCFovCoordVMs.
        /// </summary>
        public StaticCoordSettingViewModel(SubSysRecipe subSysRecipe)
        {
            _SubSysRecipe = subSysRecipe;
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            UpdateRecipe();
            SetStaticCenterType();
            SetCoordUnit();

        }
        public void SetStaticCenterType()
        {
            CalRecipe calRecipe = _SubSysRecipe.CalRecipe;
            StaticCenterType = calRecipe.StaticCenterType;
        }

        public void SetCoordUnit()
        {
            CoordUnit = VisionSettingManager.VisionSetting.CoordUnit;
        }
        #endregion Ctor

        #region Method
        //fov별, coordSystem을 이용해서 FovId를 계산
        public eFovId CalculateFovId(eMaterialPos materialPos, eCoordSysType coordSysType)
        {
            // Maps the fixed material corner to the rotated FOV position, then finds the recipe
            // stored at that position.
            eFovCoordPos targetCoordPos = GetFovCoordPos(materialPos, coordSysType);

            return SearchFovId(targetCoordPos);
        }

        //4개의 고정된 materialPos가 각 CoordSystemList에 나열된 순서대로 "어느" eFovCoordPos인지 계산 
        public eFovCoordPos GetFovCoordPos(eMaterialPos materialPos, eCoordSysType coordSysType)
        {
            eFovCoordPos targetCoordPos = 0;



            //Reverse, RotCW가 몇번 들어갔는지
            var deltaCoordSysTypeNum = 4 - (int)coordSysType % 4;
            //Flip이 여부와 몇번 Y축으로 뒤집혔는지
            var flipY = (int)coordSysType / 4;


            // A quotient of zero means an unmirrored type and rotates the index. Any other
            // quotient takes the mirrored formula. For type 1, delta is 3, so material 0 gives (0
            // + 3) % 4 = 3. For type 4, delta is 4 and material 0 gives (7 - 4 - 0) % 4 = 3, while
            // material 3 gives 0.
            if (flipY == 0)
            {
                targetCoordPos = (eFovCoordPos)((int)(materialPos + deltaCoordSysTypeNum) % 4);
            }
            else
            {
                // The 7 keeps the dividend non-negative when delta is 1 to 4 and materialPos is 0
                // to 3. Its lowest value is 7 - 4 - 3 = 0.
                targetCoordPos = (eFovCoordPos)((7 - deltaCoordSysTypeNum - (int)materialPos) % 4);
            }
            return targetCoordPos;
        }

        //계산된 eFovCoordPos를 이용해서 실제 어떤 fovId인지 계산
        public eFovId SearchFovId(eFovCoordPos targetCoordPos)
        {
            ObservableCollection<FovRecipe> fovRecipes = _SubSysRecipe.FovRecipes;

            // Returns the first recipe at that position, or None when no recipe claims it.
            foreach (FovRecipe fovRecipe in fovRecipes)
            {
                if (fovRecipe.CalFovRecipe.FovCoordPos == targetCoordPos)
                {
                    return fovRecipe.FovId;
                }
            }
            return eFovId.None;
        }


        /// <summary>
        /// Places a corner's default centre on the spacing grid. With spacing 10 × 6 and Left_Top,
        /// the RB corner gets (-5, -3) + (10, 6) = (5, 3). With the other type it gets (10, 6).
        /// </summary>
        private void SetFovCenterFovDistChanged(UCFovCoordViewModel vm, eFovCoordPos fovCoordPos)
        {
            ObservableCollection<FovRecipe> fovRecipes = _SubSysRecipe.FovRecipes;

            if (StaticCenterType == eStaticCenterType.Left_Top)
            {
                vm.FovCenter = new StaticPoint(FovDistX * -0.5, FovDistY * -0.5);
            }
            else
            {
                vm.FovCenter = new StaticPoint(0, 0);
            }

            //0번 FOV는 축의 방향에 따라 변하지 X
            if (fovCoordPos == eFovCoordPos.LB)
            {
                vm.FovCenter = (vm.FovCenter + new StaticPoint(0, FovDistY)) as StaticPoint;
                vm.FovCoordPos = eFovCoordPos.LB;
            }
            else if (fovCoordPos == eFovCoordPos.RT)
            {
                vm.FovCenter = (vm.FovCenter + new StaticPoint(FovDistX, 0)) as StaticPoint;
                vm.FovCoordPos = eFovCoordPos.RT;
            }

            else if (fovCoordPos == eFovCoordPos.RB)
            {
                vm.FovCenter = (vm.FovCenter + new StaticPoint(FovDistX, FovDistY)) as StaticPoint;
                vm.FovCoordPos = eFovCoordPos.RB;
            }
            else if (fovCoordPos == eFovCoordPos.LT)
            {
                vm.FovCoordPos = eFovCoordPos.LT;

            }

            // Unlike SearchFovId, this loop does not stop, so when several recipes share a
            // position the last one wins.
            vm.SelectedFovId = eFovId.None;
            foreach (FovRecipe fovRecipe in fovRecipes)
            {
                if (fovRecipe.CalFovRecipe.FovCoordPos == fovCoordPos)
                {
                    vm.SelectedFovId = fovRecipe.FovId;
                }
            }

        }

        private void SetViewModelsSettingChanged()
        {
            // The view models are rebuilt first so that the centres and positions computed next
            // land on the new instances.
            SetViewModels();
            SetFovCenterFovDistChanged(UCFovCoordVM_LT, GetFovCoordPos(eMaterialPos.LT, _CSTypeStaticCoord));
            SetFovCenterFovDistChanged(UCFovCoordVM_RT, GetFovCoordPos(eMaterialPos.RT, _CSTypeStaticCoord));
            SetFovCenterFovDistChanged(UCFovCoordVM_RB, GetFovCoordPos(eMaterialPos.RB, _CSTypeStaticCoord));
            SetFovCenterFovDistChanged(UCFovCoordVM_LB, GetFovCoordPos(eMaterialPos.LB, _CSTypeStaticCoord));
        }
        public void SetViewModels()
        {
            // Each corner receives the id found for its material corner under the current
            // coordinate type. Any edits held in the previous instances are discarded.
            UCFovCoordVM_LT = new UCFovCoordViewModel(_SubSysRecipe, CalculateFovId(eMaterialPos.LT, _CSTypeStaticCoord));
            UCFovCoordVM_RT = new UCFovCoordViewModel(_SubSysRecipe, CalculateFovId(eMaterialPos.RT, _CSTypeStaticCoord));
            UCFovCoordVM_RB = new UCFovCoordViewModel(_SubSysRecipe, CalculateFovId(eMaterialPos.RB, _CSTypeStaticCoord));
            UCFovCoordVM_LB = new UCFovCoordViewModel(_SubSysRecipe, CalculateFovId(eMaterialPos.LB, _CSTypeStaticCoord));
            UCFovCoordVMs = new List<UCFovCoordViewModel>() { UCFovCoordVM_LT, UCFovCoordVM_RT, UCFovCoordVM_RB, UCFovCoordVM_LB };
        }
        /// <summary>
        /// Each of these three assignments triggers its own rebuild of the outline and the corner
        /// view models.
        /// </summary>
        public void SetFovSetting()
        {
            CalRecipe calRecipe = _SubSysRecipe.CalRecipe;
            FovDistX = calRecipe.FovDistance.X;
            FovDistY = calRecipe.FovDistance.Y;
            StaticCenterType = calRecipe.StaticCenterType;

        }
        /// <summary>
        /// Starts from the unrotated rectangle (0, 0) to (FovDistX, FovDistY). It adds each
        /// recipe's FovCenterOffset to the corner at that recipe's position, so offsets of recipes
        /// sharing a position add up.
        /// </summary>
        public void SetPolygonPoints()
        {
            ObservableCollection<FovRecipe> fovRecipes = _SubSysRecipe.FovRecipes;
            StaticPoint LLOriginPoint = new StaticPoint(0, 0);
            StaticPoint HLOriginPoint = new StaticPoint(FovDistX, 0);
            StaticPoint HHOriginPoint = new StaticPoint(FovDistX, FovDistY);
            StaticPoint LHOriginPoint = new StaticPoint(0, FovDistY);
            foreach (FovRecipe fovRecipe in fovRecipes)
            {
                if (fovRecipe.CalFovRecipe.FovCoordPos == eFovCoordPos.LT)
                {
                    LLOriginPoint = (LLOriginPoint + fovRecipe.CalFovRecipe.FovCenterOffset) as StaticPoint;
                }
                else if (fovRecipe.CalFovRecipe.FovCoordPos == eFovCoordPos.RT)
                {
                    HLOriginPoint = (HLOriginPoint + fovRecipe.CalFovRecipe.FovCenterOffset) as StaticPoint;
                }
                else if (fovRecipe.CalFovRecipe.FovCoordPos == eFovCoordPos.RB)
                {
                    HHOriginPoint = (HHOriginPoint + fovRecipe.CalFovRecipe.FovCenterOffset) as StaticPoint;
                }
                else if (fovRecipe.CalFovRecipe.FovCoordPos == eFovCoordPos.LB)
                {
                    LHOriginPoint = (LHOriginPoint + fovRecipe.CalFovRecipe.FovCenterOffset) as StaticPoint;
                }
            }

            // Rotation and mirroring are taken about the rectangle's middle, so the outline stays
            // centred on (FovDistX / 2, FovDistY / 2).
            Angle rotationX = CoordSystem.GetRotationX(CSTypeStaticCoord);
            eFlipY flipY = CoordSystem.GetFlipY(CSTypeStaticCoord);
            StaticPoint rotOrigin = new StaticPoint(FovDistX * 0.5, FovDistY * 0.5);

            StaticPoint LLRotPoint = RotateFlip(LLOriginPoint, rotationX, rotOrigin, flipY) as StaticPoint;
            StaticPoint HLRotPoint = RotateFlip(HLOriginPoint, rotationX, rotOrigin, flipY) as StaticPoint;
            StaticPoint HHRotPoint = RotateFlip(HHOriginPoint, rotationX, rotOrigin, flipY) as StaticPoint;
            StaticPoint LHRotPoint = RotateFlip(LHOriginPoint, rotationX, rotOrigin, flipY) as StaticPoint;

            PolygonPoints = new PointCollection() { ToPoint(LLRotPoint), ToPoint(HLRotPoint), ToPoint(HHRotPoint), ToPoint(LHRotPoint) };
        }

        /// <summary>
        /// Rotates the point about the origin, then scales its distance from the origin on one axis
        /// by the integer value of flipY. A value of -1 would mirror the point and 1 would leave
        /// it.
        /// </summary>
        public DoublePoint RotateFlip(DoublePoint point, Angle angle, DoublePoint origin, eFlipY flipY)
        {
            DoublePoint rotPoint = MathUtil.Rotate(point, angle, origin);

            // After an odd quarter turn (90 or 270 degrees, either sign), the pre-rotation Y
            // direction lies along X, so the mirror is applied to X. Otherwise it is applied to Y.
            if (Math.Abs(angle.Degree) % 180 == 90)
            {
                rotPoint.X = (rotPoint.X - origin.X) * (int)flipY + origin.X;
            }
            else
            {
                rotPoint.Y = (rotPoint.Y - origin.Y) * (int)flipY + origin.Y;
            }

            return rotPoint;
        }

        private Point ToPoint(StaticPoint p)
        {
            return new Point(p.X, p.Y);
        }
        private void VisibleChanged(object obj)
        {
            // Only showing the view reloads everything from the recipe. Hiding it keeps the
            // current state.
            bool isVisible = (bool)obj;
            if (isVisible)
            {
                UpdateRecipe();
                SetViewModels();
                SetPolygonPoints();
                SetFovSetting();
            }
        }
        public void UpdateRecipe()
        {
            CSTypeStaticCoord = CoordSystem.ToCoordSysType(_SubSysRecipe.CalRecipe.CoordSystem);
        }
        public bool SaveRecipe()
        {
            // The count check runs before the duplicate check, so a layout with both problems
            // reports the missing FOV.
            if (HasNotSettedFov())
            {
                MessageUtil.ShowErrorToast(StrTokens.MSG_E_NotSettedFov);
                return false;
            }
            if (HasDuplicateFovId())
            {
                MessageUtil.ShowErrorToast(StrTokens.MSG_E_DuplicateFovId);
                return false;
            }
            // Spacing and centre type are written first because that step may push centres into
            // the recipe or shift them and reload the view models. The per-corner writes that
            // follow then save the updated centres.
            SetDataToCalRecipe();
            foreach (var UCFovCoordVM in UCFovCoordVMs)
            {
                SetDataToCalFovRecipe(UCFovCoordVM);
            }
            SetPolygonPoints();
            return true;
        }
        /// <summary>
        /// Counts valid selections and the distinct ids among them. For example, if two corners
        /// both select the same id and the rest are unset, the count is 2 but the set holds 1, so a
        /// duplicate is reported.
        /// </summary>
        private bool HasDuplicateFovId()
        {
            int itemNum = 0;
            SortedSet<eFovId> sortedSet = new SortedSet<eFovId>();
            foreach (var UCFovCoordVM in UCFovCoordVMs)
            {
                if (IsValidFovId(UCFovCoordVM.SelectedFovId))
                {
                    itemNum++;
                    sortedSet.Add(UCFovCoordVM.SelectedFovId);
                }
            }
            if (itemNum != sortedSet.Count)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The valid selections must equal the number of FOV recipes. Three recipes need exactly
        /// three corners with a real id, and more than four recipes can never pass.
        /// </summary>
        private bool HasNotSettedFov()
        {
            int itemNum = 0;
            foreach (var UCFovCoordVM in UCFovCoordVMs)
            {
                if (IsValidFovId(UCFovCoordVM.SelectedFovId))
                {
                    itemNum++;
                }
            }
            if (itemNum != _SubSysRecipe.FovRecipes.Count)
            {
                return true;
            }
            return false;
        }
        private bool IsValidFovId(eFovId fovId)
        {
            return fovId != eFovId.None && fovId != eFovId.ALL_FOV;
        }
        /// <summary>
        /// When the spacing changed, each corner view model saves its own centre to the recipe, so
        /// the centre-type shift below is skipped. The result is always 0.
        /// </summary>
        private int SetDataToCalRecipe()
        {
            CalRecipe calRecipe = _SubSysRecipe.CalRecipe;
            ObservableCollection<FovRecipe> fovRecipes = _SubSysRecipe.FovRecipes;
            if (calRecipe.FovDistance != new StaticPoint(FovDistX, FovDistY))
            {
                calRecipe.FovDistance = new StaticPoint(FovDistX, FovDistY);

                foreach (var UCFovCoordVM in UCFovCoordVMs)
                {
                    UCFovCoordVM.SaveFovCenterToRecipe();
                }
            }
            // Moving between the two centre types shifts every stored centre by half the spacing:
            // minus when switching to Left_Top, plus when switching away. Spacing 10 × 6 moves
            // (10, 0) to (5, -3). Centres pushed above already suit the new type, so they are not
            // shifted again.
            else if (calRecipe.StaticCenterType != StaticCenterType)
            {
                foreach (var fovRecipe in fovRecipes)
                {
                    if (StaticCenterType == eStaticCenterType.Left_Top)
                    {
                        fovRecipe.CalFovRecipe.FovCenter.X -= FovDistX * 0.5;
                        fovRecipe.CalFovRecipe.FovCenter.Y -= FovDistY * 0.5;
                    }
                    else
                    {
                        fovRecipe.CalFovRecipe.FovCenter.X += FovDistX * 0.5;
                        fovRecipe.CalFovRecipe.FovCenter.Y += FovDistY * 0.5;
                    }

                }

                foreach (var UCFovCoordVM in UCFovCoordVMs)
                {
                    UCFovCoordVM.SetFovCenterFromRecipe();
                }
            }
            // The centre type is stored on every save, whichever branch ran.
            calRecipe.StaticCenterType = StaticCenterType;
            return 0;
        }
        /// <summary>
        /// Updates the recipe whose FovId matches the corner's selection. Corners with None or
        /// ALL_FOV are left out.
        /// </summary>
        private int SetDataToCalFovRecipe(UCFovCoordViewModel vm)
        {
            if (IsValidFovId(vm.SelectedFovId))
            {
                CalFovRecipe calFovRecipe = new CalFovRecipe();
                ObservableCollection<FovRecipe> fovRecipes = _SubSysRecipe.FovRecipes;
                foreach (var fovRecipe in fovRecipes)
                {
                    if (fovRecipe.FovId == vm.SelectedFovId)
                    {
                        calFovRecipe = fovRecipe.CalFovRecipe;
                        break;
                    }
                }
                // This branch is reached when the matching recipe's CalFovRecipe is null.
                if (calFovRecipe == null)
                {
                    return (int)eCALIBRATOR.CFOV_SELECTFOV_NOT_INITIALIZED;
                }
                calFovRecipe.FovCoordPos = vm.FovCoordPos;
                // For example, a centre of 4.9999999998 is stored as 5.
                calFovRecipe.FovCenter = new StaticPoint(Math.Round(vm.FovCenter.X, 6), Math.Round(vm.FovCenter.Y, 6)); // 오차 발생으로 6자리로 round
                calFovRecipe.FovCenterOffset = new StaticPoint(vm.FovCenterOffset.X, vm.FovCenterOffset.Y);
            }

            return 0;
        }

        #endregion Method
    }

}
