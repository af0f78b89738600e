using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;
using AspenHysysUnmanagedWrapper;
using Localization = AspenTech.AspenHysys.Localization;

namespace Odf2Xaml
{
    /// <summary>
    /// Describes one row or column of data bound to a matrix. It covers how moniker data becomes
    /// cell text, how changes are pushed as cell updates, and how large worksheet data gets a
    /// placeholder shape before values are fetched.
    /// </summary>
    public class MatrixInfo:OdfWidget
    {
        protected PopupComboBox _popup = null;
        private string _labeldata = null;
        protected string _unitFromVarType = null; // to hold unit based on var type.
        private string _flyByDescription = null;
        public MatrixInfo() : base()
        {
        }
        public PopupComboBox Popup { get { return _popup; } }
        public string UnitFromVarType { get { return _unitFromVarType; } }
        public string FlyByDescription
        {
            get
            {
                return _flyByDescription;
            }
            set
            {
                // A null or empty value is ignored and the previous description is kept.
                // Otherwise, everything up to and including the first literal backslash-n pair is
                // dropped, then a leading quote-n pair is dropped, and every remaining quote-n
                // pair becomes a line break. For example, Title\n"nA"nB yields A, a line break,
                // then B.
                string str = value;

                if (!string.IsNullOrEmpty(str))
                {
                    if (str.Contains("\\n"))
                    {
                        // Only text after the first occurrence survives; later backslash-n pairs
                        // stay as typed.
                        str = str.Substring(str.IndexOf("\\n") + "\\n".Length);
                    }

                    if (str.StartsWith("\"n"))
                    {
                        str = str.Substring(str.IndexOf("\"n") + "\"n".Length);
                    }

                    if (str.Contains("\"n"))
                    {
                        str = str.Replace("\"n", Environment.NewLine);
                    }

                    _flyByDescription = str;
                }

            }
        }

        public virtual PopupComboBox GetPopup()
        {
            return _popup;
        }

        public virtual PopupComboBox GetPopup(XmlNode node)
        {
            return _popup;
        }

        private MatrixBase _matrix = null;

        public MatrixBase Matrix
        {
            get { return _matrix; }
            set 
            {
                _matrix = value;

                // This only ever sets the flag to true and never clears it. Assigning null leaves
                // the previous matrix untouched.
                if (_matrix != null && this is SpreadSheetMatrixInfo)
                {
                    _matrix.IsDropToSpreadSheet = true;
                }
            }
        }
        public string Label { get; set; }   // static label
        public string LabelWithUnits { get; set; }    // static label with units support
        public string EmptyText { get; set; }    // showing text when there's no data in a value
        public string ShowCellUnits { get; set; }    // for monikers with 2D data, put the corresponding unit of the cell text.
        public string Format { get; set; }    // format of the displayed text
        public string TimeFormat { get; set; }    // Spreadsheet time format setting, hh:mm.
        public string RunDirection { get; set; }
        public int Index { get; set; }  // index of row label in matrix
        public int ColIndex { get; set; }  // Index of the column(HMatrix)where the data is coming from
        public int TotalColumn { get; set; }
        public string BoldLabel { get; set; }   // label bold
        public string VarTypeMoniker { get; set; }   //type moniker for unit text
        public string NoUnitsInLabel { get; set; }  // Hide units in a given label
        public string Units { get; set; }   // default unit for data.
        public string UnitTypeMoniker { get; set; } // Unit type moniker to set the proper unit for a given variable.
        public string AlignWest { get; set; }   // enforce align text to west (left). no matter what kind of data.(for row label)
        public string NoCreate { get; set; }        // no creation if material does not exist.
        public string SpecEmpty { get; set; }    // show empty when it's a Spec
        public string Sort { get; set; }        // auto sort by dimension
        public string HiddenText { get; set; }   // Text shown if a variable is hidden. E.g. hmm or ---.
        public string Expand { get; set; }      // expand matrix in dynamic mode
        public string DisableVariableBoundChecking { get; set; } // If true, do not let app to check the bound for OLE. Default false.
        public string BGColourMoniker { get; set; } // the leading-to monikers for retrieving colour information, color/browmatl.
        public string DisableColor { get; set; }    // If true, bgcolor of the cell will be white.

