// Stand-in for AspenTech.Engineering.GridControls (the AspenTech grid control library): a small working
// replacement of GridControl, a WPF Control that shows its DataSource (a DataTable) in a WPF DataGrid, one
// GridControlCell per shown cell, and calls its virtual hooks on current cell and selection changes, the
// context menu, copy, cut, paste and dragging.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AspenTech.Engineering.GridControls.EventArgs;
using AspenTech.Engineering.GridControls.Internal;

namespace AspenTech.Engineering.GridControls
{
    public class GridControl : Control
    {
        private readonly System.Windows.Controls.DataGrid _dataGrid;
        private DataTable _dataSource;
        private DataCellInfo _lastCurrentCell;
        private bool _loadedOnce;
        private Point? _dragStart;
        private bool _isMultilineAllowedInCell;

        public GridControl()
        {
            _dataGrid = new System.Windows.Controls.DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserSortColumns = false,
                SelectionUnit = DataGridSelectionUnit.Cell,
                SelectionMode = DataGridSelectionMode.Extended,
                ClipboardCopyMode = DataGridClipboardCopyMode.None,
                ContextMenu = new ContextMenu()
            };
            Style rowStyle = new Style(typeof(DataGridRow));
            rowStyle.Setters.Add(new Setter(VisibilityProperty, new System.Windows.Data.Binding("Visibility")));
            _dataGrid.RowStyle = rowStyle;

            _dataGrid.CurrentCellChanged += DataGrid_CurrentCellChanged;
            _dataGrid.SelectedCellsChanged += (s, e) => OnSelectionChanged();
            _dataGrid.BeginningEdit += DataGrid_BeginningEdit;
            _dataGrid.ContextMenuOpening += DataGrid_ContextMenuOpening;
            _dataGrid.PreviewMouseLeftButtonDown += DataGrid_PreviewMouseLeftButtonDown;
            _dataGrid.PreviewMouseMove += DataGrid_PreviewMouseMove;
            Loaded += GridControl_Loaded;

            AddCommandBindings(CommandBindings);
            AddCommandBindings(_dataGrid.CommandBindings);

            AllowDrop = true;
            AddVisualChild(_dataGrid);
            AddLogicalChild(_dataGrid);
        }

        #region properties

        public System.Windows.Controls.DataGrid DataGrid { get { return _dataGrid; } }

