/*
 * Builds a grid of camera views, one per FOV whose recipe has a MainUiRecipes entry for this
 * control's display type, each placed at the row and column decoded from that entry's FovUiPos.
 * The constructor subscribes to recipe-update and device-activation events and then queues the
 * first build on the dispatcher. Each build clears the grid, stores a clone of every FOV recipe in
 * _OldFovRecipes, and adds the views. Recipe updates compare the current recipes against those
 * clones and rebuild only when the layout differs. A device activation replaces only the views of
 * the camera named by the event, and DisconnectMainCamera and RestoreMainCamera take views out of
 * the grid and put them back.
 */
using Aurora.Api;
using MilUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI.Resources;
using VisionCommonUI;

namespace VisionUI.Camera
{
    /// <summary>
    /// MainCameraView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainCameraView : UserControl, IDisposable
    {
        /// <summary>
        /// Recipe-update subscription; SetObservable also uses it as its "already subscribed"
        /// guard, and Dispose releases it.
        /// </summary>
        private IDisposable _EventDisposable;
        /// <summary>
        /// Device-activation subscription, created in the same branch as _EventDisposable, so the
        /// two are always set together.
        /// </summary>
        private IDisposable _DeviceEventDisposable;

        private static Logger _Logger = new Logger("MainCameraView");

        /// <summary>
        /// Fixed at construction; it selects which MainUiRecipes entry of a FOV recipe applies to
        /// this control.
        /// </summary>
        public eDisplayType _displayType;

        /// <summary>
        /// Clones taken at the last build, one for every FOV that had a recipe, including FOVs not
        /// shown here. HasToRefreshView diffs against them, and ResetCameraView takes its camera
        /// ids from them; ClearView empties them.
        /// </summary>
        private Dictionary<FovInfo, FovRecipe> _OldFovRecipes = new Dictionary<FovInfo, FovRecipe>();

        /// <summary>
        /// Set once a queued build has run. CreateView skips the build while it is true,
        /// RefreshView clears it to force a rebuild, and ResetCameraView ignores events while it is
        /// false.
        /// </summary>
        private bool _IsViewInitialized = false;

        public MainCameraView(eDisplayType displayType)
        {
            // Assigned first because the event handlers and the queued build all read the display
            // type.
            _displayType = displayType;

            InitializeComponent();
            SetObservable();
            CreateView();
        }

        public eDisplayType GetDisplayType()
        {
            return _displayType;
        }

        private void SetObservable()
        {
            // Checking only _EventDisposable is enough because both subscriptions are created
            // together; a repeated call subscribes nothing.
            if (_EventDisposable == null)
            {
                // ResetCameraView runs on the publishing thread and marshals its grid changes
                // through the dispatcher itself.
                this._DeviceEventDisposable = VisionEnv.AuroraEnv.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                    .Subscribe(msg => ResetCameraView(msg));

                var observable = VisionEventId.GetRecipeUpdateObservable();
                // The payload is ignored, since the handler re-reads every recipe from
                // VisionRecipeManager.
                this._EventDisposable = observable.Subscribe(_ => RefreshView());
            }
        }

        private void RefreshView()
        {
            // The comparison runs on the event's thread, before anything is queued, so an update
            // that leaves the layout unchanged costs no rebuild.
            if (HasToRefreshView())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Clearing the flag lets CreateView's guard pass; CreateView queues one more
                    // BeginInvoke, so the rebuild runs in a later dispatcher pass.
                    _IsViewInitialized = false;
                    CreateView();
                }));
            }
        }

        /// <summary>
        /// Compares the current recipes with the clones taken at the last build, by index. Position
        /// or display type changes, added or removed entries, and FOVs for this display absent
        /// from the snapshot trigger a rebuild. Any exception is logged and treated as a change.
        /// </summary>
        private bool HasToRefreshView()
        {
            try
            {
                foreach (var fov in VisionRecipeManager.GetFovInfos())
                {
                    // A null recipe makes the next line throw, and the catch turns that into a
                    // rebuild.
                    var newFovRecipe = VisionRecipeManager.GetFovRecipe(fov);
                    var uiRcp = newFovRecipe.MainUiRecipes;
                    // Only FOVs returned now are visited, so a FOV that is in the snapshot but no
                    // longer returned does not, on its own, cause a rebuild.
                    if (_OldFovRecipes.ContainsKey(fov))
                    {
                        var oldRcp = _OldFovRecipes[fov].MainUiRecipes;
                        // For example, 2 entries in the clone and 3 now returns true here, before
                        // any position is compared.
                        if (oldRcp.Count != uiRcp.Count) return true;
                        for (int i = 0; i < oldRcp.Count; i++)
                        {
                            if (i < uiRcp.Count)
                            {
                                if (oldRcp[i].FovUiPos != uiRcp[i].FovUiPos)
                                {
                                    return true;
                                }
                                if (oldRcp[i].MainDisplayType != uiRcp[i].MainDisplayType)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (IsInDisplay(newFovRecipe))
                    {
                        // A FOV missing from the snapshot matters only if it is shown on this
                        // display.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
                return true;
            }

            return false;
        }

        private void ResetCameraView(EventMessage msg)
        {
            // This covers events that arrive before the first build and events that arrive while a
            // rebuild is queued after RefreshView.
            if (!_IsViewInitialized) return; // main camera view에 들어가 있지 않은 경우

            // Camera ids come from the snapshot, so only cameras that had a FOV recipe at the last
            // build can be reset.
            var camIdList = VisionRecipeManager.GetCamIds(_OldFovRecipes.Values.ToList());
            foreach (var camId in camIdList)
            {
                // The event's From is compared with the string form of each camera id.
                if (msg.From.Equals(camId.ToString()))
                {
                    foreach (var fovInfo in VisionRecipeManager.GetFovInfos(camId))
                    {
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        if (fovRecipe == null) continue;
                        if (IsInDisplay(fovRecipe))
                        {
                            // IsInDisplay guarantees that at least one entry matches, so these
                            // defaults are always overwritten; if several entries match, the last
                            // one wins.
                            var ltFovUiPosRow = 0;
                            var ltFovUiPosCol = 0;
                            foreach (var mainUiRecipe in fovRecipe.MainUiRecipes)
                            {
                                if (mainUiRecipe.MainDisplayType == _displayType)
                                {
                                    (ltFovUiPosRow, ltFovUiPosCol) = FovRecipe.GetFovUiPosRowCol(mainUiRecipe.FovUiPos);
                                }
                            }

                            // Invoke blocks the event thread until the old view has been swapped
                            // for a new one on the UI thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The view to replace is found by FovInfo equality; it is disposed
                                // after removal and a fresh view takes the same cell.
                                var target = gridMainCameraView.Children
                                .OfType<CameraView>()
                                .Where(child => child.GetFovInfo().Equals(fovInfo)).FirstOrDefault();

                                gridMainCameraView.Children.Remove(target);
                                target?.Dispose();

                                var camView = IpViewManager.CreateCameraView(fovInfo, _displayType);
                                Grid.SetRow(camView, ltFovUiPosRow);
                                Grid.SetColumn(camView, ltFovUiPosCol);
                                gridMainCameraView.Children.Add(camView);
                            });
                        }
                    }
                }
            }

            // Runs after every camera id is checked, even when none matched the event.
            CameraViewManager.Instance.InitVisibilities();
        }

        public CameraView? GetCurrentCameraView()
        {
            // Takes the first visible UserControl child; if that child is not a CameraView, the as
            // cast yields null rather than searching further.
            var visibleCameraView = gridMainCameraView.Children
                .OfType<UserControl>()
                .Where(child => child.Visibility == Visibility.Visible)
                .FirstOrDefault() as CameraView;

            return visibleCameraView;
        }

        public void CreateView()
        {
            // The flag is read inside the queued action, so several calls made before it runs
            // still produce one build.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_IsViewInitialized)
                {
                    CreateViewInternal();
                    _IsViewInitialized = true;
                }
            }));
        }

        /// <summary>
        /// Every entry is scanned; an empty MainUiRecipes gives false.
        /// </summary>
        private bool IsInDisplay(FovRecipe fovRecipe)
        {
            bool isInDisplay = false;
            foreach (var mainUiRecipe in fovRecipe.MainUiRecipes)
            {
                if (mainUiRecipe.MainDisplayType == this._displayType)
                {
                    isInDisplay = true;
                }
            }
            return isInDisplay;
        }

        private void CreateViewInternal()
        {
            try
            {
                // ClearView also empties the snapshot, which the loop below fills again.
                ClearView();

                // Row and column definitions come from the recipes alone, before any view is
                // added.
                AddRowColumnDefinitions();

                var fovInfoList = VisionRecipeManager.GetFovInfos();
                if (fovInfoList.Count > 0)
                {
                    foreach (var fovInfo in fovInfoList)
                    {
                        var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        if (fovRecipe != null)
                        {
                            // The clone is stored even when the FOV is not displayed, so
                            // HasToRefreshView can tell when that FOV later moves onto this
                            // display.
                            _OldFovRecipes[fovInfo] = fovRecipe.Clone();
                            if (IsInDisplay(fovRecipe))
                            {
                                var camView = IpViewManager.CreateCameraView(fovInfo, _displayType);
                                if (fovRecipe != null && camView != null)
                                {
                                    var row = 0;
                                    var col = 0;
                                    // As in ResetCameraView, the last entry matching this display
                                    // type sets the cell.
                                    foreach (var mainUiRecipe in fovRecipe.MainUiRecipes)
                                    {
                                        if (mainUiRecipe.MainDisplayType == _displayType)
                                        {
                                            (row, col) = FovRecipe.GetFovUiPosRowCol(mainUiRecipe.FovUiPos);
                                        }
                                    }
                                    Grid.SetRow(camView, row);
                                    Grid.SetColumn(camView, col);

                                    gridMainCameraView.Children.Add(camView);
                                }
                            }
                        }
                    }

                    // Reached only when at least one FOV exists, after all views are added.
                    CameraViewManager.Instance.InitVisibilities();
                }
                else
                {
                    // With no FOVs at all, the grid shows an error text instead of cameras.
                    PrintRecipeError();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the grid partly built, and CreateView still marks the view
                // as initialized afterwards.
                _Logger.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Disposes the camera views; other children, such as the recipe error text, are only removed.
        /// </summary>
        private void ClearView()
        {
            // Camera views are disposed through IpViewManager first, because Children.Clear below
            // only detaches them.
            foreach (var child in gridMainCameraView.Children.OfType<CameraView>())
            {
                IpViewManager.DisposeCameraView(child);
            }

            gridMainCameraView.Children.Clear();
            gridMainCameraView.RowDefinitions.Clear();
            gridMainCameraView.ColumnDefinitions.Clear();

            _OldFovRecipes.Clear();
        }

        /// <summary>
        /// One definition per index up to the highest one, so for rows {0, 2} a view placed at row 2
        /// gets its own row and row 1 stays empty.
        /// </summary>
        private void AddRowColumnDefinitions()
        {
            var rows = GetUiPosRows();
            // The lists are sorted, so LastOrDefault gives the highest index; an empty list gives
            // 0, which still adds one row.
            for (var row = 0; row <= rows.LastOrDefault(); row++)
            {
                gridMainCameraView.RowDefinitions.Add(new RowDefinition());
            }

            var cols = GetUiPosCols();
            for (var col = 0; col <= cols.LastOrDefault(); col++)
            {
                gridMainCameraView.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        private List<int> GetUiPosRows()
        {
            var rows = new SortedSet<int>();
            foreach (var fovInfo in VisionRecipeManager.GetFovInfos())
            {
                var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                if (fovRecipe != null)
                {
                    // These defaults stay when no entry matches this display type, so FOVs not
                    // shown here still add row 0; GetUiPosCols does the same for column 0.
                    var row = 0;
                    var col = 0;
                    foreach (var mainUiRecipe in fovRecipe.MainUiRecipes)
                    {
                        if (mainUiRecipe.MainDisplayType == this._displayType)
                        {
                            (row, col) = FovRecipe.GetFovUiPosRowCol(mainUiRecipe.FovUiPos);
                        }
                    }
                    // A row of -1 from GetFovUiPosRowCol is left out of the set.
                    if (row == -1) continue;
                    rows.Add(row);
                }
            }

            // SortedSet enumerates in ascending order, which AddRowColumnDefinitions relies on.
            return [.. rows];
        }

        /// <summary>
        /// Mirror of GetUiPosRows that keeps the column component and skips a column of -1.
        /// </summary>
        private List<int> GetUiPosCols()
        {
            var cols = new SortedSet<int>();
            foreach (var fovInfo in VisionRecipeManager.GetFovInfos())
            {
                var fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                if (fovRecipe != null)
                {
                    var row = 0;
                    var col = 0;
                    foreach (var mainUiRecipe in fovRecipe.MainUiRecipes)
                    {
                        if (mainUiRecipe.MainDisplayType == this._displayType)
                        {
                            (row, col) = FovRecipe.GetFovUiPosRowCol(mainUiRecipe.FovUiPos);
                        }
                    }
                    if (col == -1) continue;
                    cols.Add(col);
                }
            }

            return [.. cols];
        }

        /// <summary>
        /// Finds the grid cell of the view with the same Name, takes every ICameraView in that cell
        /// out of the grid, and returns them with Row and Col recorded on each.
        /// </summary>
        public List<UserControl> DisconnectMainCamera(UserControl camView)
        {
            var camViewList = new List<UserControl>();

            // If no child has a matching Name these stay 0, and the views in cell (0,0) are taken.
            int row = 0;
            int col = 0;
            for (var i = 0; i < gridMainCameraView.Children.Count; i++)
            {
                var child = gridMainCameraView.Children[i];
                if (child is ICameraView cam)
                {
                    var ctrl = cam as UserControl;
                    if (ctrl.Name == camView.Name)
                    {
                        row = Grid.GetRow(ctrl);
                        col = Grid.GetColumn(ctrl);
                        break;
                    }
                }
            }

            // Matches are collected first and removed in the loop after this one, so the
            // collection is not changed while it is enumerated.
            var children = gridMainCameraView.Children;
            foreach (var child in children)
            {
                if (child is ICameraView cam)
                {
                    var ctrl = cam as UserControl;

                    int childRow = Grid.GetRow(ctrl);
                    int childCol = Grid.GetColumn(ctrl);
                    if (row == childRow && col == childCol)
                    {
                        cam.Row = row;
                        cam.Col = col;
                        camViewList.Add(ctrl);
                    }
                }
            }
            foreach (UserControl ctrl in camViewList)
            {
                gridMainCameraView.Children.Remove(ctrl);
            }

            return camViewList;
        }

        /// <summary>
        /// Views keep their Grid.Row and Grid.Column attached values after removal, so re-adding
        /// them puts them back in their original cells.
        /// </summary>
        internal void RestoreMainCamera(List<UserControl> camViewList)
        {
            try
            {
                foreach (UserControl ctrlCamView in camViewList)
                {
                    // An element that is not an ICameraView throws here; the catch logs it, and
                    // the views added before it stay in the grid.
                    ICameraView camView = (ICameraView)ctrlCamView;
                    camView.MenuShowCamWindow.Visibility = Visibility.Visible;
                    gridMainCameraView.Children.Add(camView as UserControl);
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        private void PrintRecipeError()
        {
            // The recipe error text is formatted with the FovRecipe type name.
            var message = string.Format(StrTokens.RecipeErrorMessage, typeof(FovRecipe).Name);
            gridMainCameraView.Children.Add(new UCRecipeErrorTextBlock(message)
            {
                Margin = new Thickness(15),
            });
            // ClearView does not reset these alignments, so the grid stays centred after a later
            // successful build.
            gridMainCameraView.VerticalAlignment = VerticalAlignment.Center;
            gridMainCameraView.HorizontalAlignment = HorizontalAlignment.Center;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newVisibility = (bool)e.NewValue;

            if(newVisibility == true)
            {
            }
        }

        public void Dispose()
        {
            // Only the event subscriptions are released; the camera views in the grid are disposed
            // only by ClearView and ResetCameraView.
            _EventDisposable?.Dispose();
            _DeviceEventDisposable?.Dispose();
        }
    }
}
