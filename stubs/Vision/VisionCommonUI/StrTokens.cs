// Stand-in for the program's message texts (VisionCommonUI.Resources): plain English, with the
// {n} holes that their callers fill.
namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public const string RecipeErrorMessage = "The vision recipe has no {0} to show here.";
        public const string MSG_O_SaveCompleted = "Saved.";
        public const string MSG_E_NotSettedFov = "Every FOV must be assigned to a corner.";
        public const string MSG_E_DuplicateFovId = "A FOV is assigned to more than one corner.";
        public const string MSG_E_NumberInvalid = "{0} must be more than {1} and at most {2}.";
    }
}
