using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using AspenTech.Visualisation.Controls.Plot;


namespace Odf2Xaml
{
  /// <summary>
  /// Custom X and Y Axes setting
  /// </summary>
  public class AxesSetting
  {
    public IValueRange DataRange = null;
    public IAxisGridCallback gridcallback = null;
    public bool IsBaseAxis = false; 
    public bool IsCollapsed = false; 
    public bool IsAutoScale = true;
    public int Order = 0;
  }

  /// <summary>
  /// Customize the info of axis to each data source
  /// </summary>
  public class CustomMultiAxis : MultiGraphAxis
  {
    // Store all X and Y axis setting
    private Dictionary<IDataSeries, AxesSetting> _customrenderalbeaxes = new Dictionary<IDataSeries, AxesSetting>();
    public CustomMultiAxis(IGraph graph, IGraphAxisAnnotator axisAnnotator)
      : base(graph, axisAnnotator)
    {    
      _customrenderalbeaxes.Clear();
    }

    //Custom all axis setting
    public System.Collections.Generic.Dictionary<IDataSeries, AxesSetting> CustomRenderableAxes
    {
      get
      {
        return _customrenderalbeaxes;
      }
    }

    public  bool IsValuesAxesCollapsed { get; set; }

    // Show or Hide axis
    private void SetAxisVisibility(IGraphAxis axis, bool visible)
    {
      axis.SetVisualElementVisibility(PlotAxisVisualElements.GridZeroLine, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.AxisTitle, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.TickMajor, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.TickMinor, visible);
      axis.SetVisualElementVisibility(PlotAxisVisualElements.Labels, visible);
      return;
    }
    // Override the SetChildAxis to hide or show the axis
    protected override void SetChildAxis(IDataSeries dataSeries, IGraphAxis axis)
    {
      AxesSetting setting;
      // Series with no entry in CustomRenderableAxes are left alone, and the base method is not
      // called for them.
      if (this.Axes != null && CustomRenderableAxes.TryGetValue(dataSeries, out setting))
      {
        if (!IsValuesAxesCollapsed)
        {
          if (!setting.IsCollapsed)
          {
              base.SetChildAxis(dataSeries, axis);
              // This runs after the base call, so these label colours and hidden grids are the
              // settings that stay.
              axis.SetVisualElementColour(PlotAxisVisualElements.Labels | PlotAxisVisualElements.AxisTitle, axis.GetVisualElementColour(PlotAxisVisualElements.GridZeroLine));
              axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor | PlotAxisVisualElements.GridMinor, false);
              return;
          }
          else
          {
            // For a collapsed axis the base call is skipped and every element is hidden.
            SetAxisVisibility(axis, false);
          }
        }
        else
        {
          // A global collapse hides the axis whatever its own setting is.
          SetAxisVisibility(axis, false);
        }
      }
    }  

    /// <summary>
    /// Re-compute the data series min/max's axis range
    /// </summary>
    public void ReStreachAxes()
    {
      //This function hook the axis to re-stretch the whole range of axis
      //This function is needed to display the UI correctly
      (Graph as Graph).RefreshRequired = true;
      Graph.Axes.StretchRequired = true;
    }

