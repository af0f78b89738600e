// Stand-in for AspenTech.Engineering.GridControls.Internal (the AspenTech grid control library): a small
// working replacement of GridControlHelper, which finds cell controls and cells in a GridControl.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AspenTech.Engineering.GridControls.Internal
{
    public static class GridControlHelper
    {
        /// <summary>The nearest T above element (element itself included), up to the grid.</summary>
        public static T GetAncestor<T>(DependencyObject element, GridControl grid) where T : DependencyObject
        {
            while (element != null && element != grid)
            {
                T found = element as T;
                if (found != null)
                    return found;
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        public static GridControlCell GetCellControl(MouseButtonEventArgs e, GridControl grid)
        {
            return GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, grid);
        }

        public static IDataCell GetCellData(DataGridCellInfo cellInfo)
        {
            DataRow row = cellInfo.Item as DataRow;
            GridControlColumn column = cellInfo.Column as GridControlColumn;
            if (row == null || column == null)
                return null;
            return row[column.DataColumn];
        }
    }
}
