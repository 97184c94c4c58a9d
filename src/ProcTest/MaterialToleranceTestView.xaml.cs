/*
 * Code-behind for the material-tolerance test view of one subsystem. The mouse wheel zooms a scale
 * transform around a fixed centre. Ellipses get a yellow outline while the pointer is over them.
 * The subsystem recipe is fetched again each time the view becomes visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VisionCommon;

namespace VisionUI.ProcTest
{
    public partial class MaterialToleranceTestView : UserControl
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        private Aurora.Api.Logger _Logger = new Aurora.Api.Logger(typeof(MaterialToleranceTestView).Name);

        public MaterialToleranceTestView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            InitializeComponent();
        }

        /// <summary>
        /// Zoom level shared by ScaleX and ScaleY; it starts at 1.0 and never drops below
        /// ZoomIncrement.
        /// </summary>
        private double _scaleFactor = 1.0; // 현재 스케일
        private const double ZoomIncrement = 0.1; // 줌 증감량

        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // 확대/축소 중심 설정
            scaleTransform.CenterX = 450;
            // The zoom centre is a fixed point, not the mouse position.
            scaleTransform.CenterY = 350;

            // 마우스 휠 방향에 따라 확대/축소
            if (e.Delta > 0)
            {
                // Zooming in has no upper limit; each notch up adds 0.1, for example 1.0 to 1.1.
                _scaleFactor += ZoomIncrement;
            }
            else
            {
                // Clamped at 0.1: from 0.2, one notch down gives 0.1, and another notch down stays
                // at 0.1 instead of reaching 0.
                _scaleFactor = Math.Max(ZoomIncrement, _scaleFactor - ZoomIncrement);
            }

            // 스케일 변경
            scaleTransform.ScaleX = _scaleFactor;
            // Both axes use the same factor, so the content keeps its aspect ratio.
            scaleTransform.ScaleY = _scaleFactor;

            // 이벤트 처리 중단
            e.Handled = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                UpdateVisionRecipes();
            }
        }

        private void UpdateVisionRecipes()
        {
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
        }

        private void Ellipse_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Shapes.Ellipse ellipse)
            {
                ellipse.StrokeThickness = 2;
                // A new brush is created on every enter. The leave handler resets only the
                // thickness, so this brush stays assigned but is not visible.
                ellipse.Stroke = new SolidColorBrush(Colors.Yellow); // 하이라이트 컬러
            }
        }

        private void Ellipse_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Shapes.Ellipse ellipse)
            {
                ellipse.StrokeThickness = 0; // 하이라이트 해제
            }
        }
    }
}
