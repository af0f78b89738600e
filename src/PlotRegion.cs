/*
 * Defines four hotspot regions of a plot widget, each reporting its cursor, its region id, whether
 * it is ready, and how its rectangle is found. In CalcArea, three of the regions copy a canvas's
 * Left, Top, Width and Height into the shared _Area rectangle and return false when that canvas is
 * missing. DataSeriesRegion's CalcArea sets no rectangle; it re-attaches the value formatter and
 * mouse handlers of the widget's processor to every series visual. Pause and Resume on that region
 * detach and re-attach the same handlers.
 */
using System;

using System.Windows.Controls;
using System.Windows.Input;

using AspenTech.Visualisation.Controls.Plot;

namespace Odf2Xaml
{
  /// <summary>
  /// X axis annotation region
  /// </summary>
  public class XAxisRegion : ControlRegion
  {
    // Defer cursor
    public override Cursor DisplayCursor()
    {
      // A horizontal resize cursor is shown over the x axis annotation strip.
      return Cursors.SizeWE;
    }
    // Is the Hotspot area ready
    public override bool IsReady()
    {
      // Always reports ready, so whether the area exists is shown only by CalcArea's return value.
      return true;
    }
    // Area Id
    public override RegionId Id()
    {
      return RegionId.XAxisArea;
    }

    public XAxisRegion(PlotWidget userctl)
      : base(userctl)
    {
    }

    /// <summary>
    /// CalcArea method to computer X axis annotation area
    /// </summary>
    protected override bool CalcArea()
    {

      // Needs more than two visual children on the major axis, because the annotation canvas is
      // read from index 2.
      IGraphAxis axis = _userctl.graph.Axes.GetAxis(PlotAxisID.Major);
      if (axis != null && axis.Renderer.Visual.Children.Count > 2)   
      {
        bool bAxisReady = false;
        // With exactly three children, the whole annotation canvas becomes the area.
        if (axis.Renderer.Visual.Children.Count == 3)
        {
          PlotCanvasBase axisnotationcanvas = axis.Renderer.Visual.Children[2] as PlotCanvasBase;
          if (axisnotationcanvas != null)
          {
            _Area.X = Canvas.GetLeft(axisnotationcanvas);
            _Area.Y = Canvas.GetTop(axisnotationcanvas);
            _Area.Width = axisnotationcanvas.Width;
            _Area.Height = axisnotationcanvas.Height;
            bAxisReady = true;
          }
        }
        else
        {
          // With four or more children, child 3 is taken as the grid canvas, and its height is
          // removed from the annotation height.
          PlotCanvasBase axisnotationcanvas = axis.Renderer.Visual.Children[2] as PlotCanvasBase;
          PlotCanvasBase axisgridcanvas = axis.Renderer.Visual.Children[3] as PlotCanvasBase;
          if (axisnotationcanvas != null && axisgridcanvas != null)
          {
            _Area.X = Canvas.GetLeft(axisnotationcanvas);
            _Area.Y = Canvas.GetTop(axisnotationcanvas);
            _Area.Width = axisnotationcanvas.Width;
            // For example, an annotation height of 40 with a grid height of 10 gives 30; a grid
            // height of 40 or more would give zero or less, so the full 40 is kept.
            _Area.Height = axisnotationcanvas.Height - axisgridcanvas.Height > 0 ? axisnotationcanvas.Height - axisgridcanvas.Height : axisnotationcanvas.Height; 
            bAxisReady = true;
          }
        }
        if (bAxisReady)
        {
          return true;
        }
      }
      // Reached when the axis is null, has fewer than three children, or the needed children are
      // not PlotCanvasBase.
      return false;
    }
  }

  /// <summary>
  /// Drag Region incicate a single series dragging 
  /// </summary>
  public class GraphRegion : ControlRegion
  {
    // Defer cursor
    public override Cursor DisplayCursor()
    {
      return Cursors.SizeAll;
    }
    // Is the Hotspot area ready
    public override bool IsReady()
    {
      return true;
    }
    // Area Id
    public override RegionId Id()
    {
      return RegionId.GraphArea;
    }
    public GraphRegion(PlotWidget userctl)
      : base(userctl)
    {
    }
    // Compute the Plot graph area
    protected override bool CalcArea()
    {
      // The area is the GraphArea canvas's own position and size; false means the widget has no
      // graph area yet.
      if (_userctl.GraphArea != null)
      {
        _Area.X = Canvas.GetLeft(_userctl.GraphArea);
        _Area.Y = Canvas.GetTop(_userctl.GraphArea);
        _Area.Width = _userctl.GraphArea.Width;
        _Area.Height = _userctl.GraphArea.Height;
        return true;
      }
      else
      {
        return false;
      }
    }
  }

  /// <summary>
  /// Curve Value adjust region
  /// </summary>
  public class DataSeriesRegion : ControlRegion
  {
    // Defer cursor
    public override Cursor DisplayCursor()
    {
      return Cursors.ScrollNS;
    }
    // Is the hotspot area ready
    public override bool IsReady()
    {
      return true;
    }
    // Area Id
    public override RegionId Id()
    {
      return RegionId.DataSeriesArea;
    }
    public DataSeriesRegion(PlotWidget userctl)
      : base(userctl)
    {
    }

