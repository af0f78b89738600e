/*
 * Builds the header cell of a matrix column: a text label and, for an enumeration column, a button
 * that opens a checkable menu of the column's values. EnumMatrixInfo holds two parallel lists:
 * filterlist names the values, and filterselection holds 1 (shown) or 0 (hidden) at the same
 * index. Clicking a menu entry writes its check state into filterselection at that value's index,
 * syncs all checks from the info and asks the matrix to filter its rows with FilterSet. The menu
 * is filled from filterlist when the header is built, and UpdateFilterMenu adds or removes entries
 * later.
 */
using System.Windows;
using System.Windows.Controls;

namespace Odf2Xaml
{
    /// <summary>
    /// Header of a matrix column: its label and, for an enumeration column, a filter menu
    /// listing the enumeration values whose rows are shown.
    /// </summary>
    public class ColumnHeader : EmptyHeader
    {
        /// <summary>
        /// Public and shared with the matrix: the enumeration filter state lives on this info, not
        /// on the header.
        /// </summary>
        public MatrixInfo _info;
        private TextBlock _label;
        private ContextMenu _filter;
        private System.Windows.Controls.Button _filterbutton;

        public ColumnHeader(MatrixBase matrix, MatrixInfo info, string label, bool bold, bool withunit)
            : base(matrix, label)
        {
            _info = info;
            _label = new TextBlock();
            _label.Text = label;
            _label.VerticalAlignment = VerticalAlignment.Center;
            // Only labels with a unit may wrap over several lines; all others stay on one line.
            if (withunit)
                _label.TextWrapping = TextWrapping.Wrap;
            if (bold)
                _label.FontWeight = FontWeights.Bold;
            Children.Add(_label);

            EnumMatrixInfo enuminfo = info as EnumMatrixInfo;
            if (enuminfo != null)
            {
                // A star column for the label and an auto column for the button keep the button at
                // its own width on the right; the label stays in column 0 by default.
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                _filter = new ContextMenu();
                _filterbutton = new System.Windows.Controls.Button();
                // The button shows a small down-pointing triangle.
                _filterbutton.Content = "\u25BE";
                _filterbutton.Padding = new Thickness(2, 0, 2, 0);
                _filterbutton.Click += filterbutton_Click;
                Grid.SetColumn(_filterbutton, 1);
                Children.Add(_filterbutton);
                // The info is tied to this header before any filter entries are added.
                enuminfo.SetHeader(this);
                // the values the column holds (read by the info before its columns are added)
                if (enuminfo.filterlist != null)
                {
                    foreach (string item in enuminfo.filterlist)
                    {
                        // The entry equal to EmptyText gets no menu item, so its filterselection
                        // slot is never changed from this menu.
                        if (item != enuminfo.EmptyText)
                            UpdateFilterMenu(item, true);
                    }
                    // New items start checked, so the stored selection is applied to them straight
                    // after creation.
                    ShowSelection(enuminfo);
                }
            }
        }

        public override double ContentWidth
        {
            get
            {
                // Measuring against infinite space gives the unconstrained width; for example, a
                // 60-pixel label and a 14-pixel button give 74.
                _label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double width = _label.DesiredSize.Width;
                if (_filterbutton != null)
                {
                    _filterbutton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    width += _filterbutton.DesiredSize.Width;
                }
                return width;
            }
        }

        private void filterbutton_Click(object sender, RoutedEventArgs e)
        {
            // A column with no values never opens an empty menu.
            if (_filter.Items.Count == 0)
                return;
            // Setting PlacementTarget makes the menu open at the button rather than at the mouse.
            _filter.PlacementTarget = _filterbutton;
            _filter.IsOpen = true;
        }

        /// <summary>
        /// Adds (add true) or removes the filter entry of an enumeration value.
        /// </summary>
        public void UpdateFilterMenu(string item, bool add)
        {
            if (_filter == null)
                return;
            if (add)
            {
                MenuItem mi = new MenuItem();
                mi.Header = item;
                mi.IsCheckable = true;
                mi.IsChecked = true;
                // Keeping the menu open lets several values be toggled in one opening.
                mi.StaysOpenOnClick = true;
                mi.Click += filteritem_Click;
                _filter.Items.Add(mi);
            }
            else
            {
                // Only the first entry with that header is removed. The break also ends the loop
                // before the changed Items collection is enumerated again, which would throw.
                foreach (MenuItem mi in _filter.Items)
                {
                    if ((string)mi.Header == item)
                    {
                        _filter.Items.Remove(mi);
                        break;
                    }
                }
            }
        }

        private void filteritem_Click(object sender, RoutedEventArgs e)
        {
            EnumMatrixInfo enuminfo = (EnumMatrixInfo)_info;
            MenuItem mi = (MenuItem)sender;
            if (enuminfo.filterlist == null)
                return;
            // Example: with filterlist ["Liquid", "Vapour"], unchecking Vapour gives index 1 and
            // sets filterselection[1] = 0. A header not in the list, or an index past
            // filterselection, changes nothing, but the matrix is still refiltered.
            int index = enuminfo.filterlist.IndexOf(mi.Header);
            if (index >= 0 && index < enuminfo.filterselection.Count)
                enuminfo.filterselection[index] = mi.IsChecked ? 1 : 0;
            FilterUpdate();
        }

        /// <summary>
        /// Shows the selection of the enumeration info in the filter menu and filters the rows of the matrix by it.
        /// </summary>
        public void FilterUpdate()
        {
            EnumMatrixInfo enuminfo = _info as EnumMatrixInfo;
            if (enuminfo == null || enuminfo.filterlist == null)
                return;
            ShowSelection(enuminfo);
            // Called after a click and also from outside: the menu checks are first brought in
            // line with the info, then the matrix filters its rows by it.
            _matrix.FilterSet(_info);
        }

        private void ShowSelection(EnumMatrixInfo enuminfo)
        {
            foreach (MenuItem mi in _filter.Items)
            {
                // Entries are matched to the selection by their header text through filterlist.
                int index = enuminfo.filterlist.IndexOf(mi.Header);
                if (index >= 0 && index < enuminfo.filterselection.Count)
                    mi.IsChecked = (int)enuminfo.filterselection[index] == 1;
            }
        }
    }
}