        // Value type of Moniker
        public virtual ViewableReqType DataType
        {
            get
            {
                return ViewableReqType.eVT_ViewableValue;
            }
        }
        // Flag to tell whether an widget can be dragged into a empty cell on HMatrix
        public virtual bool IsControlAllowedDrag
        {
            get
            {
                return false;
            }
        }
        public virtual void OnLoaded()
        {
            _bLoaded = true;

            // Added to retrieve label information for indexed monikers for row labels.
            // Moved from GetCellText for performance, was getting called for every scan.

            if (LabelMoniker != null)
            {
                // The cached text is the baseline UpdateView compares against. The label document
                // is expected to have a child of a child.
                XmlDocument labelData = GetLabelData(LabelMoniker, Moniker, 0);
                if (labelData != null)
                {
                    _labeldata = labelData.FirstChild.FirstChild.InnerText;
                }
            }
        }
        //in the sub-class MatricInfo, it careful to over write this function to handle the custom click event.
        public virtual void CellSelected(XmlNode node)
        {
        }

        /// <summary>
        /// Matrix must be assigned before this is called.
        /// </summary>
        public void UpdateMatrix()
        {
            Matrix.FilterSet(this);
        }

        // used by the dynamic query support of the item combo box to update the data.
        public void UpdateData(string coladdr, string rowaddr, string data)
        {
            if (_lastdata == null)
            {
                return;
            }

            int nX = 0;
            if (int.TryParse(coladdr, out nX))
            {
                nX++;
            }

            int nY = 0;
            if (int.TryParse(rowaddr, out nY))
            {
                nY++;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_lastdata);
            // Positions arrive zero-based but XPath counts from one, hence the increments. For
            // example, column 2 and row 0 select value[3]/array/value[1]. An unparsable address
            // stays 0, which matches no XPath position, so the lookup falls through to the next
            // pattern.
            XmlNode node = doc.SelectSingleNode("value/array/value[" + nX + "]/array/value[" + nY + "]");
            // Fallbacks in order: a row of one-dimensional data, then the single root value. The
            // first match wins.
            if (node == null)
            {
                node = doc.SelectSingleNode("value/array/value[" + nY + "]");
            }

            if (node == null)
            {
                node = doc.SelectSingleNode("value");
            }

            if (node != null)
            {
                // The new text replaces the matched node's first child, so that node must have
                // one. _lastdata is rewritten so later updates see the edit.
                node.FirstChild.InnerText = data;
                _lastdata = doc.OuterXml;
            }
        }

        /// <summary>
        /// Decides between a full reload of the matrix and a cell-by-cell update. While
        /// ToBeReloaded stays set, calls return at once, so repeated changes request only one
        /// reload. _loadeddata must not be null here.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (Matrix.ToBeReloaded == true)
            {
                return;
            }

            if (lastdata == null)
            {
                Matrix.ToBeReloaded = true;
                return;
            }

            XmlDocument olddata = new XmlDocument();
            olddata.LoadXml(lastdata);

            XmlNode node1 = olddata.DocumentElement.SelectSingleNode("/value/array");
            XmlNode node2 = _loadeddata.DocumentElement.SelectSingleNode("/value/array");

            // Added for handling single value monikers
            XmlNode unit1 = olddata.DocumentElement.SelectSingleNode("/value/Unit");
            XmlNode unit2 = _loadeddata.DocumentElement.SelectSingleNode("/value/Unit");

            // When neither side has an array, single values are compared through their root value
            // nodes.
            if (node1 == null && node2 == null)
            {
                node1 = olddata.SelectSingleNode("value");
                node2 = _loadeddata.SelectSingleNode("value");
            }

