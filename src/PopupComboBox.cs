using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;

namespace Odf2Xaml
{
    /// <summary>
    /// A popup holding a combo box: the enumeration, attachment or unit choices of a matrix cell,
    /// or the unit choices of a NumericalInput.
    /// In a matrix cell the chosen item is sent to the cell; beside a cell editor (units) it converts the
    /// edited value to the chosen unit. For a NumericalInput its NumericWithUnitsManager handles the choice.
    /// </summary>
    public class PopupComboBox : Popup
    {
        private readonly System.Windows.Controls.ComboBox _combo;
        private readonly OdfWidget _owner;
        private MatrixBase _matrix;
        private DataGridCell _cell;
        private NumericalInput _input;
        private string _current;
        /// <summary>
        /// True while code changes the items or selection. SelectionChanged then does not commit.
        /// </summary>
        private bool _selecting;
        private string _editunit;

        public PopupComboBox(ArrayList items, OdfWidget owner)
        {
            _owner = owner;
            _combo = new System.Windows.Controls.ComboBox();
            foreach (object item in items)
                _combo.Items.Add(item);
            _combo.SelectionChanged += combo_SelectionChanged;
            _combo.KeyDown += combo_KeyDown;
            _combo.MouseEnter += combo_MouseEnter;
            _combo.MouseLeave += combo_MouseLeave;
            Child = _combo;
            Closed += popup_Closed;
        }

        public System.Windows.Controls.ComboBox Combo
        {
            get { return _combo; }
        }

        /// <summary>
        /// Attachment mode: the combo box also takes typed names.
        /// </summary>
        public bool AttachMode
        {
            set { _combo.IsEditable = value; }
        }

        /// <summary>
        /// True while the mouse is over the popup.
        /// </summary>
        public bool MouseIn { get; private set; }

        /// <summary>
        /// Unit conversion type of the unit choices.
        /// </summary>
        public string UCT { get; set; }

        public void Add(string item)
        {
            _selecting = true;
            // Duplicate items are skipped.
            if (!_combo.Items.Contains(item))
                _combo.Items.Add(item);
            _selecting = false;
        }

        public void Clear()
        {
            _selecting = true;
            _combo.Items.Clear();
            _selecting = false;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void DisableCombo()
        {
            _combo.IsEnabled = false;
        }

        public void Open(MatrixBase matrix, DataGridCell cell)
        {
            _matrix = matrix;
            _cell = cell;
            // Values from a previous cell are cleared. With _current null, any choice counts as a
            // change.
            _input = null;
            _current = null;
            _editunit = null;
            // StaysOpen keeps the popup up on outside clicks. It closes through Close, Escape or a
            // commit.
            StaysOpen = true;
            IsOpen = true;
        }

        public void Open(NumericalInput input)
        {
            // Matrix fields are cleared so that combo_SelectionChanged and Return never commit in
            // this mode.
            _matrix = null;
            _cell = null;
            _input = input;
            StaysOpen = true;
            IsOpen = true;
        }

        public void SelectItem(string item)
        {
            _selecting = true;
            _combo.SelectedItem = item;
            _current = item;
            _selecting = false;
        }

        /// <summary>
        /// Shows the text being typed (edit) over the current value of the cell (current).
        /// </summary>
        public void SetEditValue(string edit, string current)
        {
            _selecting = true;
            _current = current;
            if (_combo.IsEditable)
                _combo.Text = edit;
            else
                _combo.SelectedItem = _combo.Items.Contains(edit) ? edit : null;
            _selecting = false;
        }

        /// <summary>
        /// Converts a value to the chosen unit and records that unit, so that the value is sent with it:
        /// as the NumericalInput's Unit, or for the matrix cell being edited (TakeEditUnit).
        /// </summary>
        public string ConvertValue(string value, string fromUnit, string toUnit)
        {
            double d;
            // The value comes back unchanged, and no unit is recorded, when there is no owner, a
            // unit is missing or the text is not a number. The invariant culture makes "1.5" parse
            // in any locale.
            if (_owner == null || string.IsNullOrEmpty(fromUnit) || string.IsNullOrEmpty(toUnit) ||
                !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return value;
            // Formatted back invariantly, so 2.5 becomes "2.5" and never "2,5".
            string converted = _owner.Hysys.ConvertUnit(UCT, d, fromUnit, toUnit).ToString("G", CultureInfo.InvariantCulture);
            NumericalInput input = _owner as NumericalInput;
            if (input != null)
                input.Unit = toUnit;
            else
                _editunit = toUnit;
            return converted;
        }

        /// <summary>
        /// The unit the edited cell value was converted to, or null; given once.
        /// </summary>
        internal string TakeEditUnit()
        {
            // Read-and-clear: a second call returns null until the next conversion.
            string unit = _editunit;
            _editunit = null;
            return unit;
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only in matrix mode does a choice commit.
            if (_selecting || _matrix == null || _cell == null || _combo.SelectedItem == null)
                return;
            Commit((string)_combo.SelectedItem);
        }

        private void combo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Return && _matrix != null && _cell != null && _combo.IsEditable)
            {
                // Typed text is committed only when the combo is editable (attachment mode).
                Commit(_combo.Text);
                e.Handled = true;
            }
        }

        private void Commit(string text)
        {
            // Choosing the current value does nothing and leaves the popup open.
            if (text == _current)
                return;
            // While the cell is edited, the choice is a unit. The editor text is converted from
            // the old unit to the new one, and the popup stays open.
            if (_cell.IsEditing)
            {
                // units of the value being edited
                System.Windows.Controls.TextBox editor = _cell.Content as System.Windows.Controls.TextBox;
                if (editor != null)
                    editor.Text = ConvertValue(editor.Text.Trim(), _current, text);
                _current = text;
                return;
            }
            XmlNode cellnode = _matrix.GetCellNode(_cell);
            // A cell node without an "a" attribute gets no data sent, but the popup still closes.
            if (cellnode != null && cellnode.Attributes["a"] != null)
            {
                // The change is reported first, then the cell node text is updated.
                _matrix.CellDataChanged(cellnode.Attributes["a"].Value, text);
                cellnode.InnerText = text;
            }
            _current = text;
            Close();
        }

        private void combo_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseIn = true;
        }

        private void combo_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseIn = false;
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            MouseIn = false;
            if (_input != null)
            {
                NumericalInput input = _input;
                // _input is cleared before the callback, so a reopening from MyPopupClosed keeps
                // the input it sets.
                _input = null;
                input.MyPopupClosed();
            }
        }
    }
}
