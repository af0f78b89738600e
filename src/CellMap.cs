using System;

namespace Odf2Xaml
{
    /// <summary>
    /// Cell Map class, Cells that are hooked to the HYSYS variables
    /// are maintained as a part of this class. Each Odf Variable must
    /// have a mapped cell object based on row and column index.
    /// </summary>
    public class CellMap : System.IComparable
    {
        #region Public Methods
        /// <summary>
        /// CompareTo function
        /// </summary>
        /// <param name="to">Object</param>
        /// <returns>int</returns>
        public int CompareTo(object to)
        {
            // Sorts by column first and only then by row, so (col 1, row 9) comes before (col 2,
            // row 0). The argument must be a CellMap.
            int c = this.ColIndex.CompareTo((to as CellMap).ColIndex);
            if (c == 0)
            {
                c = this.RowIndex.CompareTo((to as CellMap).RowIndex);
            }
            return c;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Column Index.
        /// </summary>
        public int ColIndex { get; set; }
        /// <summary>
        /// Row Index
        /// </summary>
        public int RowIndex { get; set; }
        #endregion
    }
}
