using System.Collections;
using System.Windows;

namespace Odf2Xaml
{
    /// <summary>
    /// A framed, captioned box around other widgets. A widget joins it by naming the box's ID in its GroupBox
    /// attribute (the box must come first in the XAML); the box grows to hold its members.
    /// </summary>
    public class GroupBox : OdfWidget
    {
        /// <summary>
        /// Members are added by the widgets that name this box; the box only stores them.
        /// </summary>
        private readonly ArrayList _children = new ArrayList();

        public GroupBox()
        {
            _control = new System.Windows.Controls.GroupBox();
            Loaded += new RoutedEventHandler(GroupBox_Loaded);
        }

        public string Header
        {
            set { ((System.Windows.Controls.GroupBox)_control).Header = value; }
        }

        /// <summary>
        /// The widgets inside this box.
        /// </summary>
        public ArrayList ChildRen
        {
            get { return _children; }
        }

        /// <summary>
        /// Grows the box so that it reaches the given right and bottom edge of a member (in the coordinates of the panel).
        /// </summary>
        public void Resize(double width, double height)
        {
            if (width - Left > _control.MinWidth)
                _control.MinWidth = width - Left;
            if (height - Top > _control.MinHeight)
                _control.MinHeight = height - Top;
        }

        private void GroupBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; setup runs only on the first time.
            if (_bLoaded)
                return;

            WidgetLoaded();
            if (NoBorder != null)
                ((System.Windows.Controls.GroupBox)_control).BorderThickness = new Thickness(0);
            ApplyBackgroundColor(null);
            _bLoaded = true;
        }
    }
}