    // If disalbe curve adjust event then pause it
    public void PauseDataSeriesMouseEvent()
    {
      // Detaches the value formatter and the four mouse handlers from every series that has a
      // DataSeriesVisual, then resets its cursor to Arrow. Removal works with a freshly built
      // delegate because delegates with the same target and method compare equal.
      if (_userctl.graph.DataSeriesCollection != null && _userctl.graph.DataSeriesCollection.Count > 0)
      {
        for (int i = 0; i < _userctl.graph.DataSeriesCollection.Count; i++)
        {
          // Entries that are not DataSeries, or whose Visual is not a DataSeriesVisual, yield null
          // and are skipped.
          DataSeriesVisual dataseriesvisual = _userctl.graph.DataSeriesCollection[i] as DataSeries != null ? (_userctl.graph.DataSeriesCollection[i] as DataSeries).Visual as DataSeriesVisual : null;
          if (dataseriesvisual != null)
          {
            _userctl.graph.DataSeriesCollection[i].ValueToTextFormat -= new EventHandler<ValueTextFormatEventArgs>(CtlRgnProcessor.SeriesLine_ValueToTextFormat);
            dataseriesvisual.MouseEnter -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseEnter);
            dataseriesvisual.MouseLeave -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeave);
            dataseriesvisual.MouseMove -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseMove);
            dataseriesvisual.MouseLeftButtonDown -= new MouseButtonEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeftButtonDown);

            dataseriesvisual.Cursor = Cursors.Arrow;
          }
        }
      }
    }
    // If enable curve adjust event then resume it
    public bool ResumeDataSeriesMouseEvent()
    {
      if (_userctl.graph.DataSeriesCollection != null && _userctl.graph.DataSeriesCollection.Count > 0)
      {
        for (int i = 0; i < _userctl.graph.DataSeriesCollection.Count; i++)
        {
          DataSeriesVisual dataseriesvisual = _userctl.graph.DataSeriesCollection[i] as DataSeries != null ? (_userctl.graph.DataSeriesCollection[i] as DataSeries).Visual as DataSeriesVisual : null;
          if (dataseriesvisual != null)
          {
            // Each handler is removed before it is added, so repeated resumes leave one
            // subscription per handler instead of stacking duplicates.
            _userctl.graph.DataSeriesCollection[i].ValueToTextFormat -= new EventHandler<ValueTextFormatEventArgs>(CtlRgnProcessor.SeriesLine_ValueToTextFormat);
            _userctl.graph.DataSeriesCollection[i].ValueToTextFormat += new EventHandler<ValueTextFormatEventArgs>(CtlRgnProcessor.SeriesLine_ValueToTextFormat);
            dataseriesvisual.Cursor = Cursors.ScrollNS;
            dataseriesvisual.MouseEnter -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseEnter);
            dataseriesvisual.MouseEnter += new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseEnter);
            dataseriesvisual.MouseLeave -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeave);
            dataseriesvisual.MouseLeave += new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeave);
            dataseriesvisual.MouseMove -= new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseMove);
            dataseriesvisual.MouseMove += new MouseEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseMove);
            dataseriesvisual.MouseLeftButtonDown -= new MouseButtonEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeftButtonDown);
            dataseriesvisual.MouseLeftButtonDown += new MouseButtonEventHandler(_userctl.myCtlRngProcessor.SeriesLine_MouseLeftButtonDown);
          }
        }
        // Returns true whenever the collection has entries, even if no entry had a visual to hook.
        return true;
      }
      else
      {
        return false;
      }
    }
    // Compute the Area
    protected override bool CalcArea()
    {
      // Success here means only that series exist; _Area is left unchanged for this region.
      return ResumeDataSeriesMouseEvent();
    }
  }

  /// <summary>
  /// Launch Scooter region 
  /// This Scooter shows point in time value
  /// </summary>
  public class ScooterRegion : ControlRegion
  {
    // Defer default
    private Cursor _display = Cursors.ScrollWE;
    /// <summary>
    /// Returns the cursor currently chosen by ChrgDisplayCursor, which starts as ScrollWE.
    /// </summary>
    public override Cursor DisplayCursor()
    {
      return _display;
    }
    // Defer cursor
    public override void ChrgDisplayCursor(int id)
    {
      // Id 1 selects the two-way ScrollWE cursor; any other id selects the one-way ScrollW cursor.
      if (id == 1)
      {
        _display = Cursors.ScrollWE;
      }
      else
      {
        _display = Cursors.ScrollW;
      }
    }
    // Is the hotspot ready
    public override bool IsReady()
    {
      return true;
    }
    // Hotspot area Id
    public override RegionId Id()
    {
      return RegionId.LaunchScooterArea;
    }

    public ScooterRegion(PlotWidget userctl)
      : base(userctl)
    {
    }
    // Compute the area
    protected override bool CalcArea()
    {

      // With no real-time bar visual there is nothing to measure, so the region reports no area.
      if (_userctl.RTBarVisual == null)
      {
        return false;
      }
      // The area matches the real-time bar's canvas position and size.
      _Area.X = Canvas.GetLeft(_userctl.RTBarVisual);
      _Area.Y = Canvas.GetTop(_userctl.RTBarVisual);
      _Area.Width = _userctl.RTBarVisual.Width;
      _Area.Height = _userctl.RTBarVisual.Height;
      return true;
    }
  }

}
