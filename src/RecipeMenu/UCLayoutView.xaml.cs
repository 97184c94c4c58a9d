using System.Windows.Controls;

namespace VisionUI.RecipeMenu
{
    /// <summary>
    /// UCLayoutView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLayoutView : UserControl
    {
        public UCLayoutView()
        {
            InitializeComponent();
        }
    }
}
