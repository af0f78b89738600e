using System.Linq;
using System.Windows;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml
{
    static class SpreadsheetDropHelper
    {
        #region Static Methods
        /// <summary>
        /// Drop whole package to target spreadsheet by specified start position
        /// </summary>
        public static bool DropPackageToSpreadSheet(long sprdHandle, DragDropPackage package, int startCol, int startRow)
        {
            // Both counts are filled by SpreadShtSize before they are compared below.
            int rowCount = 0;
            int columCount = 0;

            // Empty drag drop package
            if (package.ViewableHandles.Count() == 0)
                return false;

            //Do append row and column to the spreadsheet and place the data into target spreadsheet
            //Get the row & column based on drop data and row column that can be holding to the spreadsheet

            //Get the size of the sprd to know how to append the sprd
            CDragDropHelper.SpreadShtSize(sprdHandle, ref rowCount, ref columCount);


            //Find out what is the max of the column and x, row and y
            int maxRow = package.rowPosition.Max() + startRow;
            // Positions are offsets from the start cell, so the sheet must reach the largest one.
            int maxColumn = package.colPosition.Max() + startCol;


            //Check if the maxRow >= the rowCount then we need to append
            //the missing rows
            if (maxRow >= rowCount)
            {
                // One extra row because maxRow is an index: rowCount 8 and maxRow 10 append 3,
                // giving 11 rows.
                int appendingRow = (maxRow - rowCount) + 1;
                CDragDropHelper.AppendRowsToSpreadSht(sprdHandle, appendingRow);
            }

            //Check if the maxColumn >= the # column then we need to append the missing columns
            if (maxColumn >= columCount)
            {
                // Same rule as rows: the column count must end up above maxColumn.
                int appendingColumn = (maxColumn - columCount) + 1;
                CDragDropHelper.AppendColsToSpreadSht(sprdHandle, appendingColumn);
            }

            //This is where we want to place the data
            //Re-engineer the row, column values from relative row and column on the package drop to the actual column, row on the sprd sheet
            string strRngProp;
            bool dropSucceed = false;
            // Handles, descriptions and positions are read by the same index, so all four
            // sequences must line up.
            for (int i = 0; i < package.ViewableHandles.Count(); i++)
            {
                //Get all data need to place on the sprdSheet
                long handle = (long)package.ViewableHandles.ElementAt(i);
                string strVarName = (string)package.VarDescs.ElementAt(i);
                int row = (int)package.rowPosition.ElementAt(i);
                int col = (int)package.colPosition.ElementAt(i);

                //Builder the string RngProp configuration
                strRngProp = string.Format("CellValue.500.{0}.{1}", startCol + col, startRow + row);

                //Drop to SprdSheet
                CDragDropHelper.DropToSpreadSheet(sprdHandle, strRngProp, handle, strVarName);

                // Set on every pass, so any non-empty package returns true.
                dropSucceed = true;
            }

            return dropSucceed;
        }
        #endregion
    }
}
