/*
 * Builds two levels of tabs of attach-inspection pages. There is one tab per unit, and inside it
 * one tab per HW sub-system whose recipe has an attach inspection recipe; each page gets its own
 * view model. When a recipe update arrives, the view is cleared if hidden and marked as not
 * initialized. The next time it becomes visible, it is rebuilt from the recipe manager. Missing
 * data is shown as an "Undefined" tab with an error text instead of an empty tab control.
 */
using Aurora.Api;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;

namespace VisionUI.Inspector
{
    /// <summary>
    /// SubMenuAttachInspView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuAttachInspView : UserControl
    {
        private static readonly Logger _Logger = new Logger(typeof(SubMenuAttachInspView).Name);
        /// <summary>
        /// Holds the recipe-update subscription; a non-null value stops SetObservable from
        /// subscribing a second time.
        /// </summary>
        private IDisposable _EventDisposable = null;
        //이벤트 처리를 최초 1회만 진행하도록 플래그 처리
        private bool _IsViewInitialized = false;

        #region 최초 입장시만 한번

        public SubMenuAttachInspView()
        {
            InitializeComponent();
            // The view is built here and the flag is set, so the first time the control becomes
            // visible it is not built a second time.
            InitializeView();
            SetObservable();
        }
        private void SetObservable()
        {
            if (_EventDisposable == null)
            {
                var observable = VisionEventId.GetRecipeUpdateObservable();
                _EventDisposable = observable.Subscribe((_) => ClearView());
            }
        }


        private void ClearView()
        {
            // The recipe update can arrive off the UI thread, so the visibility check and the clear
            // are marshalled to the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // A visible view keeps its old tabs and only loses the flag. It is rebuilt the
                // next time it goes from hidden to visible, which then clears those tabs first.
                if (!this.IsVisible)
                    unitTabControl.Items.Clear();
                _IsViewInitialized = false;
            });
        }

        #endregion 최초 입장시만 한번

        #region 페이지 초기화

        private void InitializeView()
        {
            var unitInfos = VisionRecipeManager.GetUnitInfos();
            foreach (var item in unitInfos)
            {
                var unitTabItem = new TabItem()
                {
                    Header = item.UnitName,
                    Content = GetSubSystemTabControl(item.UnitId)
                };
                unitTabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                unitTabControl.Items.Add(unitTabItem);
            }
            // With units present, the first unit's tab is shown.
            unitTabControl.SelectedIndex = 0;
            _IsViewInitialized = true;

            //페이지 로딩 에러시 메시지 출력
            if (unitTabControl.Items.Count == 0 || unitTabControl.Items.Count < unitInfos.Count)
            {
                PrintRecipeError(typeof(UnitRecipe).Name, unitTabControl);
            }
        }

        /// <summary>
        /// Returns null when building fails, after logging; the unit tab is then added with no
        /// content.
        /// </summary>
        private TabControl? GetSubSystemTabControl(eUnitId unitId)
        {
            try
            {
                var subsystemTabControl = new TabControl();
                subsystemTabControl.Style = this.FindResource("styleSubMenuRootTabControl") as Style;
                subsystemTabControl.Margin = new Thickness(10, 0, 0, 0);

                //Unit에 소속된 Sub-System (Information) 정보 및 Recipe를 읽기
                var subsysInfos = VisionRecipeManager.GetSubSysInfos(unitId);

                foreach (var info in subsysInfos)
                {
                    // Only HW sub-systems get a tab; other types are left out without any error.
                    if (VisionRecipeManager.GetSubSysType(info) != eSubSysType.HW)
                        continue;

                    var subsysRecipe = VisionRecipeManager.GetSubSysRecipe(info);
                    // A missing recipe or one without an inspection recipe is skipped too; if no
                    // tab is left, the error tab below says so.
                    if (subsysRecipe?.InspRecipe?.AttachInspRecipe == null)
                        continue;

                    var subsysTabItem = new TabItem()
                    {
                        Header = info.SubSysName,
                        Content = CreateAttachInspView(info)
                    };

                    subsysTabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
                    subsystemTabControl.Items.Add(subsysTabItem);
                }
                //페이지 로딩 에러시 메시지 출력
                if (subsystemTabControl.Items.Count == 0)
                {
                    // Reached when every sub-system was skipped, for example a unit with only
                    // non-HW sub-systems.
                    PrintRecipeError(typeof(SubSysRecipe).Name, subsystemTabControl);
                }
                return subsystemTabControl;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 각 SubSystem 별 검사 뷰
        /// </summary>
        private AttachInspView CreateAttachInspView(SubSysInfo subSysInfo)
        {
            // Each page gets its own new view model, built from the same SubSysInfo as the view.
            var subView = new AttachInspView(subSysInfo);
            var subViewModel = new AttachInspViewModel(subSysInfo);
            subView.DataContext = subViewModel;
            return subView;
        }

        /// <summary>
        /// 레시피 로딩에 실패한 경우, 에러 텍스트를 출력 합니다.
        /// </summary>
        private void PrintRecipeError(string recipeName, TabControl tabControl)
        {
            // The recipe type name fills the message format, for example "UnitRecipe" or
            // "SubSysRecipe" from typeof(...).Name.
            var errorMessage = string.Format(StrTokens.RecipeErrorMessage, recipeName);
            TabItem undefinedTabItem = new TabItem()
            {
                Header = "Undefined",
                Content = new UCRecipeErrorTextBlock(errorMessage)
                {
                    Margin = new Thickness(15)
                }
            };
            // FindResource throws when the key is not found, and the as cast gives null when the
            // resource is not a Style.
            undefinedTabItem.Style = this.FindResource("styleSubMenuRootTabItem") as Style;
            undefinedTabItem.VerticalContentAlignment = VerticalAlignment.Center;
            undefinedTabItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            tabControl.Items.Add(undefinedTabItem);
        }

        #endregion 페이지 초기화

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = (bool)e.NewValue;
            if (visible)
            {
                if (!_IsViewInitialized)
                {
                    // The items are cleared first, because ClearView leaves a visible view's tabs
                    // in place; without this the rebuild would add duplicate unit tabs.
                    unitTabControl.Items.Clear();
                    InitializeView();
                }
            }
        }
    }
}
