using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    // The MatrixBase members that the other partial pieces and the matrix subclasses call
    // and that no piece declares: loading the cell document, colouring and aligning cells,
    // selection, tracking and the grid and cell event handlers that SetupGrid and SetColumnStyle attach.
    public partial class MatrixBase : OdfWidget
    {
        private string _objinspectentries;

        #region Loading

        /// <summary>
        /// Builds the cell document (/Data/row/colN) from the matrix infos, recreates the columns
        /// and binds every grid of the container to the document.
        /// </summary>
        protected virtual void LoadData()
        {
            if (_content == null)
                return;

            MatrixContainer container = (MatrixContainer)_control;
            // Stacked grids from an earlier load are removed before rebuilding, so only the
            // remaining grids get bound to the new document.
            if (_subgrids != null)
            {
                foreach (OdfDataGrid subgrid in _subgrids)
                    container.DataGrids.Remove(subgrid);
                _subgrids = null;
            }
            _wrapafter = CalculateWrapAfter();
            _wrapafter2 = 0;
            // A missing or unparsable WrapAfter2 leaves 0.
            if (WrapAfter2 != null)
                int.TryParse(WrapAfter2, out _wrapafter2);
            _nstacks = 0;
            _grid.Columns.Clear();
            // a spreadsheet matrix (its first info a spreadsheet): Delete clears its cells whatever their isEnable,
            // several of them in one MultipleDelete of that info
            _spreadsheet = _content.Length > 0 && _content[0] is SpreadSheetMatrixInfo;

            XmlDocument doc = new XmlDocument();
            // Without a resolver the document loads no external resources.
            doc.XmlResolver = null;
            doc.LoadXml("<Data></Data>");

            // Columns are numbered from 1. The label column, with no info and index -1, takes the
            // first number, and LoadMatrixInfo may advance colno further through the ref.
            int colno = 1;
            if ((this is HMatrix && ShowLabels && LabelMoniker != null) || (this is Matrix && ShowLeftLabels))
            {
                LoadMatrixInfo(doc, ref colno, null, -1);
                colno++;
            }
            for (int i = 0; i < _content.Length; i++)
            {
                LoadMatrixInfo(doc, ref colno, _content[i], i);
                colno++;
            }

            _baseDoc = doc;
            foreach (OdfDataGrid grid in container.DataGrids)
            {
                grid.DataContext = _baseDoc;
                Binding rows = new Binding();
                // Every grid shares one document, and rows marked filter="out" drop out of all
                // grids at once.
                rows.XPath = "/Data/row[not(@filter='out')]";
                grid.SetBinding(ItemsControl.ItemsSourceProperty, rows);
            }

            // Infos are told they are loaded only after every grid is bound to the new document.
            foreach (MatrixInfo info in _content)
                info.OnLoaded();
        }

        /// <summary>
        /// Adds the rows, cells and columns of one matrix info (or of the labels when info is null).
        /// Matrix and HMatrix lay the cells out by column and by row.
        /// </summary>
        protected virtual void LoadMatrixInfo(XmlDocument doc, ref int colno, MatrixInfo info, int infoindex)
        {
        }

        /// <summary>
        /// Reads the data of the matrix LabelMoniker; keeps its text to notice label changes.
        /// </summary>
        protected XmlDocument GetLabelMonikerData(bool update)
        {
            if (LabelMoniker == null)
                return null;
            string data = _fieldmgr.GetData(ViewableReqType.Value, LabelMoniker);
            // The label text is kept even when update is true, so later calls can compare it. In
            // that case nothing is parsed and null is returned.
            _labeldata = data;
            if (update || string.IsNullOrEmpty(data))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(data);
            return doc;
        }

        /// <summary>
        /// Reads the unique tag of a worksheet matrix: its value tells whether the dynamic infos changed.
        /// The RTMatInfo description of the tag replaces the dynamic infos that follow the fixed ones.
        /// The tag is the host's answer, which UpdateView compares with, also for an empty UniqueTag.
        /// </summary>
        protected string LoadUniqueTag()
        {
            if (UniqueTag == null)
                return null;

            ViewableReqType tagtype = this is HWorkSheetMatrix ? ViewableReqType.EOGridForms_Dyn_Generic_Filtered : ViewableReqType.OBR_Integer;
            string tag = _fieldmgr.GetData(tagtype, UniqueTag);
            // An empty UniqueTag returns the host's answer without rebuilding the dynamic infos.
            if (UniqueTag == "")
                return tag;

            string xml = _fieldmgr.GetData(ViewableReqType.RTMatInfo, UniqueTag);
            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Collections.Generic.List<MatrixInfo> infos = new System.Collections.Generic.List<MatrixInfo>();
                // Only the first CountOfFixInfos infos survive; every info after them is replaced
                // by the RTMatInfo ones.
                for (int i = 0; i < CountOfFixInfos && i < _content.Length; i++)
                    infos.Add(_content[i]);
                // the new infos register with this field like the ones the form's XAML creates
                FormBuilder previous = Global.formbuilder;
                Global.formbuilder = _fieldmgr.Builder;
                _fieldmgr.Builder.CurrentFieldMgr = _fieldmgr;
                foreach (XmlNode node in doc.SelectNodes("//RTMatInfo"))
                {
                    MatrixInfo info = CreateDynamicInfo(node);
                    if (info != null)
                        infos.Add(info);
                }
                Global.formbuilder = previous;
                _content = infos.ToArray();
                // Index must equal the position in _content, because GetCellInfo looks up an info
                // by the first number of the cell address.
                int index = 0;
                foreach (MatrixInfo info in _content)
                {
                    info.Matrix = this;
                    info.Index = index++;
                }
            }
            return tag;
        }

        private MatrixInfo CreateDynamicInfo(XmlNode node)
        {
            // Nodes without a Type, or with an unknown Type, yield null and are dropped by the
            // caller.
            XmlNode type = node.SelectSingleNode("Type");
            if (type == null)
                return null;
            MatrixInfo info;
            switch (type.InnerText)
            {
                case "TextMatrixInfo": info = new TextMatrixInfo(); break;
                case "NumericMatrixInfo": info = new NumericMatrixInfo(); break;
                case "BooleanMatrixInfo": info = new BooleanMatrixInfo(); break;
                case "AttachMatrixInfo": info = new AttachMatrixInfo(); break;
                case "WSAttachMatrixInfo": info = new WSAttachMatrixInfo(); break;
                case "EnumMatrixInfo": info = new EnumMatrixInfo(); break;
                default: return null;
            }
            foreach (XmlNode property in node.ChildNodes)
            {
                switch (property.Name)
                {
                    case "Moniker": info.Moniker = property.InnerText; break;
                    case "UnitMoniker": info.VarTypeMoniker = property.InnerText; break;
                    case "UnitTypeMoniker": info.UnitTypeMoniker = property.InnerText; break;
                    case "Label": info.Label = property.InnerText; break;
                    case "LabelMoniker": info.LabelMoniker = property.InnerText; break;
                    case "BoldLabel": info.BoldLabel = property.InnerText; break;
                    // Only "Y" makes an info view-only; other values leave ViewOnly as it was.
                    case "ViewOnly": if (property.InnerText == "Y") info.ViewOnly = "True"; break;
                    case "EmptyText": info.EmptyText = property.InnerText; break;
                    case "HiddenText": info.HiddenText = property.InnerText; break;
                    case "Format": info.Format = property.InnerText; break;
                }
            }
            return info;
        }

        /// <summary>
        /// The unit to send a value of an info with: the one its edited value was converted to in its units popup,
        /// else the info's Units.
        /// </summary>
        internal string SendUnit(MatrixInfo info)
        {
            // The info's Units is used when there is no popup or the popup returns no unit.
            string unit = info.Popup == null ? null : info.Popup.TakeEditUnit();
            return unit ?? info.Units;
        }

        /// <summary>
        /// Builds the context menu of the matrix from the object inspection entries of the builder.
        /// Returns true when the entries differ from the ones loaded before.
        /// </summary>
        protected bool LoadObjInspectEntries(bool reload)
        {
            XmlNode list = _fieldmgr.Builder.FindGenObjInList(ObjInspectEntries);
            string entries = list == null ? null : list.OuterXml;
            // Two missing entry lists compare equal, so they do not count as a change.
            bool changed = entries != _objinspectentries;
            _objinspectentries = entries;
            // The menu is rebuilt on a first load or when the entries changed. With no entries the
            // existing menu stays.
            if (list != null && (changed || !reload))
            {
                ContextMenu menu = new ContextMenu();
                foreach (XmlNode entry in list.ChildNodes)
                {
                    object item = CreateMenuItem(entry);
                    if (item != null)
                        menu.Items.Add(item);
                }
                ContextMenu = menu;
            }
            return changed;
        }

        /// <summary>
        /// Shows the matrix of the selected page of a tab control (ControlledWidget of the TabControl).
        /// </summary>
        public void LoadDynamicMatrix(TabControl tab, long code)
        {
            _tabcontrol = tab;
            _tabcode = code;
            // The flag makes UpdateView rebuild for the newly selected tab.
            ToBeReloaded = true;
            UpdateView();
        }

        /// <summary>
        /// Number of columns (Matrix) or rows (HMatrix) after which the cells wrap to the next stacked grid.
        /// </summary>
        protected int CalculateWrapAfter()
        {
            int wrap = 0;
            if (WrapAfterMoniker != null)
            {
                string result = _fieldmgr.GetData(ViewableReqType.GET_LABELED_VALUE, WrapAfterMoniker);
                if (!string.IsNullOrEmpty(result))
                    wrap = ExtractInt(result);
                // WrapAfterMoniker takes precedence over WrapAfter, and a negative engine value is
                // clamped to 0.
                if (wrap < 0)
                    wrap = 0;
            }
            else if (WrapAfter != null)
                int.TryParse(WrapAfter, out wrap);
            return wrap;
        }

        #endregion

        #region Cell attributes

        /// <summary>
        /// Colours a cell by the variable status of its value: blue bold for user specified,
        /// blue italic for defaulted, black for calculated. The "color" attribute also marks the cell as editable;
        /// "isEnable" is "false" for a cell of a view-only info (coloured only for its BGColourMoniker).
        /// </summary>
        protected void SetCellColor(XmlDocument doc, XmlElement cell, XmlNode valuenode, MatrixInfo info)
        {
            // A missing or unparsable VarStat counts as 0, which gives black, normal text.
            int status = 0;
            XmlNode statnode = valuenode == null ? null : valuenode.SelectSingleNode("VarStat");
            if (statnode != null)
                int.TryParse(statnode.InnerText, out status);

            string color = "Black";
            string style = "Normal";
            if (status == 1)
            {
                color = "Blue";
                cell.SetAttribute("fontWeight", "Bold");
            }
            else if (status == 2)
            {
                color = "Blue";
                style = "Italic";
            }
            cell.SetAttribute("color", color);
            cell.SetAttribute("fontStyle", style);
            // isEnable is "false" only for a view-only info; cells without an info stay enabled.
            cell.SetAttribute("isEnable", info != null && info.ViewOnly == "True" ? "false" : "true");
            if (info != null && info.DisableColor == "True")
                cell.SetAttribute("background", "White");
        }

        /// <summary>
        /// Aligns numbers to the right, labels, texts and AlignWest infos to the left.
        /// </summary>
        protected void SetCellTextAlignment(XmlDocument doc, XmlElement cell, XmlNode valuenode, MatrixInfo info)
        {
            string align = "Left";
            // Only numeric infos without AlignWest go right; label cells, with no info, stay left.
            if (info != null && info.AlignWest != "True" && info is NumericMatrixInfo)
                align = "Right";
            cell.SetAttribute("alignWest", align);
        }

        #endregion

        #region Selection and tracking

        /// <summary>
        /// The DataGrid that holds a cell or a row.
        /// </summary>
        public DataGrid GetDataGridFromChild(DependencyObject child)
        {
            return FindAncestor<DataGrid>(child);
        }

        /// <summary>
        /// Selects the cell at a column and an item index of the main grid and makes it current.
        /// </summary>
        public void SelectCell(int col, int row)
        {
            // Out-of-range positions, or a grid that does not exist yet, leave selection and
            // current cell unchanged.
            if (_grid == null || col < 0 || row < 0 || col >= _grid.Columns.Count || row >= _grid.Items.Count)
                return;
            _curcol = col;
            _currow = row;
            DataGridCellInfo cellinfo = new DataGridCellInfo(_grid.Items[row], _grid.Columns[col]);
            _grid.CurrentCell = cellinfo;
            // Adding a cell that is already selected would duplicate the entry.
            if (!_grid.SelectedCells.Contains(cellinfo))
                _grid.SelectedCells.Add(cellinfo);
            _grid.ScrollIntoView(_grid.Items[row], _grid.Columns[col]);
        }

        /// <summary>
        /// Selects the rectangle of cells between two cells of a grid (shift click, drag).
        /// </summary>
        protected void GetSelectedCell(DataGrid grid, DataGridCell from, DataGridCell to)
        {
            int row1 = GetRowIndex(grid, from);
            int row2 = GetRowIndex(grid, to);
            int col1 = from.Column.DisplayIndex;
            int col2 = to.Column.DisplayIndex;
            // The previous selection is dropped, so dragging back shrinks the rectangle.
            grid.SelectedCells.Clear();
            // Selection is an inclusive rectangle of display positions. Rows 3 and 1 with columns
            // 2 and 4 select rows 1 to 3 by columns 2 to 4, which is 9 cells.
            for (int row = Math.Min(row1, row2); row <= Math.Max(row1, row2); row++)
            {
                for (int col = Math.Min(col1, col2); col <= Math.Max(col1, col2); col++)
                    grid.SelectedCells.Add(new DataGridCellInfo(grid.Items[row], grid.ColumnFromDisplayIndex(col)));
            }
        }

        /// <summary>
        /// The index that a track spec moniker holds in the engine, or -1.
        /// </summary>
        protected int GetTrackSpecValueFromEngine(string moniker)
        {
            if (moniker == null)
                return -1;
            string result = _fieldmgr.GetData(ViewableReqType.GET_LABELED_VALUE, moniker);
            if (string.IsNullOrEmpty(result))
                return -1;
            int value = ExtractInt(result);
            // The engine answers -32767 for "no value", which becomes -1 so callers keep their
            // current position.
            return value == -32767 ? -1 : value;
        }

        protected virtual void SelectCellFromMoniker()
        {
            int row = GetRowFromMoniker();
            int col = GetColumnFromMoniker();
            // The selection is reset only when the tracked position moved, and it is cleared so
            // the tracked cell ends up the only one selected.
            if (row != _currow || col != _curcol)
            {
                if (_grid != null && _grid.SelectedCells.Count > 0)
                    _grid.SelectedCells.Clear();
                SelectCell(col, row);
            }
        }

        protected virtual int GetColumnFromMoniker()
        {
            int index = _curcol;
            int value = GetTrackSpecValueFromEngine(GetTrackColumnMoniker());
            // With no tracked value the current column is kept.
            if (value != -1)
                index = ShowLeftLabels ? value + 1 : value;
            return index;
        }

        protected virtual int GetRowFromMoniker()
        {
            int index = _currow;
            int value = GetTrackSpecValueFromEngine(GetTrackRowMoniker());
            if (value != -1)
                index = value;
            return index;
        }

        /// <summary>
        /// Gives the headers of a grid the column context menu of the matrix.
        /// </summary>
        protected void UpdateContextMenuOnColumnHeader(OdfDataGrid grid)
        {
            // The headers of stacked grids get no filter menu.
            if (Stacked)
                return;
            foreach (DataGridColumn col in grid.Columns)
            {
                EmptyHeader eh = col.Header as EmptyHeader;
                if (eh != null && eh.Parent is DataGridColumnHeader)
                    ((DataGridColumnHeader)eh.Parent).ContextMenu = _filtermenu;
            }
        }

        #endregion

        #region Grid and cell event handlers

        private void grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the main grid resizes, and only once infos exist.
            if (sender == _grid && _content != null)
                Resize();
        }

        private void grid_Unloaded(object sender, RoutedEventArgs e)
        {
            CloseMyPopup();
        }

        private void grid_LayoutUpdated(object sender, EventArgs e)
        {
            if (_scrollToEndAfterAddingNewRecord && _grid.Items.Count > 0)
            {
                // The flag is cleared first, so the grid scrolls to the last row just once per
                // added record.
                _scrollToEndAfterAddingNewRecord = false;
                _grid.ScrollIntoView(_grid.Items[_grid.Items.Count - 1]);
            }
        }

        /// <summary>
        /// The node of the cell document that a grid cell shows.
        /// </summary>
        internal XmlNode GetCellNode(DataGridCell cell)
        {
            XmlNode row = cell == null ? null : cell.DataContext as XmlNode;
            if (row == null || cell.Column == null)
                return null;
            // The column's SortMemberPath is evaluated as an XPath relative to the row node.
            return row.SelectSingleNode(cell.Column.SortMemberPath);
        }

        /// <summary>
        /// The matrix info of a cell node, from its address ("info row col"), or null.
        /// </summary>
        protected MatrixInfo GetCellInfo(XmlNode datanode)
        {
            if (datanode == null || datanode.Attributes["a"] == null)
                return null;
            int nContent = 0;
            // The address is "info row col", so "2 5 3" gives _content[2]. An unparsable first
            // token leaves 0 and gives the first info.
            Int32.TryParse(datanode.Attributes["a"].Value.Split(' ')[0], out nContent);
            return nContent < _content.Length ? _content[nContent] : null;
        }

        private void CellCheckBox_PreviewLeftDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            XmlNode datanode = GetCellNode(cell);
            MatrixInfo info = GetCellInfo(datanode);
            if (info == null || info.ViewOnly == "True")
                return;
            // A cell marked isEnable="false" is never toggled, even when its info is editable.
            if (datanode.Attributes["isEnable"] != null && datanode.Attributes["isEnable"].Value == "false")
                return;
            // Any text other than "true" counts as unchecked, so the click checks it.
            bool check = datanode.InnerText != "true";
            // The value goes to the host as "1.0" or "0.0" before the node and the check box are
            // updated.
            CellDataChanged(datanode.Attributes["a"].Value, check ? "1.0" : "0.0");
            datanode.InnerText = check ? "true" : "false";
            CheckBox box = cell.Content as CheckBox;
            if (box != null)
                BooleanMatrixInfo.SetCheckedFromValue(datanode.InnerText, box);
            // Marking the click handled keeps the DataGrid from also handling it.
            e.Handled = true;
        }

        private void CellCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            XmlNode datanode = GetCellNode(cell);
            CheckBox box = cell == null ? null : cell.Content as CheckBox;
            if (datanode == null || box == null)
                return;
            BooleanMatrixInfo.SetCheckedFromValue(datanode.InnerText, box);
            if (datanode.Attributes["isEnable"] != null && datanode.Attributes["isEnable"].Value == "false")
                box.IsEnabled = false;
        }

        private void CellColorEditor_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            XmlNode datanode = GetCellNode(cell);
            MatrixInfo info = GetCellInfo(datanode);
            if (info == null || string.IsNullOrEmpty(info.BGColourMoniker))
                return;
            string[] address = datanode.Attributes["a"].Value.Split(' ');
            // FillIndex gets the column part of the address before the row part.
            string moniker = FillIndex(info.BGColourMoniker, address[2], address[1]);
            string colour = GetTextData(moniker, ViewableReqType.GET_STRING);
            if (string.IsNullOrEmpty(colour))
                return;
            try
            {
                // A colour string the converter cannot read leaves the cell's background
                // unchanged.
                cell.Background = (Brush)new BrushConverter().ConvertFromInvariantString(colour);
            }
            catch (FormatException)
            {
            }
        }

        private void Cell_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // Drag selection needs the left button down over a cell other than the start cell.
            if (cell == null || e.LeftButton != MouseButtonState.Pressed || _cellStarted == null || cell == _cellStarted)
                return;
            if (!_selectedStarted || _editing)
                return;
            DataGrid grid = GetDataGridFromChild(cell);
            // Dragging across grids, or in single-selection mode, selects nothing.
            if (grid == null || grid != GetDataGridFromChild(_cellStarted) || grid.SelectionMode == DataGridSelectionMode.Single)
                return;
            GetSelectedCell(grid, _cellStarted, cell);
        }

        private void Cell_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            MatrixInfo info = GetCellInfo(GetCellNode(cell));
            if (info != null && !string.IsNullOrEmpty(info.FlyByDescription))
                cell.ToolTip = info.FlyByDescription;
        }

        private void Cell_MouseLeave(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null)
                cell.ToolTip = null;
        }

        private void Cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With Shift held, the anchor of the previous click stays as the start of the range.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                cellShiftStartWith = sender as DataGridCell;
        }

        private void Cell_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bMouseUp = true;
            DataGridCell cell = sender as DataGridCell;
            long now = DateTime.Now.Ticks;
            // Two button-ups within timeStamp ticks (100 ns each) count as a double click.
            // previousUp is updated even when the handler returns early.
            bool doubleclick = now - previousUp < timeStamp;
            previousUp = now;
            // Editing starts only when the button goes up on the cell where the press started.
            if (cell == null || cell != _cellStarted || cell.IsEditing || cell.IsReadOnly)
                return;
            // A click on an already selected cell, or a double click, starts editing.
            if (bHasSelected == true || doubleclick)
            {
                DataGrid grid = GetDataGridFromChild(cell);
                if (grid != null)
                    grid.BeginEdit();
            }
        }

        #endregion
    }
}
