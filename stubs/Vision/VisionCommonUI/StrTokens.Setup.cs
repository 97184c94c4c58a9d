// Stand-in for the program's message texts (VisionCommonUI.Resources) of the autofocus, center
// tuning and vision repeat screens.
namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public const string MSG_E_AutoFocusRecipeIsNull = "This FOV has no autofocus recipe.";
        public const string MSG_W_NumberUnderMinFormat = "{0} must be at least {1}.";
        public const string MSG_W_NumberOverMaxFormat = "{0} must be at most {1}.";
        public const string MSG_Q_ConfirmRunVisionRepeat = "Run the vision repeat test now?";
    }
}