        /// <summary>The table shown; setting it rebuilds the columns.</summary>
        public DataTable DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.GridControl = null;
                    foreach (DataColumn column in _dataSource.Columns)
                        column.PropertyChanged -= DataColumn_PropertyChanged;
                }
                _dataSource = value;
                _dataGrid.ItemsSource = null;
                _dataGrid.Columns.Clear();
                if (_dataSource == null)
                    return;
                _dataSource.GridControl = this;
                foreach (DataColumn column in _dataSource.Columns)
                {
                    GridControlColumn gridColumn = new GridControlColumn(this, column);
                    gridColumn.Update();
                    column.PropertyChanged += DataColumn_PropertyChanged;
                    _dataGrid.Columns.Add(gridColumn);
                }
                UpdateFrozenColumns();
                _dataGrid.ItemsSource = _dataSource.Rows;
            }
        }

        public bool AllowRecordFiltering { get; set; }

        public bool AllowRowReorder { get; set; }

        public bool VerticalScrollUpdateLayout { get; set; }

        public DataGridHeadersVisibility HeadersVisibility
        {
            get { return _dataGrid.HeadersVisibility; }
            set { _dataGrid.HeadersVisibility = value; }
        }

        /// <summary>Whether cell texts wrap onto several lines.</summary>
        public bool IsMultilineAllowedInCell
        {
            get { return _isMultilineAllowedInCell; }
            set { _isMultilineAllowedInCell = value; }
        }

        public DataCellInfo CurrentCell
        {
            get { return ToCellInfo(_dataGrid.CurrentCell); }
            set { _dataGrid.CurrentCell = ToGridCellInfo(value); }
        }

        public bool HasSelection { get { return _dataGrid.SelectedCells.Count > 0; } }

        public IEnumerable<DataCellInfo> TotalSelectedCells
        {
            get { return _dataGrid.SelectedCells.Select(ToCellInfo).Where(c => !c.IsEmpty).ToList(); }
        }

        /// <summary>The selected cells by row, then by column display index.</summary>
        public IEnumerable<DataCellInfo> TotalOrderedSelectedCells
        {
            get
            {
                return TotalSelectedCells
                    .OrderBy(c => _dataSource.Rows.IndexOf(c.Row))
                    .ThenBy(c => c.Column.DisplayIndex)
                    .ToList();
            }
        }

        /// <summary>The selected cells that are shown (row and column visible), ordered.</summary>
        public IEnumerable<DataCellInfo> OrderedSelectedCells
        {
            get
            {
                return TotalOrderedSelectedCells
                    .Where(c => c.Row.Visibility == Visibility.Visible && c.Column.Visibility == Visibility.Visible)
                    .ToList();
            }
        }

        /// <summary>The columns whose every shown cell is selected.</summary>
        public IEnumerable<DataColumn> SelectedColumns
        {
            get
            {
                if (_dataSource == null || _dataSource.Rows.Count == 0)
                    return Enumerable.Empty<DataColumn>();
                List<DataCellInfo> selected = TotalSelectedCells.ToList();
                return _dataSource.Columns
                    .Where(col => _dataSource.Rows.All(row => selected.Contains(new DataCellInfo(row, col))))
                    .ToList();
            }
        }

        /// <summary>The rows in the order the grid shows them.</summary>
        public IEnumerable<DataRow> BoundRows
        {
            get { return _dataGrid.Items.OfType<DataRow>().ToList(); }
        }

        #endregion

        #region methods

        public DataColumn ColumnFromDisplayIndex(int displayIndex)
        {
            GridControlColumn column = _dataGrid.Columns.OfType<GridControlColumn>().FirstOrDefault(c => c.DisplayIndex == displayIndex);
            return column == null ? null : column.DataColumn;
        }

        public void SelectCell(DataCellInfo cell, bool clearExistingSelection, bool ignoreIfAlreadySelected)
        {
            if (cell.IsEmpty)
                return;
            DataGridCellInfo gridCell = ToGridCellInfo(cell);
            if (clearExistingSelection)
                _dataGrid.UnselectAllCells();
            if (!(ignoreIfAlreadySelected && _dataGrid.SelectedCells.Contains(gridCell)))
                _dataGrid.SelectedCells.Add(gridCell);
            _dataGrid.CurrentCell = gridCell;
        }

        public void ScrollIntoView(DataCellInfo cell)
        {
            if (cell.IsEmpty)
                return;
            _dataGrid.ScrollIntoView(cell.Row, FindGridColumn(cell.Column));
        }

        public void SelectAll()
        {
            _dataGrid.SelectAllCells();
        }

        public void DeselectAll()
        {
            _dataGrid.UnselectAllCells();
        }

        #endregion

        #region hooks for subclasses

        protected virtual void OnCurrentCellChanged(DataCellInfo oldValue, DataCellInfo newValue)
        {
        }

        protected virtual void OnSelectionChanged()
        {
        }

        protected virtual void OnFirstTimeGridLoaded()
        {
        }

        protected virtual void OnCellPopupOpening(GridControlCellPopupEventArgs e)
        {
        }

        protected virtual void OnDefaultContextMenuOpening(DefaultContextMenuEventArgs e)
        {
        }

        /// <summary>After the hook, what is left in ClipboardContents goes to the clipboard.</summary>
        protected virtual void OnDataCopying(GridControlCopyEventArgs e)
        {
        }

        /// <summary>Unless the hook cancels or delays it, the pasted texts go into the cells from the current cell on.</summary>
        protected virtual void OnDataPasting(GridControlPastingEventArgs e)
        {
        }

        /// <summary>Empties the selected cells that can be changed.</summary>
        protected virtual void OnDataClearAfterCopyForCut()
        {
            foreach (DataCellInfo info in TotalSelectedCells)
            {
                IDataCell cell = info.Data;
                if (cell != null && !cell.IsReadOnly && !info.Column.IsReadOnly)
                    cell.Value = null;
            }
        }

        /// <summary>Fills the data dragged out of the grid: the selected cells as text.</summary>
        protected virtual void OnDataDragging(IDataObject dataObject)
        {
            dataObject.SetData(DataFormats.UnicodeText, SelectionAsText());
        }

        protected virtual bool CanPasteData()
        {
            return Clipboard.ContainsText();
        }

        protected virtual bool CanCutData()
        {
            return HasSelection;
        }

        #endregion

        #region layout: the DataGrid is the only child

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            return _dataGrid;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _dataGrid.Measure(constraint);
            return _dataGrid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _dataGrid.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #endregion

        #region internals

        internal void RaiseCellPopupOpening(GridControlCell cell)
        {
            OnCellPopupOpening(new GridControlCellPopupEventArgs(cell));
        }

        internal void BeginEdit(GridControlCell cell)
        {
            if (cell.Cell == null)
                return;
            _dataGrid.CurrentCell = ToGridCellInfo(new DataCellInfo(cell.Cell.Row, cell.Cell.Column));
            _dataGrid.BeginEdit();
        }

        internal void EndEdit(bool commit)
        {
            if (commit)
                _dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            else
                _dataGrid.CancelEdit(DataGridEditingUnit.Cell);
        }

        private DataCellInfo ToCellInfo(DataGridCellInfo info)
        {
            DataRow row = info.Item as DataRow;
            GridControlColumn column = info.Column as GridControlColumn;
            if (row == null || column == null)
                return new DataCellInfo();
            return new DataCellInfo(row, column.DataColumn);
        }

        private DataGridCellInfo ToGridCellInfo(DataCellInfo info)
        {
            if (info.IsEmpty)
                return new DataGridCellInfo();
            return new DataGridCellInfo(info.Row, FindGridColumn(info.Column));
        }

        private GridControlColumn FindGridColumn(DataColumn column)
        {
            return _dataGrid.Columns.OfType<GridControlColumn>().FirstOrDefault(c => c.DataColumn == column);
        }

        private void UpdateFrozenColumns()
        {
            int frozen = 0;
            while (frozen < _dataSource.Columns.Count && _dataSource.Columns[frozen].IsFrozen)
                frozen++;
            _dataGrid.FrozenColumnCount = frozen;
        }

        private void DataColumn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GridControlColumn column = FindGridColumn((DataColumn)sender);
            if (column != null)
                column.Update();
            if (e.PropertyName == "IsFrozen" && _dataSource != null)
                UpdateFrozenColumns();
        }

        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loadedOnce)
                return;
            _loadedOnce = true;
            OnFirstTimeGridLoaded();
        }

        private void DataGrid_CurrentCellChanged(object sender, System.EventArgs e)
        {
            DataCellInfo oldValue = _lastCurrentCell;
            _lastCurrentCell = CurrentCell;
            OnCurrentCellChanged(oldValue, _lastCurrentCell);
        }

        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DataRow row = e.Row.Item as DataRow;
            GridControlColumn column = e.Column as GridControlColumn;
            if (row == null || column == null)
                return;
            IDataCell cell = row[column.DataColumn];
            if (cell == null || cell.IsReadOnly || column.DataColumn.IsReadOnly)
                e.Cancel = true;
        }

        private void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu menu = new ContextMenu();
            GridControlCell cell = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, this);
            OnDefaultContextMenuOpening(new DefaultContextMenuEventArgs(menu, cell));
            _dataGrid.ContextMenu = menu;
            if (!menu.HasItems)
                e.Handled = true;
        }

        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridControlCell cell = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, this);
            DataGridCell gridCell = GridControlHelper.GetAncestor<DataGridCell>(e.OriginalSource as DependencyObject, this);
            _dragStart = (cell != null && gridCell != null && gridCell.IsSelected && !cell.IsInEditMode) ? e.GetPosition(this) : (Point?)null;
        }

        private void DataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                _dragStart = null;
                return;
            }
            Vector moved = e.GetPosition(this) - _dragStart.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            _dragStart = null;
            DataObject data = new DataObject();
            OnDataDragging(data);
            if (data.GetFormats().Length > 0)
                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
        }

        private void AddCommandBindings(CommandBindingCollection bindings)
        {
            bindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => DoCopy(), (s, e) => { e.CanExecute = HasSelection; e.Handled = true; }));
            bindings.Add(new CommandBinding(ApplicationCommands.Cut, (s, e) => DoCut(), (s, e) => { e.CanExecute = CanCutData(); e.Handled = true; }));
            bindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => DoPaste(), (s, e) => { e.CanExecute = CanPasteData(); e.Handled = true; }));
        }

        private string SelectionAsText()
        {
            return string.Join(Environment.NewLine, TotalOrderedSelectedCells
                .GroupBy(c => c.Row)
                .Select(row => string.Join("\t", row.Select(c => CellText(c.Data)))));
        }

        private static string CellText(IDataCell cell)
        {
            DataCell dataCell = cell as DataCell;
            return dataCell == null ? (cell == null ? string.Empty : cell.ValueAsString) : dataCell.DisplayText;
        }

        private void DoCopy()
        {
            Dictionary<string, object> contents = new Dictionary<string, object>();
            contents[DataFormats.UnicodeText] = SelectionAsText();
            OnDataCopying(new GridControlCopyEventArgs(contents));
            if (contents.Count == 0)
                return;
            DataObject data = new DataObject();
            foreach (KeyValuePair<string, object> content in contents)
                data.SetData(content.Key, content.Value);
            Clipboard.SetDataObject(data, true);
        }

        private void DoCut()
        {
            if (!CanCutData())
                return;
            DoCopy();
            OnDataClearAfterCopyForCut();
        }

        private void DoPaste()
        {
            string text = Clipboard.ContainsText() ? Clipboard.GetText() : string.Empty;
            List<string[]> rows = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n')
                .Select(line => line.Split('\t')).ToList();
            GridControlPastingEventArgs e = new GridControlPastingEventArgs(rows);
            OnDataPasting(e);
            if (e.Cancel)
                return;
            if (e.ShouldDelayPasting)
            {
                Dispatcher.BeginInvoke(new Action(DoPaste));
                return;
            }

            DataCellInfo start = CurrentCell;
            if (start.IsEmpty || _dataSource == null)
                return;
            List<DataRow> shownRows = BoundRows.ToList();
            int firstRow = shownRows.IndexOf(start.Row);
            for (int r = 0; r < rows.Count && firstRow + r < shownRows.Count; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    DataColumn column = ColumnFromDisplayIndex(start.Column.DisplayIndex + c);
                    if (column == null || column.IsReadOnly)
                        continue;
                    DataCell cell = shownRows[firstRow + r][column] as DataCell;
                    if (cell != null && !cell.IsReadOnly)
                        cell.SetText(rows[r][c]);
                }
            }
        }

        #endregion
    }

    /// <summary>The DataGrid column showing one DataColumn: a GridControlCell per row.</summary>
    internal class GridControlColumn : DataGridColumn
    {
        private readonly GridControl _grid;

        public GridControlColumn(GridControl grid, DataColumn dataColumn)
        {
            _grid = grid;
            DataColumn = dataColumn;
        }

        public DataColumn DataColumn { get; private set; }

        public void Update()
        {
            Header = DataColumn.Header;
            IsReadOnly = DataColumn.IsReadOnly;
            Visibility = DataColumn.Visibility;
            Width = double.IsNaN(DataColumn.Width) ? DataGridLength.Auto : new DataGridLength(DataColumn.Width);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return new GridControlCell(_grid, DataColumn, false);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return new GridControlCell(_grid, DataColumn, true);
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            ((GridControlCell)editingElement).FocusEditor();
            return null;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            ((GridControlCell)editingElement).Commit();
            return true;
        }
    }

    /// <summary>The control showing one cell of a GridControl, in display or in edit mode.</summary>
    public class GridControlCell : ContentControl
    {
        private readonly GridControl _grid;
        private readonly DataColumn _column;
        private readonly bool _isInEditMode;
        private DataRow _row;
        private DataCell _cell;
        private System.Windows.Controls.TextBox _textEditor;
        private System.Windows.Controls.ComboBox _comboEditor;

        internal GridControlCell(GridControl grid, DataColumn column, bool isInEditMode)
        {
            _grid = grid;
            _column = column;
            _isInEditMode = isInEditMode;
            DataContextChanged += (s, e) => Attach();
            Unloaded += (s, e) => Detach();
            Loaded += (s, e) => Attach();
        }

        public IDataCell Cell { get { return _cell; } }

        public bool IsInEditMode { get { return _isInEditMode; } }

        public bool IsReadOnly { get { return _cell == null || _cell.IsReadOnly || _column.IsReadOnly; } }

        public bool HasPopup { get { return _cell != null && (_cell.ItemsSource != null || _cell.UnitsSource != null || IsNumeric(_cell)); } }

        public void BeginEditModeIfPossible(bool focusEditor)
        {
            if (!_isInEditMode && !IsReadOnly)
                _grid.BeginEdit(this);
        }

        public void EndEditModeIfPossible(bool commit)
        {
            if (_isInEditMode)
                _grid.EndEdit(commit);
        }

        internal void FocusEditor()
        {
            if (_textEditor != null)
            {
                _textEditor.Focus();
                _textEditor.SelectAll();
            }
            else if (_comboEditor != null)
            {
                _comboEditor.Focus();
            }
        }

        internal void Commit()
        {
            if (_cell == null)
                return;
            if (_textEditor != null)
                _cell.SetText(_textEditor.Text);
            else if (_comboEditor != null && _cell.ItemsSource != null)
                _cell.SetText(_comboEditor.Text);
        }

        private static bool IsNumeric(IDataCell cell)
        {
            return cell.ValueType == DataRow.NullableDoubleType || cell.ValueType == DataRow.DoubleType;
        }

        private void Attach()
        {
            DataRow row = DataContext as DataRow;
            if (row == _row && (_row == null || _cell == _row[_column]))
                return;
            Detach();
            _row = row;
            if (_row == null)
                return;
            _row.PropertyChanged += Row_PropertyChanged;
            _cell = _row[_column] as DataCell;
            if (_cell != null)
            {
                _cell.HostControl = this;
                _cell.PropertyChanged += Cell_PropertyChanged;
            }
            Build();
        }

        private void Detach()
        {
            if (_row != null)
                _row.PropertyChanged -= Row_PropertyChanged;
            if (_cell != null)
            {
                _cell.PropertyChanged -= Cell_PropertyChanged;
                if (_cell.HostControl == this)
                    _cell.HostControl = null;
            }
            _row = null;
            _cell = null;
        }

        private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == System.Windows.Data.Binding.IndexerName)
                Attach();
        }

        private void Cell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isInEditMode)
                Build();
        }

        /// <summary>Shows the cell: its own template (check box cells), a text, or an editor.</summary>
        private void Build()
        {
            _textEditor = null;
            _comboEditor = null;
            ContentTemplate = null;
            if (_cell == null)
            {
                Content = null;
                return;
            }

            Background = _cell.Background;
            ToolTip = string.IsNullOrEmpty(_cell.Tooltip) ? null : _cell.Tooltip;
            DataCellBoolean booleanCell = _cell as DataCellBoolean;
            if (booleanCell != null && booleanCell.Template != null)
            {
                ContentTemplate = booleanCell.Template;
                Content = booleanCell;
                return;
            }

            if (!_isInEditMode)
            {
                TextBlock text = new TextBlock
                {
                    Text = _cell.DisplayText,
                    TextWrapping = _grid.IsMultilineAllowedInCell ? TextWrapping.Wrap : TextWrapping.NoWrap,
                    HorizontalAlignment = _cell.ContentHorizontalAlignment,
                    FontWeight = _cell.FontWeight,
                    FontStyle = _cell.FontStyle
                };
                if (_cell.Foreground != null)
                    text.Foreground = _cell.Foreground;
                Content = text;
                return;
            }

            if (_cell.ItemsSource != null)
            {
                _comboEditor = new System.Windows.Controls.ComboBox
                {
                    ItemsSource = _cell.ItemsSource,
                    IsEditable = _cell.IsComboEditable,
                    Text = _cell.ValueAsString
                };
                _comboEditor.DropDownOpened += (s, e) => _grid.RaiseCellPopupOpening(this);
                Content = _comboEditor;
                return;
            }

            _textEditor = new System.Windows.Controls.TextBox { Text = _cell.ValueAsString, AcceptsReturn = _grid.IsMultilineAllowedInCell };
            if (!IsNumeric(_cell))
            {
                Content = _textEditor;
                return;
            }

            // A number has a units chooser, filled when its popup opens.
            System.Windows.Controls.ComboBox units = new System.Windows.Controls.ComboBox { MinWidth = 40 };
            DataCell cell = _cell;
            units.DropDownOpened += (s, e) =>
            {
                _grid.RaiseCellPopupOpening(this);
                units.ItemsSource = cell.UnitsSource;
                units.SelectedItem = cell.CurrentUnits;
            };
            units.SelectionChanged += (s, e) =>
            {
                if (units.IsDropDownOpen && units.SelectedItem != null)
                {
                    cell.CurrentUnits = (string)units.SelectedItem;
                    _textEditor.Text = cell.ValueAsString;
                }
            };
            if (cell.CurrentUnits != null)
            {
                units.ItemsSource = cell.UnitsSource;
                units.SelectedItem = cell.CurrentUnits;
            }
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(units, Dock.Right);
            panel.Children.Add(units);
            panel.Children.Add(_textEditor);
            Content = panel;
        }
    }
}
