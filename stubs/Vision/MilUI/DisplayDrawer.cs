// Stand-in for the camera display library's drawer (MilUI.DisplayDrawer): the colour a result
// status is drawn in.
using VisionCommon;
using VisionInspector;

namespace MilUI
{
    public static class DisplayDrawer
    {
        public static eColor GetGraphicColor(AlignStatus alignStatus) => alignStatus switch
        {
            AlignStatus.Ok => eColor.Green,
            AlignStatus.Marginal => eColor.Yellow,
            _ => eColor.Red
        };

        public static eColor GetGraphicColor(InspStatus inspStatus) => inspStatus == InspStatus.GOOD ? eColor.BLUE : eColor.RED;
    }
}
