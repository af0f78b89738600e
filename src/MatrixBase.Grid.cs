/*
 * Runs the data grid of a matrix widget: it sizes the grid and sets its scroll bars, refreshes or
 * reloads its data, writes cell edits back through the field manager, and handles the mouse clicks
 * that toggle boolean cells or open popups on enum cells. UpdateView is the central refresh. It
 * decides whether ToBeReloaded should be set, and if so ReloadData runs LoadData and then Resize.
 * Resize takes the stretchable height from GridLoaded and, when the content fits and StretchHeight
 * is "true", attaches _grid_SizeChanged once so that later resizes run a similar fit test. A cell
 * edit flows through CellDataChanged, UpdateData and FillIndex to the field manager and sets
 * _cellmodified, which the next UpdateView turns into a full reload. A popup opened by a click
 * sets _trackevent, and the next UpdateView consumes that flag and returns without refreshing.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Xml;
    using AspenTech.AspenHysys.Infrastructure;
    using AspenTech.AspenHysys.Localization;

    public partial class MatrixBase : OdfWidget
    {
        /// <summary>
        /// Sizes the grid from the control and picks the vertical scroll policy. GridLoaded
        /// supplies the stretchable row height. In the base class it is 0, so only the sizing steps
        /// run and the scroll-bar fit test is skipped.
        /// </summary>
        protected void Resize()
        {
            double nHeightStretchable = GridLoaded();

            double nWidthStretchable;
            double nMinHeight;

            StretchSize(out nWidthStretchable, out nMinHeight);

            // An empty grid, or stretchable content shorter than the minimum height from
            // StretchSize, sets the control height to NaN, which makes WPF size it automatically.
            if (_grid.Items.Count == 0 || nHeightStretchable > 0)
            {
                if (nHeightStretchable < nMinHeight)
                {
                    _control.Height = Double.NaN;
                }
            }

            // With no subgrids the grid copies the control's explicit size. With subgrids both
            // dimensions are NaN, so the grid sizes itself to its content.
            if (_subgrids == null)
            {
                _grid.Width = _control.Width;
                _grid.Height = _control.Height;
            }
            else
            {
                _grid.Width = double.NaN;
                _grid.Height = double.NaN;
            }

            // The fit test needs a measured grid (ActualHeight above 0) and stretchable content.
            // Otherwise the scroll settings are left unchanged.
            if (_subgrids == null && nHeightStretchable > 0 && _grid.ActualHeight > 0)
            {
                double nHorizontalScrollBarHeight = 0;
                // The horizontal bar's height counts only once the running sum of column widths
                // passes the grid width. Example: widths 100, 120 and 90 against an ActualWidth of
                // 300 reach 310 at the third column, so the bar height is added. A column with NaN
                // width stops the sum and leaves the height at 0.
                var hsb = Infragistics.Windows.Utilities.GetDescendantFromName(_grid, "PART_HorizontalScrollBar");
                if (hsb != null && !double.IsNaN(hsb.ActualHeight) && !double.IsNaN(_grid.ActualWidth))
                {
                    double nTotalWidth = 0;
                    foreach (DataGridColumn col in _grid.Columns)
                    {
                        if (double.IsNaN(col.ActualWidth))
                        {
                            break;
                        }

                        nTotalWidth += col.ActualWidth;
                        if (nTotalWidth > _grid.ActualWidth)
                        {
                            nHorizontalScrollBarHeight = hsb.ActualHeight;
                            break;
                        }
                    }
                }

                // If headers are shown with automatic height, the measured header presenter is
                // added. When the presenter is missing, hidden or 5 or less tall, 5 is added
                // instead.
                if (_grid.HeadersVisibility == DataGridHeadersVisibility.All && double.IsNaN(_grid.ColumnHeaderHeight))
                {
                    var cheader = Infragistics.Windows.Utilities.GetDescendantFromName(_grid, "PART_ColumnHeadersPresenter");
                    if (cheader != null && cheader.Visibility == Visibility.Visible && cheader.ActualHeight > 5)
                    {
                        nHeightStretchable += cheader.ActualHeight;
                    }
                    else
                    {
                        nHeightStretchable += 5;
                    }
                }

                // Fit test: rows plus a fixed header height plus the horizontal bar, compared with
                // the grid's ActualHeight. Example: 200 + 25 + 17 = 242 ≤ 250, so vertical
                // scrolling is disabled and pixel scrolling (CanContentScroll false) is used.
                // Otherwise item-based scrolling is switched on.
                if ((nHeightStretchable + (double.IsNaN(_grid.ColumnHeaderHeight) ? 0 : _grid.ColumnHeaderHeight) + nHorizontalScrollBarHeight) <= _grid.ActualHeight)
                {
                    _grid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
                    ScrollViewer.SetCanContentScroll(_grid, false);
                    // The flag keeps the SizeChanged handler from being attached twice. It is
                    // attached only when StretchHeight is the string "true" and the vertical bar
                    // is not disabled.
                    if (!_bAddedSizeChangedEvent && StretchHeight == "true" && !_grid.DisableVerticalScrollbar)
                    {
                        _grid.SizeChanged += new SizeChangedEventHandler(_grid_SizeChanged);
                        _bAddedSizeChangedEvent = true;
                    }
                }
                else
                {
                    ScrollViewer.SetCanContentScroll(_grid, true);
                    if (!_grid.DisableVerticalScrollbar)
                    {
                        _grid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                        // With an explicit width, each column's MaxWidth becomes the grid width
                        // minus 17. The test reads the first column's header on every pass, so
                        // either all columns are capped or none are.
                        if (!double.IsNaN(_grid.Width) && (_grid.Columns[0].Header is ColumnHeader))
                        {
                            foreach (DataGridColumn col in _grid.Columns)
                            {
                                if (((ColumnHeader)_grid.Columns[0].Header)._info != null)
                                {
                                    col.MaxWidth = _grid.Width - 17;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the fit test after the grid is resized, using the sender grid. It sums every
        /// non-NaN column width. When the grid is wider than that sum the horizontal bar is hidden,
        /// and the bar's height counts only while it is visible.
        /// </summary>
        private void _grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double nHeightStretchable = GridLoaded();

            OdfDataGrid grid = sender as OdfDataGrid;
            if (grid != null && nHeightStretchable > 0 && grid.ActualHeight > 0)
            {
                double nHorizontalScrollBarHeight = 0;
                var hsb = Infragistics.Windows.Utilities.GetDescendantFromName(grid, "PART_HorizontalScrollBar");
                if (hsb != null)
                {
                    double nTotalWidth = 0;
                    foreach (DataGridColumn col in grid.Columns)
                    {
                        if (!double.IsNaN(col.ActualWidth))
                        {
                            nTotalWidth += col.ActualWidth;
                        }
                    }
                    if (grid.ActualWidth > nTotalWidth)
                    {
                        grid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    }
                    else
                    {
                        grid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }

                    if (hsb.Visibility == Visibility.Visible && !double.IsNaN(hsb.ActualHeight))
                    {
                        nHorizontalScrollBarHeight = hsb.ActualHeight;
                    }
                }

                // nTotalHeaderHeight is kept apart because the row-height check below subtracts it
                // from the grid height.
                double nTotalHeaderHeight = 0;
                if (grid.HeadersVisibility == DataGridHeadersVisibility.All && double.IsNaN(grid.ColumnHeaderHeight))
                {
                    var cheader = Infragistics.Windows.Utilities.GetDescendantFromName(grid, "PART_ColumnHeadersPresenter");
                    if (cheader != null && cheader.Visibility == Visibility.Visible && cheader.ActualHeight > 5)
                    {
                        nTotalHeaderHeight = cheader.ActualHeight;
                    }
                    else
                    {
                        nTotalHeaderHeight = 5;
                    }
                    nHeightStretchable += nTotalHeaderHeight;
                }

                // Content that fits hides the vertical bar instead of disabling it, and
                // CanContentScroll is left as Resize set it.
                if ((nHeightStretchable + (double.IsNaN(grid.ColumnHeaderHeight) ? 0 : grid.ColumnHeaderHeight) + nHorizontalScrollBarHeight) <= grid.ActualHeight)
                {
                    grid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                }
                else
                {
                    if (!grid.DisableVerticalScrollbar)
                    {
                        bool isHeightTooBig = false;

                        // If any content runs in the "Same" direction, realized rows are checked.
                        // A row taller than the grid minus its header switches item scrolling off,
                        // so that row can be scrolled by pixel. ContainerFromIndex yields null for
                        // rows that are not realized, and those rows are skipped.
                        if (_content.Where(mi => mi.RunDirection == "Same").Count() > 0)
                        {
                            try
                            {
                                for (int i = 0; i < grid.ItemContainerGenerator.Items.Count; i++)
                                {
                                    DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                                    if (row != null && row.ActualHeight > grid.ActualHeight - nTotalHeaderHeight)
                                    {
                                        isHeightTooBig = true;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                isHeightTooBig = false;
                            }
                        }

                        ScrollViewer.SetCanContentScroll(grid, !isHeightTooBig);

                        grid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                }
            }
        }

        /// <summary>
        /// Height of the stretchable content. The base returns 0, which makes Resize and
        /// _grid_SizeChanged skip their fit tests. Subclasses override it.
        /// </summary>
        protected virtual double GridLoaded()
        {
            return 0;
        }

        /// <summary>
        /// Called as each row container is prepared. The row's visible values are loaded before the
        /// overridable row hook runs.
        /// </summary>
        void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var grid = sender as DataGrid;
            LoadVisibleValues(grid, e.Row);
            GridLoadingRow(e.Row);
        }

        /// <summary>
        /// The base implementation only attaches row_Loaded to the row. Overrides replace this
        /// behaviour.
        /// </summary>
        protected virtual void GridLoadingRow(DataGridRow row)
        {
            row.Loaded += new RoutedEventHandler(row_Loaded);
        }

        private void row_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards row unloading to an overridable hook that does nothing in the base class.
        /// </summary>
        void grid_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            GridUnloadingRow(e.Row);
        }

        protected virtual void GridUnloadingRow(DataGridRow row)
        {
        }

        /// <summary>
        /// Only width changes matter here. A reload is forced only when CalculateWrapAfter gives a
        /// value different from the current _wrapafter.
        /// </summary>
        void outerContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.WidthChanged)
                return;
            if (CalculateWrapAfter() == _wrapafter)
                return;
            ToBeReloaded = true;
            UpdateView();
        }

        /// <summary>
        /// Refresh entry point. bNeedUpdate is set before any early return, so a pending update
        /// stays recorded even when this pass exits at once.
        /// </summary>
        public override void UpdateView()
        {
            bNeedUpdate = true;

            if (bWaitForupdate) return;

            if (!_bLoaded || _content == null) return;

            // While the grid is committing an edit, this widget is queued on the grid and the
            // refresh is left to that queue.
            if (_grid != null && _grid.InOnExecutedCommitEdit)
            {
                _grid.UpdateQueued(this);
                return;
            }

            // Inside a tab control, only the widget on the current tab page refreshes.
            if (_tabcontrol != null && _tabcode != _tabcontrol.CurrentCode)
                return;

            // A cell edit made since the last pass forces a reload. It also clears _trackevent, so
            // the popup skip below cannot swallow that reload.
            if (_cellmodified)
            {
                ToBeReloaded = true;
                _cellmodified = false;
                _trackevent = false;
            }

            // _trackevent is set when a popup opens. The pass right after that is consumed here
            // without refreshing.
            if (_trackevent)
            {
                _trackevent = false;
                return;
            }

            // Label data is re-read, and any change in its text forces a reload.
            if (LabelMoniker != null)
            {
                string sOld = _labeldata;
                GetLabelMonikerData(true);
                if (_labeldata != sOld)
                {
                    ToBeReloaded = true;
                }
            }

            // Each content refreshes in turn until a reload is already due. An empty content while
            // the base document holds more than an empty Data element also forces a reload.
            foreach (MatrixInfo info in _content)
            {
                if (ToBeReloaded)
                    break;

                info.UpdateView();
                if (info.IsInfoEmpty())
                {
                    if (_baseDoc != null && _baseDoc.OuterXml != "<Data></Data>")
                    {
                        ToBeReloaded = true;
                        break;
                    }
                }
            }

            // Builds the target-list moniker from the first content. The second part of
            // _currentaddress replaces "[]", a leading ':' is dropped, and the text is cut at the
            // next ':'. Example: address "0 3" and moniker ":A[]:B" give ":A3:B", then "A3:B",
            // then "A3".
            if (_targetlist != null && _currentaddress != null)
            {
                string[] addrparts = _currentaddress.Split(' ');
                string moniker = _content[0].Moniker;

                moniker = moniker.Replace("[]", addrparts[1]);
                if (moniker.StartsWith(":"))
                    moniker = moniker.Substring(1);

                if (moniker.Contains(":"))
                    moniker = moniker.Substring(0, moniker.IndexOf(':'));

                _targetlist.Reload(moniker);
            }

            // HasLoadedDataChanged is consulted only when nothing earlier has already forced a
            // reload.
            if (!ToBeReloaded)
            {
                if (HasLoadedDataChanged())
                    ToBeReloaded = true;
            }
            if (ToBeReloaded)
            {
                ReloadData();
                RefreshColumnsInContextMenu();
            }

            // Enable state is fetched on every pass, whether or not the data was reloaded.
            RetrieveEnableData();

            if (ToBeReloaded)
            {
                SelectCellFromMoniker();
            }

            // Visible values are refreshed for each subgrid whose scroll bar was initialized, and
            // then for the main grid.
            foreach (var grid in _scrollBarInitializedGrids)
            {
                LoadVisibleValues(grid);
            }
            LoadVisibleValues(_grid);
        }

        /// <summary>
        /// Closes and forgets any open popup first. Data is then reloaded and the flag cleared
        /// before Resize, so the sizing sees the new rows.
        /// </summary>
        private void ReloadData()
        {
            if (_activepopup != null)
            {
                _activepopup.Close();
                _activepopup = null;
            }
            LoadData();
            ToBeReloaded = false;
            Resize();
        }

        /// <summary>
        /// Reads the text of the node's first child, so the node must have one. Text starting with
        /// "-32767." is shown as the Str_Empty resource instead.
        /// </summary>
        protected string GetCellText(XmlNode node)
        {
            string data = node.FirstChild.InnerText;
            if (data.StartsWith("-32767."))
            {
                return ODFWidgetRes.Str_Empty;
            }
            return data;
        }

        /// <summary>
        /// Adds each distinct, non-empty TextBlock text from column colno to list. Only realized
        /// rows are read, and any exception ends the scan, keeping whatever was already added.
        /// </summary>
        public void EnumColumnData(int index, int colno, ArrayList list)
        {
            try
            {
                // The label column shifts the real column by one. By operator precedence that
                // happens for an HMatrix with shown labels and a label moniker, or for any matrix
                // with ShowLeftLabels.
                int nRealCol = index;
                if (this is HMatrix && ShowLabels && LabelMoniker != null || ShowLeftLabels)
                {
                    nRealCol++;
                }

                // If the shifted index is not the requested column, only row index is read.
                // Otherwise every row counted in the base document's /Data/row nodes is scanned.
                if (nRealCol != colno)
                {
                    DataGridRow rowitem = (DataGridRow)_grid.ItemContainerGenerator.ContainerFromIndex(index);

                    if (rowitem != null)
                    {
                        FrameworkElement cell = (FrameworkElement)_grid.Columns[colno].GetCellContent(rowitem);
                        if (cell is TextBlock)
                        {
                            string data = ((TextBlock)cell).Text;
                            if (data != "" && !list.Contains(data))
                                list.Add(data);
                        }
                    }
                }
                else
                {
                    DataGridColumn col = _grid.Columns[colno];
                    int nRow = _baseDoc.SelectNodes("/Data/row").Count;
                    for (int i = 0; i < nRow; i++)
                    {
                        DataGridRow rowitem = (DataGridRow)_grid.ItemContainerGenerator.ContainerFromIndex(i);

                        if (rowitem != null)
                        {
                            FrameworkElement cell = (FrameworkElement)col.GetCellContent(rowitem);
                            if (cell is TextBlock)
                            {
                                string data = ((TextBlock)cell).Text;
                                if (data != "" && !list.Contains(data))
                                    list.Add(data);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the active popup, if any, and clears the reference so that later calls do
        /// nothing.
        /// </summary>
        public void CloseMyPopup()
        {
            if (_activepopup != null)
            {
                _activepopup.Close();
                _activepopup = null;
            }
        }

        /// <summary>
        /// Handles Enter. It commits an active edit, then asks MyEnterMotionStrategy to move the
        /// selection from the current row and display column. It returns false only for a null grid
        /// and true in every other path.
        /// </summary>
        public bool OnEnterPressed(OdfDataGrid grid)
        {
            bool bRet = false;

            if (grid == null) return bRet;
            // When the grid has no current column or item, the editing cell's column and data
            // context are used instead.
            DataGridColumn col = grid.CurrentColumn;
            if (col == null && _editingCell != null)
            {
                col = _editingCell.Column;
            }

            XmlNode node = (XmlNode)grid.CurrentItem;
            if (node == null && _editingCell != null)
            {
                node = _editingCell.DataContext as XmlNode;
            }

            if (_editingCell != null && _editingCell.IsEditing)
            {
                grid.CommitEdit();

                if (col == null || node == null || MyEnterMotionStrategy == null)
                {
                    return true;
                }

                int nIndex = col.DisplayIndex;
                int row = 0;
                // A "row" attribute that fails to parse leaves the row at 0.
                Int32.TryParse(node.Attributes["row"].Value, out row);

                MyEnterMotionStrategy.UpdateSelection(this, grid, row, nIndex);

                bRet = true;
            }
            else if (MyEnterMotionStrategy != null)
            {
                if (col == null || node == null)
                {
                    return true;
                }

                int nIndex = col.DisplayIndex;
                int row = 0;
                Int32.TryParse(node.Attributes["row"].Value, out row);

                MyEnterMotionStrategy.UpdateSelection(this, grid, row, nIndex);

                bRet = true;
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// address holds space-separated parts, content index first. Example: "2 5 1" selects
        /// content 2 with 5 and 1 as the cell address. The unmanaged session is first told that
        /// editing has ended.
        /// </summary>
        public void CellDataChanged(string address, string text)
        {
            AspenHysysUnmanagedWrapper.CHysysAppSession.EdittingValue(false);
            string[] parts = address.Split(' ');
            int nContent = 0;
            // An unparsable content index becomes 0. An index past the last content ends the call
            // with nothing written.
            Int32.TryParse(parts[0], out nContent);
            if (nContent >= _content.Length)
            {
                return;
            }

            // A single backspace character counts as clearing the cell.
            if (string.Compare(text, "\b", true) == 0)
                text = "";

            MatrixInfo mInfo = _content[nContent];

            // Spreadsheet contents take both address parts and attach contents take only the
            // first. Both mark the cell as modified so the next UpdateView reloads.
            if (mInfo is SpreadSheetMatrixInfo)
            {
                ((SpreadSheetMatrixInfo)mInfo).UpdateCell(parts[1], parts[2], text);
                _cellmodified = true;
            }
            else if (mInfo is WSAttachMatrixInfo)
            {
                ((WSAttachMatrixInfo)mInfo).UpdateCell(parts[1], text);
                _cellmodified = true;
            }
            else
            {
                //correct the columns moniker correctly
                GetCorrectCountColumn(ref parts);

                // Other contents go through UpdateData, which also sets _cellmodified. For a
                // Matrix, enum contents then rebuild their filter list.
                UpdateData(mInfo, parts[1], parts[2], text);
                if (this is Matrix && mInfo is EnumMatrixInfo)
                    ((EnumMatrixInfo)mInfo).UpdateFilterList();
            }
        }

        /// <summary>
        /// Returns the selected row or column indexes separated by spaces, one entry per selected
        /// cell, so indexes can repeat. It returns null when nothing is selected.
        /// </summary>
        public string SelectedIndex(bool bRow)
        {
            string sRet = null;

            if (_grid != null && _grid.SelectedCells.Count > 0)
            {
                int j = 0;
                foreach (DataGridCellInfo item in _grid.SelectedCells)
                {
                    // Row indexes are reported for a Matrix asked for rows or an HMatrix asked for
                    // columns. They come from the item's "row" attribute, less 1 when a label row
                    // exists. Example: two selected cells in row 4 with _labelrow give "3 3".
                    if (this is Matrix && bRow || this is HMatrix && !bRow)
                    {
                        XmlNode node = (XmlNode)item.Item;
                        if (node.Attributes["row"] != null)
                        {
                            int rowindex = 0;
                            Int32.TryParse(node.Attributes["row"].Value, out rowindex);
                            if (_labelrow)
                                rowindex--;

                            if (j++ > 0)
                                sRet += " ";
                            sRet += rowindex.ToString();
                        }
                    }
                    else
                    {
                        // Otherwise the column's display index is used, less 1 when a label column
                        // exists.
                        int colindex = item.Column.DisplayIndex;
                        if (_labelcolumn)
                            colindex--;

                        if (j++ > 0)
                            sRet += " ";
                        sRet += colindex.ToString();
                    }
                }
            }

            _trackevent = false;

            return sRet;
        }

        /// <summary>
        /// Writes one cell value. The address parts reach info.UpdateData and FillIndex swapped
        /// (addr2, addr1), so a single-slot moniker is filled with addr1.
        /// </summary>
        void UpdateData(MatrixInfo info, string addr1, string addr2, string data)
        {
            if (info.Moniker == null)
                return;

            _trackevent = false;

            info.UpdateData(addr2, addr1, data);

            string moniker = FillIndex(info.Moniker, addr2, addr1);

            bool bIsAttachList = false;
            string rootmoniker = null;

            // When a target widget is set, the nearest widget supplies a root moniker. For an
            // attach list the root is passed on separately; otherwise it is joined to the front of
            // the moniker.
            if (TargetWidget != null)
            {
                OdfWidget refwidget = _fieldmgr.FindNearestWidget(TargetWidget, ID);

                if (refwidget != null)
                {
                    rootmoniker = refwidget.ReferencedMoniker;        //moniker of attachlist, stream

                    if (refwidget is AttachList)
                    {
                        bIsAttachList = true;
                    }
                    else if (rootmoniker != null)
                    {
                        // A moniker starting with ':' is appended as it is. One containing ':' is
                        // joined with '/', and any other with ':'. Example: root "R" with "X:Y"
                        // gives "R/X:Y", with "X" gives "R:X", and with ":X" gives "R:X".
                        if (!moniker.StartsWith(":"))
                        {
                            if (moniker.Contains(":"))
                                rootmoniker += "/";
                            else
                                rootmoniker += ":";
                        }
                        moniker = rootmoniker + moniker;
                    }
                }
            }

            string varmoniker = null;
            if (!string.IsNullOrEmpty(info.VarTypeMoniker))
            {
                varmoniker = FillIndex(info.VarTypeMoniker, addr2, addr1);
            }

            string unitmoniker = null;
            if (!string.IsNullOrEmpty(info.UnitTypeMoniker))
            {
                unitmoniker = FillIndex(info.UnitTypeMoniker, addr2, addr1);
            }

            // For real and vector data every comma becomes a dot before the value is sent.
            if ((info.DataType == ViewableReqType.TypeReal) || (info.DataType == ViewableReqType.TypeVector))
            {
                if (!string.IsNullOrEmpty(data))
                {
                    data = data.Replace(',', '.');
                }
            }

            // The call depends on the target: attach lists use the root call, contents that name
            // bound checking use the unchecked call, and all others use plain SetData.
            if (bIsAttachList && rootmoniker != null)
            {
                _fieldmgr.SetDataWithRoot(rootmoniker, info.DataType, moniker, data, varmoniker, unitmoniker, SendUnit(info));
            }
            else
            {
                if (info.DisableVariableBoundChecking != null)
                {
                    _fieldmgr.SetDataWithoutBoundCheck(info.DataType, moniker, data, info.DisableVariableBoundChecking, varmoniker, unitmoniker, SendUnit(info));
                }
                else
                {
                    _fieldmgr.SetData(info.DataType, moniker, data, varmoniker, unitmoniker, SendUnit(info));
                }
            }
            _cellmodified = true;
        }

        /// <summary>
        /// Counts the '[' characters in the moniker. Example: "A[][]" gives 2.
        /// </summary>
        int MonikerDimension(string moniker)
        {
            int nRet = 0;
            string str = moniker;
            int index;

            while (true)
            {
                index = str.IndexOf('[');
                if (index < 0)
                    break;
                nRet++;
                str = str.Substring(index + 1);
            }
            return nRet;
        }

        /// <summary>
        /// Fills the "[]" slots of a moniker. The first '[' and the character after it are removed.
        /// If no other bracket follows, or the next one lies after a '(' and before a ')', only
        /// index2 is inserted. Otherwise index1 fills the first slot and index2 the next.
        /// </summary>
        public string FillIndex(string moniker, string index1, string index2)
        {
            string str = moniker;
            int index = str.IndexOf('[');

            if (index >= 0)
            {
                str = str.Remove(index, 2);
                // Example with index1 "r" and index2 "c": "A[]:B[]" gives "Ar:Bc", "A[]" gives
                // "Ac", and "A[](x[])" gives "Ac(x[])", leaving the bracket inside the parentheses
                // untouched.
                if ((str.IndexOf('[', index) < 0) || 
                    ((str.IndexOf('[', index) > 0) && 
                    (str.IndexOf('[', index) > str.IndexOf('(', index)) &&
                    (str.IndexOf('[', index) < str.IndexOf(')', index))))
                {
                    str = str.Insert(index, index2);
                }
                else
                {
                    str = str.Insert(index, index1);
                    index = str.IndexOf('[', index + 1);
                    if (index >= 0)
                    {
                        str = str.Remove(index, 2);
                        str = str.Insert(index, index2);
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// A cell that is neither selected nor focused is blocked when its row item is not among
        /// the grid's visible row items, and BlockedCellClicked is then set. Null arguments return
        /// false.
        /// </summary>
        protected bool IsCellBlocked(DataGrid grid, DataGridCell cell)
        {
            bool blocked = false;

            if (grid == null || cell == null)
                return blocked;

            if (cell.IsSelected == true || cell.IsFocused == true)
                return blocked;

            var itemlist = GetVisibleRowItems(grid);
            if (itemlist.IndexOf(cell.DataContext) == -1)
            {
                BlockedCellClicked = true;
                blocked = true;
            }
            return blocked;
        }

        /// <summary>
        /// Sets _selectedStarted for a drag selection. In drag mode, a click on a cell inside a
        /// multi-selection turns it off, and otherwise, when not editing, it turns on only for an
        /// unselected cell. Outside drag mode it is always on.
        /// </summary>
        private void ResetSelectedMoveMode(DataGridCell cell)
        {
            if (cell != null)
            {
                DataGrid grid = GetDataGridFromChild(cell);
                if (grid == null)
                    return;

                if (_isControlAllowedDrag)
                {
                    if (cell.IsSelected && grid.SelectedCells.Count > 1)
                    {
                        _selectedStarted = false;
                    }
                    else
                    {
                        if (!_editing)
                        {
                            _selectedStarted = !cell.IsSelected;
                        }
                    }
                }
                else
                {
                    _selectedStarted = true;
                }
            }
        }

        /// <summary>
        /// Mouse-down on a cell. It records the starting cell and its row and column for drag
        /// selection, handles Ctrl and Shift selection, toggles boolean cells in an HMatrix, and
        /// opens the popup for enum cells.
        /// </summary>
        protected virtual void Cell_PreviewLeftDown(object sender, MouseButtonEventArgs e)
        {
            bMouseUp = false;

            DataGridCell cell = sender as DataGridCell;

            ResetSelectedMoveMode(cell);

            _cellStarted = cell;
            if (_cellStarted != null)
            {
                bHasSelected = _cellStarted.IsSelected;

                DataGrid grid1 = GetDataGridFromChild(sender as DataGridCell);
                if (grid1 == null)
                    return;
                _cellStartRowIndex = GetRowIndex(grid1, _cellStarted);
                _cellStartColIndex = _cellStarted.Column.DisplayIndex;
            }

            DataGrid grid = GetDataGridFromChild(cell);
            if (grid == null)
                return;
            IsfocusedBeforeLD = grid.IsFocused || cell.IsFocused;
            // A plain click on an existing multi-selection in drag mode is swallowed, so the
            // selection stays in place for dragging.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && grid != null && grid.SelectedCells.Count > 1 && _isControlAllowedDrag == true)
            {
                e.Handled = true;
                return;
            }

            // Ctrl toggles only this cell's selection.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
                cell.IsSelected = !cell.IsSelected;
                return;
            }

            // Shift extends the selection from the shift anchor when the grid allows more than a
            // single selection. Clicks on blocked cells are swallowed.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && grid.SelectionMode != DataGridSelectionMode.Single)
            {
                if (cellShiftStartWith != null)
                {
                    GetSelectedCell(grid, cellShiftStartWith, cell);
                }
                e.Handled = true;
                return;
            }
            else if (IsCellBlocked(grid, cell))
            {
                e.Handled = true;
                return;
            }

            string strEnum = "";
            XmlNode curnode = cell.DataContext as XmlNode;
            if (curnode == null)
                return;
            XmlNode datanode = curnode.SelectSingleNode(cell.Column.SortMemberPath);
            // In an HMatrix, the first part of the "a" address attribute gives the content index.
            // Boolean cells are toggled directly: "1.0" or "0.0" is sent and the node's text
            // flipped, unless the cell is the col1 label column or is disabled.
            if (this is HMatrix && datanode != null && datanode.Attributes["a"] != null)
            {
                int nContent = 0;
                Int32.TryParse(datanode.Attributes["a"].Value.Split(' ')[0], out nContent);

                if (_content[nContent] is BooleanMatrixInfo)
                {
                    if (LabelWidth > 0 && datanode.Name != null && datanode.Name == "col1")
                        return;

                    if (datanode.Attributes["isEnable"] != null && datanode.Attributes["isEnable"].Value == "false")
                    {
                        return;
                    }

                    string val = "false";
                    if (datanode.InnerText == "false")
                        val = "true";
                    string addr1 = datanode.Attributes["a"].Value;
                    this.CellDataChanged(addr1, datanode.InnerText == "false" ? "1.0" : "0.0");
                    datanode.InnerText = val;
                    return;
                }
            }

            // Only cells whose data node has a "color" attribute go on to the enum popup.
            if (datanode == null || datanode.Attributes["color"] == null)
                return;

            // A row-level "enum" attribute applies to every non-label cell of the row. Otherwise
            // the cell's own "enum" attribute is used.
            if (curnode.Attributes["enum"] != null)
            {
                if (datanode != null && datanode.Attributes["label"] == null)
                    strEnum = curnode.Attributes["enum"].Value;
            }
            else if (datanode != null && datanode.Attributes["enum"] != null)
            {
                strEnum = datanode.Attributes["enum"].Value;
            }

            if (strEnum != "")
            {
                int nContent = 0;
                Int32.TryParse(strEnum, out nContent);
                MatrixInfo MI = _content[nContent];
                string isEnable = null;
                if (datanode.Attributes["isEnable"] != null)
                    isEnable = datanode.Attributes["isEnable"].Value;

                // No popup opens for view-only contents or for cells with isEnable set to "false".
                if (MI.ViewOnly != "True" && isEnable != "false")
                {
                    PopupComboBox popup = MI.GetPopup(datanode);
                    if (popup != null)
                    {
                        var togglebutton = cell.Template.FindName("PART_DropDown", cell) as ToggleButton;

                        if (togglebutton != null)
                        {
                            // A click left of or above the PART_DropDown button, which gives a
                            // negative position relative to it, leaves the popup closed.
                            if (e.GetPosition(togglebutton).X < 0 || e.GetPosition(togglebutton).Y < 0)
                            {
                                return;
                            }
                        }

                        // _trackevent makes the next UpdateView skip its refresh while the popup
                        // is in use.
                        _unit = null;
                        _trackevent = true;
                        string text = ((TextBlock)cell.Content).Text;
                        // The popup is 2 units larger than the cell and centred on it. It is
                        // seeded with the cell's text unless that text is empty or equals the
                        // content's EmptyText.
                        popup.Height = cell.ActualHeight + 2;
                        popup.Width = cell.ActualWidth + 2;
                        popup.Placement = PlacementMode.Center;
                        popup.PlacementTarget = cell;
                        popup.Open(this, cell);

                        if (!string.IsNullOrEmpty(text) && !(text.Equals(MI.EmptyText, StringComparison.OrdinalIgnoreCase)))
                        {
                            if (!(MI is AttachMatrixInfo))
                                popup.Add(text);
                            popup.SetEditValue(text, text);
                        }

                        // The click is marked handled and the selection reduced to just this cell,
                        // which becomes the current cell.
                        e.Handled = true;
                        _activepopup = popup;
                        _selectedStarted = false;
                        grid.SelectedCells.Clear();
                        grid.CurrentCell = new DataGridCellInfo(cell);

                        if (!grid.SelectedCells.Contains(grid.CurrentCell))
                        {
                            grid.SelectedCells.Add(grid.CurrentCell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a content index outside the content array or a cell without an XmlNode
        /// data context.
        /// </summary>
        public PopupComboBox GetPopup(DataGridCell cell, int contentindex)
        {
            if (contentindex < 0 || contentindex > _content.Length - 1)
                return null;

            MatrixInfo MI = _content[contentindex];

            XmlNode curnode = cell.DataContext as XmlNode;
            if (curnode == null)
                return null;

            XmlNode datanode = curnode.SelectSingleNode(cell.Column.SortMemberPath);

            return MI.GetPopup(datanode);
        }

        /// <summary>
        /// Reads the "showUnit" attribute of the cell's data node, or returns null when it is
        /// absent or the cell has no XmlNode context.
        /// </summary>
        string GetContentShowUnit(DataGridCell cell)
        {
            string isShowUnit = null;
            XmlNode curnode = cell.DataContext as XmlNode;
            if (curnode == null)
                return isShowUnit;

            XmlNode datanode = curnode.SelectSingleNode(cell.Column.SortMemberPath);

            if (datanode.Attributes["showUnit"] != null)
                isShowUnit = datanode.Attributes["showUnit"].Value;

            return isShowUnit;
        }

        /// <summary>
        /// Reads the "isEnable" attribute of the cell's data node in the same way, returning null
        /// when it is absent.
        /// </summary>
        string GetContentEnable(DataGridCell cell)
        {
            string isEnable = null;
            XmlNode curnode = cell.DataContext as XmlNode;
            if (curnode == null)
                return isEnable;

            XmlNode datanode = curnode.SelectSingleNode(cell.Column.SortMemberPath);

            if (datanode.Attributes["isEnable"] != null)
                isEnable = datanode.Attributes["isEnable"].Value;

            return isEnable;
        }

        /// <summary>
        /// Uses the same lookup as the mouse-down handler. An HMatrix takes the first part of "a";
        /// other cells need "color" plus a row or cell "enum" attribute. It returns -1 when none
        /// applies, and an unparsable enum gives 0.
        /// </summary>
        public int GetContentIndex(DataGridCell cell)
        {
            string strEnum = "";
            XmlNode curnode = cell.DataContext as XmlNode;
            if (curnode == null)
                return -1;

            XmlNode datanode = curnode.SelectSingleNode(cell.Column.SortMemberPath);

            if (this is HMatrix && datanode != null && datanode.Attributes["a"] != null)
            {
                int nContent = 0;
                Int32.TryParse(datanode.Attributes["a"].Value.Split(' ')[0], out nContent);
                return nContent;
            }

            if (datanode == null || datanode.Attributes["color"] == null)
                return -1;

            if (curnode.Attributes["enum"] != null)
            {
                if (datanode != null && datanode.Attributes["label"] == null)
                    strEnum = curnode.Attributes["enum"].Value;
            }
            else if (datanode != null && datanode.Attributes["enum"] != null)
            {
                strEnum = datanode.Attributes["enum"].Value;
            }

            int nIndex = -1;
            if (strEnum != "")
            {
                int nContent = 0;
                Int32.TryParse(strEnum, out nContent);
                nIndex = nContent;
            }

            return nIndex;
        }

        /// <summary>
        /// Opens a popup as the mouse path does, but reads the text from a TextBlock or, while
        /// editing, a TextBox. It does no drop-down hit test.
        /// </summary>
        public void OpenPopupOnCell(DataGridCell cell, int nIndex, string isEnable, PopupComboBox popup)
        {
            DataGrid grid = GetDataGridFromChild(cell);
            if (grid == null)
                return;

            MatrixInfo MI = _content[nIndex];
            if (MI.ViewOnly != "True" && isEnable != "false" && popup != null)
            {
                _unit = null;
                _trackevent = true;

                string text = string.Empty;
                if (cell.Content is System.Windows.Controls.TextBlock)
                {
                    text = ((System.Windows.Controls.TextBlock)(cell.Content)).Text;
                }
                else if (cell.Content is System.Windows.Controls.TextBox)
                {
                    text = ((System.Windows.Controls.TextBox)(cell.Content)).Text;
                }

                popup.Height = cell.ActualHeight + 2;
                popup.Width = cell.ActualWidth + 2;
                popup.Placement = PlacementMode.Center;
                popup.PlacementTarget = cell;
                popup.Open(this, cell);

                if (!string.IsNullOrEmpty(text) && !(text.Equals(MI.EmptyText, StringComparison.OrdinalIgnoreCase)))
                {
                    if (!(MI is AttachMatrixInfo))
                        popup.Add(text);
                    popup.SetEditValue(text, text);
                }

                _activepopup = popup;
                _selectedStarted = false;
                grid.SelectedCells.Clear();
                grid.CurrentCell = new DataGridCellInfo(cell);

                if (!grid.SelectedCells.Contains(grid.CurrentCell))
                {
                    grid.SelectedCells.Add(grid.CurrentCell);
                }
            }
        }

        /// <summary>
        /// Uses the current cell, or the only selected cell when there is no current one. The
        /// cell's data node is found through the column's SortMemberPath, and null is returned when
        /// neither cell is valid.
        /// </summary>
        protected XmlNode CurrentCellNode(DataGrid grid)
        {
            XmlNode curnode = null;
            DataGridCellInfo cInfo = new DataGridCellInfo();

            if (grid.CurrentCell.IsValid)
            {
                cInfo = grid.CurrentCell;
            }
            else if (grid.SelectedCells.Count == 1)
            {
                cInfo = grid.SelectedCells[0];
            }

            if (cInfo.IsValid)
            {
                curnode = ((XmlNode)cInfo.Item).SelectSingleNode(cInfo.Column.SortMemberPath);
            }

            return curnode;
        }

        /// <summary>
        /// Rebuilds the column context menu with its four items. The old menu's Closed handler is
        /// detached first.
        /// </summary>
        private void CreateContextMenu()
        {
            if (_filtermenu != null)
                _filtermenu.Closed -= new RoutedEventHandler(_filtermenu_Closed);

            _filtermenu = new System.Windows.Controls.ContextMenu();

            _grid.ContextMenuOpening += new ContextMenuEventHandler(_grid_ContextMenuOpening);

            // Removing before adding keeps at most one Closed handler on the new menu.
            _filtermenu.Closed -= new RoutedEventHandler(_filtermenu_Closed);
            _filtermenu.Closed += new RoutedEventHandler(_filtermenu_Closed);

            MenuItem mi = new MenuItem();
            mi.Header = ODFWidgetRes.Menu_Hide_This_Column;

            mi.Click += new RoutedEventHandler(hideitem_Click);
            _filtermenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = ODFWidgetRes.Menu_Show_All_Columns;

            mi.Click += new RoutedEventHandler(showitem_Click);
            _filtermenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = ODFWidgetRes.Menu_Size_Column_To_Fit;

            mi.Click += new RoutedEventHandler(sizeitem_Click);
            _filtermenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = ODFWidgetRes.Menu_Size_All_Column_To_Fit;
            mi.Click += new RoutedEventHandler(sizeallitem_Click);
            _filtermenu.Items.Add(mi);
            _filtermenu.Loaded += new RoutedEventHandler(_filtermenu_Loaded);
            _filteritemtop = null;

            UpdateContextMenuOnColumnHeader(_grid);
        }
        /// <summary>
        /// Clears the record of which column header opened the menu.
        /// </summary>
        private void _filtermenu_Closed(object sender, RoutedEventArgs e)
        {
            _contextMenuOpenedFromColumnHeader = null;
        }
    }
}