    /// <summary>
    /// Get current data series related to its IGraphAxis pair
    /// This is crutical to determine which y axis list to be displayed
    /// </summary>
    public IGraphAxis CurrentYAxis()
    {
      if (Axes != null)
      {
        // The first base-axis entry in dictionary order wins. If that series has no axis, null is
        // returned without checking other entries.
        foreach (KeyValuePair<IDataSeries, AxesSetting> pair in CustomRenderableAxes)
        {
          if (pair.Value.IsBaseAxis)
          {
            IGraphAxis axis;
            if (Axes.TryGetValue(pair.Key, out axis))
            {
              return axis;
            }
            return null;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Get the data series whose axis is the base axis
    /// </summary>
    public IDataSeries CurrentDataSeries()
    {
      if (Axes != null)
      {
        foreach (KeyValuePair<IDataSeries, AxesSetting> pair in CustomRenderableAxes)
        {
          if (pair.Value.IsBaseAxis)
          {
            return pair.Key;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Set the data series order to the order given in each axis setting
    /// </summary>
    public void Oder()
    {
      if (Axes != null)
      {
        foreach (KeyValuePair<IDataSeries, AxesSetting> pair in CustomRenderableAxes)
        {
          AxesSetting setting = pair.Value;  
          OrderDataSeries(pair.Key, setting.Order);
        }
      }
    }

    private void OrderDataSeries(IDataSeries dataseries, int order)
    {
      if (Graph.DataSeriesCollection == null)
      {
        return;
      }
      // The order must be a valid index into DataSeriesCollection. The series swaps places with
      // whatever is there, so moving a series from 3 to 1 also moves slot 1's series to 3.
      IDataSeries itemright = Graph.DataSeriesCollection[order] as IDataSeries;
      if (itemright != dataseries)
      {
        int index = GetDataSeriesOrder(dataseries);
        Graph.DataSeriesCollection[order] = dataseries;
        Graph.DataSeriesCollection[index] = itemright;
        Graph.DataSeriesCollection[order].DataSource.Updated = true;
        Graph.DataSeriesCollection[index].DataSource.Updated = true;
      }
    }

    private int GetDataSeriesOrder(IDataSeries dataseries)
    {
      for (int i = 0; i < Graph.DataSeriesCollection.Count; i++)
      {
        if (Graph.DataSeriesCollection[i] == dataseries)
        {
          return i;
        }
      }
      // Returns 0 when the series is not in the collection.
      return 0;
    }

    // Will be called before Y axis stretch into the data range
    public override void BeginDataRangeUpdate()
    {
      base.BeginDataRangeUpdate();
    }

    // Will be called after Y axis stretch into the data range
    public override void EndDataRangeUpdate()
    {
      if (Axes != null)
      {
        AxesSetting setting = null;
        IDataSeries key = null;
        IGraphAxis axisbase = null;

        foreach (KeyValuePair<IDataSeries, AxesSetting> pair in CustomRenderableAxes) // customization for each axis
        {
          key = pair.Key;
          setting = pair.Value;

          IGraphAxis axis = null;
          if (Axes.TryGetValue(key, out axis))
          {
            if (!setting.IsAutoScale) // Set Axis with specified max and min data value
            {
              // A grid callback that is already there is kept, and the setting's callback only
              // fills an empty one.
              if (axis.GridCallback == null)
              {
                axis.GridCallback = setting.gridcallback;
              }
              axis.Scaling = PlotAxisScaling.Normal; // sometimes it will be overide reset to autoscale when chaning graph data
              // Fixed scaling needs DataRange set, with both Minimum and Maximum holding values.
              PlotPropPack.SetAxisDataRange(axis, setting.DataRange.Minimum.Value, setting.DataRange.Maximum.Value);

              // The minor axis copies the callback, scaling and range of the base-axis entry only.
              axisbase = Graph.Axes.GetAxis(PlotAxisID.Minor) as IMultiGraphAxis;
              if (axisbase != null)
              {
                  if(setting.IsBaseAxis)
                  {
                  axisbase.GridCallback = axis.GridCallback;
                  axisbase.Scaling = PlotAxisScaling.Normal;
                  PlotPropPack.SetAxisDataRange(axisbase, setting.DataRange.Minimum.Value, setting.DataRange.Maximum.Value);
                }
              }
            }
          
            // Grid lines are hidden on every customised axis, whether auto-scaled or not.
            axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, false);
            axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, false);
          }
        }
      }
      // The base method runs last, so it sees the ranges and visibility set above.
      base.EndDataRangeUpdate();
    }
  }
  /// <summary>
  /// Customized time X axis grid call back used in StripChart
  /// This call back to control how many grids and how each grid to be displayed
  /// </summary>
  class StripChartTimeAxisGridMap : IAxisGridCallback
  {
    public double DataRangeInterval
    {
      get { return _datarangeinterval; }
      set { _datarangeinterval = value; }
    }
    private double _datarangeinterval = 5000;

    public int MinSteps
    {
      get { return _minsteps; }
      set { _minsteps = value; }
    }
    private int _minsteps = 9;


    #region IAxisGridCallback Members

    public void AxisGridCallback(IGraphAxis axis, object labelValue, object gridValue, ref object position, ref object gridFrom, ref object gridTo, ref bool valid)
    {
      // Position, grid bounds and validity are left unchanged, so the axis keeps its default
      // per-grid layout.
      return;
    }

    public void AxisGridRangeCallback(IGraphAxis axis, ref int majorSteps, ref int minorSteps, ref int gridLineSteps)
    {
      minorSteps = MinSteps;
      // Major steps are the data range divided by the interval, kept within 1 to 100. For example,
      // 60000 / 5000 gives 12, 2000 / 5000 truncates to 0 and becomes 1, and 1000000 / 5000 gives
      // 200 and becomes 100.
      majorSteps = (int)((axis.DataRange.Maximum.Value - axis.DataRange.Minimum.Value) / DataRangeInterval); 			
      if (majorSteps <= 0)
      {
        majorSteps = 1;
      }
      else if (majorSteps >= 100)
      {
        majorSteps = 100;
      }
      return;
    }

    #endregion
  }

  /// <summary>
  /// Customized Y axis grid call back used in StripChart
  /// This call back to control how many grids and how each grid to be displayed
  /// </summary>
  class StripChartYAxisGridMap : IAxisGridCallback
  {
    public int ApproxNumOfInterval
    {
      get { return _approxnumofinterval; }
      set { _approxnumofinterval = value; }
    }
    private int _approxnumofinterval = 5;
    public int MinSteps
    {
      get { return _minsteps; }
      set { _minsteps = value; }
    }
    private int _minsteps = 9;

    #region IAxisGridCallback Members

    public void AxisGridCallback(IGraphAxis axis, object labelValue, object gridValue, ref object position, ref object gridFrom, ref object gridTo, ref bool valid)
    {
      // Position, grid bounds and validity are left unchanged, so the axis keeps its default
      // per-grid layout.
      return;
    }
    public void AxisGridRangeCallback(IGraphAxis axis, ref int majorSteps, ref int minorSteps, ref int gridLineSteps)
    {
      minorSteps = MinSteps;
      // The major step count is the configured interval count, kept within 1 to 100.
      majorSteps = ApproxNumOfInterval;
      if (majorSteps <= 0)
      {
        majorSteps = 1;
      }
      else if (majorSteps >= 100)
      {
        majorSteps = 100;
      }
      return;
    }

    #endregion
  }
  public class AnnBaseCanvas : PlotCanvasBase
  {
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      //return null so no Tool Tips will be trigger back to mouse wheel on x axis
      return null;
    }
  }

  public class AnnScrollViewer : ScrollViewer
  {
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      //return null so no Tool Tips will be trigger back to mouse wheel on x axis
      return null;
    }
  }
}
