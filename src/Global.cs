using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Odf2Xaml
{
    /// <summary>
    /// State shared by every widget: the builder whose XAML is being parsed, the widget resources,
    /// the help-panel manager the host hands in, and the widgets registered by their island id.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The FormBuilder whose field is being loaded by XamlReader (set around each load, null otherwise).
        /// </summary>
        public static FormBuilder formbuilder;

        /// <summary>
        /// Styles and templates the widgets look up by key (Resources/OdfResources.xaml), loaded once.
        /// </summary>
        public static ResourceDictionary resourcedictionary =
            (ResourceDictionary)Application.LoadComponent(new Uri("/Odf2Xaml;component/Resources/OdfResources.xaml", UriKind.Relative));

        /// <summary>
        /// Help context of the host; null when the host has no help panel.
        /// </summary>
        public static HelpPanelManager helpManager;

        /// <summary>
        /// Keyed by island id; there is at most one widget per id.
        /// </summary>
        private static readonly Dictionary<int, OdfWidget> _widgets = new Dictionary<int, OdfWidget>();

        /// <summary>
        /// Registers a widget under the island id the parser assigned to it.
        /// </summary>
        public static void AddWidget(OdfWidget widget, int id)
        {
            // The indexer is used rather than Add, so registering an id again replaces the earlier
            // widget instead of throwing.
            _widgets[id] = widget;
        }

        /// <summary>
        /// Returns the first element of the given type in the visual tree below root (root included), or null.
        /// </summary>
        public static object GetVisualElementByType(DependencyObject root, Type type)
        {
            // The search is depth-first and checks root before its children, so the first match in
            // pre-order wins. Derived types also match.
            if (type.IsInstanceOfType(root))
                return root;
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                object found = GetVisualElementByType(VisualTreeHelper.GetChild(root, i), type);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
