/*
 * Seeds an in-memory object with sample data and shows one view of a form file over it in a
 * window. Put stores XML values under monikers: text, numbers with units, an enumeration, resource
 * strings, two parallel arrays and a plot description. Unit factors are registered for the units
 * the sample shows. Main registers the host services in a Unity container and gives that container
 * and the object to a HysysInterface before the FormBuilder is created. The builder then builds
 * view "Main" of Sample.odf into a Grid. Each burst of changes on the object queues one UpdateView
 * on the dispatcher. HostApplication reports a single document in simulation mode, and
 * HostViewableCreator resolves only the object's own handle.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenCxs.CxsViewModel;
using AspenTech.AspenHysys.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Odf2Xaml;
using Unity;
using Unity.Lifetime;

namespace FormHost
{
    /// <summary>
    /// The host's part: an object holding a few values, the HysysInterface over it, a FormBuilder that builds the
    /// sample form into a Window, refreshed when the object changes. Started with the argument "monikertest", it also
    /// opens the moniker test window over the same HysysInterface.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment thread for its UI objects; without this attribute,
        /// creating the Application or the Window throws.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The inputs carry VarStat 1, the status HYSYS gives an input (editable, blue bold).
            InMemoryViewable valve = new InMemoryViewable();
            // Each value is stored under its moniker together with the request type the asking
            // widget uses; the value XML carries the data and, for numbers, the shown unit and the
            // list of units offered.
            Put(valve, "Name.0", ViewableReqType.GET_STRING, "<value><text>VLV-100</text><VarStat>1</VarStat></value>");
            Put(valve, "Pressure.0", ViewableReqType.REQTYPE_NumericValue,
                "<value><float>101.3</float><Unit>kPa</Unit><UnitList UCT=\"3\"><Unit>kPa</Unit><Unit>bar</Unit></UnitList><VarStat>1</VarStat></value>");
            // The enum value and the Option value attributes share one numbering, 0 to 2 here.
            Put(valve, "Characteristic.0", ViewableReqType.GET_VALUE,
                "<value><enum>0</enum><OptList><Option value=\"0\">Linear</Option><Option value=\"1\">Equal percentage</Option>" +
                "<Option value=\"2\">Quick opening</Option></OptList><VarStat>1</VarStat></value>");
            Put(valve, "Cv.0", ViewableReqType.REQTYPE_NumericValue,
                "<value><float>250</float><Unit>USGPM</Unit><UnitList UCT=\"40\"><Unit>USGPM</Unit></UnitList><VarStat>1</VarStat></value>");
            // The Rating page's resources: a colour as "R G B", a font as "name,size,style" (1: bold).
            Put(valve, "PlotColour.0", ViewableReqType.GET_UNITS, "<value><text>190 190 255</text></value>");
            Put(valve, "LabelFont.0", ViewableReqType.GET_FONT, "<value><text>Arial,12,1</text></value>");
            // The units the sample shows, by factor (and offset) to their base unit: kPa for pressures, K for temperatures.
            valve.SetUnitFactor("kPa", 1);
            // By the factor rule above, a pressure of 2 bar corresponds to 2 × 100 = 200 kPa.
            valve.SetUnitFactor("bar", 100);
            valve.SetUnitFactor("K", 1);
            // The offset is added to the scaled value, so 25 C becomes 25 × 1 + 273.15 = 298.15 K.
            valve.SetUnitFactor("C", 1, 273.15);
            // The Matrix page: the row labels and the two columns, one value per row.
            Put(valve, "StreamName.[]", ViewableReqType.Value,
                "<value><array><value><text>Inlet</text></value><value><text>Outlet</text></value></array></value>");
            // The arrays pair up with StreamName by index: element 0 (25 C) belongs to Inlet and
            // element 1 (23.4 C) to Outlet, so every array here must keep two elements.
            Put(valve, "Temperature.[]", ViewableReqType.VIEWABLEREQ_TYPE_SCALARREAL,
                "<value><array><value><float>25</float><Unit>C</Unit><UnitList UCT=\"4\"><Unit>C</Unit><Unit>K</Unit></UnitList></value>" +
                "<value><float>23.4</float><Unit>C</Unit><UnitList UCT=\"4\"><Unit>C</Unit><Unit>K</Unit></UnitList></value></array></value>");
            Put(valve, "MolarFlow.[]", ViewableReqType.VIEWABLEREQ_TYPE_SCALARREAL,
                "<value><array><value><float>100</float><Unit>kgmole/h</Unit></value><value><float>100</float><Unit>kgmole/h</Unit></value></array></value>");
            // The plot XML the Plot widget asks for with ViewableReqType.Plot under its PlotDescription (a TwoDimPlot).
            Put(valve, "CharacteristicPlot", ViewableReqType.Plot,
                "<value><plot><type>TwoDimPlot</type>" +
                "<Title><AbsPlotText Text=\"Valve characteristic\" Visible=\"1\" Scale=\"1.2\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\">" +
                "<FillBackground Action=\"0\" ColorR=\"255\" ColorG=\"255\" ColorB=\"255\" /><ShowBorder Action=\"0\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\" />" +
                "</AbsPlotText></Title>" +
                "<TwoDimDataPlotArea><DoFill Action=\"1\" ColorR=\"255\" ColorG=\"255\" ColorB=\"255\" /><DoBorder Action=\"1\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\" />" +
                "<Grid Visible=\"1\" PlotMinorGrid=\"0\"><XGrid Visible=\"1\" /><YGrid Visible=\"1\" />" +
                "<MajorGridLine ColorR=\"192\" ColorG=\"192\" ColorB=\"192\" /><MinorGridLine ColorR=\"224\" ColorG=\"224\" ColorB=\"224\" /></Grid></TwoDimDataPlotArea>" +
                "<XAxis><Axis LogAxis=\"0\" LowVal=\"0\" HighVal=\"100\" AxisFormat=\"%3.0f\">" +
                "<LabelAxis Visible=\"1\" Label=\"Valve opening\" Unit=\"%\" Scale=\"1.2\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\" />" +
                "<AutoScaleManager doAutoScaleMin=\"0\" doAutoScaleMax=\"0\" AutoScaleMin=\"0\" AutoScaleMax=\"100\" /></Axis></XAxis>" +
                "<YAxis><Axis LogAxis=\"0\" LowVal=\"0\" HighVal=\"100\" AxisFormat=\"%3.0f\">" +
                "<LabelAxis Visible=\"1\" Label=\"Flow\" Unit=\"%\" Scale=\"1.2\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\" />" +
                "<AutoScaleManager doAutoScaleMin=\"0\" doAutoScaleMax=\"0\" AutoScaleMin=\"0\" AutoScaleMax=\"100\" /></Axis></YAxis>" +
                "<PlotData Visible=\"1\"><DataSets ShowSymbol=\"1\" ShowLine=\"1\">" +
                "<ConnectLine Thickness=\"1\" Style=\"0\" ColorR=\"0\" ColorG=\"0\" ColorB=\"255\" /><Symbol Scale=\"1\" Shape=\"0\" />" +
                "<DataSet><XY X=\"0\" Y=\"0\" /><XY X=\"25\" Y=\"25\" /><XY X=\"50\" Y=\"50\" /><XY X=\"75\" Y=\"75\" /><XY X=\"100\" Y=\"100\" /></DataSet>" +
                "</DataSets></PlotData>" +
                "<PlotData Visible=\"1\"><DataSets ShowSymbol=\"1\" ShowLine=\"1\">" +
                "<ConnectLine Thickness=\"1\" Style=\"2\" ColorR=\"255\" ColorG=\"0\" ColorB=\"0\" /><Symbol Scale=\"1\" Shape=\"1\" />" +
                "<DataSet><XY X=\"0\" Y=\"2\" /><XY X=\"25\" Y=\"5.3\" /><XY X=\"50\" Y=\"14.1\" /><XY X=\"75\" Y=\"37.6\" /><XY X=\"100\" Y=\"100\" /></DataSet>" +
                "</DataSets></PlotData>" +
                "<Legend Visible=\"1\"><Title Text=\"Characteristic\" Scale=\"1\" ColorR=\"0\" ColorG=\"0\" ColorB=\"0\" />" +
                "<LegItem VisibleInLegend=\"1\" DataVisible=\"1\" Type=\"Line\" SymbolShow=\"1\" LineShow=\"1\"><LegText Text=\"Linear\" />" +
                "<Line ColorR=\"0\" ColorG=\"0\" ColorB=\"255\" /><Symbol ColorR=\"0\" ColorG=\"0\" ColorB=\"255\" Shape=\"0\" /></LegItem>" +
                "<LegItem VisibleInLegend=\"1\" DataVisible=\"1\" Type=\"Line\" SymbolShow=\"1\" LineShow=\"1\"><LegText Text=\"Equal percentage\" />" +
                "<Line ColorR=\"255\" ColorG=\"0\" ColorB=\"0\" /><Symbol ColorR=\"255\" ColorG=\"0\" ColorB=\"0\" Shape=\"1\" /></LegItem>" +
                "</Legend></plot></value>");

            // RegisterInstance makes each of the first three registrations a single shared object.
            // The ContainerControlledLifetimeManager gives CxvSharedParameters one instance per
            // container, created on its first resolve.
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IHysysApplication>(new HostApplication());
            // The creator knows only valve, so any other handle resolves to null.
            container.RegisterInstance<IHysysViewableCreator>(new HostViewableCreator(valve));
            container.RegisterType<CxvSharedParameters>(new ContainerControlledLifetimeManager());

            // The interface gets both the object and the container before the FormBuilder is
            // handed it, so it is complete by the time the form is built.
            HysysInterface hysys = new HysysInterface();
            hysys.SetInterface(valve);
            hysys.SetContainer(container);

            // The Application exists before the form is built, and its Dispatcher is what the
            // Changed handler below posts to.
            Application app = new Application();
            Grid host = new Grid();
            FormBuilder builder = new FormBuilder(hysys);
            // The null moniker leaves the builder's root moniker unset, so the view shows valve
            // itself. XmlDocument.Load throws if Sample.odf is not next to the executable.
            builder.BuildOdfView(host, Path.Combine(AppContext.BaseDirectory, "Sample.odf"), "Main", null);
            // Refresh after the object's data changes, once the widget's own handling is done; the
            // writes of one action (a paste of many cells) bring one refresh.
            bool refreshPending = false;
            // Example: a paste writes three cells. The first write sets the flag and posts one
            // refresh; the second and third find the flag set and return. The posted delegate runs
            // after the current handling ends, so UpdateView runs once over all three values.
            valve.Changed += delegate
            {
                if (refreshPending)
                    return;
                refreshPending = true;
                app.Dispatcher.BeginInvoke(new Action(delegate
                {
                    // The flag is cleared before the update, so a change made during UpdateView
                    // queues a new refresh instead of being lost.
                    refreshPending = false;
                    builder.UpdateView();
                }));
            };

            Window window = new Window();
            window.Title = "Odf2Xaml sample form";
            window.Width = 420;
            window.Height = 320;
            window.Content = host;
            // Only an exact first argument of "monikertest" opens the test window. It opens on
            // Loaded, so its owner window is already shown, and ShowDialog blocks inside that
            // handler until the test window closes.
            if (args.Length > 0 && args[0] == "monikertest")
            {
                // Modal: its Close button is IsCancel.
                window.Loaded += delegate { new MonikerTest(hysys) { Owner = window }.ShowDialog(); };
            }
            // Run shows the window and runs the message loop until it closes; the posted refreshes
            // are processed inside this loop.
            app.Run(window);
        }

        private static void Put(InMemoryViewable viewable, string moniker, ViewableReqType type, string value)
        {
            // Put only sets a value: bounds checking is not disabled and the four trailing
            // arguments are passed as null.
            viewable.SetValue(moniker, value, type, ViewableDisableBoundsCheck.None, null, null, null, null);
        }
    }

    /// <summary>The host application: one document, in simulation mode.</summary>
    public class HostApplication : IHysysApplication, IHysysDocument
    {
        public IHysysDocument ActiveDocument
        {
            // The class is both the application and its document, so the active document is always
            // this same object.
            get { return this; }
        }

        public ProblemModes ActiveMode
        {
            // The mode is fixed; nothing in the host switches it.
            get { return ProblemModes.SimulationMode; }
        }
    }

    /// <summary>Finds the host's one object by its handle.</summary>
    public class HostViewableCreator : IHysysViewableCreator
    {
        private readonly IHysysViewable _viewable;

        public HostViewableCreator(IHysysViewable viewable)
        {
            _viewable = viewable;
        }

        public IHysysViewable GetViewableFromHandle(long handle)
        {
            // Any handle other than the object's own returns null.
            return handle == _viewable.ViewableHandle() ? _viewable : null;
        }
    }
}
