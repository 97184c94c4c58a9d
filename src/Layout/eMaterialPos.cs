/*
 * Enumerates four material positions, numbered 0 to 3 in declared order.
 */
namespace VisionUI.Layout
{
    public enum eMaterialPos
    {
        LT,
        RT,
        RB,
        LB
    }
}
