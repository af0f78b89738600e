/*
 * A WPF matrix widget is built here: one OdfDataGrid of XmlNode rows sits inside a
 * MatrixContainer, and the per-block MatrixInfo descriptors are kept in _content. Each cell node
 * carries an "a" address of space-separated parts; the first part indexes _content. Grid events
 * such as sorting, preview keys, edit preparation and current-cell changes are routed to those
 * infos and then out to the engine through _fieldmgr.SendMessage and SetData. When the current
 * cell changes, its row and column are pushed to the track monikers. Delete gathers the selected
 * cells and sends either delete messages or empty values, and it holds back any view refresh until
 * it has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;


namespace Odf2Xaml
{
	[ContentProperty("Content")]
	public partial class MatrixBase : OdfWidget
	{
		#region Private Member Variables
		/// <summary>
		/// Indexed by the first part of a cell's "a" address. SendMessage, GetMatrixInfo and edit
		/// preparation index it directly, so an out-of-range index throws; InfoSelected catches
		/// that.
		/// </summary>
		protected MatrixInfo[] _content;
		/// <summary>
		/// Primary grid created in the constructor and added first to the container's DataGrids.
		/// Sorting, scrolling, the context menu, cancel-edit and Enter reselection act on it.
		/// </summary>
		protected OdfDataGrid _grid;
		/// <summary>
		/// Unit popup opened by the last edit preparation. Opening another one closes this one
		/// first. CloseActivePopUpIfItHasLostFocus drops it unless the mouse is over it.
		/// </summary>
		private PopupComboBox _activepopup;
		private DataGridCell _editingCell;
		protected XmlDocument _baseDoc;
		/// <summary>
		/// "a" address of the current cell, recorded by UpdateTrackSpecMoniker.
		/// </summary>
		private string _currentaddress;
		private ContextMenu _filtermenu;
		private MenuItem _filteritemtop;
		protected bool _trackevent;
		protected int _LoadObjInspectEntries;
		private TabControl _tabcontrol;
		private long _tabcode;
		private ListBox _targetlist;
		protected bool _cellmodified;
		/// <summary>
		/// Display index of the current column and "row" attribute of the current row. They are
		/// refreshed on each current-cell change and reused by grid_PreviewKeyUp to reselect after
		/// Enter.
		/// </summary>
		protected int _curcol;
		protected int _currow;
		private string _unit;
		private bool _editing;
		protected bool _noheader;
		private int _selectedrow;
		private string _labeldata;
		protected bool _labelrow;
		protected SortedList _checkboxes = new SortedList();
		protected bool _labelcolumn;
		protected List<int> _selectedrows = new List<int>();
		protected bool _validated;
		protected string _uniquetag;
		/// <summary>
		/// When true, Delete also clears cells whose isEnable is "false". A multi-cell delete is
		/// then bracketed by MultipleDelete(true/false) on _content[0].
		/// </summary>
		protected bool _spreadsheet;
		protected OdfDataGrid[] _subgrids;
		protected int _wrapafter;
		protected int _nstacks;
		protected int _wrapafter2;
		/// <summary>
		/// Set before each scroll that ScrollToOffset performs.
		/// </summary>
		private bool _bSyncScrolled;
		private bool _bAddedSizeChangedEvent;

		/// <summary>
		/// Header under the pointer when the context menu last opened over a column header.
		/// Openings elsewhere leave the previous value.
		/// </summary>
		private DataGridColumnHeader _contextMenuOpenedFromColumnHeader;
		/// <summary>
		/// bWaitForupdate is true for the whole Delete handler. If bNeedUpdate is set by then, the
		/// handler runs UpdateView once at the end and reselects the current cell.
		/// </summary>
		private bool bNeedUpdate;
		private bool bWaitForupdate;
		#endregion

		#region Public Properties

		public bool IsTransposed { get; set; }

        #endregion

        #region Public Methods


        /// <summary>
        /// The constructor builds a vertical container holding grid index 0 and makes it both
        /// _control and _grid. It then wires sizing, sorting and loading.
        /// </summary>
        public MatrixBase()
		{
			ShowLabels = false;
			CountOfFixInfos = 0;
            MatrixContainer cont = new MatrixContainer();
            cont.Orientation = Orientation.Vertical;
			cont.SizeChanged += this.outerContainer_SizeChanged; 

            OdfDataGrid oddg = new OdfDataGrid(this, 0);

			// The Input-priority callback runs only after higher-priority dispatcher work such as
			// layout and rendering, so its nested timing block marks when loading has settled.
			TimingDebugger.RegisterTimingReportKey(cont);
			TimingDebugger.BeingTimingBlock("MatrixBase.Constructor");
			Dispatcher.BeginInvoke(new Action(() =>
			{
				TimingDebugger.BeingTimingBlock("MatrixBase Loading Completed");
				TimingDebugger.EndTimingBlock();
			}), DispatcherPriority.Input);

			cont.DataGrids.Add(oddg);
            _control = cont;
			_grid = oddg;
            // Keeps the grid's MaxHeight following the widget's own MaxHeight.
            Binding b = new Binding("MaxHeight");
            b.Source = this;
            oddg.SetBinding(DataGrid.MaxHeightProperty, b);
            // HMatrix grids cannot be sorted by the user. All other grids route header clicks
            // through grid_Sorting's three-state cycle.
            if (this is HMatrix)
            {
                oddg.CanUserSortColumns = false;
            }
            else
            {
                oddg.Sorting += grid_Sorting;
            }    
            Loaded += Control_Loaded;

			_activepopup = null;
			ToBeReloaded = false;
			_trackevent = false;
			_cellmodified = false;
			_editing = false;
			_curcol = 0;
			_currow = 0;
			_selectedrow = -1;
			_LoadObjInspectEntries = 0;
			TimingDebugger.EndTimingBlock();
		}

		/// <summary>
		/// An automation ID is assigned only once both ID and the built control exist. For example,
		/// ID "T1" gives the grid "grd_T1".
		/// </summary>
		protected override void AssignAutomationIDs()
		{
			if (this.ID != null && _control != null)
			{
				base.AssignAutomationIDs();
				if (_grid != null)
					AutomationProperties.SetAutomationId(_grid, "grd_" + this.ID);
			}
		}

		private void grid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			// Marks the event handled so the grid's built-in sort never runs. The order then comes
			// only from the CustomSort set below.
			e.Handled = true;
			// The default view of the ItemsSource must be a ListCollectionView, or this cast
			// throws.
			ListCollectionView collcollection = (ListCollectionView)CollectionViewSource.GetDefaultView(_grid.ItemsSource);
			// Each header click cycles the direction: none goes to Ascending, Ascending to
			// Descending, and Descending back to none.
			ListSortDirection? direction = e.Column.SortDirection;

			if (direction == null)
			{
				direction = ListSortDirection.Ascending;
			}
			else if (direction == ListSortDirection.Ascending)
			{
				direction = ListSortDirection.Descending;
			}
			else if (direction == ListSortDirection.Descending)
			{
				direction = null;
			}

			// Clearing CustomSort brings back the ItemsSource order. Otherwise MatrixSortComparer
			// orders rows by the column's SortMemberPath, the child element name used for binding.
			if (direction == null)
			{
				collcollection.CustomSort = null;
				e.Column.SortDirection = null;
			}
			else
			{
				MatrixSortComparer cmp = new MatrixSortComparer((ListSortDirection)direction, e.Column.SortMemberPath);
				collcollection.CustomSort = cmp;
				e.Column.SortDirection = direction;
			}
		}


		public void SetContextMenu(ContextMenu menu)
		{
			_grid.ContextMenu = menu;
		}

		private void _grid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
            // Walks up from the clicked element to a column header so later menu handling can tell
            // a header click from a cell click.
            var hit = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as FrameworkElement, typeof(DataGridColumnHeader), true) as DataGridColumnHeader;

            if (hit != null)
                _contextMenuOpenedFromColumnHeader = hit;

        }

        public void GridCancelEdit()
		{
			_grid.CancelEdit();
		}

		/// <summary>
		/// Reads the offset from the template part named "DG_ScrollViewer". It returns 0 when the
		/// template does not contain that part.
		/// </summary>
		public double GetScrollViewerOffset(bool vertical)
		{
			double offset = 0.0;
			ScrollViewer scroll_viewer = _grid.Template.FindName(
				"DG_ScrollViewer", _grid) as ScrollViewer;

			if (scroll_viewer != null)
			{
				if (vertical == true)
				{
					offset = scroll_viewer.VerticalOffset;
				}
				else
				{
					offset = scroll_viewer.HorizontalOffset;
				}
			}

			return offset;
		}

		/// <summary>
		/// A negative offset leaves that axis unchanged. For example, (-1, 120) scrolls only
		/// vertically, to 120.
		/// </summary>
		public void ScrollToOffset(double xoffset, double yoffset)
		{
			ScrollViewer scroll_viewer = _grid.Template.FindName(
				"DG_ScrollViewer", _grid) as ScrollViewer;

			if (scroll_viewer != null)
			{
				if (xoffset >= 0.0)
				{
					_bSyncScrolled = true;
					scroll_viewer.ScrollToHorizontalOffset(xoffset);
				}

				if (yoffset >= 0.0)
				{
					_bSyncScrolled = true;
					scroll_viewer.ScrollToVerticalOffset(yoffset);
				}
			}
		}


		private void grid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
		{
			foreach (DataGridClipboardCellContent cell in e.ClipboardRowContent)
			{
			}
		}

		/// <summary>
		/// The address must have at least three space-separated parts: info index, then parts[1]
		/// and parts[2]. A failed TryParse sets index to 0, so _content[0] is used.
		/// </summary>
		public void SendMessage(string address)
		{
			string[] parts = address.Split(' ');
			int index = -1;
			Int32.TryParse(parts[0], out index);
			MatrixInfo info = _content[index];
			if (info.Message != null)
			{
				if (this is HMatrix)
				{
					// On an HMatrix, "-1" in parts[1] broadcasts the message for column indices 0
					// to Count-2. For example, 4 grid columns send for "0", "1" and "2".
					if (parts[1] == "-1")
					{
						int i;
						for (i = 0; i < _grid.Columns.Count - 1; i++)
							SendInfoMessage(info, parts[2], i.ToString());
						return;
					}
				}
				SendInfoMessage(info, parts[2], parts[1]);
			}
		}

		/// <summary>Workbook worksheet info message</summary>
		public void SendWorkSheetInfoMessage(MatrixInfo info, string addr2, string addr1, string addr0)
		{
			string moniker = "";
			// A message starting with ":" is relative, so it gets a moniker prefix. The prefix is
			// the info's moniker with its leading ":" dropped, indices filled in, and everything
			// from the last ":" removed. For example, "A:B:C" becomes "A:B". For Complex data
			// every ":" becomes "/" first, so nothing is cut.
			if (info.Message.StartsWith(":"))
			{
				moniker = info.Moniker;
				if (moniker.StartsWith(":"))
					moniker = moniker.Substring(1);
				moniker = FillIndex(moniker, addr2, addr1);
				if (info.DataType == ViewableReqType.Complex)
					moniker = moniker.Replace(':', '/');
				int index = moniker.LastIndexOf(':');
				if (index > 0)
					moniker = moniker.Substring(0, index);
			}
			var messages = info.Message.Split(';');
			foreach (string preMessage in messages)
			{
				string message = preMessage;
				// A message holding both %x and %y is absolute. Its placeholders take addr0 and
				// addr1, and it is sent with no moniker prefix. Other messages are prefixed with
				// the moniker, which stays empty unless the message started with ":".
				if (message.Contains("%y") && message.Contains("%x"))
				{
					message = message.Replace("%x", addr0);
					message = message.Replace("%y", addr1);
					message = info.AdjustMessage(message);
					_fieldmgr.SendMessage(message);
				}
				else
				{
					message = info.AdjustMessage(message);
					_fieldmgr.SendMessage(moniker + message);
				}
			}
		}
		private void SendInfoMessage(MatrixInfo info, string addr2, string addr1)
		{
			string moniker = "";
			// A message starting with ":^" gets no moniker prefix, even though it starts with ":".
			if (info.Message.StartsWith(":") && !info.Message.StartsWith(":^"))
			{
				moniker = info.Moniker;
				if (moniker.StartsWith(":"))
					moniker = moniker.Substring(1);
				
				// With a run direction and a moniker of more than one dimension, addr1 fills the
				// first index and "0" the second, instead of addr2 and addr1.
				if(info.RunDirection != null && MonikerDimension(moniker) > 1)
				{
					moniker = FillIndex(moniker, addr1, "0");
				}
				else
				{
					moniker = FillIndex(moniker, addr2, addr1);
				}

				if (info.DataType == ViewableReqType.Complex || info.DataType == ViewableReqType.Support)
					moniker = moniker.Replace(':', '/');
				int index = moniker.LastIndexOf(':');
				if (index > 0)
					moniker = moniker.Substring(0, index);
			}
			// Each ";"-separated message is sent on its own, in order. Each one gets its selection
			// placeholders filled, passes through AdjustMessage, and carries the same moniker
			// prefix.
			var messages = info.Message.Split(';');
			for (int i = 0; i < messages.Length; i++)
			{
				string message = FormatMessage(messages[i]);
				message = info.AdjustMessage(message);
				_fieldmgr.SendMessage(moniker + message);
			}
		}
		/// <summary>
		/// %y becomes the selected row index and %x the selected column index; either one falls
		/// back to "0" when nothing is selected. %s is removed. For example, "Go%y" with row 3
		/// selected gives "Go3".
		/// </summary>
		private string FormatMessage(string origMsg)
		{
			string retMsg = origMsg;
			if (retMsg.Contains("%y"))
			{
				string selectedRow = SelectedIndex(true);
				if (selectedRow == null)
					selectedRow = "0";
				retMsg = retMsg.Replace("%y", selectedRow);
			}
			if (retMsg.Contains("%x"))
			{
				string selectedCol = SelectedIndex(false);
				if (selectedCol == null)
					selectedCol = "0";
				retMsg = retMsg.Replace("%x", selectedCol);
			}
			if (retMsg.Contains("%s"))
			{
				retMsg = retMsg.Replace("%s", "");
			}
			return retMsg;
		}

		private IEnumerable<XmlNode> SelectedCellXmlNodesForDelete(OdfDataGrid grid)
		{
			List<XmlNode> cells = new List<XmlNode>();

			// While a cell is being edited, nothing is collected. Delete then sends no messages
			// and clears nothing.
			if (_editing)
			{
				return cells;
			}
			// Walks the selection backwards. Only cell elements with both "color" and "a"
			// attributes count as data cells.
			for (int i = grid.SelectedCells.Count - 1; i >= 0; i--)
			{
				XmlNode cell = ((XmlNode)grid.SelectedCells[i].Item).SelectSingleNode(grid.SelectedCells[i].Column.SortMemberPath);
				if (!_editing && cell != null && cell.Attributes["color"] != null && cell.Attributes["a"] != null)
				{
					if (_spreadsheet || cell.Attributes["isEnable"].Value != "false")
						cells.Add(cell);
				}
			}
			return cells;
		}

		/// <summary>
		/// Removes duplicates with IndexOf, keeping the order in which each info first appears. A
		/// node whose address does not parse adds a single null.
		/// </summary>
		private IEnumerable<MatrixInfo> UniqueMatrixInfos(IEnumerable<XmlNode> selectedNodes)
		{
			List<MatrixInfo> uniqueMatrixInfos = new List<MatrixInfo>();
			foreach (XmlNode node in selectedNodes)
			{
				MatrixInfo matrixInfo = GetMatrixInfo(node);
				if (uniqueMatrixInfos.IndexOf(matrixInfo) == -1)
				{
					uniqueMatrixInfos.Add(matrixInfo);
				}
			}
			return uniqueMatrixInfos;
		}

		/// <summary>
		/// Each info's ";"-separated DeleteMessage is formatted and adjusted. An identical message
		/// produced by several infos is kept only once, so the engine gets it once.
		/// </summary>
		private IEnumerable<string> GetDeletedMessages(IEnumerable<MatrixInfo> selectedMatInfos)
		{
			List<string> deleteMessages = new List<string>();
			foreach (MatrixInfo MatInfo in selectedMatInfos)
			{
				if (!string.IsNullOrEmpty(MatInfo.DeleteMessage))
				{
					string[] messages = MatInfo.DeleteMessage.Split(';');
					for (int i = 0; i < messages.Length; i++)
					{
						string message = FormatMessage(messages[i]);
						message = MatInfo.AdjustMessage(message);
						if (deleteMessages.IndexOf(message) == -1)
						{
							deleteMessages.Add(message);
						}
					}
				}
			}
			return deleteMessages;
		}

		/// <summary>
		/// Delete messages are sent without a moniker prefix. Sending any of them flags the widget
		/// to be reloaded.
		/// </summary>
		private void ProcessDeleteMessages(IEnumerable<string> deleteMessages)
		{
			foreach (string deleteMessage in deleteMessages)
			{
				_fieldmgr.SendMessage(deleteMessage);
				ToBeReloaded = true;
			}
		}

		/// <summary>
		/// Returns null when the first part of the address is not an integer. An integer beyond
		/// _content throws.
		/// </summary>
		private MatrixInfo GetMatrixInfo(XmlNode cellNode)
		{
			string addr = cellNode.Attributes["a"].Value;
			string[] parts = addr.Split(' ');

			int index = -1;
			if (Int32.TryParse(parts[0], out index))
			{
				return _content[index];
			}
			return null;
		}

        private MatrixInfo GetMatrixInfo(string address)
        {
            int index = -1;
            if (Int32.TryParse(address, out index))
            {
                return _content[index];
            }
            return null;
        }


		internal void UpdateTrackSpecMoniker(DataGrid activeGrid = null)
		{
            // Clears the edit text box reference. The popup check comes before the valid-cell
            // check, so a popup that lost focus closes even when there is no current cell.
            _textBoxEdit = null;
            DataGrid grid = activeGrid ?? _grid;
			CloseActivePopUpIfItHasLostFocus();
			if (!grid.CurrentCell.IsValid)
			{
				return;
			}
			// An unselected current cell is added to the selection. If a popup dropdown is open at
			// that moment, the method returns early and leaves the engine's track values
			// unchanged.
			if (!grid.SelectedCells.Contains(grid.CurrentCell))
			{
				grid.SelectedCells.Add(grid.CurrentCell);
				if (_activepopup != null && _activepopup.Combo.IsDropDownOpen)
				{
					return;
				}
			}

			XmlNode row = (XmlNode)grid.CurrentCell.Item;
			XmlNode container = row.SelectSingleNode(grid.CurrentCell.Column.SortMemberPath);


			// The column is pushed before the row, and both before the address and target list are
			// refreshed.
			UpdateCurrentColumnInEngine(grid);
			UpdateCurrentRowInEngine(row);

			if (container != null && container.Attributes["a"] != null)
			{
				_currentaddress = container.Attributes["a"].Value;
				if (_targetlist != null)
				{
					// The target list reloads with _content[0]'s moniker, with "[]" replaced by
					// the address's second part, a leading ":" dropped, and the text cut at the
					// next ":". For example, ":S[]:T" with part "2" gives "S2".
					string[] parts = _currentaddress.Split(' ');
					InfoSelected(parts[0], container);
					string moniker = _content[0].Moniker;
					moniker = moniker.Replace("[]", parts[1]);
					if (moniker.StartsWith(":"))
					{
						moniker = moniker.Substring(1);
					}
					if (moniker.Contains(":"))
					{
						moniker = moniker.Substring(0, moniker.IndexOf(':'));
					}
					_targetlist.Reload(moniker);
				}
			}
			// Dependent widgets re-evaluate their enabled state after every current-cell change.
			if (_sourcedwidgets != null)
			{
				for (int i = 0; i < _sourcedwidgets.Count; i++)
				{
					((OdfWidget)_sourcedwidgets[i]).UpdateEnable();
				}
			}
		}

		internal void CloseActivePopUpIfItHasLostFocus()
		{
			// If the mouse is over the popup, only StaysOpen is cleared and the reference is kept.
			// Otherwise the popup is closed and forgotten.
			if (_activepopup != null)
			{
				if (_activepopup.MouseIn == true)
				{
					_activepopup.StaysOpen = false;
				}
				else
				{
					_activepopup.Close();
					_activepopup = null;
				}
			}
		}

		/// <summary>
		/// Virtual, so subclasses can track rows and columns in other monikers than TrackSpecY and
		/// TrackSpecX.
		/// </summary>
		protected virtual string GetTrackRowMoniker()
		{
			return TrackSpecYMoniker;
		}

		protected virtual string GetTrackColumnMoniker()
		{
			return TrackSpecXMoniker;
		}

		internal void UpdateCurrentRowInEngine(XmlNode context)
		{
			// _currow keeps its old value when the row has no "row" attribute. A failed parse sets
			// it to 0.
			if (context.Attributes["row"] != null)
			{
				Int32.TryParse(context.Attributes["row"].Value, out _currow);
			}

			if (!string.IsNullOrEmpty(GetTrackRowMoniker()))
			{
				int row = _currow;
				// A label row shifts indices down by one before sending. For example, grid row 1
				// becomes engine row 0.
				if (_labelrow)
					row--;
				_fieldmgr.SetData(ViewableReqType.Property, GetTrackRowMoniker(), row.ToString());
			}
		}

		internal void UpdateCurrentColumnInEngine(DataGrid grid)
		{
			// A negative display index is clamped to 0. With a label column, index 0 becomes -1,
			// which is not sent, so selecting the label column leaves the engine's column
			// unchanged.
			_curcol = grid.CurrentColumn.DisplayIndex;
			if (_curcol < 0)
			{
				_curcol = 0;
			}
			if (!string.IsNullOrEmpty(GetTrackColumnMoniker()))
			{
				int col = _curcol;
				if (_labelcolumn)
					col--;
				if (col >= 0)
					_fieldmgr.SetData(ViewableReqType.Property, GetTrackColumnMoniker(), col.ToString());
			}
		}


		private void InfoSelected(string a, XmlNode cellnode)
		{
			// A bad index or a failure inside CellSelected is swallowed, so selection handling
			// carries on.
			try
			{
				int index = Int32.Parse(a);
				_content[index].CellSelected(cellnode);
			}
			catch
			{
			}
		}

		private void MatrixBase_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// Records the cell and its editing text box for use by the key handlers and
			// UpdateTrackSpecMoniker.
			FrameworkElement content = e.Column.GetCellContent(e.Row);
			if (content != null)
			{
				_editingCell = content.Parent as DataGridCell;
			}
			_textBoxEdit = e.EditingElement as System.Windows.Controls.TextBox;
			OdfDataGrid grid = (OdfDataGrid)sender;
			string path = e.Column.SortMemberPath;
			string prefix = "col";
			// Trimming the characters c, o and l from both ends turns "col3" into 3. Any path left
			// non-numeric after trimming throws FormatException.
			int colIndex = Convert.ToInt32(path.Trim(prefix.ToCharArray()));
			XmlNode node = (XmlNode)e.Row.DataContext;
			int childCount = node.ChildNodes.Count;
			XmlNode cellNode = node.SelectSingleNode(path);
			// For Matrix the info and unit attributes are read from the cell element. For the
			// other types they are read from the row node first.
			if (this is Matrix)
			{
				node = node.SelectSingleNode(path);
			}
			_unit = null;
			if (node != null && node.Attributes["info"] != null)
			{
				int infoIndex;
				string unit = null;
				string showUnit = null;
				Int32.TryParse(node.Attributes["info"].Value, out infoIndex);
				if (node.Attributes["unit"] != null)
				{
					unit = node.Attributes["unit"].Value;
					if (node.Attributes["showUnit"] != null)
						showUnit = node.Attributes["showUnit"].Value;
					// On an HMatrix, an empty unit on the row sends the lookup down to the cell
					// element for both unit and showUnit.
					if (unit == "" && this is HMatrix)
					{
						node = node.SelectSingleNode(path);
						if (node.Attributes["unit"] != null)
							unit = node.Attributes["unit"].Value;
						if (node.Attributes["showUnit"] != null)
							showUnit = node.Attributes["showUnit"].Value;
					}
				}
				MatrixInfo info = _content[infoIndex];
				if (info.ViewOnly != "True")
				{
					// Space-started editing pre-fills the text box with the cell text minus its
					// unit. TrimEnd removes trailing characters from the unit's character set, not
					// the exact suffix. For example, "100kPa" with unit "kPa" becomes "100".
					if (_SpaceEditing && e.EditingElement is System.Windows.Controls.TextBox)
					{
						System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)e.EditingElement;
						if (cellNode != null && cellNode.Attributes["unit"] != null)
							unit = node.Attributes["unit"].Value;
						if (string.IsNullOrEmpty(unit) && cellNode.Attributes["unit"] != null)
							unit = cellNode.Attributes["unit"].Value;
						if (!string.IsNullOrEmpty(unit))
						{
							if (cellNode.InnerText.EndsWith(unit))
							{
								textBox.Text = cellNode.InnerText.TrimEnd(unit.ToCharArray());
								textBox.SelectAll();
							}
							else
							{
								textBox.Text = cellNode.InnerText.TrimEnd();
								textBox.SelectAll();
							}
						}
						else
						{
							textBox.Text = cellNode.InnerText.TrimEnd();
							textBox.SelectAll();
						}
					}
					PopupComboBox popup = null;
					// Spreadsheet infos supply their own popup and may change unit. A showUnit of
					// "false" suppresses the popup. Otherwise the info's shared popup is used.
					if (info is SpreadSheetMatrixInfo)
					{
						popup = ((SpreadSheetMatrixInfo)info).GetUnitPopup(node, ref unit);
					}
					else if (showUnit == "false")
					{
						popup = null;
					}
					else
					{
						popup = info.Popup;
					}
					if (popup != null)
					{
						int targetIndex = -1;
						bool isHMatrix = false;
						if (this is HMatrix)
						{
							targetIndex = colIndex;
							isHMatrix = true;
						}
						else
						{
							targetIndex = e.Row.GetIndex();
						}
						// HMatrix targets the column index and other matrices target the row. If
						// that target's UnitList has a UCT that differs, ignoring case, from the
						// popup's, the info's enum list is rebuilt from the UnitList's parent and
						// its popup fetched again.
						XmlNode uctNode = GetTargetUCTNode(info._loadeddata.FirstChild, targetIndex, childCount, isHMatrix);
						if (uctNode != null)
						{
							string uct = uctNode.Attributes["UCT"].Value.Trim();
							if (string.Compare(popup.UCT, uct, true) != 0)
							{
								info.UpdateEnumList(uctNode.ParentNode);
								popup = info.Popup;
							}
						}
						grid.OpenUnitsPopup(unit, e.EditingElement, popup, this);
						_unit = unit;
						// Only one unit popup stays open at a time; the previous one is closed
						// before the new one is stored.
						if (_activepopup != null)
						{
							_activepopup.IsOpen = false;
						}
						_activepopup = popup;
					}
				}
			}
		}

		private XmlNode GetTargetUCTNode(XmlNode root, int rowIndex, int colCount, bool isHMatrix)
		{
			// For HMatrix the column index is shifted past the columns that come before the array
			// values. Equal counts subtract 1. With 5 columns and 3 array values, index 4 becomes
			// 4-2-1 = 1.
			if (isHMatrix && root.SelectSingleNode("array") != null)
			{
				int arrayCount = root.SelectSingleNode("array").ChildNodes.Count;
				if (colCount == arrayCount)
				{
					rowIndex--;
				}
				else if (colCount > arrayCount)
				{
					rowIndex = rowIndex - (colCount - arrayCount) - 1;
				}
			}
			// XPath positions are 1-based, hence the +1. If there is no top-level match, a nested
			// array/value level is tried next.
			string xpath = string.Format("./array/value[position()={0}]/UnitList", (rowIndex + 1).ToString());
			XmlNode unitList = root.SelectSingleNode(xpath);
			if (unitList == null)
			{
				xpath = string.Format("./array/value/array/value[position()={0}]/UnitList", (rowIndex + 1).ToString());
				unitList = root.SelectSingleNode(xpath);
			}
			return unitList;
		}

		private void MatrixBase_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Return:
					e.Handled = OnEnterPressed(sender as OdfDataGrid);
					break;
				// Space opens the grid's unit popup dropdown when one exists. Otherwise it marks
				// space editing so PreparingCellForEdit pre-fills the text without its unit.
				case Key.Space:
					{
						OdfDataGrid odg = sender as OdfDataGrid;
						if (odg.Popup != null)
						{
							odg.Popup.Combo.Focus();
							odg.Popup.Combo.IsDropDownOpen = true;
							e.Handled = true;
						}
						else
						{
							_SpaceEditing = true;
						}
						break;
					}
				// F2 opens a popup only on a cell with a valid content index and TextBlock content
				// whose showUnit is not "true".
				case Key.F2:
					{
						OdfDataGrid odg = sender as OdfDataGrid;
						DataGridCell cell = null;
						FrameworkElement content = odg.CurrentCell.Column.GetCellContent(odg.CurrentCell.Item);
						if (content != null)
							cell = (DataGridCell)content.Parent;
						int index = GetContentIndex(cell);
						if (index < 0 || !(cell.Content is TextBlock) || string.Equals(GetContentShowUnit(cell), "true"))
							break;
						string enable = GetContentEnable(cell);
						PopupComboBox popup = GetPopup(cell, index);
						OpenPopupOnCell(cell, index, enable, popup);
						break;
					}
				case Key.ImeProcessed:
					e.Handled = true;
					break;
				// HasFlag needs both Control and Shift to be held.
				case Key.C:
					if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift))
					{
						if (sender is OdfDataGrid oddg)
						{
							DoCopyWithLabel();
							e.Handled = true;
						}
					}
					break;
				case Key.Delete:

					// Holds off any view refresh until all clears and messages below have been
					// sent.
					bWaitForupdate = true;

					// if it's single column/ double rows spreadsheet, and only one single cell selected, the behavior of delete should be same as normal matrix  
					if (_spreadsheet & ((OdfDataGrid)sender).SelectedCells.Count > 1)
					{
						((SpreadSheetMatrixInfo)_content[0]).MultipleDelete(true);
					}
					// The DelayLargeUpdates property is set to "1" before the deletes and to "0"
					// after, so the engine sees them as one batch.
					if (!string.IsNullOrEmpty(DelayLargeUpdates))
					{
						_fieldmgr.SetData(ViewableReqType.Property, this.DelayLargeUpdates, "1");

					}

					IEnumerable<XmlNode> selectedNodes = SelectedCellXmlNodesForDelete((OdfDataGrid)sender);
					IEnumerable<MatrixInfo> UniqueMatInfos = UniqueMatrixInfos(selectedNodes);
					IEnumerable<string> deletedMessages = GetDeletedMessages(UniqueMatInfos);
					// If any selected info defines delete messages, only those are sent. Otherwise
					// each selected cell gets an empty value.
					if (deletedMessages.ToList().Count > 0)
					{
						ProcessDeleteMessages(deletedMessages);
					}
					else
					{
						SendEMPTYValueToEngine(selectedNodes);
					}

					if (!string.IsNullOrEmpty(DelayLargeUpdates))
					{
						_fieldmgr.SetData(ViewableReqType.Property, this.DelayLargeUpdates, "0");

					}
					if (_spreadsheet & ((OdfDataGrid)sender).SelectedCells.Count > 1)
					{
						((SpreadSheetMatrixInfo)_content[0]).MultipleDelete(false);
					}
					bWaitForupdate = false;
					if (bNeedUpdate)
					{
						UpdateView();
						bNeedUpdate = false;
						// After the deferred refresh, the cell at the same display column and
						// "row" attribute is reselected.
						OdfDataGrid odg = (OdfDataGrid)sender;
						int col = odg.CurrentColumn.DisplayIndex;
						XmlNode node = (XmlNode)odg.CurrentItem;
						int row = 0;
						Int32.TryParse(node.Attributes["row"].Value, out row);
						SelectCell(col, row);
					}
					break;
				case Key.Down:
					{
						OdfDataGrid odg = sender as OdfDataGrid;
						// While editing with no left, right or up presses counted, Down commits
						// the edit and moves to the same column in the next row. On the last row
						// it only commits.
						if (odg.Matrix._editing)
						{
							if (_editTime==0)
							{
								int col = odg.CurrentColumn.DisplayIndex;
								System.Xml.XmlNode node = (System.Xml.XmlNode)odg.CurrentItem;
								int row = 0;
								Int32.TryParse(node.Attributes["row"].Value, out row);
								if (odg.Items.Count > row + 1)
								{
									odg.CommitEdit();
									odg.SelectedCells.Clear();
									SelectCell(col, row + 1);
									e.Handled = true;
								}
								else
								{
									odg.CommitEdit();
								}
								
							}
						}
						// After in-text arrow presses, Down moves the caret one character right
						// instead of leaving the cell. The "row" attribute is used as the
						// container index.
						if (odg.Matrix._editing && _editTime > 0 )
						{
							int col = odg.CurrentColumn.DisplayIndex;
							XmlNode node = (XmlNode)odg.CurrentItem;
							int row = 0;
							Int32.TryParse(node.Attributes["row"].Value, out row);
							DataGridRow dr = (DataGridRow)odg.ItemContainerGenerator.ContainerFromIndex(row);
							if (dr == null)
								break;
							FrameworkElement elt = odg.Columns[col].GetCellContent(dr);
							if (elt is System.Windows.Controls.TextBox)
							{
								var t = (System.Windows.Controls.TextBox)elt;
								if (t.SelectionStart < 0)
									break;
								t.SelectionStart += 1;
							}
						}


						break;
				}
				// Left and Right presses during an edit are counted so a later Down stays inside
				// the text box.
				case Key.Left:
					if (((OdfDataGrid)sender).Matrix._editing)
					{
                        _editTime++;
					}
					break;

				case Key.Right:
					if (((OdfDataGrid)sender).Matrix._editing)
					{
                        _editTime++;
                    }
                    break;
				case Key.Up:
					{
						OdfDataGrid odg = sender as OdfDataGrid;
						// Up during an edit counts as an in-text move and steps the caret one
						// character left, stopping at position 0.
						if (odg.Matrix._editing)
						{
                            _editTime++;

                            int col = odg.CurrentColumn.DisplayIndex;
                            XmlNode node = (XmlNode)odg.CurrentItem;
                            int row = -1;
                            Int32.TryParse(node.Attributes["row"].Value, out row);
                            DataGridRow dr = (DataGridRow)odg.ItemContainerGenerator.ContainerFromIndex(row);
                            if (dr == null)
                                break;
                            FrameworkElement elt = odg.Columns[col].GetCellContent(dr);
                            if (elt is System.Windows.Controls.TextBox)
                            {
                                var t = (System.Windows.Controls.TextBox)elt;
                                if (t.SelectionStart <= 0)
                                    break;
                                t.SelectionStart -= 1;
                            }
                        }
						break;
					}
			}
		}

		private void SendEMPTYValueToEngine(IEnumerable<XmlNode> selectedNodes)
		{
			foreach (XmlNode node in selectedNodes)
			{
				string addr1 = node.Attributes["a"].Value;
				string[] parts1 = addr1.Split(' ');

				MatrixInfo MatInfo = GetMatrixInfo(parts1[0]);

				// Cells whose info has a DeleteMessage are skipped here. Numeric cells get
				// "-32767". WSAttach cells send ":Delete" to their moniker with "[]" replaced by
				// the address's second part.
				if (string.IsNullOrEmpty(MatInfo.DeleteMessage))
				{
					if (MatInfo is NumericMatrixInfo)
					{
						CellDataChanged(node.Attributes["a"].Value, "-32767");
					}
					else if (MatInfo is WSAttachMatrixInfo)
					{
						_fieldmgr.SendMessageWithRoot(MatInfo.Moniker.Replace("[]", parts1[1]), ":Delete");
					}
					else
					{
						bool isDelete = true;
						// Plain enum cells, those that are neither attach nor unit infos, are
						// cleared only when SpecEmpty is "true", ignoring case. All other infos
						// are cleared to "".
						if (MatInfo is EnumMatrixInfo && !(MatInfo is AttachMatrixInfo) && !(MatInfo is UnitMatrixInfo))
						{
							isDelete = MatInfo.SpecEmpty != null && 0 == string.Compare(MatInfo.SpecEmpty.Trim(), "true", true);
						}
						if (isDelete)
						{
							CellDataChanged(node.Attributes["a"].Value, "");
						}
					}
				}
			}

		}

		private void grid_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Without an Enter motion strategy, releasing Enter reselects the last tracked cell,
			// so selection returns to where the current cell was last recorded.
			if (e.Key == Key.Return && MyEnterMotionStrategy == null)
			{
				_grid.SelectedCells.Clear();
				SelectCell(_curcol, _currow);
			}

		}

		private void MatrixBase_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (GroupBox == null)
				return;
			// GroupBox names a widget found through the field manager. That box is resized to the
			// grid's top and left margins plus its actual size; a top margin of 10 and height of
			// 200 give a height of 210.
			GroupBox gb = (GroupBox)_fieldmgr.FindWidget(GroupBox);
			if (gb == null)
				return;
			DataGrid oddg = (DataGrid)sender;

			double gbHeight = oddg.Margin.Top + oddg.ActualHeight;
			double gbWidth = oddg.Margin.Left + oddg.ActualWidth;

			gb.Resize(gbWidth, gbHeight);
		}

		private void MatrixBase_CurrentCellChanged(object sender, EventArgs e)
		{
			// Uses the grid that raised the event, which may be other than _grid.
			UpdateTrackSpecMoniker(sender as DataGrid);
		}

		#endregion Public Methods

		#region Private Methods
		private int _cellStartRowIndex = -1;
		private int _cellStartColIndex = -1;
		private bool bMouseUp = true;
		readonly long timeStamp = 11000000;

		private List<DataGridLength> ColumnWidthsInMemory = new List<DataGridLength>();
		private List<double> ColumnWidthsSaved = new List<double>();

        private readonly List<DataGrid> _scrollBarInitializedGrids = new List<DataGrid>();

		#endregion

		#region Protected members

        /// <summary>
        /// Number of Left, Right and Up presses during an edit. While it is nonzero, Down moves the
        /// caret instead of committing.
        /// </summary>
        private int _editTime;
        #endregion

        #region Spacebar editing
        /// <summary>
        /// Set by Space outside a popup and read when the edit is prepared, to pre-fill the text
        /// without its unit.
        /// </summary>
        private bool _SpaceEditing = false;
        private string ValueStoredBeforeEdit;
        #endregion

        private string _flyByDescription;
        public DataGridCell _cellStarted;
        private PopupComboBox VisiblePop;
        private bool? bHasSelected;
        private long previousUp;
        private bool _scrollToEndAfterAddingNewRecord;
        private bool BlockedCellClicked;
        private DataGridCell cellShiftStartWith;
        private bool IsfocusedBeforeLD;
        private bool _isSpecialCopy = false;
        private bool _isControlAllowedDrag;
        private bool _isControlAllowedDrop;
        /// <summary>
        /// Same template part name that GetScrollViewerOffset and ScrollToOffset look up as a
        /// literal.
        /// </summary>
        private const string DataGridScrollViewer = "DG_ScrollViewer";
    }
}
