/*
 * Shows a small text label in a popup near a point on a target element, in place of a tooltip. The
 * constructor builds the white, black-bordered TextBlock once. Update then swaps its text and
 * target and measures it, so the label is centered horizontally on the point and raised above it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace Odf2Xaml.StripChartPropDlg
{
    //this is a replica of TooltopService.ShowOnPlotAreaHandler
    //there are limitation in TooltipService, so directly use Popup
    public class ScooterAxisTip : Popup
    {
        private readonly TextBlock _addedTB;
        public ScooterAxisTip(FontFamily fontFamily, PlacementMode placeMode)
        {
            Placement = placeMode;
            var borderObj = new Border();
            Child = borderObj;
            borderObj.BorderBrush = Brushes.Black;
            borderObj.BorderThickness = new Thickness(1f);

            _addedTB = new TextBlock
                          {
                              FontFamily = fontFamily,
                              Background = Brushes.White,
                              FontSize = 10f
                          };
            _addedTB.Margin = new Thickness(3, 1, 3, 1);
            borderObj.Child = _addedTB;
            borderObj.Background = Brushes.White;
        }

        public void Update(string text, UIElement target, Point position)
        {
            _addedTB.Text = text;
            PlacementTarget = target;
            //this code: replace ComputeTooltipPosition and UpdateToolTipPosition functions
            var s = new Size(double.MaxValue, double.MaxValue);
            // Measuring against an unbounded size gives the text's natural width, and DesiredSize
            // is only valid after Measure.
            _addedTB.Measure(s);
            _addedTB.Arrange(new Rect(new Point(0, 0), s));
            // Centering example: with position.X 100 and a text width of 40, HorizontalOffset is
            // 80.
            HorizontalOffset = position.X - _addedTB.DesiredSize.Width / 2;
            VerticalOffset = position.Y - 20;
        }
    }
}
