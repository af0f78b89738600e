using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using AspenTech.AspenHysys.Localization;

namespace Odf2Xaml
{
	using ShortAddress = System.Tuple<int, int>;

	public partial class MatrixBase : OdfWidget
	{
		private static readonly Style CommonGridStyle = Global.resourcedictionary["MatrixBase"] as Style;

		/// <summary>
		/// Loads a cell's data on demand and reports true only when data was fetched and written
		/// into the result document. It returns false for a null node, a node with no "loaded"
		/// attribute, a node already marked "True", or a node without an "a" address. The address
		/// holds space-separated parts: the first picks the MatrixInfo and the second and third are
		/// passed to GetDataAtIndex. For example, "2 5 7" uses _content[2] and calls
		/// GetDataAtIndex("5", "7").
		/// </summary>
		private bool EnsureLoadData(XmlNode cellNode, Func<XmlDocument> resultDocFunc)
		{
			if (cellNode == null)
				return false;
			var attr = cellNode.Attributes["loaded"];
			if (attr == null)
				return false;
			if (attr.InnerText == "True")
				return false;
			attr = cellNode.Attributes["a"];
			if (attr == null)
				return false;
			var address = attr.Value;
			var addrs = address.Split(' ');

			int vIndex = -1;
			// TryParse writes 0 when it fails, so a part that is not a number becomes 0, not the
			// -1 set above.
			Int32.TryParse(addrs[0], out vIndex);
			int realIndex = -1;
			Int32.TryParse(addrs[1], out realIndex);
			if (vIndex < 0 || vIndex >= Content.Length)
				return false;
			if (realIndex < 0)
				return false;
			// Without the HYSYS interface there is nowhere to fetch data from, so the cell stays
			// unloaded.
			if (Hysys.GetInterface() == null)
				return false;
			var matrixInfo = _content[vIndex];
			TimingDebugger.BeingTimingBlock(matrixInfo.GetType().Name + ".GetDataAtIndex");
			var data = matrixInfo.GetDataAtIndex(addrs[1], addrs[2]);
			TimingDebugger.EndTimingBlock();
			if (string.IsNullOrEmpty(data))
				return false;
			// The target document is requested only after non-empty data is in hand. The node is
			// looked up there by the same address, so cellNode and the updated node may belong to
			// different documents.
			var targetDoc = resultDocFunc();
			var node = FindXmlElement(targetDoc, address);
			UpdateCellInfo(matrixInfo, address, node, data, targetDoc);
			// Marking the target node "True" makes later calls stop at the "loaded" check. It also
			// lets HasLoadedDataChanged re-verify this cell against fresh data.
			node.Attributes["loaded"].InnerText = "True";
			return true;
		}

		/// <summary>
		/// Parses the fetched XML and writes display text into cellNode using the conversion rule
		/// for the MatrixInfo subtype. It then colours the cell unless the matrix is view-only. The
		/// value is read from the first child of the fetched document element.
		/// </summary>
		protected virtual void UpdateCellInfo(MatrixInfo matrixInfo, string address, XmlNode cellNode, string data, XmlDocument targetDoc)
		{
			// we cannot use dispatcher here, it will slow down the UI
			TimingDebugger.BeingTimingBlock("UpdateCellInfo:xdoc.LoadXml");
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(data);
			TimingDebugger.EndTimingBlock();
			XmlNode node = cellNode;
			MatrixInfo info = matrixInfo;
			XmlElement newNode = xdoc.DocumentElement;
			TimingDebugger.BeingTimingBlock("UpdateCellInfo:set node.InnerText");
			if (info is BooleanMatrixInfo)
			{
				// Raw "1" and "0" become "true" and "false"; any other value clears the cell text.
				if (newNode.FirstChild.InnerText == "1")
					node.InnerText = "true";
				else if (newNode.FirstChild.InnerText == "0")
					node.InnerText = "false";
				else
					node.InnerText = "";// error value

				// Only HMatrix keeps a checkbox per address, so only it needs the checkbox synced
				// to the new text.
				if (this is HMatrix)
				{
					var checkBox = (CheckBox)_checkboxes[address];
					if (checkBox != null)
					{
						BooleanMatrixInfo.SetCheckedFromValue(node.InnerText, checkBox);
					}
				}
			}
			else if (info is AttachMatrixInfo)
			{
				node.InnerText = newNode.FirstChild.InnerText;
			}
			else if (info is EnumMatrixInfo)
			{
				try
				{
					// The raw value is a number whose position in valuelist picks the label at the
					// same position in enumlist. For example, if 3 sits at valuelist index 1, the
					// cell shows enumlist[1]. An unknown value shows Empty, or "" when Empty is
					// not set. Any exception leaves the cell text unchanged.
					long index = 0;
					long.TryParse(newNode.FirstChild.InnerText, out index);
					int count = ((EnumMatrixInfo)info).valuelist.IndexOf(index);
					if (count >= 0)
						node.InnerText = (String)((EnumMatrixInfo)info).enumlist[count];
					else if (string.IsNullOrEmpty(((EnumMatrixInfo)info).Empty))
						node.InnerText = "";
					else
						node.InnerText = ((EnumMatrixInfo)info).Empty;
				}
				catch
				{
				}
			}
			else
			{
				// The raw new text is compared with the cell's current text, so the cell is
				// rewritten only when that raw value differs. The unit attribute is updated if
				// present and created only for a non-null unit text.
				if (node.InnerText != newNode.FirstChild.InnerText)
				{
					node.InnerText = info.GetCellText(newNode);

					var unitAttr = node.Attributes["unit"];
					var unitTxt = info.GetCellUnitText(newNode);
					if (unitAttr != null)
					{
						unitAttr.Value = unitTxt;
					}
					else if (unitTxt != null)
					{
						XmlAttribute newAttr = node.OwnerDocument.CreateAttribute("unit");
						newAttr.Value = unitTxt;
						node.Attributes.Append(newAttr);
					}
				}
			}
			TimingDebugger.EndTimingBlock();
			TimingDebugger.BeingTimingBlock(this.GetType().Name + ".AsyncSetCellColor");
			if (info.ViewOnly != "True")
			{
				// Colouring runs synchronously here rather than through AsyncSetCellColor.
				SetCellColor(targetDoc, (XmlElement)node, newNode, info);
			}
			TimingDebugger.EndTimingBlock();
		}

