/*
 * Backs a WPF editor for a VisionDef recipe tree of units, subsystem recipes, and their FOV and
 * align lists. Commands add and remove entries, giving each new entry the lowest free numeric id
 * below a fixed cap. Selecting a unit and subsystem drives a side view: a property grid for a
 * chosen SubSysRecipe property, or a layout view bound back to this object. The motor-direction
 * and move-object properties write straight into the selected subsystem's LayoutRecipe, on the
 * teaching set or the align set. CalculateCoordSystem then turns those layout settings into the
 * teaching, image-conversion and align coordinate systems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VisionCommon;
using Aurora.View;
using System.Windows.Markup;
using VisionCommonUI;
using Aurora;
using Aurora.Api;
using VisionCommonUI.Visualizer;

namespace VisionUI.RecipeMenu
{
    public class UCVisionRecipeMenuViewModelBase : NotifyPropertyChangedBase
    {
        internal Aurora.IAuroraEnvironment _Aurora;
        /// <summary>
        /// Named logger; SelectProperty writes the chosen property key to it.
        /// </summary>
        Logger Log = new Logger("VisionDefEditor");

        /// <summary>
        /// Backing field for SelectedVisionDef, the recipe tree every add and delete command edits.
        /// </summary>
        VisionDef _SelectedVisionDef;

        public bool OnlyPropertyGrid = false;
        /// <summary>
        /// onlyPropertyGrid is stored as given; every command and selection list is built here, so
        /// the instance is usable as soon as it is constructed.
        /// </summary>
        public UCVisionRecipeMenuViewModelBase(Aurora.IAuroraEnvironment aurora, bool onlyPropertyGrid = false)
        {
            _Aurora = aurora;
            // Recipe Menu
            CMD_OpenPropertyGrid = new DelegateCommand(OpenPropertyGrid);
            CMD_AddUnit = new DelegateCommand(AddUnit);
            CMD_DeleteUnit = new DelegateCommand(DeleteUnit);
            CMD_AddSubSysRecipe = new DelegateCommand(AddSubSysRecipe);
            CMD_DeleteSubSysRecipe = new DelegateCommand(DeleteSubSysRecipe);
            CMD_AddRecipe = new DelegateCommand(AddRecipe);
            // Vision Recipe

            UnitIdList = Enum.GetValues(typeof(eUnitId)).Cast<eUnitId>().ToList();
            SubSysIdList = Enum.GetValues(typeof(eSubSysId)).Cast<eSubSysId>().ToList();
            SubSysTypeList = Enum.GetValues(typeof(eSubSysType)).Cast<eSubSysType>().ToList();
            FovIdList = Enum.GetValues(typeof(eFovId)).Cast<eFovId>().ToList();
            FovUiPosList = Enum.GetValues(typeof(eFovUiPos)).Cast<eFovUiPos>().ToList();
            CamIdList = Enum.GetValues(typeof(eCamId)).Cast<eCamId>().ToList();
            LightIdList = Enum.GetValues(typeof(eLightId)).Cast<eLightId>().ToList();
            DirectionList = Enum.GetValues(typeof(eDirection)).Cast<eDirection>().ToList();
            DisplayTypeList = Enum.GetValues(typeof(eDisplayType)).Cast<eDisplayType>().ToList();


            // Builds the keys offered for selection: each public SubSysRecipe property except the
            // eight listed here, which are identity fields or objects edited elsewhere.
            SubsystemPropertyNameList = new List<string>();
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(typeof(VisionCommon.SubSysRecipe)))
            {
                // LayoutRecipe is skipped here because the layout is reached through the synthetic
                // "Layout" key added below, which SelectProperty handles specially.
                if (prop.Name == "SubSysId" ||
                    prop.Name == "SubSysName" ||
                    prop.Name == "SubSysType" ||
                    prop.Name == "CoordConvRecipe" ||
                    prop.Name == "TeachingDirectorRecipe" ||
                    prop.Name == "AlignDirectorRecipe" ||
                    prop.Name == "CalRecipe" ||
                    prop.Name == "LayoutRecipe" 
                    ) continue;

                // Every other key is a real property name, so SelectProperty and
                // UpdatePropertyView can fetch its value by reflection.
                SubsystemPropertyNameList.Add(prop.Name);
            }
            // "Layout" is not a SubSysRecipe property; SelectProperty must test for it before any
            // reflection lookup.
            SubsystemPropertyNameList.Add("Layout");
            OnlyPropertyGrid = onlyPropertyGrid;

            CMD_SelectProperty = new DelegateCommand(SelectProperty);
        }

        public ICommand CMD_OpenPropertyGrid { get; }
        public ICommand CMD_AddUnit { get; }
        public ICommand CMD_DeleteUnit { get; }
        public ICommand CMD_AddSubSysRecipe { get; }
        public ICommand CMD_DeleteSubSysRecipe { get; }
        public ICommand CMD_AddRecipe { get; }

        public List<eUnitId> UnitIdList { get; }
        public List<eSubSysId> SubSysIdList { get; }
        public List<eSubSysType> SubSysTypeList { get; }
        public List<eFovId> FovIdList { get; }
        public List<eFovUiPos> FovUiPosList { get; }
        public List<eCamId> CamIdList { get; }

        public List<eLightId> LightIdList { get; }

        public List<eDirection> DirectionList { get; }
        public List<eDisplayType> DisplayTypeList { get; }
        public List<string> SubsystemPropertyNameList { get; }

        public VisionDef SelectedVisionDef
        {
            get => _SelectedVisionDef;
            set => SetProperty(ref _SelectedVisionDef, value);
        }

        /// <summary>
        /// Base rule allows every rename with an empty message; derived view models can override it
        /// to reject names.
        /// </summary>
        public virtual bool CanRename(string oldName, string newName, out string errMsg)
        {
            errMsg = "";
            return true;
        }

        /// <summary>
        /// Shows the whole SelectedVisionDef in a 1200x800 topmost property grid window.
        /// </summary>
        private void OpenPropertyGrid(object obj)
        {
            var pg = new UCDevPropertyGrid()
            {
                DataContext = SelectedVisionDef
            };

            // If a window titled "VisionPropertyGrid" is already open, CreatePopUP returns that
            // one, and the grid built above is not placed in it.
            var w = CreatePopUP("VisionPropertyGrid", pg, new Size(1200, 800), null, true);
            w.Show();
        }

      

        /// <summary>
        /// The parameter is the SubSysRecipe to remove; nothing happens when no definition is
        /// selected or the object is of another type.
        /// </summary>
        private void DeleteSubSysRecipe(object obj)
        {
            if (SelectedVisionDef == null) { return; }
            if (SelectedVisionDef.UnitRecipes == null) { return; }

            if (obj is SubSysRecipe subSysRecipe)
            {
                // Finds the owning unit by reference containment, so a recipe that belongs to no
                // unit is left alone.
                UnitRecipe unitRecipe = SelectedVisionDef.UnitRecipes.FirstOrDefault(x => x.SubSysRecipes.Contains(subSysRecipe));

                if (unitRecipe != null)
                {
                    unitRecipe.SubSysRecipes.Remove(subSysRecipe);
                    // Raised on the whole definition so that views bound to it re-read the changed
                    // collections.
                    NotifyPropertyChanged(nameof(SelectedVisionDef));
                }
            }

        }

        /// <summary>
        /// The parameter is the UnitRecipe that receives the new subsystem; this does not depend on
        /// SelectedVisionDef.
        /// </summary>
        private void AddSubSysRecipe(object obj)
        {
            if (obj is UnitRecipe unitRecipe)
            {
                // Lowest free SubSysId in this unit, e.g. existing ids 0, 1, 3 give 2.
                int newID = this.ReturnLeastEigenNumber(unitRecipe.SubSysRecipes.ToList(), typeof(SubSysRecipe), "SubSysId");

                // At most 20 subsystems per unit; the 21st add only shows an error toast.
                if (unitRecipe.SubSysRecipes.Count < 20)
                {
                    //새로 만듦
                    SubSysRecipe subs = new SubSysRecipe();
                    // The new subsystem starts with one FOV and one align recipe; see
                    // AddSubSysRecipeInside.
                    AddSubSysRecipeInside(subs, newID);
                    unitRecipe.SubSysRecipes.Add(subs);
                    NotifyPropertyChanged(nameof(SelectedVisionDef));
                }
                else
                {
                    //max unit 
                    MessageUtil.ShowErrorToast("Exceed Maximum SubSysRecipe Count : " + 20);
                }
            }
        }

        /// <summary>
        /// Removes the given UnitRecipe only if the selected definition holds it; any other object
        /// is ignored.
        /// </summary>
        private void DeleteUnit(object obj)
        {
            if (SelectedVisionDef == null) { return; }
            if (SelectedVisionDef.UnitRecipes == null) { return; }

            if (obj is VisionCommon.UnitRecipe unitRecipe)
            {
                if (SelectedVisionDef.UnitRecipes.Contains(unitRecipe))
                {
                    SelectedVisionDef.UnitRecipes.Remove(unitRecipe);
                    NotifyPropertyChanged(nameof(SelectedVisionDef));
                }
            }
        }

        /// <summary>
        /// Appends a unit to SelectedVisionDef, up to 10 units.
        /// </summary>
        private void AddUnit(object obj)
        {
            if (SelectedVisionDef == null) { return; }
            if (SelectedVisionDef.UnitRecipes == null) { return; }

            // Ten units is the cap; beyond it only an error toast is shown.
            if (SelectedVisionDef.UnitRecipes.Count < 10)
            {
                // 새로 만듦
                int newID = this.ReturnLeastEigenNumber(SelectedVisionDef.UnitRecipes.ToList(), typeof(UnitRecipe), "UnitId");

                UnitRecipe unitrecipe = new UnitRecipe();
                // The id is cast to eUnitId; if the enum has no member with that value, ToString
                // gives the digits instead of a name.
                unitrecipe.UnitId = (eUnitId)newID;
                unitrecipe.UnitName = ((eUnitId)newID).ToString();

                SubSysRecipe subs = new SubSysRecipe();
                // A new unit always starts with exactly one subsystem, id 0, since its list is
                // empty.
                AddSubSysRecipeInside(subs, 0);
                unitrecipe.SubSysRecipes.Add(subs);
                SelectedVisionDef.UnitRecipes.Add(unitrecipe);

                NotifyPropertyChanged(nameof(SelectedVisionDef));
            }
            else
            {
                //max unit 
                MessageUtil.ShowErrorToast("Exceed Maximum UnitRecipe Count : " + 10);
            }
        }

        /// <summary>
        /// Adds to the FOV or align list of the given SubSysRecipe, depending on which property key
        /// is selected; any other key does nothing.
        /// </summary>
        public void AddRecipe(object obj)
        {
            if (SelectedVisionDef == null) { return; }
            if (SelectedVisionDef.UnitRecipes == null) { return; }
            if (obj is SubSysRecipe subSysRecipe)
            {
                // The key comes from SelectProperty, the same names IsFovAlign checks.
                if (SelectedSubsystemPropertyName == "FovRecipes")
                {
                    AddFovRecipe(subSysRecipe);
                    return;
                }
                if (SelectedSubsystemPropertyName == "AlignRecipes")
                {
                    AddAlignRecipe(subSysRecipe);
                    return;
                }

            }
        }

        /// <summary>
        /// Appends an align recipe with the lowest free AlignId, up to five per subsystem.
        /// </summary>
        private void AddAlignRecipe(SubSysRecipe subSysRecipe)
        {
            // e.g. existing AlignIds 0 and 1 give 2, and the new recipe's name is the enum
            // member's ToString.
            int newID = ReturnLeastEigenNumber(subSysRecipe.AlignRecipes.ToList(), typeof(VisionCommon.AlignRecipe), "AlignId");
            if (subSysRecipe.AlignRecipes.Count < 5)
            {
                subSysRecipe.AlignRecipes.Add(
                    new AlignRecipe
                    {
                        AlignId = (eAlignId)newID,
                        AlignName = ((eAlignId)newID).ToString()
                    }
                    );

                NotifyPropertyChanged(nameof(SelectedVisionDef));
            }
            else
            {
                //max unit 
                MessageUtil.ShowErrorToast("Exceed Maximum AlignRecipe Count : " + 5);
            }
        }

        /// <summary>
        /// Appends a FOV recipe with the lowest free FovId, up to four per subsystem.
        /// </summary>
        private void AddFovRecipe(SubSysRecipe subSysRecipe)
        {
            int newID = ReturnLeastEigenNumber(subSysRecipe.FovRecipes.ToList(), typeof(VisionCommon.FovRecipe), "FovId");
            // Four is the FOV cap; the id is computed above even when the cap stops the add.
            if (subSysRecipe.FovRecipes.Count < 4)
            {
                subSysRecipe.FovRecipes.Add(
                        new FovRecipe
                        {
                            FovId = (eFovId)newID,
                            FovName = ((eFovId)newID).ToString()
                        }
                        );

                NotifyPropertyChanged(nameof(SelectedVisionDef));
            }
            else
            {
                //max unit 
                MessageUtil.ShowErrorToast("Exceed Maximum FovRecipe Count : " + 4);
            }
        }


        /// <summary>
        /// Fills a new SubSysRecipe: id and name from ID, type FOV, and one starting FOV and align
        /// recipe.
        /// </summary>
        private void AddSubSysRecipeInside(SubSysRecipe subSysRecipe, int ID)
        {
            subSysRecipe.SubSysId = (eSubSysId)ID;
            subSysRecipe.SubSysName = ((eSubSysId)ID).ToString();

            // Every new subsystem is typed FOV, align subsystems included, per the original
            // comment.
            subSysRecipe.SubSysType = eSubSysType.FOV; //align System도 FOV로 돌림

            // The starting FOV is fov_1 regardless of ID, so every new subsystem starts with the
            // same FOV id.
            subSysRecipe.FovRecipes.Add(
                new FovRecipe
                {
                    FovId = eFovId.fov_1,
                    FovName = eFovId.fov_1.ToString()
                }
                );

            subSysRecipe.AlignRecipes.Add(
                new AlignRecipe
                {
                    AlignId = eAlignId.align_1,
                    AlignName = eAlignId.align_1.ToString()
                }
                );
        }




        /// <summary>
        /// 같은 제목의 창이 이미 열려 있으면 그 창을 앞으로 가져오고, 없으면 새 창을 만듭니다.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="Content">창에 넣을 내용</param>
        /// <param name="size">창 크기, Size.Empty 이면 내용에 맞춤</param>
        /// <param name="closedEvent"></param>
        /// <param name="isTopMost">창이 항상 위에 고정시킬지 여부</param>
        public static Window CreatePopUP(string title, object Content, Size size, EventHandler closedEvent= null, bool isTopMost = true)
        {
            // Windows are matched only by title, so two callers using the same title share one
            // window.
            Window window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Title == title);
            // A new window is created but not shown; the caller decides when to call Show.
            if (window == null)
            {
                Window newWindow = new Window();
                newWindow.Content = Content;
                newWindow.Topmost = isTopMost;
                newWindow.Title = title;
                newWindow.Owner = Application.Current.MainWindow;
                newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Adding a null handler to an event is allowed and leaves the event unchanged, so
                // the default null is harmless.
                newWindow.Closed += closedEvent;

                // Size.Empty selects size-to-content; any other size is applied literally.
                if (size == Size.Empty)
                {
                    newWindow.SizeToContent = SizeToContent.WidthAndHeight;
                }
                else
                {
                    newWindow.Width = size.Width;
                    newWindow.Height = size.Height;
                }


                return newWindow;
            }
            else
            {
                // For an existing window only Topmost, state and focus change; the Content, size
                // and closedEvent arguments are not applied.
                window.Topmost = isTopMost;
                // uic already present
                window.WindowState = WindowState.Normal;
                window.Focus();
                return window;
            }
        }

        #region IDX_GEN_LOGIC


        /// <summary>
        /// 최적의 숫자를 찾아주는 기능입니다. 인지는 Tuple로 n, n+1 로 생각하시면 됩니다.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="propertyType"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private int ReturnLeastEigenNumber<T>(List<T> list, Type propertyType, string propertyName)
        {
            // Returns the smallest id not used by the list, scanning from 0; the property is read
            // by reflection from propertyType and converted with Convert.ToInt32.
            int result;
            if (list.Count() > 0)
            {
                // Starting at -1 makes a list whose smallest id is above 0 return 0, e.g. ids 1,
                // 2: 1 - (-1) = 2 > 1 breaks at once, giving 0.
                int currentmax = -1;
                // Enum-typed ids convert to their underlying integer value here.
                List<int> intlist = list.Select(id => Convert.ToInt32(propertyType.GetProperty(propertyName).GetValue(id))).ToList();

                intlist.Sort();
                foreach (var converted in intlist)
                {
                    // A step larger than one marks a gap; equal values (duplicates) step by 0 and
                    // are skipped, e.g. 0, 0, 1 gives 2.
                    if (converted - currentmax > 1)
                    {
                        break;
                    }
                    currentmax = converted;
                }

                // With no gap the result is one past the maximum, e.g. 0, 1, 2 gives 3; a gap
                // gives its first missing value, e.g. 0, 2 gives 1.
                result = currentmax + 1;
            }
            else
            {
                // An empty list starts numbering at 0.
                result = 0;
            }
            return result;
        }

        #endregion




        /// <summary>
        /// Derives three coordinate systems from the subsystem's LayoutRecipe and stores them in
        /// its teaching director, coordinate conversion and align director recipes.
        /// </summary>
        public void CalculateCoordSystem(SubSysRecipe subSysRecipe)
        {
            CoordSystem cd;
            CoordSystem imagecd;
            CoordSystem aligncd;


            // The teaching system and the image system start from the same motor direction, and
            // exactly one of them takes the X flip, depending on what moves along X.
            if (subSysRecipe.LayoutRecipe.MoveObjectTypeX == eMoveObject.Image)
            {
                //DeviceCheck, Surface Align XY Flip
                cd = subSysRecipe.LayoutRecipe.MotorDirection.XFlip();
                imagecd = subSysRecipe.LayoutRecipe.MotorDirection;
            }
            else
            {
                //Stage Align XY Flip
                cd = subSysRecipe.LayoutRecipe.MotorDirection;
                imagecd = subSysRecipe.LayoutRecipe.MotorDirection.XFlip();
            }
            // Y is handled the same way, so the teaching and image systems always differ by one X
            // flip and one Y flip between them.
            if (subSysRecipe.LayoutRecipe.MoveObjectTypeY == eMoveObject.Image)
            {
                cd = cd.YFlip();
            }
            else
            {
                imagecd = imagecd.YFlip();
            }


            //Align
            if (subSysRecipe.LayoutRecipe.IsAlignMotor)
            {
                //Align Unit이 붙어있지 않은 경우 Teaching Unit과 같은 것을 사용한다는 옵션
                if (subSysRecipe.LayoutRecipe.AlignMoveObjectTypeX == eMoveObject.Image)
                {
                    //DeviceCheck, Surface Align XY Flip
                    aligncd = subSysRecipe.LayoutRecipe.AlignMotorDirection.XFlip();
                }
                else
                {
                    // Unlike the teaching path, the align path applies only its own flips and
                    // yields no image counterpart.
                    aligncd = subSysRecipe.LayoutRecipe.AlignMotorDirection;
                }
                // e.g. AlignMoveObjectTypeX Image and AlignMoveObjectTypeY non-Image give
                // AlignMotorDirection flipped on X only.
                if (subSysRecipe.LayoutRecipe.AlignMoveObjectTypeY == eMoveObject.Image)
                {
                    aligncd = aligncd.YFlip();
                }
            }
            else
            {
                // Without a separate align motor, alignment uses the same coordinate system object
                // as teaching.
                aligncd = cd;
            }


            // These three assignments are the method's only output; nothing is returned.
            subSysRecipe.TeachingDirectorRecipe.CoordSystem = cd;
            subSysRecipe.CoordConvRecipe.CoordSystem = imagecd;
            subSysRecipe.AlignDirectorRecipe.CoordSystem = aligncd;

        }

        #region NewTeaching

        /// <summary>
        /// Bound to the property keys; its parameter is the key string, or null to refresh the
        /// current view.
        /// </summary>
        public ICommand CMD_SelectProperty { get; }

        /// <summary>
        /// True only when a subsystem is selected and the chosen key is AlignRecipes or FovRecipes,
        /// the two keys AddRecipe handles.
        /// </summary>
        public bool IsFovAlign
        {
            get
            {
                if (SelectedSubsystemPropertyName is string key && 
                    SelectedSubsysItem is VisionCommon.SubSysRecipe)
                {
                    if(key=="AlignRecipes"||key== "FovRecipes")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region Recipe View

        VisionCommon.UnitRecipe selectedUnitItem;
        /// <summary>
        /// The unit whose name is used in the property view header.
        /// </summary>
        public VisionCommon.UnitRecipe SelectedUnitItem
        {
            get => selectedUnitItem;
            set => SetProperty(ref selectedUnitItem, value);
        }

        VisionCommon.SubSysRecipe selectedSubsysItem;
        /// <summary>
        /// Selecting a subsystem refreshes every layout-bound property from its recipe and rebinds
        /// the side view.
        /// </summary>
        public VisionCommon.SubSysRecipe SelectedSubsysItem
        {
            get => selectedSubsysItem;
            set
            {
                SetProperty(ref selectedSubsysItem, value);

                // Raised before the block below so dependent controls enable or disable even when
                // the new value is null.
                NotifyPropertyChanged(nameof(IsEnabledSelectedSubSysItem));
                if (IsEnabledSelectedSubSysItem)
                {
                    NotifyPropertyChanged(nameof(StaticDirection));
                    NotifyPropertyChanged(nameof(MotorDirection));

                    NotifyPropertyChanged(nameof(MoveObjectTypeX));
                    NotifyPropertyChanged(nameof(MoveObjectTypeY));

                    // Loaded from the recipe without running the setters, so selecting changes nothing in it.
                    _useAlignMotor = SelectedSubsysItem.LayoutRecipe.IsAlignMotor;
                    NotifyPropertyChanged(nameof(UseAlignMotor));
                    NotifyPropertyChanged(nameof(MotorDirectionT));

                    // These setters write the same values back into CalRecipe.FovDistance, so the
                    // recipe is unchanged by selecting.
                    FovDistX = SelectedSubsysItem.CalRecipe.FovDistance.X;
                    FovDistY = SelectedSubsysItem.CalRecipe.FovDistance.Y;

                    // Each selection starts on the teaching motor set; this setter also raises
                    // change notice for the four motor properties, after _useAlignMotor has been
                    // loaded.
                    UsingTeachingMotorSetting = eMotorType.Teaching;
                }

                // Passing null keeps the current key and only rebinds the existing view to the new
                // subsystem.
                SelectProperty(null);
            }
        }

        string _SelectedSubsystemPropertyName;
        /// <summary>
        /// The key of the SubSysRecipe property shown in the side view, or "Layout"; set by
        /// SelectProperty.
        /// </summary>
        public string SelectedSubsystemPropertyName
        {
            get => _SelectedSubsystemPropertyName;
            set
            {
                SetProperty(ref _SelectedSubsystemPropertyName, value);

                // IsFovAlign depends on this key, so it must be re-raised on every change.
                NotifyPropertyChanged(nameof(IsFovAlign));
            }
        }

        /// <summary>
        /// Needs a selected subsystem; views bound to it are enabled only through
        /// IsEnabledSelectedSubSysItem.
        /// </summary>
        public eCoordSysType StaticDirection
        {
            get => CoordSystem.ToCoordSysType(SelectedSubsysItem.CalRecipe.CoordSystem);

            // Rebuilds the calibration coordinate system from the chosen type while keeping its
            // current DirectionT.
            set => SelectedSubsysItem.CalRecipe.CoordSystem = CoordSystem.ToCoordSystem(value, SelectedSubsysItem.CalRecipe.CoordSystem.DirectionT, eDirection.Negative);
        }

        /// <summary>
        /// Reads or writes the align motor direction only when a separate align motor is used and
        /// the align set is being edited; otherwise the teaching MotorDirection.
        /// </summary>
        public eCoordSysType MotorDirection
        {
            get
            {
                // UseAlignMotor false always routes to the teaching set, even if
                // UsingTeachingMotorSetting is Align.
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    return CoordSystem.ToCoordSysType(SelectedSubsysItem.LayoutRecipe.AlignMotorDirection);
                }
                else
                {
                    return CoordSystem.ToCoordSysType(SelectedSubsysItem.LayoutRecipe.MotorDirection);
                }
            }
            set
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    SelectedSubsysItem.LayoutRecipe.AlignMotorDirection = CoordSystem.ToCoordSystem(value, SelectedSubsysItem.LayoutRecipe.AlignMotorDirection.DirectionT, eDirection.Negative);
                }
                else
                {
                    SelectedSubsysItem.LayoutRecipe.MotorDirection = CoordSystem.ToCoordSystem(value, SelectedSubsysItem.LayoutRecipe.MotorDirection.DirectionT, eDirection.Negative);
                }
            }
        }

        bool _useAlignMotor;
        /// <summary>
        /// Mirrors LayoutRecipe.IsAlignMotor; turning it off makes the align settings copy the
        /// teaching ones.
        /// </summary>
        public bool UseAlignMotor
        {
            get => _useAlignMotor;
            set
            {
                SetProperty(ref _useAlignMotor, value);

                // Switching off copies the teaching direction and both move types into the align
                // fields, so CalculateCoordSystem sees matching values.
                if (!UseAlignMotor)
                {
                    UsingTeachingMotorSetting = eMotorType.Teaching;
                    // A clone is stored so later edits to MotorDirection do not reach the align
                    // direction through a shared object.
                    SelectedSubsysItem.LayoutRecipe.AlignMotorDirection = (CoordSystem)SelectedSubsysItem.LayoutRecipe.MotorDirection.Clone();
                    SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeX = SelectedSubsysItem.LayoutRecipe.Clone().MoveObjectTypeX;
                    SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeY = SelectedSubsysItem.LayoutRecipe.Clone().MoveObjectTypeY;
                }
                // Written after the copy so the recipe flag and the align fields change together.
                SelectedSubsysItem.LayoutRecipe.IsAlignMotor = _useAlignMotor;
                NotifyPropertyChanged(nameof(MotorDirection));
                NotifyPropertyChanged(nameof(MotorDirectionT));
                NotifyPropertyChanged(nameof(MoveObjectTypeX));
                NotifyPropertyChanged(nameof(MoveObjectTypeY));
            }
        }

        /// <summary>
        /// The rotation component of the motor direction, routed to the align or teaching set by
        /// the same rule as MotorDirection.
        /// </summary>
        public eDirection MotorDirectionT
        {
            get
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    return SelectedSubsysItem.LayoutRecipe.AlignMotorDirection.DirectionT;
                }
                else
                {
                    return SelectedSubsysItem.LayoutRecipe.MotorDirection.DirectionT;
                }
            }
            set
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    SelectedSubsysItem.LayoutRecipe.AlignMotorDirection.DirectionT = value;
                }
                else
                {
                    SelectedSubsysItem.LayoutRecipe.MotorDirection.DirectionT = value;
                    // Without a separate align motor, the align direction follows each teaching
                    // change, keeping the two sets equal.
                    if (!UseAlignMotor)
                    {
                        SelectedSubsysItem.LayoutRecipe.AlignMotorDirection.DirectionT = value;
                    }
                }

                NotifyPropertyChanged(nameof(MotorDirectionT));
            }
        }

        double _FovDistX;
        /// <summary>
        /// Cached for binding; each set also writes through to the selected subsystem's
        /// CalRecipe.FovDistance.X.
        /// </summary>
        public double FovDistX
        {
            get => _FovDistX;
            set
            {
                SetProperty(ref _FovDistX, value);
                SelectedSubsysItem.CalRecipe.FovDistance.X = _FovDistX;
            }
        }

        double _FovDistY;
        /// <summary>
        /// Same write-through as FovDistX, for the Y distance.
        /// </summary>
        public double FovDistY
        {
            get => _FovDistY;
            set
            {
                SetProperty(ref _FovDistY, value);
                SelectedSubsysItem.CalRecipe.FovDistance.Y = _FovDistY;
            }
        }


        eMotorType _usingTeachingMotorSetting;
        /// <summary>
        /// Chooses which motor set, teaching or align, the direction and move-type properties edit.
        /// </summary>
        public eMotorType UsingTeachingMotorSetting
        {
            get => _usingTeachingMotorSetting;
            set
            {
                SetProperty(ref _usingTeachingMotorSetting, value);

                // Every routed property changes meaning with this value, so all four are
                // re-raised.
                NotifyPropertyChanged(nameof(MotorDirection));
                NotifyPropertyChanged(nameof(MotorDirectionT));
                NotifyPropertyChanged(nameof(MoveObjectTypeX));
                NotifyPropertyChanged(nameof(MoveObjectTypeY));
            }
        }

        /// <summary>
        /// What moves along X, read from or written to the align or teaching set by the same rule
        /// as MotorDirection.
        /// </summary>
        public eMoveObject MoveObjectTypeX
        {
            get
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    return SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeX;
                }
                else
                {
                    return SelectedSubsysItem.LayoutRecipe.MoveObjectTypeX;
                }
            }
            set
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeX = value;
                }
                else
                {
                    SelectedSubsysItem.LayoutRecipe.MoveObjectTypeX = value;
                    // Keeps AlignMoveObjectTypeX equal to the teaching value while no separate
                    // align motor is used.
                    if (!UseAlignMotor)
                    {
                        SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeX = value;
                    }
                }
                NotifyPropertyChanged(nameof(MoveObjectTypeX));
            }
        }

        /// <summary>
        /// Y counterpart of MoveObjectTypeX, with the same routing and mirroring.
        /// </summary>
        public eMoveObject MoveObjectTypeY
        {
            get
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    return SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeY;
                }
                else
                {
                    return SelectedSubsysItem.LayoutRecipe.MoveObjectTypeY;
                }
            }
            set
            {
                if (UseAlignMotor && UsingTeachingMotorSetting == eMotorType.Align)
                {
                    SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeY = value;
                }
                else
                {
                    SelectedSubsysItem.LayoutRecipe.MoveObjectTypeY = value;
                    // Keeps AlignMoveObjectTypeY equal to the teaching value while no separate
                    // align motor is used.
                    if (!UseAlignMotor)
                    {
                        SelectedSubsysItem.LayoutRecipe.AlignMoveObjectTypeY = value;
                    }
                }
                NotifyPropertyChanged(nameof(MoveObjectTypeY));
            }
        }

        VisionUI.Layout.StaticCoordSettingViewModel _staticCoordSettingVM;
        /// <summary>
        /// Recreated for the current subsystem each time the layout view is shown or refreshed.
        /// </summary>
        public VisionUI.Layout.StaticCoordSettingViewModel StaticCoordSettingVM
        {
            get => _staticCoordSettingVM;
            set => SetProperty(ref _staticCoordSettingVM, value);
        }
        #endregion Recipe View

        string visionPropertyViewHeader;
        /// <summary>
        /// Shows "unit / subsystem" for the current selection, or empty when no subsystem is
        /// selected.
        /// </summary>
        public string VisionPropertyViewHeader
        {
            get => visionPropertyViewHeader;
            set => SetProperty(ref visionPropertyViewHeader, value);
        }

        object visionPropertyView;
        /// <summary>
        /// The side view: a UCDevPropertyGrid for a recipe property or a UCLayoutView for "Layout".
        /// </summary>
        public object VisionPropertyView
        {
            get => visionPropertyView;
            set => SetProperty(ref visionPropertyView, value);
        }

        /// <summary>
        /// Whether a subsystem is selected; raised by the SelectedSubsysItem setter.
        /// </summary>
        public bool IsEnabledSelectedSubSysItem { get => SelectedSubsysItem != null; }

        /// <summary>
        /// With a string key, builds a new side view; with null, rebinds the current view to the
        /// current subsystem.
        /// </summary>
        private void SelectProperty(object obj)
        {
            // Uses SelectedUnitItem whenever a subsystem is selected, so a unit must be selected
            // first, as ShowInitZeroIndexValue does.
            VisionPropertyViewHeader = SelectedSubsysItem != null ? SelectedUnitItem.UnitName + " / " + SelectedSubsysItem.SubSysName : string.Empty;
            if (obj is string key)
            {
                Log.I($"Selected : {key}", nameof(SelectProperty));

                if (key == "Layout")
                {
                    // The layout view binds to this object, so its controls use the routed motor
                    // properties above as well as this coordinate settings model.
                    StaticCoordSettingVM = new Layout.StaticCoordSettingViewModel(SelectedSubsysItem);
                    VisionPropertyView = new UCLayoutView() { DataContext = this };
                }
                else
                {
                    // The grid edits the live recipe object returned by reflection; the key must
                    // name a SubSysRecipe property.
                    VisionPropertyView = new UCDevPropertyGrid()
                    {
                        DataContext = typeof(SubSysRecipe).GetProperty(key).GetValue(SelectedSubsysItem)
                    };
                }
                // Stored after the view is built so IsFovAlign and AddRecipe see the key of the
                // view on screen.
                SelectedSubsystemPropertyName = key;
            }

            // A null parameter with an earlier key means the subsystem changed, so the existing
            // view is rebound instead of rebuilt.
            if (SelectedSubsystemPropertyName != null && obj == null)
            {
                UpdatePropertyView();
            }

            NotifyPropertyChanged(nameof(IsFovAlign));
        }
        #endregion NewTeaching

        /// <summary>
        /// Rebinds the current side view to SelectedSubsysItem without changing the selected key;
        /// does nothing when no subsystem is selected.
        /// </summary>
        private void UpdatePropertyView()
        {

            if (SelectedSubsysItem != null)
            {
                if (VisionPropertyView is UCDevPropertyGrid pg)
                {
                    // Clearing first makes the grid see a DataContext change even if the same
                    // InspRecipe object comes back.
                    if (SelectedSubsystemPropertyName=="InspRecipe")
                    {
                        pg.DataContext = null;
                    }
                    // Assumes the stored key names a SubSysRecipe property, which holds for every
                    // key except "Layout", and that one takes the other branch.
                    pg.DataContext = typeof(SubSysRecipe).GetProperty(SelectedSubsystemPropertyName).GetValue(SelectedSubsysItem);
                    NotifyPropertyChanged(nameof(VisionPropertyView));
                    NotifyPropertyChanged(nameof(IsFovAlign));
                }
                else if (VisionPropertyView is UCLayoutView layout)
                {
                    // A new coordinate settings model for the new subsystem; the layout view keeps
                    // this object as its DataContext.
                    StaticCoordSettingVM = new Layout.StaticCoordSettingViewModel(SelectedSubsysItem);
                    layout.DataContext = this;
                    NotifyPropertyChanged(nameof(VisionPropertyView));
                    NotifyPropertyChanged(nameof(IsFovAlign));
                }
            }
        }


        /// <summary>
        /// Needs SelectedVisionDef set; a null or empty UnitRecipes makes the comparison false, so
        /// nothing is selected.
        /// </summary>
        public void ShowInitZeroIndexValue() //Open할 때, Unit이랑 SubSysRecipe 0번째 자주 보여줌
        {
            if (SelectedVisionDef.UnitRecipes?.Count() > 0)
            {
                // The unit is selected first because the subsystem setter below builds the header
                // from SelectedUnitItem.
                SelectedUnitItem = SelectedVisionDef.UnitRecipes[0];
                if (SelectedVisionDef.UnitRecipes[0].SubSysRecipes?.Count() > 0)
                {
                    // Setting the subsystem runs its setter, which loads the layout properties and
                    // rebinds the side view.
                    SelectedSubsysItem = SelectedVisionDef.UnitRecipes[0].SubSysRecipes[0];
                }
            }
        }

    }
}
