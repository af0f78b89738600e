// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. The WPF plot control, its plot and frames, and their event arguments.
// The stand-in keeps the frames and settings it is given; it draws no graph and shows nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
        internal PlotFrame(Rect frameArea)
        {
            FrameArea = frameArea;
            Renderer = new PlotRenderer(new PlotFrameVisual());
        }

        public Rect FrameArea { get; set; }

        public PlotRenderer Renderer { get; private set; }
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
            PlotFrame frame = new PlotFrame(frameArea);
            _frames.Add(frame);
            Renderer.Visual.AddChild(frame.Renderer.Visual, new Point(0, 0));
            SelectedFrame = frame;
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

        /// <summary>Draws the plot again; the stand-in draws nothing.</summary>
        public void Refresh()
        {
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
