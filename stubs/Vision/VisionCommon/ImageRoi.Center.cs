// Stand-in for the program's image ROI (VisionCommon), the part the autofocus screen uses: the
// ROI's centre, which moves the ROI and keeps its size.
using System.Xml.Serialization;

namespace VisionCommon
{
    public partial class ImageRoi
    {
        [XmlIgnore]
        public double CenterX
        {
            get => X + Width / 2;
            set => X = value - Width / 2;
        }

        [XmlIgnore]
        public double CenterY
        {
            get => Y + Height / 2;
            set => Y = value - Height / 2;
        }
    }
}
