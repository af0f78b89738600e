/*
 * Adds editing to a data-grid widget whose cells live in an XML document (_baseDoc). Each cell is
 * an element under /Data/row, found by its space-separated "a" address, and the address's first
 * token indexes Content. Control_Loaded runs once and calls OnLoaded, which binds every MatrixInfo
 * to this matrix, wires grid events through SetupGrid and loads data. In-place edits pass through
 * MatrixBase_BeginningEdit, which gates on bMouseUp and cell attributes, and
 * MatrixBase_CellEditEnding, which validates the text and defers CellDataChanged through the
 * dispatcher; enum cells are edited through a PopupComboBox instead. UpdateCell and PasteText
 * write values into the same XML nodes, by the cell kind or by walking neighbouring addresses.
 */
using AspenTech.AspenHysys.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace Odf2Xaml
{
    public partial class MatrixBase : OdfWidget
    {
        /// <summary>
        /// Position in this array is each MatrixInfo's Index (assigned in OnLoaded), and the first
        /// token of every cell address is read as an index into it.
        /// </summary>
        public MatrixInfo[] Content
        {
            set
            {
                _content = value;
            }
            get
            {
                return _content;
            }
        }

        /// <summary>
        /// The setter drops everything up to and including the first literal backslash-n, then a
        /// leading quote-n, then turns the remaining quote-n pairs into line breaks; for example
        /// `Title\nA"nB` becomes "A", a newline and "B". A null or empty value is ignored and keeps
        /// the previous description.
        /// </summary>
        public string FlyByDescription
        {
            get { return _flyByDescription; }
            set
            {
                var tempStrOutput = value;
                if (!string.IsNullOrEmpty(tempStrOutput))
                {
                    if (tempStrOutput.Contains("\\n"))
                    {
                        tempStrOutput = tempStrOutput.Substring(tempStrOutput.IndexOf("\\n") + "\\n".Length);
                    }

                    if (tempStrOutput.StartsWith("\"n"))
                    {
                        tempStrOutput = tempStrOutput.Substring(tempStrOutput.IndexOf("\"n") + "\"n".Length);
                    }

                    if (tempStrOutput.Contains("\"n"))
                    {
                        tempStrOutput = tempStrOutput.Replace("\"n", Environment.NewLine);
                    }
                    _flyByDescription = tempStrOutput;
                }
            }
        }
        public bool ToBeReloaded
        {
            get;
            set;
        }
        public bool ShowLabels
        {
            get;
            set;
        }
        public bool ShowLeftLabels
        {
            get;
            set;
        }
        public string ShowUnits
        {
            get;
            set;
        }
        public int LabelWidth
        {
            get;
            set;
        }
        public int CellWidth
        {
            get;
            set;
        }
        public int CellHeight
        {
            get;
            set;
        }
        public string TrackSpecXMoniker
        {
            get;
            set;
        }
        public string TrackSpecYMoniker
        {
            get;
            set;
        }
        public string UniqueTag
        {
            get;
            set;
        }
        public string ObjInspectEntries
        {
            get;
            set;
        }
        /// <summary>
        /// Write-only and case-insensitive: "down" moves by (0, 1), "right" by (1, 0), and any
        /// other value, null included, clears the strategy.
        /// </summary>
        public string EnterMotion
        {
            set
            {
                if (string.Compare(value, "down", true) == 0)
                {
                    MyEnterMotionStrategy = new MatrixBase.EnterMotionStrategy(0, 1);
                }
                else if (string.Compare(value, "right", true) == 0)
                {
                    MyEnterMotionStrategy = new MatrixBase.EnterMotionStrategy(1, 0);
                }
                else
                {
                    MyEnterMotionStrategy = null;
                }
            }
        }

        /// <summary>
        /// Null means no enter-motion strategy; only EnterMotion and ExtendedEnterMotion assign it.
        /// </summary>
        internal MatrixBase.EnterMotionStrategy MyEnterMotionStrategy { get; private set; }
        /// <summary>
        /// Expects exactly two space-separated tokens, such as "rightwrap 4", which gives
        /// WrapEnterMotionStrategy(1, 4). With any other token count the current strategy is left
        /// unchanged, and an unparsable count becomes 0. Any motion other than "rightwrap" clears
        /// the strategy.
        /// </summary>
        public string ExtendedEnterMotion
        {
            set
            {
                string[] args = value.Split(' ');
                if (args.Length != 2)
                {
                    return;
                }
                string motion = args[0];
                int.TryParse(args[1], out int num);
                if (string.Compare(motion, "rightwrap", true) == 0)
                {
                    MyEnterMotionStrategy = new MatrixBase.WrapEnterMotionStrategy(1, num);
                    return;
                }
                MyEnterMotionStrategy = null;
            }
        }
        public string WrapAfter
        {
            get;
            set;
        }
        public string WrapAfter2
        {
            get;
            set;
        }
        public string WrapAfterMoniker
        {
            get;
            set;
        }
        public string WrapColumns
        {
            get;
            set;
        }
        public bool CombineFixAndDynInfos
        {
            get;
            set;
        }
        public int CountOfFixInfos
        {
            get;
            set;
        }
        public bool SingleSelectionOnly
        {
            get;
            set;
        }
        public bool TrackInputFocus
        {
            get;
            set;
        }
        public string SynchronizeXOriginMatrix
        {
            get;
            set;
        }
        public string SynchronizeYOriginMatrix
        {
            get;
            set;
        }
        public bool CopyValueOnly
        {
            get;
            set;
        }
        public bool IsDropAllowed
        {
            get;
            set;
        }
        public bool UseTrackIndexToInitialSelection
        {
            get;
            set;
        }
        public bool AutoExpandMatrix
        {
            get;
            set;
        }
        public bool DisableSendTo
        {
            get;
            set;
        }
        public ContextMenu FilterMenu
        {
            get
            {
                return _filtermenu;
            }
        }
        /// <summary>
        /// True as soon as sub-grids exist; PasteText then picks them by gridno - 1.
        /// </summary>
        public bool Stacked
        {
            get
            {
                return _subgrids != null;
            }
        }
        public string DelayLargeUpdates
        {
            get;
            set;
        }
        /// <summary>
        /// Reads the current address as (content index, token 1, token 2) and passes tokens 2 and 1
        /// to FillIndex in that order. Of the resulting moniker it returns the part before the
        /// first colon ("Obj:Prop" gives "Obj"), or the rest when the colon comes first (":Obj"
        /// gives "Obj"). It returns null when there is no address, the index is past the end of
        /// Content, or the moniker has no colon.
        /// </summary>
        public string SelectedObjectMoniker
        {
            get
            {
                if (_currentaddress != null)
                {
                    string[] args = _currentaddress.Split(' ');
                    int.TryParse(args[0], out int r);
                    if (r < _content.Length)
                    {
                        MatrixInfo info = _content[r];
                        string moniker = FillIndex(info.Moniker, args[2], args[1]);
                        int idx = moniker.IndexOf(':');
                        if (idx > 0)
                        {
                            return moniker.Substring(0, idx);
                        }
                        if (idx == 0)
                        {
                            return moniker.Substring(1);
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Only stores the list box in _targetlist.
        /// </summary>
        public void ListBoxTarget(ListBox list)
        {
            _targetlist = list;
        }

        /// <summary>
        /// Empty hook for subclasses, which receive the MatrixInfo whose filter changed.
        /// </summary>
        public virtual void FilterSet(MatrixInfo info)
        {
        }
        /// <summary>
        /// Applies a value node to the cell at address, converting by the kind of cell info. A
        /// missing cell node makes this a no-op; otherwise the colour refresh at the end runs for
        /// every kind.
        /// </summary>
        public void UpdateCell(MatrixInfo info, string address, XmlNode newnode)
        {
            // Finds the first child element of any row whose "a" attribute equals the address text
            // exactly.
            var cellnode = _baseDoc.SelectSingleNode("/Data/row/*[@a='" + address + "']");
            if (cellnode != null)
            {
                // Incoming text starting with "1" becomes "true", text starting with "0" becomes
                // "false", and anything else is blanked.
                if (info is BooleanMatrixInfo)
                {
                    if (newnode.FirstChild.InnerText.StartsWith("1"))
                    {
                        cellnode.InnerText = "true";
                    }
                    else if (newnode.FirstChild.InnerText.StartsWith("0"))
                    {
                        cellnode.InnerText = "false";
                    }
                    else
                    {
                        cellnode.InnerText = "";
                    }
                    // Only HMatrix keeps real check boxes in _checkboxes, so only there is the
                    // control updated to match the node.
                    if (this is HMatrix)
                    {
                        var item = (CheckBox)_checkboxes[address];
                        if (item != null)
                        {
                            BooleanMatrixInfo.SetCheckedFromValue(cellnode.InnerText, item);
                        }
                    }
                }
                else if (info is AttachMatrixInfo)
                {
                    info.UpdateEnumList(newnode);
                    cellnode.InnerText = newnode.FirstChild.InnerText;
                }
                else if (info is EnumMatrixInfo)
                {
                    info.UpdateEnumList(newnode);
                    try
                    {
                        // A failed parse leaves 0, so non-numeric text is looked up as value 0.
                        // For example "3" against valuelist [1, 3, 5] gives position 1 and shows
                        // enumlist[1]. Exceptions from the lookup are swallowed and the cell keeps
                        // its text.
                        long val = 0;
                        long.TryParse(newnode.FirstChild.InnerText, out val);
                        int i = ((EnumMatrixInfo)info).valuelist.IndexOf(val);
                        if (i >= 0)
                        {
                            cellnode.InnerText = (string)((EnumMatrixInfo)info).enumlist[i];
                        }
                        else if (string.IsNullOrEmpty(((EnumMatrixInfo)info).Empty))
                        {
                            cellnode.InnerText = "";
                        }
                        else
                        {
                            cellnode.InnerText = ((EnumMatrixInfo)info).Empty;
                        }
                    }
                    catch
                    {
                    }
                }
                else if (cellnode.InnerText != newnode.FirstChild.InnerText)
                {
                    if (info is NumericMatrixInfo)
                    {
                        info.UpdateEnumList(newnode);
                    }
                    cellnode.InnerText = info.GetCellText(newnode);
                    // An existing unit attribute is always overwritten; a new one is added only
                    // when the info gives a non-null unit.
                    var cellUnitNode = cellnode.Attributes["unit"];
                    string unit = info.GetCellUnitText(newnode);
                    if (cellUnitNode != null)
                    {
                        cellUnitNode.Value = unit;
                    }
                    else if (unit != null)
                    {
                        var unitAttribute = cellnode.OwnerDocument.CreateAttribute("unit");
                        unitAttribute.Value = unit;
                        cellnode.Attributes.Append(unitAttribute);
                    }
                }
                // Skipped only when ViewOnly is exactly "True"; a null or any other value still
                // recolours the cell.
                if (info.ViewOnly == null || info.ViewOnly != "True")
                {
                    SetCellColor(_baseDoc, (XmlElement)cellnode, newnode, info);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses that create cells.
        /// </summary>
        public virtual void AddCell(MatrixInfo info, int row, string address, XmlNode newnode)
        {
        }

        /// <summary>
        /// Empty hook for subclasses that clear cells.
        /// </summary>
        public virtual void ClearCell(MatrixInfo info, string address)
        {
        }

        /// <summary>
        /// Pastes clipboard-style text from the current cell of the chosen grid, where 0 is the
        /// main grid and n is _subgrids[n - 1]. Lines split on CRLF and words on tabs; each word is
        /// written to a node and reported through CellDataChanged. For example "1\t2\r\n3\t4" fills
        /// the start cell, its right neighbour, the cell below and the one below-right.
        /// </summary>
        public void PasteText(int gridno, string text)
        {
            OdfDataGrid grid;
            if (gridno == 0)
            {
                grid = _grid;
            }
            else
            {
                grid = _subgrids[gridno - 1];
            }
            var node = CurrentCellNode(grid);
            if (node != null && node.Attributes["a"] != null)
            {
                // A cell marked isEnable="false" blocks the whole paste.
                if (node.Attributes["isEnable"] != null && node.Attributes["isEnable"].Value == "false")
                {
                    return;
                }

                string address = node.Attributes["a"].Value;
                int.TryParse(address.Split(' ')[0], out int r);
                // Unlike UpdateCell, any non-null ViewOnly, not only "True", blocks the paste.
                if (r < _content.Length && _content[r].ViewOnly != null)
                {
                    return;
                }
                // Pasting stops once the text is used up or a neighbour address has no node, so
                // text running past the grid's edge is dropped.
                for (int vert = 0; text.Length > 0 && node != null; ++vert)
                {
                    string line;
                    bool isLast = ExtractWord(ref text, out line, "\r\n");
                    for (int horz = 0; line.Length > 0 && node != null; ++horz)
                    {
                        string word;
                        bool isLastInLine = ExtractWord(ref line, out word, "\t");
                        node.InnerText = word;
                        CellDataChanged(node.Attributes["a"].Value, word);
                        if ((line.Length == 0) || isLastInLine)
                            break;
                        // Offsets are always measured from the start address, not from the
                        // previous cell.
                        node = GetNeighborNode(address, horz + 1, vert);
                    }
                    // A trailing CRLF empties the text here, so it adds no extra row; an empty
                    // line in the middle still moves on one row.
                    if ((text.Length == 0) || isLast)
                        break;
                    node = GetNeighborNode(address, 0, vert + 1);
                }
            }
        }
        /// <summary>
        /// Cuts the first delimiter-separated word off the front of line. It returns true when no
        /// delimiter remains; the word is then the whole rest and line is left as it was, which is
        /// why callers break on that result. For example "a\tb" gives "a" and leaves "b" (false),
        /// then gives "b" (true).
        /// </summary>
        private bool ExtractWord(ref string line, out string word, string delimiter)
        {
            bool last;
            int pos = line.IndexOf(delimiter);
            if (pos >= 0)
            {
                word = line.Substring(0, pos);
                line = line.Substring(pos + delimiter.Length);
                last = false;
            }
            else
            {
                word = line;
                last = true;
            }
            return last;
        }
        private XmlNode GetNeighborNode(string address, int offx, int offy)
        {
            // Split() with no arguments splits on white space, and the code expects three tokens.
            string[] args = address.Split();
            // HMatrix treats token 0 as the row and token 1 as the column; other matrices use
            // tokens 1 and 2. A token that doesn't parse is kept as it is.
            if (this is HMatrix)
            {
                if (int.TryParse(args[1], out int column))
                {
                    args[1] = (column + offx).ToString();
                }
                if (int.TryParse(args[0], out int row))
                {
                    args[0] = (row + offy).ToString();
                }
            }
            else
            {
                if (int.TryParse(args[2], out int column))
                {
                    args[2] = (column + offx).ToString();
                }
                if (int.TryParse(args[1], out int row))
                {
                    args[1] = (row + offy).ToString();
                }
            }
            // Rebuilt with single spaces, so "2 5 1" in a non-H matrix with offx 1 and offy 0
            // becomes "2 5 2".
            address = args[0] + " " + args[1] + " " + args[2];
            return _baseDoc.SelectSingleNode("/Data/row/*[@a='" + address + "']");
        }

        /// <summary>
        /// When disabling a grid that has selected cells, copies the selection first and puts it
        /// back if base.Enable cleared it, so the selection survives the disable. Enabling, an
        /// empty selection or an already-disabled grid skip the copy.
        /// </summary>
        protected override void Enable(bool enabled)
        {
            if (enabled || _grid.SelectedCells.Count == 0)
            {
                base.Enable(enabled);
                return;
            }
            if (!_grid.IsEnabled)
            {
                return;
            }
            List<object> backupSelCells = new List<object>();
            for (int i = 0; i < _grid.SelectedCells.Count; i++)
            {
                backupSelCells.Add(_grid.SelectedCells[i]);
            }
            base.Enable(enabled);
            if (_grid.SelectedCells.Count == 0)
            {
                for (int i2 = 0; i2 < backupSelCells.Count; i2++)
                {
                    _grid.SelectedCells.Add((DataGridCellInfo)backupSelCells[i2]);
                }
            }
        }
        /// <summary>
        /// Binds and numbers the infos (Index 0, 1, 2…) and passes TargetWidget on only when one is
        /// set. This is done before SetupGrid and LoadData run; the context-menu columns are added
        /// last.
        /// </summary>
        private void OnLoaded()
        {
            CreateContextMenu();
            if (_content != null)
            {
                int i = 0;
                foreach (MatrixInfo item in _content)
                {
                    item.Matrix = this;
                    if (TargetWidget != null)
                    {
                        item.TargetWidget = TargetWidget;
                    }
                    item.Index = i++;
                }
            }
            SetupGrid(_grid);
            LoadData();
            InitializeDragAndDropCapabilities();
            WidgetLoaded();
            AddColumnsToContextMenu();
        }

        /// <summary>
        /// Returns the popup editor for an enum cell, or null. The row's "enum" attribute applies
        /// only when the cell has no "label"; the cell's own "enum" is read only when the row has
        /// none. The value is parsed as an index into Content (0 on failure), and no popup is given
        /// for a view-only info or a disabled cell.
        /// </summary>
        private PopupComboBox CanCancelMsgHandle(XmlNode context, XmlNode cellnode)
        {
            if (cellnode == null)
            {
                return null;
            }
            string enumnum = "";
            if (context.Attributes["enum"] != null)
            {
                if (cellnode.Attributes["label"] == null)
                {
                    enumnum = context.Attributes["enum"].Value;
                }
            }
            else if (cellnode.Attributes["enum"] != null)
            {
                enumnum = cellnode.Attributes["enum"].Value;
            }
            if (enumnum != "")
            {
                int.TryParse(enumnum, out int n);
                MatrixInfo info = _content[n];
                string isEnable = null;
                if (cellnode.Attributes["isEnable"] != null)
                {
                    isEnable = cellnode.Attributes["isEnable"].Value;
                }
                if (info.ViewOnly != "True" && isEnable != "false")
                {
                    return info.GetPopup();
                }
            }
            return null;
        }

        /// <summary>
        /// Allows an in-place edit only once per bMouseUp signal, which Cell_PreviewTextInput sets;
        /// the flag is consumed here.
        /// </summary>
        private void MatrixBase_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (!bMouseUp)
            {
                e.Cancel = true;
                return;
            }
            bMouseUp = false;
            var grid = (DataGrid)sender;
            XmlNode context = (XmlNode)e.Row.DataContext;
            XmlNode cellnode = context.SelectSingleNode(e.Column.SortMemberPath);
            _validated = false;
            if (cellnode == null)
            {
                e.Cancel = true;
                return;
            }

            // Saved before the remaining checks, so a cancelled edit also records the value.
            // CellEditEnding compares against it and resets it.
            ValueStoredBeforeEdit = cellnode.InnerText;

            if (cellnode.Attributes["isEnable"] != null && cellnode.Attributes["isEnable"].Value == "false")
            {
                e.Cancel = true;
                return;
            }

            // Cells without a "color" attribute are not edited in place.
            if (cellnode.Attributes["color"] == null)
            {
                e.Cancel = true;
            }

            // Taken together, a cell without a label in a row carrying a "bool" attribute is
            // cancelled.
            if (context.Attributes["bool"] != null || (cellnode.Attributes["enum"] == null && cellnode.Attributes["color"] == null))
            {
                if (cellnode.Attributes["label"] == null && context.Attributes["bool"] != null)
                {
                    e.Cancel = true;
                }
            }
            // Cells that have a popup editor are not edited in the grid; the popup takes typed
            // input instead.
            if (!e.Cancel)
            {
                PopupComboBox pcb = CanCancelMsgHandle(context, cellnode);
                if (pcb != null)
                {
                    e.Cancel = true;
                }
            }

            if (!e.Cancel)
            {
                _editing = true;

                // Tells the host session that a value is being edited; CellEditEnding reports the
                // end.
                AspenHysysUnmanagedWrapper.CHysysAppSession.EdittingValue(true);
            }
        }

        /// <summary>
        /// Validates a finished text edit and, on commit, schedules CellDataChanged. _validated,
        /// reset in BeginningEdit, makes the validation run once per edit, while the session notice
        /// and the resets at the end run every time.
        /// </summary>
        private void MatrixBase_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            _editingCell = null;
            AspenHysysUnmanagedWrapper.CHysysAppSession.EdittingValue(false);
            if (!_validated)
            {
                string msg = null;
                _validated = true;
                _textBoxEdit = null;
                _editing = false;
                _editTime = 0;
                DataGrid grid = (DataGrid)sender;
                string path = e.Column.SortMemberPath;
                XmlNode context = (XmlNode)e.Row.DataContext;
                XmlNode cellnode = context.SelectSingleNode(path);

                if (e.EditingElement is System.Windows.Controls.TextBox)
                {
                    System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)e.EditingElement;
                    string newText = tb.Text;
                    bool valueChanged = false;
                    if (cellnode.Attributes["a"] != null)
                    {
                        // Validation runs when the text differs from either the stored cell text
                        // or the value saved when the edit began.
                        if (newText != cellnode.InnerText || ValueStoredBeforeEdit != newText)
                        {
                            int.TryParse(cellnode.Attributes["a"].Value.Split(' ')[0], out int result);
                            MatrixInfo info = _content[result];
                            bool assigned = false;
                            // With units shown, the trimmed text plus " " and the unit matching
                            // the stored text counts as unchanged. For example _unit "kg", cell "5
                            // kg" and input "5" skip validation.
                            if (info.ShowCellUnits == "True")
                            {
                                if (!string.IsNullOrWhiteSpace(_unit))
                                {
                                    newText = newText.Trim();
                                    if ((newText + " " + _unit) == cellnode.InnerText)
                                    {
                                        assigned = true;
                                    }
                                }
                            }
                            if (!assigned && info is NumericMatrixInfo)
                            {
                                // Blank input, after removing backspace characters, becomes the
                                // "-32767" value and counts as a change.
                                if (string.IsNullOrWhiteSpace(newText.Trim('\b')))
                                {
                                    newText = "-32767";
                                    valueChanged = true;
                                }
                                else
                                {
                                    double dvalue;
                                    string newvalue = newText;
                                    if (!string.IsNullOrEmpty(newText))
                                    {
                                        // A trailing unit is removed and commas become dots before
                                        // the invariant parse, so "1,5 kg" is parsed as 1.5.
                                        if (info.ShowCellUnits == "True" && !string.IsNullOrEmpty(_unit) && newText.EndsWith(_unit))
                                        {
                                            newText = newText.Replace(_unit, "").TrimEnd();
                                        }
                                        newvalue = newText.Replace(',', '.');
                                    }
                                    if (!double.TryParse(newvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out dvalue))
                                    {
                                        // On a failed parse the editor text goes back to the value
                                        // from before the edit. TrimEnd removes any of the unit's
                                        // characters from the end, not the unit as a whole.
                                        msg = "NumberNotEntered";
                                        if (cellnode.FirstChild != null)
                                        {
                                            newText = ValueStoredBeforeEdit;
                                        }
                                        if (!string.IsNullOrEmpty(_unit))
                                        {
                                            newText = newText.TrimEnd(_unit.ToCharArray());
                                        }
                                    }
                                    else if (cellnode.FirstChild != null)
                                    {
                                        string val = cellnode.FirstChild.InnerText;
                                        if (!string.IsNullOrEmpty(cellnode.FirstChild.InnerText))
                                        {
                                            val = cellnode.FirstChild.InnerText.Replace(',', '.');
                                        }
                                        // Both outcomes normalize commas and mark the value
                                        // changed; the old value's parse only chooses the branch.
                                        if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out dvalue))
                                        {
                                            valueChanged = true;
                                            newText = newText.Replace(',', '.');
                                        }
                                        else
                                        {
                                            newText = newText.Replace(',', '.');
                                            valueChanged = true;
                                        }
                                    }
                                    else
                                    {
                                        valueChanged = true;
                                    }
                                }
                            }
                            else if (!assigned)
                            {
                                if (newText != cellnode.InnerText)
                                {
                                    valueChanged = true;
                                }
                                newText = info.Validate(newText);
                            }
                            // The "-32767" value is not written back, so the editor shows what was
                            // typed rather than that number.
                            if (newText != "-32767")
                            {
                                tb.Text = newText;
                            }
                            // Shown units are appended to the stored text, except for "-32767" and
                            // the localized empty string.
                            if (info.ShowCellUnits == "True" && !string.IsNullOrWhiteSpace(_unit) && newText != "-32767" && newText != ODFWidgetRes.Str_Empty)
                            {
                                cellnode.InnerText = newText + " " + _unit;
                            }
                            if (e.EditAction == DataGridEditAction.Commit)
                            {
                                // Deferred at Input priority, so the change is reported after this
                                // edit-ending handler has returned.
                                if (((newText != ODFWidgetRes.Str_Empty && msg == null) && valueChanged))
                                {
                                    Dispatcher.BeginInvoke((Action)delegate
                                    {
                                        this.CellDataChanged(cellnode.Attributes["a"].Value, newText);
                                    }, System.Windows.Threading.DispatcherPriority.Input);
                                }
                                else
                                {
                                    // When nothing is reported, the cell leaves edit mode unless a
                                    // popup is open.
                                    DataGridCell cell = (DataGridCell)e.EditingElement.Parent;
                                    if (cell != null && this._activepopup == null)
                                    {
                                        cell.IsEditing = false;
                                    }
                                }
                            }
                        }
                    }
                }
                if (_activepopup != null)
                {
                    // A popup under the mouse is left to close by itself; otherwise it is closed
                    // now and forgotten.
                    if (_activepopup.MouseIn)
                    {
                        _activepopup.StaysOpen = false;
                    }
                    else
                    {
                        _activepopup.Close();
                        _activepopup = null;
                    }
                }

                // msg is set only by a failed numeric parse. On commit, cancelling keeps the cell
                // in edit mode while an error message is sent.
                if (msg != null && _fieldmgr != null && e.EditAction == DataGridEditAction.Commit)
                {
                    e.Cancel = true;
                    _fieldmgr.SendErrorMsg("NotANumber");
                }
            }

            _SpaceEditing = false;
            ValueStoredBeforeEdit = null;
        }

        /// <summary>
        /// Runs its setup only on the first Loaded event, because _bLoaded stops later ones. Wrap
        /// settings, object-inspect entries and header visibility are set around the call to
        /// OnLoaded.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            TimingDebugger.BeingTimingBlock(GetType().Name + ".Control_Loaded, Visibility = " + Visibility.ToString());
            if (_bLoaded)
            {
                return;
            }
            if (WrapAfter != null)
            {
                // An unparsable WrapAfter gives 0.
                int.TryParse(WrapAfter, out _wrapafter);
                _nstacks = 0;
            }
            // State 1 loads the entries once and moves to 2, so a later load does not repeat it.
            if (_LoadObjInspectEntries == 1)
            {
                _LoadObjInspectEntries = 2;
                LoadObjInspectEntries(false);
                if (ContextMenu != null)
                {
                    _control.ContextMenuOpening += OnControlContextMenuOpening;
                }
            }
            OnLoaded();
            // Headers are dropped when neither stretch setting is given, or for an HMatrix with no
            // label width. Otherwise they are dropped only when the loaded XML contains no
            // "column" text.
            _noheader = (StretchHeight == null && StretchWidth == null) || ((this is HMatrix) && LabelWidth == 0);
            if (!_noheader && _baseDoc != null)
            {
                _noheader = !_baseDoc.InnerXml.Contains("column");
            }
            if (((this is Matrix) && !ShowLabels) || ((this is HMatrix) && _noheader))
            {
                _grid.HeadersVisibility = DataGridHeadersVisibility.None;
            }
            _bLoaded = true;
            if (SingleSelectionOnly)
            {
                _grid.SelectionMode = DataGridSelectionMode.Single;
            }
            // Points the partner matrix back at this one's ID, so X synchronization becomes
            // mutual.
            if (SynchronizeXOriginMatrix != null)
            {
                MatrixBase widget = (MatrixBase)_fieldmgr.FindNearestWidget(SynchronizeXOriginMatrix, ID);
                if (widget != null && widget.SynchronizeXOriginMatrix != ID)
                {
                    widget.SynchronizeXOriginMatrix = ID;
                }
            }
            // Does the same for the Y partner.
            if (SynchronizeYOriginMatrix != null)
            {
                MatrixBase widget2 = (MatrixBase)_fieldmgr.FindNearestWidget(SynchronizeYOriginMatrix, ID);
                if (widget2 != null && widget2.SynchronizeYOriginMatrix != ID)
                {
                    widget2.SynchronizeYOriginMatrix = ID;
                }
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Subscribes to every grid event and command this class handles. Each call subscribes
        /// again, so a grid should pass through here only once.
        /// </summary>
        protected void SetupGrid(OdfDataGrid grid)
        {
            grid.RowHeaderWidth = 0;
            if (LabelWidth > 0)
            {
                // The label column stays frozen while scrolling horizontally.
                grid.FrozenColumnCount = 1;
            }

            grid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            grid.Loaded += grid_Loaded;
            grid.Unloaded += grid_Unloaded;
            grid.LoadingRow += grid_LoadingRow;
            grid.UnloadingRow += grid_UnloadingRow;
            grid.OdfCellEditEnding += MatrixBase_CellEditEnding;
            grid.OdfBeginningEdit += MatrixBase_BeginningEdit;
            grid.OdfPreparingCellForEdit += MatrixBase_PreparingCellForEdit;
            grid.OdfCurrentCellChanged += MatrixBase_CurrentCellChanged;
            grid.SizeChanged += MatrixBase_SizeChanged;
            grid.PreviewKeyDown += MatrixBase_PreviewKeyDown;
            grid.CopyingRowClipboardContent += grid_CopyingRowClipboardContent;
            grid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, CanCopy));
            grid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste, CanPaste));
            grid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut, CanCut));
            grid.PreviewLostKeyboardFocus += grid_PreviewLostKeyboardFocus;
            grid.MouseDown += grid_MouseDown;
            grid.PreviewMouseWheel += grid_MouseWheel;
            grid.LayoutUpdated += grid_LayoutUpdated;

            if (Global.resourcedictionary != null && CommonGridStyle != null)
            {
                grid.Style = CommonGridStyle;
            }
            // A fixed row height applies only when the first info has no RunDirection.
            if (CellHeight > 0 && _content != null && _content[0].RunDirection == null)
            {
                grid.RowHeight = CellHeight;
            }
        }

        /// <summary>
        /// A grid whose vertical scroll bar is hidden cannot scroll itself. Instead it raises
        /// MouseWheelOnDataGridEvent with the inverted delta (120 becomes -120) and its height plus
        /// 30, for an outer handler.
        /// </summary>
        private void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            OdfDataGrid grid = sender as OdfDataGrid;
            if (grid != null)
            {
                if (grid.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden)
                {
                    MouseWheelOnDataGridEventArgs arg = new MouseWheelOnDataGridEventArgs(OdfDataGrid.MouseWheelOnDataGridEvent, grid);
                    arg.gridHeight = grid.ActualHeight + 30;
                    arg.WheelOffset = e.Delta * -1;
                    grid.RaiseEvent(arg);
                }
            }
        }

        /// <summary>
        /// Gives keyboard focus to the clicked grid.
        /// </summary>
        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var grid = (DataGrid)sender;
            if (grid != null)
            {
                grid.Focus();
            }
        }
        private void grid_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //if copy menuitem take down original window scroll bar will get focus
            if (e.NewFocus != null && e.NewFocus.GetType() == typeof(ScrollViewer) && ((e.NewFocus as ScrollViewer).Name == "PART_ScrollViewer"))
            {
                // Handling the preview event cancels the focus move, so focus stays in the grid.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a cell style for one column: the label column when colpath is null, check-box
        /// cells, colour cells, or ordinary cells bound to attributes of their colpath node. Every
        /// variant ends with the same mouse and text-input handlers.
        /// </summary>
        protected Style SetColumnStyle(string colpath, bool isColor, bool bold3D)
        {
            var style = new Style();
            style.TargetType = typeof(DataGridCell);
            if (colpath == null)
            {
                style.BasedOn = Global.resourcedictionary["LabelCellStyle"] as Style;
                if (bold3D)
                {
                    // The label column takes its weight from col1's fontWeight attribute.
                    Binding fontWTBinding = new Binding();
                    fontWTBinding.XPath = "col1/@fontWeight";
                    style.Setters.Add(new Setter(Control.FontWeightProperty, fontWTBinding));
                }
            }
            else if (colpath == "BooleanMatrixInfo")
            {
                style.BasedOn = Global.resourcedictionary["CellStyle"] as Style;
                style.Setters.Add(new EventSetter(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(CellCheckBox_PreviewLeftDown)));
                style.Setters.Add(new EventSetter(LoadedEvent, new RoutedEventHandler(CellCheckBox_Loaded)));
            }
            else if (isColor)
            {
                style.BasedOn = Global.resourcedictionary["ColourCellStyle"] as Style;
                style.Setters.Add(new Setter(Control.TemplateProperty, GetTemplate("TemplateForDataGridColourCell")));
                style.Setters.Add(new EventSetter(LoadedEvent, new RoutedEventHandler(CellColorEditor_Loaded)));
            }
            else
            {
                // In stacked layouts with stacks, col1 is drawn as a label.
                if (_subgrids != null && _nstacks > 0 && colpath.Equals("col1"))
                    style.BasedOn = Global.resourcedictionary["LabelCellStyle"] as Style;
                else
                    style.BasedOn = Global.resourcedictionary["CellStyle"] as Style;
                if (!isColor)
                {
                    style.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Cell_PreviewLeftDown)));
                }
                // Colour, font style, weight, alignment and background come from attributes of the
                // cell's XML node, so UpdateCell and SetCellColor restyle a cell by changing those
                // attributes.
                Binding colorBinding = new Binding();
                colorBinding.XPath = colpath + "/@color";
                style.Setters.Add(new Setter(Control.ForegroundProperty, colorBinding));
                Binding fsBinding = new Binding();
                fsBinding.XPath = colpath + "/@fontStyle";
                style.Setters.Add(new Setter(Control.FontStyleProperty, fsBinding));
                Binding fontWTBinding = new Binding();
                fontWTBinding.XPath = colpath + "/@fontWeight";
                style.Setters.Add(new Setter(Control.FontWeightProperty, fontWTBinding));
                Binding alignWestBinding = new Binding();
                alignWestBinding.XPath = colpath + "/@alignWest";
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, alignWestBinding));
                Binding bkBinding = new Binding();
                bkBinding.XPath = colpath + "/@background";
                style.Setters.Add(new Setter(Control.BackgroundProperty, bkBinding));
                style.Setters.Add(new Setter(Control.TemplateProperty, GetTemplate("TemplateForDataGridCell")));
            }
            style.Setters.Add(new EventSetter(MouseMoveEvent, new MouseEventHandler(Cell_MouseMove)));
            style.Setters.Add(new EventSetter(Control.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Cell_PreviewMouseLeftButtonUp)));
            style.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Cell_PreviewMouseLeftButtonDown)));
            style.Setters.Add(new EventSetter(PreviewTextInputEvent, new TextCompositionEventHandler(Cell_PreviewTextInput)));
            style.Setters.Add(new EventSetter(MouseEnterEvent, new MouseEventHandler(Cell_MouseEnter)));
            style.Setters.Add(new EventSetter(MouseLeaveEvent, new MouseEventHandler(Cell_MouseLeave)));
            return style;
        }


        /// <summary>
        /// Typing into a cell sets bMouseUp, which lets BeginningEdit accept the edit. For enum
        /// cells, any open popup is replaced by one sized to the cell (2 pixels taller) and seeded
        /// with the typed text, without backspaces, and the current value. Handling the event keeps
        /// the grid from starting its own edit.
        /// </summary>
        private void Cell_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bMouseUp = true;
            DataGridCell cell = sender as DataGridCell;
            if (cell == null)
            {
                return;
            }
            XmlNode node = cell.DataContext as XmlNode;
            if (node == null)
            {
                return;
            }
            XmlNode cellnode = node.SelectSingleNode(cell.Column.SortMemberPath);
            if (cellnode == null)
            {
                return;
            }
            PopupComboBox pcb = CanCancelMsgHandle(node, cellnode);
            if (pcb != null)
            {
                if (_activepopup != null)
                {
                    _activepopup.IsOpen = false;
                }
                pcb.Height = cell.ActualHeight + 2;
                pcb.Width = cell.ActualWidth;
                pcb.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                pcb.PlacementTarget = cell;
                pcb.Open(this, cell);
                pcb.SetEditValue(e.Text.Trim('\b'), cellnode.InnerText);
                _activepopup = pcb;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scans grid.Items for the cell's row node by reference, so the third row gives 2. It
        /// returns 0 when either data context is missing, and the item count when the node is not
        /// found.
        /// </summary>
        protected int GetRowIndex(DataGrid grid, DataGridCell dataGridCell)
        {
            XmlNode node = dataGridCell.DataContext as XmlNode;
            XmlDocument d = grid.DataContext as XmlDocument;
            if (node == null || d == null)
            {
                return 0;
            }
            int rowIdx = 0;
            foreach (var dataItem in grid.Items)
            {
                if (dataItem == node)
                {
                    break;
                }
                rowIdx++;
            }
            return rowIdx;
        }
    }
}
