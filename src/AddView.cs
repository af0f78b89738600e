using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class AddType
    {
        /// <summary>
        /// The internal name of the type that is allowed in this selection
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// The moniker of the creation method object which has an input to enter a custom label.
        /// </summary>
        public string Moniker { get; set; }

        /// <summary>
        /// Optional ID Specifying which specific constructor of a factory method to choose to retrieve octet types.
        /// </summary>
        public string FactoryId { get; set; }
    }

    /// <summary>
    /// Hosts a nested ODF view in a Grid. With Moniker ":" it is built from memory when possible;
    /// otherwise the ODF file name is read through the moniker and the view is rebuilt whenever
    /// that name changes.
    /// </summary>
    public class AddView : OdfWidget
    {
        private bool _dynamic;
        private string _lastresult = null;
        private string _buildername = null;
        public AddView()
        {
            _control = new Grid();
            _dynamic = false;
            _buildername = null;
        }

        /// <summary>
        /// Determine how to fit the view inside the container grid control.
        /// Valid values are:
        ///  "none"
        ///  "stretch"
        ///  "expand"
        /// </summary>
        public string Sizing { get; set; }

        /// <summary>
        /// Names of a named form (section) inside the odf file we are using to populate the control.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Load the widget.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="colpos"></param>
        public void Load(Grid parent, int colpos)
        {
            Grid control = _control as Grid;
            parent.Children.Add(_control);
            Grid.SetColumn(_control, colpos);

            // ":" tries the in-memory builder first. Dynamic loading is used only when BuildView
            // returns false.
            if (Moniker == ":")
            {
                control.Children.Clear();
                // A name is assigned only when the grid has none, so a name set by an earlier
                // LoadView is kept.
                if (string.IsNullOrEmpty(control.Name))
                {
                    control.Name = "VF_" + ViewName; //To ensure unique names
                }
                if (!_fieldmgr.Builder.BuildView(control, ViewName, Moniker))
                {
                    //Object not in memory, revert to dynamically loading ODF file
                    _dynamic = true;
                    LoadView();
                }
            }
            //Note that Moniker will be null in the case that the moniker is just $CASENAME$/ and Op No Existing Casename is exported
            else if (Moniker != null)
            {
                _dynamic = true;
                LoadView();
            }
        }

        public override void UpdateView()
        {
            // Only dynamically loaded views refresh here. Views built from memory stay as first
            // built.
            if (_dynamic)
            {
                LoadView();
            }
        }

        /// <summary>
        /// Dynamically reload the nested odf file.
        /// </summary>
        private void LoadView()
        {
            string var;
            if (string.IsNullOrEmpty(ViewName))
            {
                // Moniker "X:" with no ViewName gives "X:ODFFileName.0". With ViewName "Main" it
                // gives "X:ODFFileName.0(Main)".
                var = Moniker + "ODFFileName.0";
            }
            else
            {
                var = Moniker + "ODFFileName.0(" + ViewName + ")";
            }
            string result = _fieldmgr.GetData(ViewableReqType.GetHints, var, null, null, null, null, null, null);
            // A null or unchanged hint returns before the grid is cleared, so repeated updates
            // keep the current view and skip a rebuild.
            if (result == null || result == _lastresult)
            {
                return;
            }
            _lastresult = result;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);

            string filename = null;
            XmlNode node = doc.SelectSingleNode("value/text");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                filename = node.InnerText;
            }
            else if (Moniker == "UserAssay.500:" && Global.formbuilder != null)
            {
                // The actual ODF file for _this_ UserAssay is always stored in the root folder of the .hsc file. We can
                // calculate this from the ODFFile property of the FormBuilder instance that initially loaded the ODF file.
                // Unfortunately there is no appropriate moniker to get this information from.
                string currentOdf = Global.formbuilder.ODFFile;
                if (currentOdf != "")
                {
                    // A path with no backslash leaves filename null, so the grid is cleared and
                    // left empty.
                    int i = currentOdf.LastIndexOf('\\');
                    if (i >= 0)
                    {
                        // "C:\cases\a.odf" becomes "C:\cases\UserAssay.odf".
                        filename = currentOdf.Substring(0, i + 1) + "UserAssay.odf";
                    }
                }
            }
            if (Moniker == ":" && filename != null)
            {
                string typeName = Path.GetFileNameWithoutExtension(filename).ToLowerInvariant();
                // Matches case-insensitively on the file name without extension. Any name starting
                // with "aplus" or "sa" is redirected to ASISocket.odf in the same folder.
                if (typeName.StartsWith("aplus") || typeName.StartsWith("sa"))
                {
                    int i = filename.LastIndexOf('\\');
                    if (i >= 0)
                    {
                        filename = filename.Substring(0, i + 1) + "ASISocket.odf";
                    }
                }
            }

            Grid control = _control as Grid;
            // Clearing happens even when no file name was found, so the view is then empty.
            control.Children.Clear();
            if (filename != null)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(filename);
                if (!string.IsNullOrEmpty(name))
                {
                    // The previous builder is deleted before a new one is registered, so at most
                    // one builder per AddView stays live.
                    if (_buildername != null)
                    {
                        _fieldmgr.Builder.DeleteBuilder(_buildername);
                    }
                    // File "Feed.odf" with ViewName "Main" gives "VF_FeedMain". A null ViewName
                    // adds nothing.
                    _buildername = "VF_" + name + ViewName;
                    control.Name = _buildername;
                    _fieldmgr.Builder.BuildOdfView(control, filename, ViewName, Moniker);
                }
            }
        }

        /// <summary>
        /// Deletes this widget's builder before base removal so it does not outlive the widget.
        /// </summary>
        public override void Remove()
        {
            if (!string.IsNullOrWhiteSpace(_buildername))
            {
                _fieldmgr.Builder.DeleteBuilder(_buildername);
                _buildername = null;
            }
            base.Remove();
        }
    }
}
