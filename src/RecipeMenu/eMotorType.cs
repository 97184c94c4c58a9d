/*
 * Distinguishes two motor kinds: Teaching is 0 and Align is 1.
 */
namespace VisionUI.RecipeMenu
{
    public enum eMotorType
    {
        Teaching,
        Align
    }
}
