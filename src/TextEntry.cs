/*
 * Specialises the text box widget for free text entry. When the widget loads it can remove the
 * border and background, and when the inner box loads it sets up multi-line wrapping and
 * scrolling. For the entry with ID ContactNameTextEntry, it walks up the visual tree to the host
 * window and greys out the Close item of that window's system menu through Win32 calls.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Odf2Xaml
{
    /// <summary>
    /// Widget that allows entry of text.
    /// </summary>
    public class TextEntry : TextBox
    {
        /// <summary>
        /// SC_CLOSE is the system-menu Close command, and MF_GRAYED disables and greys an item.
        /// MF_BYCOMMAND is 0, so passing MF_GRAYED alone already selects the item by command ID.
        /// </summary>
        internal const int SC_CLOSE = 0xF060;
        internal const int MF_BYCOMMAND = 0x00000000;
        internal const int MF_GRAYED = 0x00000001;

        /// <summary>
        /// Passing bRevert false returns the window's current system menu instead of resetting it.
        /// </summary>
        [DllImport("User32")]
        extern static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern int EnableMenuItem(IntPtr menu, int ideEnableItem, int enable);

        public TextEntry()
        {
            Loaded += new RoutedEventHandler(TextEntry_Loaded);
            ((System.Windows.Controls.TextBox)_control).Loaded += new RoutedEventHandler(_control_Loaded);
        }

        private void TextEntry_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox source = _control as System.Windows.Controls.TextBox;

            // Acts only on the exact lowercase string true. This runs in addition to the base
            // Loaded handler, which clears the border brush for any non-null NoBorder.
            if (NoBorder == "true")
            {
                source.BorderThickness = new Thickness(0);
                source.Background = Brushes.Transparent;
            }
        }
        private void Textbox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
        }
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
        }

        private void Textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
        }

        private void Textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
        }
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
        }

        /// <summary>
        /// The window lookup needs the inner box to be in the visual tree; when no window is found,
        /// the Close item is left as it is.
        /// </summary>
        private void _control_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox source = sender as System.Windows.Controls.TextBox;
            if (ID == "ContactNameTextEntry")
            {
                Window window = FindWindow(source);
                if (window != null)
                {
                    IntPtr handleWindow = new WindowInteropHelper(window).Handle;
                    IntPtr sysMenu = GetSystemMenu(handleWindow, false);
                    EnableMenuItem(sysMenu, SC_CLOSE, MF_GRAYED);
                }
            }

            //Multi-line box, setup scollbars.
            if (MultiLine == "true")
            {
                source.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                source.TextWrapping = System.Windows.TextWrapping.Wrap;
                source.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                // NoWordWrap overrides the wrapping set just above and adds a horizontal
                // scrollbar.
                if (NoWordWrap == "true")
                {
                    source.TextWrapping = System.Windows.TextWrapping.NoWrap;
                    source.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                }
            }
        }

        /// <summary>
        /// Climbs parents recursively until it reaches a Window, and returns null when the tree
        /// ends without one, for example before the element is attached.
        /// </summary>
        public Window FindWindow(DependencyObject child)
        {
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(child);
            if (parent != null)
            {
                if (parent is System.Windows.Window)
                {
                    return (Window)parent;
                }
                else
                {
                    return FindWindow(parent);
                }
            }
            return null;
        }
    }
}