            if (node1 != null && node2 != null)
            {
                // With a BGColourMoniker set, this branch neither reloads nor scans; GetCellText
                // shows no text in that mode.
                if (String.IsNullOrEmpty(BGColourMoniker) == true)
                {
                    Matrix.ToBeReloaded = true;
                    return;
                }
            }
            else if (node1 == null && node2 != null)
            {
                // The new data gained an array the old data lacked, so cells cannot be matched one
                // to one.
                Matrix.ToBeReloaded = true;
                return;
            }
            else if (this.Matrix is HMatrix && unit2 != null && unit2 != unit1)
            {
                // For an HMatrix whose new data carries a Unit node, the units are compared as
                // node objects from two different documents.
                Matrix.ToBeReloaded = true;
                return;
            }
            else
            {
                // if row count and column count remain unchanged, scan for the updated cells
                ScanUpdated(olddata.DocumentElement, _loadeddata.DocumentElement, -1);
            }
        }

        // a mechanism to update any built-in indexes associated with the widget
        public override void UpdateView()
        {
            base.UpdateView();

            // Update label data
            if (LabelMoniker != null)
            {
                XmlDocument labelData = GetLabelData(LabelMoniker, Moniker, 0);
                if (labelData != null)
                {
                    string labelData01 = labelData.FirstChild.FirstChild.InnerText;
                    // A changed label text forces a full reload and becomes the new baseline.
                    if (labelData01 != _labeldata)
                    {
                        Matrix.ToBeReloaded = true;
                        _labeldata = labelData01;
                    }
                }
            }
        }

        public virtual string Validate(string data)
        {
            return data;
        }
        #region Implementing override functions

