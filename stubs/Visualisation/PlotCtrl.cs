// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. The WPF plot control, its plot and frames, and their event arguments.
// The stand-in keeps the frames and settings it is given and shows the visuals its callers put on it; it draws no
// graph. It takes the mouse: a right click shows the context-menu actions its listeners give.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Support;

namespace AspenTech.Visualisation.Controls.Plot
{
    /// <summary>Arguments of <see cref="PlotCtrl.PropertiesUpdated"/>.</summary>
    public class PlotEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of a click on the plot; the type argument of the context-menu actions.</summary>
    public class PlotClickEventArgs : EventArgs
    {
    }

    public static class PlotSupport
    {
        /// <summary>The smallest size a plot is drawn at.</summary>
        public static double MinPlotSize { get; set; }
    }

    /// <summary>A frame of a plot: the area, as fractions of the plot's size, a graph is drawn in.</summary>
    public class PlotFrame
    {
        private readonly Graph _graph;

        internal PlotFrame(Rect frameArea, Graph graph)
        {
            FrameArea = frameArea;
            Renderer = new PlotRenderer(new PlotFrameVisual());
            _graph = graph;
            Renderer.Visual.AddChild(graph.Renderer.Visual, new Point(0, 0));
        }

        public Rect FrameArea { get; set; }

        public PlotRenderer Renderer { get; private set; }

        /// <summary>Gives the graph's axes the frame's part of the plot's area as the area they enclose.</summary>
        internal void Fit(Size plotSize)
        {
            ((AxesVisual)_graph.Axes.Renderer.Visual).PlotArea = new Rect(FrameArea.X * plotSize.Width, FrameArea.Y * plotSize.Height,
                FrameArea.Width * plotSize.Width, FrameArea.Height * plotSize.Height);
        }
    }

    public interface IPlot
    {
        PlotRenderer Renderer { get; }

        PlotFrame SelectedFrame { get; }

        void ClearFrames();

        void CreateFrame(Rect frameArea, GraphLayout layout);
    }

    internal class PlotFrames : IPlot
    {
        private readonly List<PlotFrame> _frames = new List<PlotFrame>();

        public PlotFrames()
        {
            Renderer = new PlotRenderer(new PlotCanvasBase());
        }

        public PlotRenderer Renderer { get; private set; }

        public PlotFrame SelectedFrame { get; private set; }

        public void ClearFrames()
        {
            foreach (PlotFrame frame in _frames)
                Renderer.Visual.RemoveChild(frame.Renderer.Visual);
            _frames.Clear();
            SelectedFrame = null;
        }

        /// <summary>Adds a frame for the graph of <paramref name="layout"/> and selects it.</summary>
        public void CreateFrame(Rect frameArea, GraphLayout layout)
        {
            PlotFrame frame = new PlotFrame(frameArea, layout.Graph);
            _frames.Add(frame);
            Renderer.Visual.AddChild(frame.Renderer.Visual, new Point(0, 0));
            SelectedFrame = frame;
        }

        /// <summary>Lays the frames out on the plot's canvas as it is now sized.</summary>
        internal void Fit()
        {
            foreach (PlotFrame frame in _frames)
                frame.Fit(Renderer.Visual.RenderSize);
        }
    }

    /// <summary>The WPF plot control.</summary>
    public class PlotCtrl : Control
    {
        public enum MouseDragMode
        {
            Rotate
        }

        private readonly PlotFrames _plot = new PlotFrames();

        /// <summary>The plot's canvas is the control's content; its background (transparent unless set) takes the mouse.</summary>
        public PlotCtrl()
        {
            AddVisualChild(_plot.Renderer.Visual);
            _plot.Renderer.Visual.SetBinding(Panel.BackgroundProperty,
                new Binding("Background") { Source = this, TargetNullValue = Brushes.Transparent });
        }

        public ContextMenuItems ContextMenuItems { get; set; }

        public MouseDragMode DragMode { get; set; }

        public PlotControlInteractions Interactions { get; set; }

        public MouseTrackMode TrackMode { get; set; }

        public IPlot Plot
        {
            get { return _plot; }
        }

        public event EventHandler<GetActionsEventArgs<PlotClickEventArgs>> GetContextActions;

        public event EventHandler<PlotEventArgs> PropertiesUpdated;

        public event EventHandler GraphZoom;

        public event EventHandler ScooterAdded;

        public event EventHandler ScooterDeleted;

        public event EventHandler ScooterMoved;

        /// <summary>Tells the listeners that the plot's properties have changed.</summary>
        public void PerformPropertiesChanged()
        {
            EventHandler<PlotEventArgs> handler = PropertiesUpdated;
            if (handler != null)
                handler(this, new PlotEventArgs());
        }

        /// <summary>Draws the plot again: the stand-in lays out its frames and draws nothing.</summary>
        public void Refresh()
        {
            _plot.Fit();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _plot.Renderer.Visual;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            _plot.Fit();
            return size;
        }

        /// <summary>
        /// A right click: the listeners of GetContextActions edit the default actions, which are shown as a context
        /// menu; the chosen action's handler is called. A context menu of the caller's own opens instead.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (ContextMenu != null || e.Handled)
                return;
            List<ActionMenu<PlotClickEventArgs>> actions = new List<ActionMenu<PlotClickEventArgs>>();
            actions.Add(new ActionMenu<PlotClickEventArgs>("Copy", "copy", null));
            EventHandler<GetActionsEventArgs<PlotClickEventArgs>> handler = GetContextActions;
            if (handler != null)
                handler(this, new GetActionsEventArgs<PlotClickEventArgs>(actions));
            ContextMenu menu = new ContextMenu { PlacementTarget = this };
            AddMenuItems(menu.Items, actions);
            menu.IsOpen = true;
            e.Handled = true;
        }

        // An action without an id is a separator; the listeners may list null for an action the stand-in lacks.
        private void AddMenuItems(ItemCollection items, IList<ActionMenu<PlotClickEventArgs>> actions)
        {
            foreach (ActionMenu<PlotClickEventArgs> action in actions)
            {
                if (action == null)
                    continue;
                if (action.Id == null)
                {
                    items.Add(new Separator());
                    continue;
                }
                MenuItem item = new MenuItem { Header = action.Header, IsEnabled = action.Enabled, IsChecked = action.IsChecked };
                AddMenuItems(item.Items, action.Subitems);
                if (action.Subitems.Count == 0 && action.Handler != null)
                    item.Click += (sender, args) => action.Handler(this, new DoActionEventArgs<PlotClickEventArgs>(action));
                items.Add(item);
            }
        }

        /// <summary>Puts a visual of the caller's on the plot's canvas.</summary>
        public void AddChildVisual(UIElement child)
        {
            _plot.Renderer.Visual.AddChild(child, new Point(0, 0));
        }

        /// <summary>Removes a visual that was added to one of the plot's canvases.</summary>
        public void RemoveChildVisual(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            Panel parent = element != null ? element.Parent as Panel : null;
            if (parent != null)
                parent.Children.Remove(child);
        }
    }
}
