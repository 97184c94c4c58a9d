// Stand-in for the program's common UI (VisionCommonUI): the pattern screens' message texts.
namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public const string Copy = "Copy";
        public const string MSG_Q_DeleteAndCopyPattern = "Pattern {0} already exists on {1} ({2}). Replace it?";
        public const string MSG_O_CopyCompleted = "Copy completed.";
    }
}
