/*
 * A user control with two dependency properties, a name string that defaults to empty and an
 * eCoordSysType that defaults to cst0. Both bind two-way by default, so edits flow back to a
 * parent's bound source without setting the mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using VisionCommon;

namespace VisionUI.Layout
{
    /// <summary>
    /// CoordSysSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CoordSysSettingView : UserControl
    {
        private static System.Type _classType = typeof(CoordSysSettingView);

        #region Dependency Properties
        /// <summary>
        /// The name passed to Register must match the CLR wrapper name below, because bindings
        /// resolve the dependency property by that string.
        /// </summary>
        public static readonly DependencyProperty CoordSysNameProperty =
            DependencyProperty.Register("CoordSysName", typeof(string), _classType,
                                        new FrameworkPropertyMetadata(System.String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public static readonly DependencyProperty CoordSysTypeProperty =
            DependencyProperty.Register("CoordSysType", typeof(eCoordSysType), _classType,
                                        new FrameworkPropertyMetadata(eCoordSysType.cst0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion
        #region Properties
        public string CoordSysName
        {
            get => (string)GetValue(CoordSysNameProperty);
            set => SetValue(CoordSysNameProperty, value);
        }
        /// <summary>
        /// This has the same registered name as in CoordSysComboBoxView, but a different owner
        /// type, so the two do not clash.
        /// </summary>
        public eCoordSysType CoordSysType
        {
            get => (eCoordSysType)GetValue(CoordSysTypeProperty);
            set => SetValue(CoordSysTypeProperty, value);
        }
        #endregion

        public CoordSysSettingView()
        {
            InitializeComponent();
        }
    }
}
