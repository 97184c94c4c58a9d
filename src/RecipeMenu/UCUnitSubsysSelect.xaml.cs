using System.Windows.Controls;

namespace VisionUI.RecipeMenu
{
    /// <summary>
    /// UCUnitSubsysSelect.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCUnitSubsysSelect : UserControl
    {
        /// <summary>
        /// Unit grid in the left column, subsystem grid in the right.
        /// </summary>
        public UCUnitSubsysSelect()
        {
            InitializeComponent();
        }
    }
}
