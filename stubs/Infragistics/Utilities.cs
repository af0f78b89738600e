// Stand-in for Infragistics (Infragistics.Windows, the third-party WPF controls): the two visual tree
// look-ups of Infragistics.Windows.Utilities that the matrix widgets use.
using System;
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>The nearest ancestor of the given type (or of a subclass, if allowed).</summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowSubclasses)
        {
            DependencyObject current = descendant == null ? null : Parent(descendant);
            while (current != null)
            {
                Type currentType = current.GetType();
                if (currentType == type || (allowSubclasses && type.IsAssignableFrom(currentType)))
                    return current;
                current = Parent(current);
            }
            return null;
        }

        /// <summary>The first descendant element with the given name (depth first).</summary>
        public static FrameworkElement GetDescendantFromName(DependencyObject parent, string name)
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement element = child as FrameworkElement;
                if (element != null && element.Name == name)
                    return element;
                FrameworkElement found = GetDescendantFromName(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
