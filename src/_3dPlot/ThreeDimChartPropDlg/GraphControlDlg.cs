/*
 * Edits the rotation of a 3-D plot's scene: the axis X, Y, Z and the angle. The view model holds
 * the four values and raises PropertyChanged on every set, so the dialog's two-way bound text
 * boxes follow it. The dialog constructor links the view model to the plot and reads the current
 * rotation from graph.SceneRotation before building its grid. Apply copies the four values into a
 * ThreeDimRotationInfos, sets it on the plot, writes it through the plot's Parser and notifies the
 * engine.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Odf2Xaml;
using Odf2Xaml.Resources;

namespace _3dPlot.ThreeDimChartPropDlg
{
    /// <summary>
    /// View model of the 3-D graph control dialog: the rotation of the 3-D scene
    /// </summary>
    public class MWViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only through the properties below, so that the bindings are told of each change.
        /// </summary>
        private double _axisX, _axisY, _axisZ, _angle;

        /// <summary>
        /// Set by the dialog constructor; while null, UpdateRotateAngles leaves the values as they
        /// are.
        /// </summary>
        internal PlotWidget Plot;

        public event PropertyChangedEventHandler PropertyChanged;

        public double AxisX { get { return _axisX; } set { _axisX = value; OnPropertyChanged("AxisX"); } }
        public double AxisY { get { return _axisY; } set { _axisY = value; OnPropertyChanged("AxisY"); } }
        public double AxisZ { get { return _axisZ; } set { _axisZ = value; OnPropertyChanged("AxisZ"); } }
        public double Angle { get { return _angle; } set { _angle = value; OnPropertyChanged("Angle"); } }

        /// <summary>
        /// Reads the rotation back from the graph (after the view was reset)
        /// </summary>
        public void UpdateRotateAngles()
        {
            // Without a plot, graph or rotation, the previous values stay.
            if (Plot == null || Plot.graph == null || Plot.graph.SceneRotation == null)
                return;
            AxisX = Plot.graph.SceneRotation.Axis.X;
            AxisY = Plot.graph.SceneRotation.Axis.Y;
            AxisZ = Plot.graph.SceneRotation.Axis.Z;
            Angle = Plot.graph.SceneRotation.Angle;
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Graph control dialog of a 3-D plot: edits the rotation of the scene
    /// </summary>
    public class GraphControlDlg : Window
    {
        private readonly PlotWidget _plot;
        private readonly MWViewModel _viewmodel;

        public GraphControlDlg(PlotWidget plot, MWViewModel viewmodel)
        {
            _plot = plot;
            _viewmodel = viewmodel;
            // Must come before UpdateRotateAngles; otherwise it returns at once and the boxes show
            // the old values, zero for a new view model.
            _viewmodel.Plot = plot;
            _viewmodel.UpdateRotateAngles();
            DataContext = viewmodel;
            Title = PlotWidgetResources.GraphControlItem;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Owner = Window.GetWindow(plot);

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            // Binding paths must match MWViewModel's property names; names and labels are parallel
            // arrays of equal length.
            string[] names = { "AxisX", "AxisY", "AxisZ", "Angle" };
            string[] labels = { "Rotation axis X", "Rotation axis Y", "Rotation axis Z", "Angle" };
            for (int i = 0; i < names.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                Label label = new Label { Content = labels[i] };
                System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox { Margin = new Thickness(2) };
                // A text that doesn't convert to a double fails the binding and leaves the view
                // model's value unchanged.
                box.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding(names[i]) { Mode = BindingMode.TwoWay });
                Grid.SetRow(label, i);
                Grid.SetRow(box, i);
                Grid.SetColumn(box, 1);
                grid.Children.Add(label);
                grid.Children.Add(box);
            }
            // One extra row, index names.Length (4), for the Apply button under the boxes.
            grid.RowDefinitions.Add(new RowDefinition());
            System.Windows.Controls.Button apply = new System.Windows.Controls.Button { Content = "Apply", IsDefault = true, Margin = new Thickness(2, 8, 2, 2) };
            apply.Click += Apply_Click;
            Grid.SetRow(apply, names.Length);
            Grid.SetColumn(apply, 1);
            grid.Children.Add(apply);
            Content = grid;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Enter clicks Apply while the box being edited keeps the focus: its text goes to the view model first
            System.Windows.Controls.TextBox box = Keyboard.FocusedElement as System.Windows.Controls.TextBox;
            if (box != null)
                box.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
            ThreeDimRotationInfos infos = new ThreeDimRotationInfos
            {
                XVal = _viewmodel.AxisX,
                YVal = _viewmodel.AxisY,
                ZVal = _viewmodel.AxisZ,
                AngleVal = _viewmodel.Angle
            };
            // First turns the graph, then stores the same values under the key below, then tells
            // the engine.
            _plot.SetThreeDimGraphRotation(infos);
            _plot.Parser.Write("ThreeDimGraphRoateionInfs", infos);
            _plot.NotifyEngineDataChanged();
        }
    }
}
