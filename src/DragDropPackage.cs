using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Odf2Xaml
{
    /// <summary>
    /// Structure containing all data and methods relevant to dragging and dropping.
    /// </summary>
    public class DragDropPackage
    {
        /// <summary>
        /// Enumeration of all recognized drag drop data formats.
        /// </summary>
        public enum DataFormatEnum
        {
			/// <summary>
			/// Unknown format.
			/// </summary>
			WpfUnknownDragDropFormat = 0,
			/// <summary>
			/// Hysys format used in WPF ODF drag-drop.
			/// </summary>
			WpfHysysDragDropFormat = 1,
			/// <summary>
			/// AFAM Stream Export drag-drop format.
			/// </summary>
			WpfAFAMDragDropFormat = 2
        }

        /// <summary>
        /// Hysys format used in WPF ODF drag-drop.
        /// </summary>
        public const string DataFormat = "WpfHysysDragDropFormat";
        
    
        /// <summary>
        /// List of all regognized formats.
        /// </summary>
        public static readonly IList<string> RecognizedFormats = new List<string> { DataFormat, "WpfAFAMDragDropFormat" }.AsReadOnly();

        /// <summary>
        /// List of all connected variable viewable handles.
        /// </summary>
        public IEnumerable<long> ViewableHandles
        {
            get
            {
                // Returns the internal list itself, not a copy. Index i matches index i of the
                // row, column and descriptor sequences.
                return _handles;
            }
        }

        /// <summary>
        /// List of all connected variable row positions.
        /// </summary>
        public IEnumerable<int> rowPosition
        {
            get
            {
                return _rows;
            }
        }

        /// <summary>
        /// List of all connected variable column positions.
        /// </summary>
        public IEnumerable<int> colPosition
        {
            get
            {
                return _cols;
            }
        }

        /// <summary>
        /// List of all connected variable descriptors.
        /// </summary>
        public IEnumerable<string> VarDescs
        {
            get
            {
                return _vardescs;
            }
        }

        /// <summary>
        /// List of all original monikers.
        /// </summary>
        public List<string> OriginalMonikers
        {
            // The constructor fills this list through this property, so the live internal list is
            // returned.
            get
            {
                return _originalMonikers;
            }
        }
        
        /// <summary>
        /// constant StartDragDropOffset.
        /// </summary>
        public const double StartDragDropOffset = 5.0;

        /// <summary>
        /// source viewable handle.
        /// </summary>
        public long SourceHandle
        {
            get;
            set;
        }

        /// <summary>
        /// source id.
        /// </summary>
        public string SourceID
        {
            get;
            set;
        }

        /// <summary>
        /// process id.
        /// </summary>
        public int ProcessID
        {
            get;
            private set;
        }

        /// <summary>
        /// hetrogenous.
        /// </summary>
        public bool Hetrogenous
        {
            get;
            set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="format">drag-drop data format</param>
        /// <param name="xml">AFAM drag-drop xml data</param>
        public DragDropPackage(DataFormatEnum format = DataFormatEnum.WpfHysysDragDropFormat, string xml = null)
        {
            Hetrogenous = false;

            if (format == DataFormatEnum.WpfHysysDragDropFormat)
            {
                // The Hysys format stamps the current process; the AFAM format takes its process
                // ID from the XML instead.
                ProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
            }
            else if (format == DataFormatEnum.WpfAFAMDragDropFormat)
            {
                if (xml == null)
                {
                    throw new ArgumentNullException("AFAM xml can't be null");
                }
                var doc = new System.Xml.XmlDocument();
                // Malformed XML throws here, so no package is built.
                doc.LoadXml(xml);
                // The leading // finds the first DragDropPackage element at any depth, not only at
                // the root.
                System.Xml.XmlNode package = doc.SelectSingleNode("//DragDropPackage");

                int pid = 0;
                // ProcessID is set only when the attribute parses as an integer; otherwise it
                // keeps its default of 0.
                if (tryGetNodeAttribute(package, "ProcessID", out pid))
                {
                    ProcessID = pid;
                }

                long guid = 0;
                System.Xml.XmlNode guidNode = package.SelectSingleNode("Guid");
                string guidStr = string.Empty;
                // The guid stays 0 when the value attribute is absent. A zero guid skips every
                // lookup below, so no variable or moniker is recorded.
                if (tryGetNodeAttribute(guidNode, "value", out guidStr))
                {
                    guid = new AspenHysysUnmanagedWrapper.CRefsysAssayMgr().AFAMAssayStreamHandle(guidStr);
                }
				
                string refsysAssayName = string.Empty;
                System.Xml.XmlNode monikerNode = guidNode.SelectSingleNode("Moniker");
                tryGetNodeAttribute(monikerNode, "value", out refsysAssayName);
                foreach (System.Xml.XmlNode cutNode in monikerNode.SelectNodes("Cut"))
                {
                    string record = string.Empty;
                    if (tryGetNodeAttribute(cutNode, "value", out record))
                    {
                        foreach (System.Xml.XmlNode propNode in cutNode.SelectNodes("Property"))
                        {
                            string property = string.Empty;
                            if (tryGetNodeAttribute(propNode, "value", out property))
                            {
                                // With assay "A", cut "-1" and property "3" this gives "A.-1.3".
                                string originalMoniker = string.Format("{0}.{1}.{2}", refsysAssayName, record, property);
                                string varDesc = string.Empty;
                                long viewableHandle = 0;
                                if (guid != 0)
                                {
                                    AspenHysysUnmanagedWrapper.CDragDropHelper.FindActualVariableMsg(guid, originalMoniker, ref viewableHandle, ref varDesc);
                                }
                                // Only properties that resolve to a nonzero handle and a non-empty
                                // descriptor are kept.
                                if (viewableHandle != 0 && !string.IsNullOrEmpty(varDesc))
                                {
                                    // A handle and descriptor pair already present is skipped, but
                                    // its moniker is still recorded below.
                                    if (CanAddVariable(viewableHandle, varDesc))
                                    {
                                        // The property value becomes the row and the cut value
                                        // becomes the column. Both must be integers, or int.Parse
                                        // throws and construction fails.
                                        AddConnectedVariable(viewableHandle, varDesc, int.Parse(property), int.Parse(record));
                                    }
                                    if (!OriginalMonikers.Contains(originalMoniker))
                                    {
                                        OriginalMonikers.Add(originalMoniker);
                                    }
                                }
                            }
                        }
                    }
                }
                //Normalizing the Rows and columns by removing the e.g. -2 and -1 from cut number and record number.
                //e.g. If there are three cuts e.g. -2, -1, and 0 then we need to normalize them to 0, 1 and 2. e.g. if there are two records two and three then normalizing them to 0 and 1
                normalizePositions();
            }
            else
            {
                // This also covers WpfUnknownDragDropFormat.
                throw new ArgumentException("Unknown Format For Drag Drop");
            }
        }

        /// <summary>
        /// Try to get integer attribute value from the given node.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="attribute">attribute name</param>
        /// <param name="value">value</param>
        /// <returns>True if value is found.</returns>
        private bool tryGetNodeAttribute(System.Xml.XmlNode node, string attribute, out int value)
        {
            // When the attribute is missing, the caller sees -32767. When it is present but not an
            // integer, TryParse leaves 0.
            value = -32767;

            string svalue = string.Empty;
            bool success = tryGetNodeAttribute(node, attribute, out svalue);
            if (success)
            {
                if (!int.TryParse(svalue, out value))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Try to get the given attribute value from the given node.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="attribute">attribute name</param>
        /// <param name="value">value</param>
        /// <returns>True if value is found as String.</returns>
        private bool tryGetNodeAttribute(System.Xml.XmlNode node, string attribute, out string value)
        {
            bool success = false;
            value = string.Empty;
            // An attribute that is present but empty still counts as found and yields an empty
            // string.
            if (node != null && node.Attributes[attribute] != null)
            {
                value = node.Attributes[attribute].Value;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Normalize all row and column positions.
        /// </summary>
        private void normalizePositions()
        {
            // Min throws on an empty sequence, so each axis is checked for items first.
            if (rowPosition.Count() > 0)
            {
                int rowmin = rowPosition.Min();
                for (int i = 0; i < _rows.Count; i++)
                {
                    _rows[i] = _rows[i] - rowmin;
                }
            }
            if (_cols.Count > 0)
            {
                int colmin = _cols.Min();
                for (int i = 0; i < _cols.Count; i++)
                {
                    _cols[i] = _cols[i] - colmin;
                }
            }
        }

        /// <summary>
        /// Gets the data format and object from given drag-drop args.
        /// </summary>
        /// <param name="e">DragEventArgs</param>
        /// <param name="retObject">object</param>
        /// <returns>drag-drop data format</returns>
        public static DragDropPackage.DataFormatEnum GetDataFormatAndObject(DragEventArgs e, out object retObject)
        {
            retObject = null;
            DataFormatEnum dataformat = DataFormatEnum.WpfUnknownDragDropFormat;
            // The first recognized format present wins, in list order. Enum.TryParse works here
            // because each format string equals an enum member name.
            foreach (string f in RecognizedFormats)
            {
                if (e.Data.GetDataPresent(f))
                {
                    if (Enum.TryParse<DataFormatEnum>(f, out dataformat))
                    {
                        retObject = e.Data.GetData(f);
                    }
                    // The search stops at the first present format even if parsing or GetData
                    // gives nothing.
                    break;
                }
            }
            // Data that is present but null is reported as unknown, so a known format always comes
            // with an object.
            if (retObject == null)
            {
                dataformat = DataFormatEnum.WpfUnknownDragDropFormat;
            }

            return dataformat;
        }

        /// <summary>
        /// Check if given variable and viewable handle can be added to this object.
        /// </summary>
        /// <param name="viewableHandle">viewable handle</param>
        /// <param name="varDesc">variable descriptor</param>
        /// <returns>
        /// True if variable can be added.
        /// False if variable is null or it already exists in list.
        /// </returns>
        public bool CanAddVariable(long viewableHandle, string varDesc)
        {
            if (viewableHandle == 0 || string.IsNullOrEmpty(varDesc))
            {
                return false;
            }

            // The four lists run in parallel, so index i in each one describes the same variable.
            // A duplicate needs both the handle and the descriptor to match; the same handle with
            // another descriptor is allowed.
            for (int i = 0; i < _handles.Count(); i++)
            {
                if (_handles[i] == viewableHandle)
                {
                    if (_vardescs[i] == varDesc)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Add given variable and viewable handle to this object.
        /// </summary>
        /// <param name="viewableHandle">viewable handle</param>
        /// <param name="varDesc">variable descriptor</param>
        /// <param name="rowPos">row position</param>
        /// <param name="colPos">column position</param>
        public void AddConnectedVariable(long viewableHandle, string varDesc, int rowPos, int colPos)
        {
            // All four lists are appended together to keep their indices aligned. Nothing is
            // checked here; the constructor calls CanAddVariable first.
            _handles.Add(viewableHandle);
            _vardescs.Add(varDesc);
            _rows.Add(rowPos);
            _cols.Add(colPos);
        }

        /// <summary>
        /// viewable handle list.
        /// </summary>
        private List<long> _handles = new List<long>();

        /// <summary>
        /// row position list.
        /// </summary>
        private List<int> _rows = new List<int>();

        /// <summary>
        /// column position list.
        /// </summary>
        private List<int> _cols = new List<int>();

        /// <summary>
        /// variable descriptor list.
        /// </summary>
        private List<string> _vardescs = new List<string>();

        /// <summary>
        /// original monikers list.
        /// </summary>
        private List<string> _originalMonikers = new List<string>();
    }
}
