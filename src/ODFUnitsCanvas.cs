using System;
using System.Windows.Controls;
using System.Windows;

namespace Odf2Xaml
{
    public class ODFUnitsCanvas : Canvas
    {
        public ODFUnitsCanvas() : base()
        {
        }
        /// <summary>
        /// In order to make the UnitsCanvas arrange its childrens, we override the
        /// MeasureOverride method to measure all our children and ArrangeOverride 
        /// to place our children at the right place within the panel
        /// </summary>
        /// <param name="constraint">The desired size of this UnitsCanvas</param>
        /// <returns>Size of this UnitsCanvas</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // A stackedgrid's default is auto size, but when wrapping a size like
            // StackGrid, we need to return the actual size it should be in order 
            // not to hide anything behind.
            // We should only return the enclosing StackGrid's size, not including
            // the buttons after it.
            Size desiredSize = new Size(0.0, 0.0);

            // measure all grid
            foreach (Object obj in this.Children)
            {
                // The exact type match means subclasses of Grid take the else branch, so they are
                // measured but never set the returned size.
                if (obj.GetType() == typeof(Grid))
                {
                    (obj as Grid).Measure(constraint);
                    // The last Grid child decides the size. With no Grid child the canvas reports
                    // 0 x 0, however large its other children are.
                    desiredSize = (obj as Grid).DesiredSize;
                }
                else
                {
                    (obj as UIElement).Measure(constraint);
                }
            }
            return desiredSize;
        }
        protected override Size ArrangeOverride(Size constraint)
        {
            foreach (Object element in this.Children)
            {
                // Grid children are stretched over the whole arranged area from the origin. Other
                // children keep their own desired size at their Canvas.Left and Canvas.Top
                // position.
                if (element.GetType() == typeof(Grid))
                {
                    (element as Grid).Arrange(new Rect(new Point(0.0, 0.0), constraint));
                }
                else
                {
                    UIElement child = element as UIElement;
                    if (child != null)
                    {
                        Point location = new Point(
                            Canvas.GetLeft(child),
                            Canvas.GetTop(child));
                        child.Arrange(new Rect(location, child.DesiredSize));
                    }
                }
            }
            // The full offered size is returned, not the size found during measure.
            return constraint;
        }

    }
}
