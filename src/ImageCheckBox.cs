/*
 * Registers three ImageSource dependency properties on a CheckBox, one each for the checked,
 * unchecked and third state. A control template can then bind to these icons by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Odf2Xaml
{
    /// <summary>
    /// A checkbox drawn with one icon per state; the "imageCheckBoxTemplate" template shows them.
    /// </summary>
    public class ImageCheckBox : CheckBox
    {
        /// <summary>
        /// Registered as dependency properties so that styles, templates and bindings can set and
        /// read the icons.
        /// </summary>
        public static readonly DependencyProperty TrueIconProperty =
            DependencyProperty.Register("TrueIcon", typeof(ImageSource), typeof(ImageCheckBox));
        public static readonly DependencyProperty FalseIconProperty =
            DependencyProperty.Register("FalseIcon", typeof(ImageSource), typeof(ImageCheckBox));
        public static readonly DependencyProperty ThirdStateIconProperty =
            DependencyProperty.Register("ThirdStateIcon", typeof(ImageSource), typeof(ImageCheckBox));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; XAML and bindings set the property
        /// directly, so logic added here would be skipped.
        /// </summary>
        public ImageSource TrueIcon
        {
            get { return (ImageSource)GetValue(TrueIconProperty); }
            set { SetValue(TrueIconProperty, value); }
        }

        public ImageSource FalseIcon
        {
            get { return (ImageSource)GetValue(FalseIconProperty); }
            set { SetValue(FalseIconProperty, value); }
        }

        public ImageSource ThirdStateIcon
        {
            get { return (ImageSource)GetValue(ThirdStateIconProperty); }
            set { SetValue(ThirdStateIconProperty, value); }
        }
    }
}
