/*
 * A user control with one eCoordSysType dependency property, CoordSysType, that starts at cst0 and
 * binds two-way by default, so a parent binding needs no mode; its selection handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using VisionCommon;

namespace VisionUI.Layout
{
    /// <summary>
    /// CoordSysComboBoxView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CoordSysComboBoxView : UserControl
    {
        private static System.Type _classType = typeof(CoordSysComboBoxView);

        #region Dependency Properties
        /// <summary>
        /// The owner type is _classType, which holds typeof(CoordSysComboBoxView).
        /// </summary>
        public static readonly DependencyProperty CoordSysTypeProperty =
            DependencyProperty.Register("CoordSysType", typeof(eCoordSysType), _classType,
                                        new FrameworkPropertyMetadata(eCoordSysType.cst0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion
        #region Properties
        public eCoordSysType CoordSysType
        {
            get { return (eCoordSysType)GetValue(CoordSysTypeProperty); }
            set { SetValue(CoordSysTypeProperty, value); }
        }
        #endregion

        public CoordSysComboBoxView()
        {
            InitializeComponent();
        }

        #region Etc_Events
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion
    }
}
