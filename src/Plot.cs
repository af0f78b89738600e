/*
 * Hosts a PlotWidget inside an ODF widget and keeps it filled with plot data fetched from the
 * field manager by plot description. On the first Loaded event it fetches the data once and hands
 * the XML string to the widget's parser. Each later UpdateView fetches again and compares the
 * SHA-256 hash of the text with the last one; only when they differ does it clear, reparse and
 * re-render. SetPlotData writes data back, and SendMessage forwards a text message to Hysys, both
 * addressed through the monikers when set. The LastPlotData setter keeps the stored hash in step
 * with the stored text.
 */
namespace Odf2Xaml
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Xml;
    using System.IO;

    using AspenTech.AspenHysys.Infrastructure;
    using AspenTech.ColumnAnalysis.UserInterfaces;
    

    public class Plot : OdfWidget
    {
        /// <summary>
        /// Initializes static members of the <see cref="Plot"/> class.
        /// </summary>
        static Plot()
        {
            //MinPlotSize must be 0, or Aspentech.Visualisation.Controls.Plot.PlotRenderEngine cannot handle the situation properly.
            AspenTech.Visualisation.Controls.Plot.PlotSupport.MinPlotSize = 0;
        }

        #region private members
        /// <summary>
        /// Lowercase hex SHA-256 of the last plot data seen, or empty when that data was null or
        /// empty; only the LastPlotData setter writes it.
        /// </summary>
        private string lastplotdataHashCode = "";
        private string _lastplotdata = "";
        private string LastPlotData
        {
            get { return _lastplotdata; }
            // Recomputing the hash here means a later fetch of identical text counts as unchanged
            // in UpdateView.
            set
            {
                _lastplotdata = value;
                if (_lastplotdata != null && _lastplotdata != "")
                {
                    using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
                    {
                        lastplotdataHashCode = GetSha256Hash(sha256Hash, _lastplotdata);
                    }
                }
                else
                    lastplotdataHashCode = "";
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Plot"/> class.
        /// </summary>
        public Plot()
        {
            // The widget is built at construction, while fetching data waits for the Loaded event.
            _control = new PlotWidget(this);
            Loaded += new RoutedEventHandler(Control_Loaded);
            _control.Loaded += new RoutedEventHandler(wpfControl_Loaded);
        }

        public String PlotDescription { get; set; }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once for the same element, and this flag keeps the
            // initial data load from running again.
            if (_bLoaded)
                return;

            WidgetLoaded();

            // At runtime, load plot data when widget is first loaded
            PlotWidget p = (PlotWidget) _control;
            // An empty description skips the fetch as well, whereas LoadPlotData itself only
            // rejects null.
            if (PlotDescription != null && PlotDescription != "")
                LoadPlotData(p);

            // the plot render engine does not apply the background color, so force it here.
            ApplyBackgroundColor(null);

            // Set last, so UpdateView does nothing until this first load has run.
            _bLoaded = true;
        }

        /// <summary>
        /// Loads the plot data.
        /// </summary>
        /// <param name="plot">The plot.</param>
        private void LoadPlotData(PlotWidget plot)
        {
            if (PlotDescription == null)
                return;

            string s;
            // desc is used only when there is no target moniker; with one, the root and target
            // monikers are joined and the bare description is passed separately.
            string desc = FormBuilder.ConcatenateMonikers(TargetMoniker, PlotDescription);
            if (TargetMoniker != null)
            {
                String rootMoniker = GetRootMoniker();
                string fullMoniker = FormBuilder.ConcatenateMonikers(rootMoniker, TargetMoniker);
                s = _fieldmgr.GetDataWithRoot(fullMoniker, ViewableReqType.Plot, PlotDescription);                
            }
            else
                s = _fieldmgr.GetData(ViewableReqType.Plot, desc);
            // Stored before the empty check, so a null or empty result resets the stored hash to
            // empty.
            LastPlotData = s;
            if (s == null || s == "")
                return;

            // Handing the XML to the parser is the only step here; unlike UpdateView, no Clear or
            // NewRender call is made.
            plot.Parser.XmlString = s;
        }

        public override void UpdateView()
        {
            if (!_bLoaded)
                return;

            bool bUpdateDataCache = false;

            String plotData = "";
            // This local shadows the field of the same name; the field is reached through this
            // further down.
            String lastplotdataHashCode = "";
            if (PlotDescription != null)
            {
                if (TargetMoniker != null)
                {
                    String rootMoniker = GetRootMoniker();
                    string fullMoniker = FormBuilder.ConcatenateMonikers(rootMoniker, TargetMoniker);
                    plotData = _fieldmgr.GetDataWithRoot(fullMoniker, ViewableReqType.Plot, PlotDescription);
                }
                else
                {
                    // Passes the bare description, while LoadPlotData passes the description
                    // joined to the target moniker.
                    plotData = _fieldmgr.GetData(ViewableReqType.Plot, PlotDescription);                    
                }
                // A null fetch leaves bUpdateDataCache false, so the plot on screen stays as it
                // is.
                if (plotData != null)
                {
                    using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
                    {
                        lastplotdataHashCode = GetSha256Hash(sha256Hash, plotData);
                    }

                    // Example: a fetch that returns the same text as last time gives the same
                    // hash, the compare returns 0, and nothing is redrawn.
                    if (String.Compare(lastplotdataHashCode, this.lastplotdataHashCode) != 0)
                    {
                        LastPlotData = plotData;
                        bUpdateDataCache = true;
                    }
                }
            }

            // Also taken when PlotDescription is null.
            if (bUpdateDataCache == false)
                return;

            PlotWidget p = (PlotWidget) _control;
            // Order matters here: the old content is cleared, the new XML goes to the parser, and
            // then a full render is requested.
            p.Clear();
            p.Parser.XmlString = plotData;
            p.NewRender();
        }

        public override XmlNode Export(XmlDocument doc)
        {
            // Exports only a Canvas element with the common properties; the plot data itself is
            // not written to the XML.
            XmlElement el = AddXElement(doc, "Canvas");
            CommonProperties(doc, el);

            return el;
        }

         /// <summary>
        /// SetPlotData allows user to ovewrite the plot data in HYSYS interface
        /// </summary>
        /// <param name="plotdata"></param>
        public void SetPlotData(string plotdata)
        {            
            // A widget with no description writes nothing and returns.
            if (PlotDescription == null)
                return;

            if (TargetMoniker != null)
            {
                String rootMoniker = GetRootMoniker();
                string fullMoniker = FormBuilder.ConcatenateMonikers(rootMoniker, TargetMoniker);
                _fieldmgr.SetDataWithRoot(fullMoniker, ViewableReqType.Plot, PlotDescription, plotdata);
            }
            else
            {
                _fieldmgr.SetData(ViewableReqType.Plot, PlotDescription, plotdata);
                
            }
            // Recording the written text means that a later UpdateView fetching the same text sees
            // an equal hash and skips the redraw.
            LastPlotData = plotdata;
        }

        /// <summary>
        /// SendMessage
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(String message)
        {
            if (PlotDescription == null)
                return;
            // Unlike the other methods, this also takes the moniker route when only a root moniker
            // exists and TargetMoniker is empty.
            String rootMoniker = _fieldmgr.GetRootMoniker();
            if (!String.IsNullOrEmpty(TargetMoniker) || !String.IsNullOrEmpty(rootMoniker))
            {
                string fullmonkier = FormBuilder.ConcatenateMonikers(GetRootMoniker(), TargetMoniker);
                Hysys.SendPlotMessageWithRoot(fullmonkier, PlotDescription, message);
                return;
            }           
             // With no moniker at all, the message is addressed by the description alone.
             Hysys.SendPlotMessage(PlotDescription, message);             
            
        }

        /// <summary>
        /// GetSha256Hash
        /// </summary>
        /// <param name="sha256Hash"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        private String GetSha256Hash(System.Security.Cryptography.SHA256 sha256Hash, String input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // x2 gives two lowercase hex digits per byte, so the 32-byte SHA-256 digest
                // becomes a 64-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
