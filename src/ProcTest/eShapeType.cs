/*
 * Names four shape kinds, numbered 0 to 3 in declared order.
 */
namespace VisionUI.ProcTest
{
    public enum eShapeType
    {
        Rectangle,
        Circle,
        TextBox,
        Path
    }
}