		/// <summary>
		/// Queues SetCellColor on the dispatcher at Input priority and returns before it runs.
		/// </summary>
		private void AsyncSetCellColor(XmlDocument xdoc, XmlElement node, XmlNode newNode, MatrixInfo info)
		{
			Dispatcher.BeginInvoke(new Action<XmlDocument, XmlElement, XmlNode, MatrixInfo>(SetCellColor),
				DispatcherPriority.Input, new object[] { xdoc, node, newNode, info });
		}

		/// <summary>
		/// Returns the row items currently in view, or every item when subgrids are in use. Scroll
		/// offsets are treated as item counts. For example, with offset 10, viewport 20 and 25
		/// items, it takes min(20, 15) = 15 items starting at item 10. The result is empty when
		/// there is no ItemsSource or no scroll viewer.
		/// </summary>
		private IList<object> GetVisibleRowItems(DataGrid grid)
		{
			var result = new List<object>();
			if (grid.ItemsSource != null)
			{
				var allItems = grid.Items.Cast<object>();
				if (_subgrids != null)
				{
					result.AddRange(allItems);
				}
				else
				{
					var scrollViewer = grid.Template.FindName(DataGridScrollViewer, grid) as ScrollViewer;
					if (scrollViewer != null)
					{
						int offset = (int)scrollViewer.VerticalOffset;
						int visibleCount = Math.Min((int) scrollViewer.ViewportHeight, allItems.Count() - offset);
						if (visibleCount > 0)
						{
							result.AddRange(allItems.Skip(offset).Take(visibleCount));
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks the columns in display order, skipping hidden ones and summing their widths. A
		/// column is added once the running sum reaches the left scroll edge, and the walk stops
		/// after the first column that passes the right edge. For example, with width 100 per
		/// column, start 150 and viewport 200 (end 350), the sums are 100 (skipped), then 200, 300
		/// and 400, which adds columns 2 to 4 and then stops.
		/// </summary>
		private IList<DataGridColumn> GetVisibleColumns(DataGrid grid)
		{
			if (_subgrids != null)
				return grid.Columns;
			var result = new List<DataGridColumn>();
			var scrollViewer = grid.Template.FindName(DataGridScrollViewer, grid) as ScrollViewer;
			if (scrollViewer == null)
				return grid.Columns;
			var start = scrollViewer.HorizontalOffset;
			var width = scrollViewer.ViewportWidth;
			var end = start + width;
			double sum = 0;
			for (int i = 0; i<grid.Columns.Count; ++i)
			{
				var col = grid.ColumnFromDisplayIndex(i);
				if (col.Visibility != Visibility.Visible)
					continue;
				sum += col.ActualWidth;
				if (sum < start)
					continue;
				result.Add(col);
				if (sum > end)
					break;
			}
			return result;
		}

		/// <summary>
		/// Lazily yields, for each XmlNode row, the child selected by each column's SortMemberPath
		/// used as an XPath. Rows that are not XmlNodes and paths with no match are skipped.
		/// </summary>
		private static IEnumerable<XmlNode> EnumerateCellNodes(IEnumerable<object> items, IEnumerable<DataGridColumn> columns)
		{
			foreach (var item in items)
			{
				var rowNode = item as XmlNode;
				if (rowNode == null)
					continue;
				foreach (var col in columns)
				{
					var node = rowNode.SelectSingleNode(col.SortMemberPath);
					if (node != null)
						yield return node;
				}
			}
		}

		private XmlNode FindXmlElement(XmlDocument targetDoc, string address)
		{
			// Matches any child of any row whose "a" attribute equals the address and returns the
			// first in document order, or null.
			return targetDoc.SelectSingleNode("/Data/row/*[@a='" + address + "']");
		}

		/// <summary>
		/// Checks every cell of every grid in _scrollBarInitializedGrids, not just the visible
		/// ones. It returns true at the first cell still marked "False", or at the first loaded
		/// cell whose text no longer matches freshly fetched data. Cells with no "loaded"
		/// attribute, and cells for which no data is returned, are skipped.
		/// </summary>
		private bool HasLoadedDataChanged()
		{
			foreach (var grid in _scrollBarInitializedGrids)
			{
				var sources = grid.ItemsSource as IEnumerable<object>;
				var columns = grid.Columns;
				foreach (var node in EnumerateCellNodes(sources, columns))
				{
					var attr = node.Attributes["loaded"];
					if (attr == null)
						continue;
					if (attr.InnerText == "False")
						return true;
					if (attr.InnerText == "True")
					{
						var address = node.Attributes["a"].Value;
						var addrs = address.Split(' ');

						int vIndex = -1;
						Int32.TryParse(addrs[0], out vIndex);
						int realIndex = -1;
						Int32.TryParse(addrs[1], out realIndex);
						var iface = Hysys.GetInterface();
						var matrixInfo = _content[vIndex];
						var data = matrixInfo.GetDataAtIndex(addrs[1], addrs[2]);
						if (!string.IsNullOrEmpty(data))
						{
							var xdoc = new XmlDocument();
							xdoc.LoadXml(data);
							if (!IsNodeConsistent(node, matrixInfo, xdoc.DocumentElement))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the same text conversion as UpdateCellInfo but compares instead of writing,
		/// reading the whole element text rather than its first child. For booleans, anything other
		/// than "1" is expected to be "false".
		/// </summary>
		private bool IsNodeConsistent(XmlNode node, MatrixInfo info, XmlNode newNode)
		{
			var innerText = newNode.InnerText;
			if (info is BooleanMatrixInfo)
			{
				return node.InnerText == (innerText == "1" ? "true" : "false");
			}
			if (info is AttachMatrixInfo)
			{
				return node.InnerText == innerText;
			}
			else if (info is EnumMatrixInfo)
			{
				try
				{
					string nodeText = null;
					long index = 0;
					Int64.TryParse(innerText, out index);
					int count = ((EnumMatrixInfo)info).valuelist.IndexOf(index);
					if (count >= 0)
						nodeText = (String)((EnumMatrixInfo)info).enumlist[count];
					else if (string.IsNullOrEmpty(((EnumMatrixInfo)info).Empty))
						nodeText = "";
					else
						nodeText = ((EnumMatrixInfo)info).Empty;
					return node.InnerText == nodeText;
				}
				catch
				{
				}
			}
			else
			{
				if (node.InnerText != innerText)
				{
					// In this branch, a differing cell is overwritten with the converted text
					// before the unit check. It counts as consistent only if a unit attribute
					// already exists and equals the new unit text.
					node.InnerText = info.GetCellText(newNode);

					var unitAttr = node.Attributes["unit"];
					var unitTxt = info.GetCellUnitText(newNode);
					return unitAttr != null && unitAttr.Value == unitTxt;
				}
				return true;
			}
			// This is reached only when the enum lookup throws.
			return false;
		}

        /// <summary>
        /// Moves the selection by a fixed column and row delta from a starting cell.
        /// </summary>
        internal class EnterMotionStrategy
        {
            internal Int32 moveX;
            internal Int32 moveY;

            public EnterMotionStrategy(Int32 deltaX, Int32 deltaY)
            {
                this.moveX = deltaX;
                this.moveY = deltaY;
            }

            #region EnterMotionStrategy Members

            public virtual void UpdateSelection(MatrixBase matrix, OdfDataGrid grid, Int32 initalRow, Int32 initalColumn)
            {
                if (matrix == null || grid == null)
                    return;

                Int32 selectedRow = initalRow + moveY;
                Int32 selectedColumn = initalColumn + moveX;
                SelectMatrixCell(matrix, grid, selectedRow, selectedColumn);
            }

            #endregion

            #region Protected Methods

            /// <summary>
            /// An out-of-range target column commits the pending edit and undoes the horizontal
            /// step, so the column stays where it started. For example, with 5 columns, moving from
            /// column 4 by +1 gives 5, which is reverted to 4. The row is not range-checked here.
            /// SelectCell takes the column first, then the row.
            /// </summary>
            protected void SelectMatrixCell(MatrixBase matrix, OdfDataGrid grid, Int32 selectedRow, Int32 selectedColumn)
            {
                if (selectedColumn <= grid.Columns.Count - 1 && selectedColumn >= 0)
                {
                    grid.CurrentColumn = grid.Columns[selectedColumn];
                }
                else
                {
                    grid.CommitEdit();
                    selectedColumn -= moveX;
                }

                grid.SelectedCells.Clear();

                matrix.SelectCell(selectedColumn, selectedRow);
            }

            #endregion Protected Functions
        }

        /// <summary>
        /// Moves horizontally only and wraps into the following rows whenever the column reaches
        /// motionIndex.
        /// </summary>
        internal class WrapEnterMotionStrategy : EnterMotionStrategy
        {
            internal Int32 motionIndex;

            public WrapEnterMotionStrategy(Int32 deltaX, Int32 index)
                : base(deltaX, 0)
            {
                this.motionIndex = index;
            }

            public override void UpdateSelection(MatrixBase matrix, OdfDataGrid grid, Int32 initalRow, Int32 initalColumn)
            {
                if (matrix == null || grid == null)
                    return;

                Int32 selectedRow = initalRow + moveY;
                Int32 selectedColumn = initalColumn + moveX;

                if (selectedColumn >= motionIndex)
                {
                    // For example, with motionIndex 3, moving from row 2, column 2 by +1 gives
                    // column 3. That adds floor(3 / 3) = 1 row, so the selection lands on row 3,
                    // column 0.
                    selectedRow += (Int32)Math.Floor((double)selectedColumn / motionIndex);
                    selectedColumn %= motionIndex;
                }

                SelectMatrixCell(matrix, grid, selectedRow, selectedColumn);
            }
        }
    }

	// Implements the manual sorting
	public class MatrixSortComparer : IComparer
	{
		// Specifies a modifier for the sort order : normal or reverse
		private ListSortDirection _direction;
		/// <summary>
		/// This is an XPath relative to the row element that picks the cell to compare. When it is
		/// null or empty, or matches nothing, the whole element text is compared instead.
		/// </summary>
		private string _colId;
		// Constructor takes a modifier as param
		public MatrixSortComparer(ListSortDirection direction, string colId)
		{
			_direction = direction;
			_colId = colId;
		}

		// Compares 2 doc elements
		public int Compare(object x, object y)
		{
			// Items that are not XmlElements compare as equal.
			XmlElement elemx = x as XmlElement;
			XmlElement elemy = y as XmlElement;
			if (elemx == null || elemy == null)
				return 0;

            // The Str_Empty check runs before the direction is applied, so empty entries stay last
            // in both ascending and descending order.
            if (elemx.InnerText == ODFWidgetRes.Str_Empty)
			{
				// Sort at the end
				return elemy.InnerText == ODFWidgetRes.Str_Empty ? 0 : 1;
			}

            if (elemy.InnerText == ODFWidgetRes.Str_Empty)
			{
				// Sort at the end
				return -1;
			}
			string strx = elemx.InnerText;
			string stry = elemy.InnerText;
			XmlNode colx = null;
			XmlNode coly = null;
			if (!string.IsNullOrEmpty(_colId))
			{
				colx = elemx.SelectSingleNode(_colId);
				coly = elemy.SelectSingleNode(_colId);
			}
			if (colx != null)
				strx = colx.InnerText;
			if (coly != null)
				stry = coly.InnerText;
			// Descending order is produced by negating the ascending result.
			int result = strx.CompareAlphabetical(stry);
			// Reverse if the comparer is doing a reverse search
			if (_direction == ListSortDirection.Descending)
				result = result * -1;
			return result;
		}
	}
}
