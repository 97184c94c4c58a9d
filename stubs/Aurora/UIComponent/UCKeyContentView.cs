// Stand-in for the host program's UI kit (AuroraUIComponent): UCKeyContentView, a foldable section
// with a header; WpfUtil, which walks the logical tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AuroraUIComponent.UserControls
{
    /// <summary>A section whose content folds away under its header.</summary>
    public class UCKeyContentView : Expander
    {
        public UCKeyContentView()
        {
            IsExpanded = true;
        }

        public bool IsFolding => !IsExpanded;

        public void ChangeFold(bool isFolding) => IsExpanded = !isFolding;

        /// <summary>The handler runs whenever the section folds or unfolds.</summary>
        public void SetFoldingChangedEventHandler(RoutedEventHandler handler)
        {
            Expanded += handler;
            Collapsed += handler;
        }
    }
}

namespace AuroraUIComponent.Util
{
    public static class WpfUtil
    {
        /// <summary>Every logical descendant of parent that is a T, depth first.</summary>
        public static List<T> GetLogicalChildCollection<T>(DependencyObject parent) where T : DependencyObject
        {
            var result = new List<T>();
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject depChild)
                {
                    if (depChild is T found)
                    {
                        result.Add(found);
                    }
                    result.AddRange(GetLogicalChildCollection<T>(depChild));
                }
            }
            return result;
        }
    }
}
