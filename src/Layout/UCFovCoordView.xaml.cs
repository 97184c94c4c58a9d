using System.Windows.Controls;
using VisionCommon;

namespace VisionUI.Layout
{
    /// <summary>
    /// UCFovCoordView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCFovCoordView : UserControl
    {
        /// <summary>
        /// This view only hosts InitializeComponent; its behaviour sits in the bound view model.
        /// </summary>
        public UCFovCoordView()
        {
            InitializeComponent();
        }
    }
}
