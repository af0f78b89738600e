/*
 * Canvas widget that clips its children. On first load it adds the elements given as Content and
 * applies the background colour. The stage, reboiler and condenser settings are kept as the
 * strings that markup supplies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Odf2Xaml
{
    /// <summary>
    /// Child elements written inside this control in markup become Content.
    /// </summary>
    [ContentProperty("Content")]
    public class Background : OdfWidget
    {
        private FrameworkElement[] _content;

        public Background()
        {
            _control = new Canvas();
            _control.ClipToBounds = true;
            Loaded += new RoutedEventHandler(Control_Loaded);
        }

        public FrameworkElement[] Content
        {
            get { return _content; }
            set { _content = value; }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the element re-enters the visual tree; this flag keeps
            // the content from being added twice.
            if (_bLoaded)
            {
                return;
            }

            WidgetLoaded();

            Canvas c = _control as Canvas;
            if (_content != null)
            {
                foreach(FrameworkElement item in _content)
                {
                    c.Children.Add(item);
                }
            }

            ApplyBackgroundColor(null);

            _bLoaded = true;
        }

        public string TopStage { get; set; }
        public string IsTopDownOrder { get; set; }
        public string HasReboiler { get; set; }
        public string HsCondenser { get; set; }
        public string TopStageNum { get; set; }
        public string BottomStageNum { get; set; }
        public string StartStageInSections { get; set; }
    }
}