        // Our private functions
        private void ScanUpdated(XmlNode lastnode, XmlNode newnode, int addr)
        {
            int addr1 = 0;
            int addr2 = 0;

            if (addr < 0)
            {
                addr1 = 0;
            }
            else
            {
                addr1 = addr;
            }            

            // either of the node below is supposed to be outer-most "value" node.
            while (lastnode != null && newnode != null)
            {
                if (lastnode.InnerXml != newnode.InnerXml)
                {
                    // Descends only when both sides hold an array. If just one does, the whole
                    // node is pushed as one cell update.
                    if (lastnode.FirstChild.Name == "array" && newnode.FirstChild.Name == "array")
                    {
                        // multiple switch, need to go to inner nodes for details
                        XmlNode node1 = lastnode.FirstChild.FirstChild;
                        XmlNode node2 = newnode.FirstChild.FirstChild;
                        // The current addr1 becomes the fixed outer index of the nested walk.
                        ScanUpdated(node1, node2, addr1);
                    }
                    else
                    {
                        // single switch, need to do the job at this level.
                        string s = MakeAddress(addr1, addr2, addr);
                        Matrix.UpdateCell(this, s, newnode);
                    }
                }

                lastnode = lastnode.NextSibling;
                newnode = newnode.NextSibling;

                if (addr < 0)
                {
                    addr1++;
                }
                else
                {
                    addr2++;
                }
            }

            // New data is longer: each extra node is added at the next address, continuing the
            // counter from the paired walk.
            if (lastnode == null && newnode != null)
            {
                while (newnode != null)
                {
                    string s = MakeAddress(addr1, addr2, addr);
                    Matrix.AddCell(this, addr1, s, newnode);

                    newnode = newnode.NextSibling;

                    if (addr < 0)
                    {
                        addr1++;
                    }
                    else
                    {
                        addr2++;
                    }
                }
            }

            // Old data is longer: cells past the end of the new data are cleared.
            if (lastnode != null && newnode == null)
            {
                while (lastnode != null)
                {
                    string s = MakeAddress(addr1, addr2, addr);
                    Matrix.ClearCell(this, s);

                    lastnode = lastnode.NextSibling;

                    if (addr < 0)
                    {
                        addr1++;
                    }
                    else
                    {
                        addr2++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the space-separated address from Index and the two counters. In a nested call the
        /// sibling counter comes first, so Index 3, outer 2, inner 5 gives "3 5 2". At the outer
        /// level, sibling 2 gives "3 2 0".
        /// </summary>
        private string MakeAddress(int addr1, int addr2, int addr)
        {
            if (addr >= 0)
            {
                return Index.ToString() + " " + addr2.ToString() + " " + addr1.ToString();
            }
            else
            {
                return Index.ToString() + " " + addr1.ToString() + " " + addr2.ToString();                
            }
        }
        #endregion

        /// <summary>
        /// Checks run in a fixed order: readiness, colour mode, hidden, empty, then formatting and
        /// units. A hidden value wins over an empty one, and neither gets units appended.
        /// </summary>
        public virtual string GetCellText(XmlNode node)
        {
            if (IsReady(node) == false)
            {
                return string.Empty;
            }

            if (String.IsNullOrEmpty(BGColourMoniker) == false)
            {
                // If we there is a bgcolor moniker then the moniker text does not display.
                return string.Empty;
            }

            string s;
            if (node.FirstChild.Name == "array")
            {
                // Dynamic query
                // But for now, the first entry will be displayed

                // it is supposed to be the first entry, as the primary one
                s = node.FirstChild.FirstChild.InnerText;
            }
            else
            {
                s = node.FirstChild.InnerText;
            }

            if (HiddenString(s))
            {
                if (HiddenText == null)
                {
                    return "xxx";
                }
                return HiddenText;
            }

            if (EmptyString(s))
            {
                // Only the spreadsheet branch returns a value equal to Str_Empty as is; the other
                // branch turns it into an empty string. In both, EmptyText takes precedence over
                // RunDirection, and "Same" is matched case-sensitively.
                if (this is SpreadSheetMatrixInfo)
                {
                    if (EmptyText != null)
                    {
                        return EmptyText;
                    }
                    else if (RunDirection != null && RunDirection == "Same")
                    {
                        return Localization.ODFWidgetRes.Str_Empty;
                    }
                    else if (s == Localization.ODFWidgetRes.Str_Empty)
                    {
                        return s;
                    }
                    
                    // show an empty text when there's no input string for it.
                    return "";
                }
                else
                {
                    if (EmptyText != null)
                    {
                        return EmptyText;
                    }
                    else if (RunDirection != null && RunDirection == "Same")
                    {
                        return Localization.ODFWidgetRes.Str_Empty;
                    }
                    
                    // show an empty text when there's no input string for it.
                    return "";
                }

            }

            //Support Time Format.
            if (!(this is NumericMatrixInfo) && !(this is TextMatrixInfo))
            {
                // Numeric and text widgets skip this conversion.
                s = ConvertStringToFormat(s, Format);
            }
            
            // ShowCellUnits matches "True" in any case. A unit from the variable type outranks the
            // cell's own Unit child.
            if (string.Equals(ShowCellUnits, "True", StringComparison.OrdinalIgnoreCase) == true)
            {
                string strUnit = null;
                if (_unitFromVarType != null)
                {
                    strUnit = _unitFromVarType;
                }
                else
                {
                    XmlNode node1 = node.SelectSingleNode("Unit");
                    if (node1 != null)
                    {
                        strUnit = node1.InnerText;
                    }
                }
                
                if (strUnit != null)
                {
                    s = s + " " +  strUnit;
                }
            }

            return s;
        }

        // this serves as a stub, where we can create different error messages depending on the usage case.
        public virtual string AdjustMessage(string message)
        {
            return message;
        }

        // message for delete (#) button
        private string _deleteMessage = null;
        public string DeleteMessage 
        { 
            get { return _deleteMessage; }
            set 
            {
                // TR# 363345: The value for Delete Message is present in the
                //             ODF file as "Deleted\"" and hence we need to remove the "\"".
                if (value != null && value.Contains("\\\""))
                {
                    // Every backslash-quote pair is removed, not only a trailing one.
                    _deleteMessage = value.Replace("\\\"", "");
                }
                else
                {
                    _deleteMessage = value;
                }
            }
        }

        // this is a stub, implemented for OutputVariable to implement grey-out function when
        // there is no data available
        public virtual bool IsInfoEmpty()
        {
            // For a worksheet matrix with a large range, GetHysysData returns the placeholder
            // harness, so this reports non-empty before any values are fetched.
            string str = GetHysysData();
            return String.IsNullOrEmpty(str);
        }

        public virtual string GetCellUnitText(XmlNode node)
        {
            string str = null;

            XmlNode node1 = node.SelectSingleNode("Unit");
            if (node1 != null)
            {
                str = node1.InnerText;
            }
            
            return str;
        }

        // for single value or column based data, get the accumulated string representation of all the cells, each on its own line.
        public string GetMultilineCellText(XmlNode node)
        {
            // Readiness is checked for the first node only. Later siblings go through GetCellText,
            // which returns empty text for unready cells.
            if (IsReady(node) == false)
            {
                return string.Empty;
            }

            string s = "";
            int count = 0;
            List<string> tempText = new List<string>();

            while (node != null)
            {
                string tmp = GetCellText(node);
                if (tmp != null)
                {
                    tempText.Add(tmp);                  
                }

                node = node.NextSibling;
                count++;
            }

            // The result is Str_Empty only when every collected text equals it. Otherwise those
            // entries are dropped and the rest are joined with CRLF.
            bool isEmpty = false;

            foreach (string s01 in tempText)
            {
                if (s01 == Localization.ODFWidgetRes.Str_Empty)
                {
                    isEmpty = true;
                    continue;
                }
                else
                {
                    isEmpty = false;
                    break;
                }
            }

            if (isEmpty == false)
            {
                foreach (string s01 in tempText)
                {
                    if (s01 != Localization.ODFWidgetRes.Str_Empty)
                    {
                        s = s + s01 + "\r\n";
                    }
                }
            }
            else
            {
                s = Localization.ODFWidgetRes.Str_Empty;
            }

            // remove last carriage return
            while (s.EndsWith("\r\n"))
            {
                // Strips every trailing CRLF, so trailing cells with empty text leave no blank
                // lines, but empty cells in the middle still do. For example, texts "1", "", "2",
                // "" give "1", a blank line, then "2".
                s = s.Remove(s.Length - "\r\n".Length);
            }

            return s;
        }

        public virtual void UpdateEnumList(XmlNode root)
        {
            // for the convenience of subclasses.
        }

        // helper function to handle dynamic query value nodes.
        protected XmlNode LocateLeafValueNode(XmlNode node)
        {
            // A null node, or one without children, is returned unchanged.
            if (node != null && node.FirstChild != null && node.FirstChild.Name == "array")
            {
                // it is supposed to be the first entry, as the primary one.
                node = node.FirstChild.FirstChild;
            }
            return node;
        }

        // For Copying to clipboard - per cell
        public virtual CPCBRetVal DataCopyLabels(XmlNode leftcol, int x, int y, string labelMoniker, string displayHeader, bool doit)
        {     
            // Returns CPCBRetVal_Nothing even after labels were added.
            CPCBRetVal retVal = CPCBRetVal.CPCBRetVal_Nothing;

            if (doit == true)
            {
                // Nothing is copied when there is neither a left-column cell nor a display header.
                if (leftcol == null && displayHeader == null)
                {
                    return retVal;
                }

                // An HMatrix label sits in a row, so x becomes -1; a Matrix label sits in a
                // column, so y becomes -1.
                if (this.Matrix is HMatrix) // Row label for Transpose
                {
                    x = -1; // Row label do not have X index. 
                }
                else if (this.Matrix is Matrix) // Column labels for Normal Matrix
                {
                    y = -1; // Column label do not have Y index.
                }

                // Add the label moniker only when there is a valid one
                if (string.IsNullOrEmpty(labelMoniker) == false)
                {
                    // Add hyperlink capability for copy to spreadsheet
                    // Send the viewable handle (not to be confused with the composite view handle)
                    // from the matrix to which this item is associated with.
                    
                    CHysysClipboardMgrHelper.CBAddVariable(this.GetViewableHandle(), labelMoniker, x, y);
                }

                // Add the variable name as text 
                string strLabel = LabelWithUnits == null ? Label : LabelWithUnits;

                // for column based matrix, the column header text needs to be taken from display header
                if (y == -1)
                {
                    // If a display header is available then use it instead of label.
                    // This is mainly two support Header in Transpose Mode
                    if (displayHeader != strLabel && displayHeader != null)
                    {
                        strLabel = displayHeader;
                    }
                }

                // For transposed matrix, the row label headers are in the cells lying on the left column in pop-up.
                // If such headers are available, then use them instead.
                if (x == -1 && leftcol != null && string.IsNullOrEmpty(leftcol.InnerText) == false)
                {
                    strLabel = leftcol.InnerText;
                }

                // The text added is the last choice that applies: LabelWithUnits over Label, then
                // a differing display header for column labels, then non-empty left-column text
                // for row labels.
                CHysysClipboardMgrHelper.CBAddText(strLabel, x, y);
            }
            return retVal;
        }

        public virtual CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            // if nothing is done, return 0, other wise, telling the MC that something is done.
            CPCBRetVal retVal = CPCBRetVal.CPCBRetVal_Nothing;
            
            // Returns CPCBRetVal_Nothing whether or not a variable was added.
            if(doit == true) 
            {       
                // Add a hyperlinked variable
                long matlViewableHandle = GetViewableHandle();
                long varViewableHandle = 0;
                string statusMsg = null;

                // Find the actual variable handle and the status message for the moniker.
                CDragDropHelper.FindActualVariableMsg(matlViewableHandle, targetMoniker, ref varViewableHandle, ref statusMsg);
                
                // Add the variable as a hyperlinked
                CHysysClipboardMgrHelper.CBAddVariable(varViewableHandle, statusMsg, x, y);
            }

            return retVal;
        }
        
        public virtual CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            // if nothing is done, return Nothing, other wise, telling the MC that something is done.
            CPCBRetVal retVal = CPCBRetVal.CPCBRetVal_Nothing;            
            return retVal;
        }

        public virtual void DataClear(XmlNode cell, string targetMoniker)
        {
            // Clearing writes an empty string to targetMoniker with this widget's DataType.
            _fieldmgr.SetData(DataType, targetMoniker, String.Empty, null, null, null, null);
        }

        // Check to see if the cell is ready to be read by widget
        protected bool IsReady(XmlNode cellNode)
        {
            // Only an explicit loaded child reading False, in any case, marks a cell not ready. A
            // missing loaded child counts as ready, and a null cell counts as not ready.
            // Placeholder cells from GenerateValueHarness carry loaded false, so GetCellText
            // renders them as empty.
            if (cellNode != null)
            {
                XmlNode loadedNode = cellNode.SelectSingleNode("loaded");
                if (loadedNode != null && String.Equals(loadedNode.InnerText, "False", StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        // The widget attached to a worksheet matrix should request data differently.
        // In this case, the widget attached to a WorkSheetMatrix should get the data for WorkSheet Matrix, and
        // when there are dynamic query task, the data is first gotten only for the indeces for the current cells, all for the remaining
        // cells can be loaded later.
        // Note that dymamic query is not currently supported by Odyssey. The solution to ODM#114590 is intuitively right,
        // but will need some future work to completed.
        protected override string GetHysysData()
        {
            // Only worksheet matrices take the placeholder path. Every other case, including a
            // dimension result that fails CheckDimInfo or yields no harness, falls back to the
            // base fetch.
            if (Hysys != null && this.Matrix is HWorkSheetMatrix)
            {
                IHysysViewable viewable = Hysys.GetInterface();
                if (viewable != null)
                {
                    string moniker = GetMonikerToRetrieveData();
                    if (moniker != null)
                    {
                        // get the data first for the row labels so that they are visible to the user first.
                        ViewableReqType type = DataType;

                        TimingDebugger.BeingTimingBlock("viewable.GetDimInfo(monikerdata, viewableType)");
                        string result = viewable.GetDimInfo(moniker, type);
                        TimingDebugger.EndTimingBlock();

                        if (CheckDimInfo(result) == true)
                        {
                            // Generate the value harness for a dynamic query harness.
                            TimingDebugger.BeingTimingBlock("string harness = GenerateValueHarness(result)");
                            string harness = GenerateValueHarness(result);
                            TimingDebugger.EndTimingBlock();

                            // A null or empty harness means the range is small enough to fetch in
                            // full.
                            if (string.IsNullOrEmpty(harness) == false)
                            {
                                return harness;
                            }
                        }
                    }
                }
            }

            return base.GetHysysData();
        }

        /// <summary>
        /// Counts every opening bracket, so "a[]b[]" gives 2. A null or empty moniker gives 1,
        /// while a moniker with no brackets gives 0.
        /// </summary>
        public int NumRunningDim()
        {
            string moniker = GetMonikerToRetrieveData();
            if (String.IsNullOrEmpty(moniker) == true)
            {
                return 1;
            }

            int count = 0;
            foreach (char c in moniker)
            {
                if (c == '[')
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Only these two exact strings, compared ignoring case, are rejected. Any other text
        /// passes, including the same XML with different spacing.
        /// </summary>
        private bool CheckDimInfo(string dimInfo)
        {
            if (string.Equals(dimInfo, "<Data/>", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                // The information is not available yet
                return false;
            }
            if (string.Equals(dimInfo, "<Data><Dim/></Data>", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                // This is the result of an object being cleared, no data so we cannot proceed.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Two Dim elements are read as columns first and rows second, which is why they are passed
        /// in reverse order. Any other count gives null, so the caller fetches normally. Malformed
        /// XML throws from Parse.
        /// </summary>
        private static string GenerateValueHarness(string dimInfo)
        {
            List<System.Xml.Linq.XElement> dimElements = new System.Xml.Linq.XDocument(System.Xml.Linq.XDocument.Parse(dimInfo)).Root.Elements("Dim").ToList();
            
            // For 1D test case we need data nodes loop for 1 time and for 2D data nodes loop for 2 times
            if (dimElements.Count == 1)
            {
                return GenerateValueHarness(dimElements[0]);
            }
            else if (dimElements.Count == 2)
            {
                return GenerateValueHarness(dimElements[1], dimElements[0]);
            }

            return null;
        }

        // Start partially dynamic query when the total row is over this number
        const int StartPartialLoadingPoint = 200;

        /// <summary>
        /// Builds one placeholder value per index, all marked loaded false, so a large range gets
        /// its full shape without its values. Low and High must be present, because casting a
        /// missing attribute to int throws.
        /// </summary>
        private static string GenerateValueHarness(System.Xml.Linq.XElement singleDimension)
        {
            int lowIndex = (int)(singleDimension.Attribute("Low"));
            int highIndex = (int)(singleDimension.Attribute("High"));
            // The range is inclusive: Low 0 and High 250 give 251 entries, which is over the 200
            // threshold, so 251 placeholders are built. A range of 200 or fewer returns null.
            int count = highIndex - lowIndex + 1; // do not use row count here!

            // If the count is less than partially loaded point, no need to partially retrieve data.
            if (count <= StartPartialLoadingPoint)
            {
                return null;
            }

            string unitStr = null;
            System.Xml.Linq.XAttribute unit = singleDimension.Attribute("Unit");
            if (unit != null)
            {
                // TR# 359152: In case its a copy watch it can have a unit with null value.
                unitStr = unit.Value;
            }

            // The shape is value/array/value, the same one-dimensional layout UpdateData
            // addresses.
            System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse("<value HasData=\"False\"><array/></value>");
            System.Xml.Linq.XElement element = doc.Root.Element("array");
            for (int i = 0; i < count; i++)
            { 
                System.Xml.Linq.XElement valueNode = new System.Xml.Linq.XElement("value");
                valueNode.SetElementValue("loaded", false);
                // An empty Unit attribute is not copied onto the placeholders.
                if (string.IsNullOrEmpty(unitStr) == false)
                {
                    valueNode.SetAttributeValue("Unit", unitStr);
                }
                element.Add(valueNode);
            }

            return doc.ToString();
        }

        /// <summary>
        /// Only the column count is tested against the threshold; rows are never limited. For
        /// example, 300 columns by 3 rows give 900 placeholder cells, while 150 columns by 1000
        /// rows give null and a full fetch.
        /// </summary>
        private static string GenerateValueHarness(System.Xml.Linq.XElement rowDimension, System.Xml.Linq.XElement columnDimension)
        {
            int lowIndex = (int)(columnDimension.Attribute("Low"));
            int highIndex = (int)(columnDimension.Attribute("High"));
            int columnCount = highIndex - lowIndex + 1; // do not use row count here!

            // If the count is less than partially loaded point, no need to partially retrieve data.
            if (columnCount <= StartPartialLoadingPoint)
            {
                return null;
            }

            // Units are matched to columns by position. A Unit element without a value attribute
            // stores an empty string to keep later positions aligned. Columns beyond the list get
            // no unit.
            List<string> unitStrs = new List<string>();
            // retrieve the units
            System.Xml.Linq.XElement units = columnDimension.Element("Units");
            if (units != null)
            {
                foreach (System.Xml.Linq.XElement item in units.Elements("Unit"))
                {
                    System.Xml.Linq.XAttribute unitAtt = item.Attribute("value");
                    if (unitAtt != null)
                    {
                        unitStrs.Add(unitAtt.Value);
                    }
                    else
                    {
                        unitStrs.Add(string.Empty);
                    }
                }
            }

            lowIndex = (int)(rowDimension.Attribute("Low"));
            highIndex = (int)(rowDimension.Attribute("High"));
            int rowCount = highIndex - lowIndex + 1; // do not use row count here!

            // The layout is value/array/value/array/value, the one walked by UpdateData's
            // value[col]/array/value[row] path.
            System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse("<value HasData=\"False\"><array/></value>");
            System.Xml.Linq.XElement element = doc.Root.Element("array");
            for (int i = 0; i < columnCount; i++)
            {
                string unitStr = null;
                if (unitStrs.Count > i)
                {
                    unitStr = unitStrs[i];
                }

                System.Xml.Linq.XElement columnElement = new System.Xml.Linq.XElement("array");
                for (int j = 0; j < rowCount; j++)
                {
                    System.Xml.Linq.XElement valueNode = new System.Xml.Linq.XElement("value");
                    valueNode.SetElementValue("loaded", false);
                    if (string.IsNullOrEmpty(unitStr) == false)
                    {
                        valueNode.SetAttributeValue("Unit", unitStr);
                    }
                    columnElement.Add(valueNode);
                }

                System.Xml.Linq.XElement dataNode = new System.Xml.Linq.XElement("value");
                dataNode.Add(columnElement);
                element.Add(dataNode);
            }

            return doc.ToString();
        }

        /// <summary>
        /// Replaces the first "[]" with index1 and the next with index2. The brackets themselves
        /// are removed, so the indices must carry their own: "A[]B[]" with "[2]" and "[5]" becomes
        /// "A[2]B[5]". Any further "[]" stays as it is. The moniker must not be null.
        /// </summary>
        public string GetDataAtIndex(string index1, string index2)
        {
            // replace the moniker indeces with the current selected speen values
            string tempMoniker = GetMonikerToRetrieveData();
            int indexFound = tempMoniker.IndexOf("[]");

            if (indexFound >= 0)
            {
                tempMoniker = tempMoniker.Remove(indexFound, 2);
                tempMoniker = tempMoniker.Insert(indexFound, index1);
            }

            indexFound = tempMoniker.IndexOf("[]");

            if (indexFound >= 0)
            {
                tempMoniker = tempMoniker.Remove(indexFound, 2);
                tempMoniker = tempMoniker.Insert(indexFound, index2);
            }

            return GetHysysData(tempMoniker);
        }

        public string GetDataAt(string cellMoniker)
        {
            // Get the cell data only
            return GetHysysData(cellMoniker);
        }
    }
}
