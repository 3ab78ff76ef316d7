// Stand-in for the host UI library's VisualTreeHelperEx (TS.UI.Presentations).
using System.Windows;
using System.Windows.Media;

namespace TS.UI.Presentations
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The nearest ancestor of type T, through the visual tree and then the logical tree, or null.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            while (parent != null)
            {
                parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent);
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
