/*
 * Mirrors the DataGrids collection into the panel's Children: grids added to the collection are
 * stacked at the end of the panel, and removed grids leave it.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Odf2Xaml
{
    /// <summary>
    /// The outer control of a MatrixBase: stacks its data grids (the main grid and the wrapped siblings).
    /// </summary>
    public class MatrixContainer : StackPanel
    {
        private readonly ObservableCollection<OdfDataGrid> _datagrids = new ObservableCollection<OdfDataGrid>();

        public MatrixContainer()
        {
            // Subscribed once here, while the collection is still empty, so every grid ever added
            // reaches the panel.
            _datagrids.CollectionChanged += datagrids_CollectionChanged;
        }

        public ObservableCollection<OdfDataGrid> DataGrids
        {
            get { return _datagrids; }
        }

        private void datagrids_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removal runs before addition, so a replaced grid is taken out before its successor
            // is appended.
            if (e.OldItems != null)
            {
                foreach (OdfDataGrid grid in e.OldItems)
                    Children.Remove(grid);
            }
            if (e.NewItems != null)
            {
                foreach (OdfDataGrid grid in e.NewItems)
                    Children.Add(grid);
            }
        }
    }
}
