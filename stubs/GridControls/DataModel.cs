// Stand-in for AspenTech.Engineering.GridControls (the AspenTech grid control library): a small working
// replacement of its cell model. DataTable/DataRow/DataColumn really hold the cells that the owner's code
// hands in and hand them back; setting a cell's Value or CurrentUnits reaches the table's change hooks.
// The model keeps no field of a WPF value type, so that it loads without the Windows Desktop runtime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace AspenTech.Engineering.GridControls
{
    public enum CellUIType
    {
        Default,
        Text
    }

    public interface IDataCell
    {
        DataRow Row { get; }
        DataColumn Column { get; }
        object Value { get; set; }
        string ValueAsString { get; }
        Type ValueType { get; }
        bool IsReadOnly { get; set; }
        bool IsComboEditable { get; set; }
        IEnumerable ItemsSource { get; }
        IEnumerable<string> UnitsSource { get; set; }
        string CurrentUnits { get; set; }
        GridControlCell HostControl { get; }
        object Tag { get; set; }
        string Tooltip { get; set; }
        System.Windows.HorizontalAlignment ContentHorizontalAlignment { get; set; }
        System.Windows.Media.Brush Background { get; set; }
        System.Windows.Media.Brush Foreground { get; set; }
        System.Windows.FontWeight FontWeight { get; set; }
        System.Windows.FontStyle FontStyle { get; set; }
        string Mask { get; set; }
        System.Windows.Data.IValueConverter NumberToTextConverter { get; set; }
    }

    /// <summary>The cell that DataRow.CreateDataCell hands out.</summary>
    public class DataCell : IDataCell, INotifyPropertyChanged
    {
        private object _value;
        private readonly Type _valueType;
        private string _currentUnits;
        // WPF values are kept as object (or int), so that the model runs without WPF where no WPF member is called.
        private int _contentHorizontalAlignment;
        private object _fontWeight;
        private object _fontStyle;
        private object _background;
        private object _foreground;
        private object _numberToTextConverter;

        internal DataCell(object value, Type valueType)
        {
            _value = value;
            _valueType = valueType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataRow Row { get; internal set; }
        public DataColumn Column { get; internal set; }
        public GridControlCell HostControl { get; internal set; }
        public Type ValueType { get { return _valueType; } }
        public bool IsReadOnly { get; set; }
        public bool IsComboEditable { get; set; }
        public IEnumerable ItemsSource { get; internal set; }
        public IEnumerable<string> UnitsSource { get; set; }
        public object Tag { get; set; }
        public string Tooltip { get; set; }
        public string Mask { get; set; }

        public System.Windows.Media.Brush Background
        {
            get { return (System.Windows.Media.Brush)_background; }
            set { _background = value; }
        }

        public System.Windows.Media.Brush Foreground
        {
            get { return (System.Windows.Media.Brush)_foreground; }
            set { _foreground = value; }
        }

        public System.Windows.Data.IValueConverter NumberToTextConverter
        {
            get { return (System.Windows.Data.IValueConverter)_numberToTextConverter; }
            set { _numberToTextConverter = value; }
        }

        public System.Windows.HorizontalAlignment ContentHorizontalAlignment
        {
            get { return (System.Windows.HorizontalAlignment)_contentHorizontalAlignment; }
            set { _contentHorizontalAlignment = (int)value; }
        }

        public System.Windows.FontWeight FontWeight
        {
            get { return _fontWeight == null ? System.Windows.FontWeights.Normal : (System.Windows.FontWeight)_fontWeight; }
            set { _fontWeight = value; }
        }

        public System.Windows.FontStyle FontStyle
        {
            get { return _fontStyle == null ? System.Windows.FontStyles.Normal : (System.Windows.FontStyle)_fontStyle; }
            set { _fontStyle = value; }
        }

        /// <summary>Setting the value tells the table (OnCellValueChanged).</summary>
        public object Value
        {
            get { return _value; }
            set
            {
                object oldValue = _value;
                if (Equals(oldValue, value))
                    return;
                _value = value;
                OnPropertyChanged("Value");
                if (Row != null && Row.DataTable != null)
                    Row.DataTable.RaiseCellValueChanged(this, oldValue, value);
            }
        }

        public virtual string ValueAsString
        {
            get { return _value == null ? string.Empty : Convert.ToString(_value, CultureInfo.CurrentCulture); }
        }

        /// <summary>Setting the units tells the table (OnCellUnitsChanged).</summary>
        public string CurrentUnits
        {
            get { return _currentUnits; }
            set
            {
                string oldUnits = _currentUnits;
                if (oldUnits == value)
                    return;
                _currentUnits = value;
                OnPropertyChanged("CurrentUnits");
                if (Row != null && Row.DataTable != null)
                    Row.DataTable.RaiseCellUnitsChanged(this, oldUnits, value);
            }
        }

        /// <summary>The text the grid shows: the value's text (a number's through the cell's converter), fixed by the table.</summary>
        public string DisplayText
        {
            get
            {
                string text = ValueAsString;
                if (_numberToTextConverter != null && _value != null && !(_value is string))
                    text = ConvertNumberToText(text);
                if (Row != null && Row.DataTable != null)
                    return Row.DataTable.FixText(this, text);
                return text;
            }
        }

        /// <summary>The converter gets the number's text.</summary>
        private string ConvertNumberToText(string text)
        {
            return Convert.ToString(NumberToTextConverter.Convert(text, typeof(string), null, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
        }

        internal void SetBackground(object background)
        {
            _background = background;
        }

        /// <summary>Sets the value from text typed or pasted by the user, converted to the cell's value type.</summary>
        internal void SetText(string text)
        {
            Type type = Nullable.GetUnderlyingType(_valueType) ?? _valueType;
            if (type == null || type == typeof(string) || type == typeof(object))
            {
                Value = text;
                return;
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = Nullable.GetUnderlyingType(_valueType) != null ? null : _value;
                return;
            }
            try
            {
                Value = Convert.ChangeType(text.Trim(), type, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                Value = text;
            }
        }

        /// <summary>Takes over what a freshly queried cell holds, without telling the table (a refresh is no edit).</summary>
        internal virtual void Reload(DataCell feed)
        {
            _value = feed._value;
            IsReadOnly = feed.IsReadOnly;
            IsComboEditable = feed.IsComboEditable;
            ItemsSource = feed.ItemsSource;
            if (feed.UnitsSource != null)
                UnitsSource = feed.UnitsSource;
            if (feed._currentUnits != null)
                _currentUnits = feed._currentUnits;
            Tag = feed.Tag;
            Tooltip = feed.Tooltip;
            Mask = feed.Mask;
            _background = feed._background;
            _foreground = feed._foreground;
            _numberToTextConverter = feed._numberToTextConverter;
            _contentHorizontalAlignment = feed._contentHorizontalAlignment;
            _fontWeight = feed._fontWeight;
            _fontStyle = feed._fontStyle;
            OnPropertyChanged(null);
        }

        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>A cell holding a bool? (check box cell).</summary>
    public class DataCellBoolean : DataCell
    {
        private object _template;

        internal DataCellBoolean(object value, Type valueType) : base(value, valueType)
        {
        }

        public bool IsThreeState { get; set; }

        public System.Windows.DataTemplate Template
        {
            get { return (System.Windows.DataTemplate)_template; }
            set { _template = value; }
        }

        public new bool? Value
        {
            get { return (bool?)base.Value; }
            set { base.Value = value; }
        }

        public override string ValueAsString
        {
            get { return Value == null ? string.Empty : Value.Value.ToString(CultureInfo.CurrentCulture); }
        }

        internal override void Reload(DataCell feed)
        {
            DataCellBoolean b = feed as DataCellBoolean;
            if (b != null)
            {
                IsThreeState = b.IsThreeState;
                if (b._template != null)
                    _template = b._template;
            }
            base.Reload(feed);
        }
    }

    /// <summary>Names one cell by its row and column; the default value is empty.</summary>
    public struct DataCellInfo : IEquatable<DataCellInfo>
    {
        private readonly DataRow _row;
        private readonly DataColumn _column;

        public DataCellInfo(DataRow row, DataColumn column)
        {
            _row = row;
            _column = column;
        }

        public DataRow Row { get { return _row; } }
        public DataColumn Column { get { return _column; } }
        public bool IsEmpty { get { return _row == null || _column == null; } }
        public IDataCell Data { get { return IsEmpty ? null : _row[_column]; } }

        public bool Equals(DataCellInfo other)
        {
            return _row == other._row && _column == other._column;
        }

        public override bool Equals(object obj)
        {
            return obj is DataCellInfo && Equals((DataCellInfo)obj);
        }

        public override int GetHashCode()
        {
            return (_row == null ? 0 : _row.GetHashCode()) ^ (_column == null ? 0 : _column.GetHashCode());
        }
    }

    public class DataColumn : INotifyPropertyChanged
    {
        private string _header;
        private bool _isReadOnly;
        private int _visibility;
        private double _width = double.NaN;
        private bool _isFrozen;

        public event PropertyChangedEventHandler PropertyChanged;

        public int DisplayIndex { get; internal set; }

        public string Header { get { return _header; } set { _header = value; OnPropertyChanged("Header"); } }
        public bool IsReadOnly { get { return _isReadOnly; } set { _isReadOnly = value; OnPropertyChanged("IsReadOnly"); } }
        public double Width { get { return _width; } set { _width = value; OnPropertyChanged("Width"); } }
        public bool IsFrozen { get { return _isFrozen; } set { _isFrozen = value; OnPropertyChanged("IsFrozen"); } }

        public System.Windows.Visibility Visibility
        {
            get { return (System.Windows.Visibility)_visibility; }
            set { _visibility = (int)value; OnPropertyChanged("Visibility"); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DataRow : INotifyPropertyChanged
    {
        public static readonly Type BooleanType = typeof(bool?);
        public static readonly Type DoubleType = typeof(double);
        public static readonly Type StringType = typeof(string);
        public static readonly Type NullableDoubleType = typeof(double?);
        public static readonly Type NullableIntType = typeof(int?);

        private readonly DataTable _table;
        private readonly ReadOnlyCollection<DataColumn> _columns;
        private readonly IDataCell[] _cells;
        private int _visibility;

        protected DataRow(DataTable table, ReadOnlyCollection<DataColumn> columns)
        {
            _table = table;
            _columns = columns;
            _cells = new IDataCell[columns.Count];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataTable DataTable { get { return _table; } }

        public System.Windows.Visibility Visibility
        {
            get { return (System.Windows.Visibility)_visibility; }
            set { _visibility = (int)value; OnPropertyChanged("Visibility"); }
        }

        public IDataCell this[DataColumn column]
        {
            get
            {
                int index = _columns.IndexOf(column);
                return index < 0 ? null : this[index];
            }
        }

        /// <summary>The cell of a column; asked from the table the first time.</summary>
        public IDataCell this[int columnIndex]
        {
            get
            {
                if (_cells[columnIndex] == null && _table != null)
                {
                    IDataCell cell = _table.QueryCell(this, _columns[columnIndex]);
                    if (cell != null)
                        InternalSetData(_columns[columnIndex], cell);
                }
                return _cells[columnIndex];
            }
        }

        /// <summary>Creates a cell; its value type is the one given, else the value's (numbers nullable).
        /// The callers pass only null for unused5, unused8 and unused9; background is a Brush (taken as object, so that
        /// callers run without WPF).</summary>
        public static IDataCell CreateDataCell(object value, bool isReadOnly = false, IEnumerable<string> itemsSource = null,
            CellUIType uiType = default(CellUIType), object unused5 = null, object background = null,
            Type valueType = null, object unused8 = null, object unused9 = null)
        {
            if (valueType == null)
            {
                if (value == null || value is string)
                    valueType = StringType;
                else if (value is double)
                    valueType = NullableDoubleType;
                else if (value is int)
                    valueType = NullableIntType;
                else if (value is bool)
                    valueType = BooleanType;
                else
                    valueType = value.GetType();
            }

            DataCell cell = valueType == BooleanType ? new DataCellBoolean(value, valueType) : new DataCell(value, valueType);
            cell.IsReadOnly = isReadOnly;
            cell.ItemsSource = itemsSource;
            cell.SetBackground(background);
            return cell;
        }

        /// <summary>Stores a cell in this row, under a column.</summary>
        protected virtual void InternalSetData(DataColumn column, IDataCell dataCell)
        {
            int index = _columns.IndexOf(column);
            DataCell cell = dataCell as DataCell;
            if (cell != null)
            {
                cell.Row = this;
                cell.Column = column;
            }
            _cells[index] = dataCell;
            OnPropertyChanged(System.Windows.Data.Binding.IndexerName);
        }

        internal void SetData(DataColumn column, IDataCell dataCell)
        {
            InternalSetData(column, dataCell);
        }

        internal IDataCell GetLoadedCell(int columnIndex)
        {
            return _cells[columnIndex];
        }

        internal int ColumnCount { get { return _cells.Length; } }

        internal DataColumn ColumnAt(int columnIndex)
        {
            return _columns[columnIndex];
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DataTable
    {
        private readonly ReadOnlyCollection<DataColumn> _columns;
        private readonly ObservableCollection<DataRow> _rows = new ObservableCollection<DataRow>();

        protected DataTable(IEnumerable<DataColumn> columns)
        {
            _columns = new ReadOnlyCollection<DataColumn>(columns.ToList());
            for (int i = 0; i < _columns.Count; i++)
                _columns[i].DisplayIndex = i;
        }

        public ReadOnlyCollection<DataColumn> Columns { get { return _columns; } }

        public ObservableCollection<DataRow> Rows { get { return _rows; } }

        /// <summary>The grid showing this table (set when the table becomes a grid's DataSource).</summary>
        public GridControl GridControl { get; internal set; }

        public void UpdateRows(IEnumerable<DataRow> rows)
        {
            _rows.Clear();
            foreach (DataRow row in rows)
                _rows.Add(row);
        }

        public void UpdateRows(int count, Func<int, DataRow> createRow)
        {
            UpdateRows(Enumerable.Range(0, count).Select(createRow).ToList());
        }

        /// <summary>Asks every loaded cell again and hands the old and the new cell to OnCellValueReloaded.</summary>
        public void RefreshData()
        {
            foreach (DataRow row in _rows.ToList())
            {
                for (int i = 0; i < row.ColumnCount; i++)
                {
                    IDataCell target = row.GetLoadedCell(i);
                    if (target == null)
                        continue;
                    IDataCell feed = OnCellValueQueried(row, row.ColumnAt(i));
                    bool reuse = feed != null && feed.GetType() == target.GetType() && feed.ValueType == target.ValueType;
                    if (feed == null)
                        continue;
                    OnCellValueReloaded(target, feed, reuse);
                }
            }
        }

        protected virtual IDataCell OnCellValueQueried(DataRow row, DataColumn column)
        {
            return null;
        }

        /// <summary>Either keeps the shown cell and gives it the new content, or puts the new cell in its place.</summary>
        protected virtual void OnCellValueReloaded(IDataCell targetCellValue, IDataCell feedCellValue, bool reuseOriginalCellValue)
        {
            if (reuseOriginalCellValue)
                ((DataCell)targetCellValue).Reload((DataCell)feedCellValue);
            else
                targetCellValue.Row.SetData(targetCellValue.Column, feedCellValue);
        }

        protected virtual string FixCellDisplayText(IDataCell cell, string text)
        {
            return text;
        }

        protected virtual void OnCellValueChanged(IDataCell cell, object oldValue, object newValue)
        {
        }

        protected virtual void OnCellUnitsChanged(IDataCell cell, string oldUnits, string newUnits)
        {
        }

        internal IDataCell QueryCell(DataRow row, DataColumn column)
        {
            return OnCellValueQueried(row, column);
        }

        internal string FixText(IDataCell cell, string text)
        {
            return FixCellDisplayText(cell, text);
        }

        internal void RaiseCellValueChanged(IDataCell cell, object oldValue, object newValue)
        {
            OnCellValueChanged(cell, oldValue, newValue);
        }

        internal void RaiseCellUnitsChanged(IDataCell cell, string oldUnits, string newUnits)
        {
            OnCellUnitsChanged(cell, oldUnits, newUnits);
        }
    }
}
