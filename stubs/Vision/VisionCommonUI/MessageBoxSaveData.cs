// Stand-in for the program's save-data dialog (VisionCommonUI.MessageBoxUtil): the values before and
// after, side by side, in a Yes/No message box.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace VisionCommonUI
{
    public static partial class MessageBoxUtil
    {
        /// <summary>Lists each key with its value before and after (keys of either), then asks.</summary>
        public static MessageBoxResult ShowMessageBoxSaveData(Dictionary<string, object> dataBefore, Dictionary<string, object> dataAfter, string message)
        {
            var text = new StringBuilder(message).AppendLine().AppendLine();
            foreach (var key in dataBefore.Keys.Union(dataAfter.Keys))
            {
                dataBefore.TryGetValue(key, out object before);
                dataAfter.TryGetValue(key, out object after);
                text.AppendLine($"{key}: {before} -> {after}");
            }
            return MessageBox.Show(text.ToString(), "Vision", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
