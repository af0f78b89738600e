/*
 * Routed event arguments that carry a single string, given to the constructor and exposed as a
 * settable property.
 */
using System.Windows;

namespace Odf2Xaml
{
    public class TextValueRoutedEventArgs : RoutedEventArgs
    {
        public string strText { get; set; }

        public TextValueRoutedEventArgs(string e)
        {
            strText = e;
        }
    }
}
