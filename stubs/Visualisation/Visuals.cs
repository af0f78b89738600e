// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. The canvases the plot elements draw on; the stand-in places the children
// it is given but draws no graph of its own.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AspenTech.Visualisation.Controls.Plot
{
    /// <summary>Base canvas of every plot visual: children are placed at a point.</summary>
    public class PlotCanvasBase : Canvas
    {
        public static TextBlock MakeTextBlock(string text, FontFamily fontFamily, double pointSize, Color colour)
        {
            return new TextBlock { Text = text, FontFamily = fontFamily, FontSize = pointSize, Foreground = new SolidColorBrush(colour) };
        }

        /// <summary>Union of the children's rectangles, in this canvas's coordinates.</summary>
        public Rect ContentBounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (UIElement child in Children)
                {
                    Point pos = GetChildPosition(child);
                    Size size = child.RenderSize.Width == 0 && child.RenderSize.Height == 0 ? child.DesiredSize : child.RenderSize;
                    bounds.Union(new Rect(pos, size));
                }
                return bounds.IsEmpty ? new Rect() : bounds;
            }
        }

        public void AddChild(UIElement child, Point position)
        {
            Children.Add(child);
            SetChildPosition(child, position);
        }

        public void RemoveChild(UIElement child)
        {
            Children.Remove(child);
        }

        public void SetChildPosition(UIElement child, Point position)
        {
            SetLeft(child, position.X);
            SetTop(child, position.Y);
        }

        public Point GetChildPosition(UIElement child)
        {
            double x = GetLeft(child);
            double y = GetTop(child);
            return new Point(double.IsNaN(x) ? 0 : x, double.IsNaN(y) ? 0 : y);
        }
    }

    /// <summary>The visual of a plot frame.</summary>
    public class PlotFrameVisual : PlotCanvasBase
    {
        public Rectangle AddRectangle(PlotPen pen, Rect area)
        {
            Rectangle rectangle = new Rectangle
            {
                Width = area.Width,
                Height = area.Height,
                Fill = pen.Fill,
                Stroke = new SolidColorBrush(pen.StrokeColour),
                StrokeThickness = pen.StrokeThickness
            };
            AddChild(rectangle, area.Location);
            return rectangle;
        }
    }

    /// <summary>The visual of a graph's axes.</summary>
    public class AxesVisual : PlotCanvasBase
    {
        /// <summary>The area inside the axes, where the data is drawn.</summary>
        public Rect PlotArea { get; set; }
    }

    /// <summary>The visual of a graph's legend.</summary>
    public class LegendVisual : PlotCanvasBase
    {
        public Point Position { get; set; }

        public Rect RenderArea { get; set; }

        /// <summary>Moves a child by an offset.</summary>
        public void MoveChild(UIElement child, Point offset)
        {
            Point pos = GetChildPosition(child);
            SetChildPosition(child, new Point(pos.X + offset.X, pos.Y + offset.Y));
        }
    }

    /// <summary>The visual of a data series.</summary>
    public class DataSeriesVisual : PlotCanvasBase
    {
        internal DataSeriesVisual(IDataSeries dataSeries)
        {
            DataSeries = dataSeries;
        }

        public IDataSeries DataSeries { get; private set; }
    }

    /// <summary>The visual of a scooter (a cursor line across the graph).</summary>
    public class GraphScooterVisual : PlotCanvasBase
    {
        public IGraphScooter GraphScooter { get; internal set; }

        /// <summary>The end point of the scooter line.</summary>
        public Point Finish { get; internal set; }
    }

    /// <summary>A pen for the shapes drawn on a plot frame.</summary>
    public class PlotPen
    {
        public PlotPen(Color colour)
        {
            StrokeColour = colour;
            Fill = new SolidColorBrush(colour);
            StrokeThickness = 1.0;
        }

        public Brush Fill { get; set; }

        public double StrokeThickness { get; set; }

        public Color StrokeColour { get; set; }
    }

    /// <summary>Draws a plot element: holds the element's visual.</summary>
    public class PlotRenderer
    {
        internal PlotRenderer(PlotCanvasBase visual)
        {
            Visual = visual;
        }

        public PlotCanvasBase Visual { get; private set; }
    }
}
