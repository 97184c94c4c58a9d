using Aurora.Api;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;

namespace VisionUI.Pattern
{
    /// <summary>
    /// SubMenuBcrLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubMenuBcrLogView : UserControl
    {
        private static readonly Logger _Logger = new Logger(nameof(SubMenuBcrLogView));

        IDisposable _EventDisposable;

        private bool _IsViewInitialized = false;

        public SubMenuBcrLogView()
        {
            this.InitializeComponent();
            this.InitializeView();
            this.SetObservable();
        }

        private void SetObservable()
        {
            // The guard keeps this to one recipe-update subscription per instance.
            if (this._EventDisposable == null)
            {
                IObservable<EventMessage> observable = VisionEventId.GetRecipeUpdateObservable();
                this._EventDisposable = observable.Subscribe(_ => this.ClearView());
            }
        }

        /// <summary>
        /// A recipe update resets the flag. The view is then rebuilt on its next show.
        /// </summary>
        private void ClearView()
        {
            // The flag is written on the UI thread, where IsVisibleChanged reads it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _IsViewInitialized = false;
            }));
        }

        /// <summary>
        /// Builds a BcrLogView with its BcrLogViewModel for each subsystem that has a FOV, side by
        /// side in gridBcrLogView_Flex.
        /// </summary>
        private void InitializeView()
        {
            gridBcrLogView_Flex.Children.Clear();
            gridBcrLogView_Flex.ColumnDefinitions.Clear();
            foreach (UnitInfo unitInfo in VisionRecipeManager.GetUnitInfos())
            {
                foreach (SubSysInfo subSysInfo in VisionRecipeManager.GetSubSysInfos(unitInfo))
                {
                    if (VisionRecipeManager.GetFovCnt(subSysInfo) == 0) continue;
                    BcrLogView view = new BcrLogView(subSysInfo) { DataContext = new BcrLogViewModel(subSysInfo) };
                    Grid.SetColumn(view, gridBcrLogView_Flex.ColumnDefinitions.Count);
                    gridBcrLogView_Flex.ColumnDefinitions.Add(new ColumnDefinition());
                    gridBcrLogView_Flex.Children.Add(view);
                }
            }
            _IsViewInitialized = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // Rebuilds only when a recipe update has cleared the flag since the last build.
                if (!_IsViewInitialized)
                {
                    this.InitializeView();
                }
            }
        }
    }
}
