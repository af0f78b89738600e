/*
 * A WPF widget that shows a set of fields in a MatrixGridControl grid and keeps it tied to the
 * field manager in _fieldmgr. The first Loaded event runs the loader, sets the drag and drop
 * flags, and then calls WidgetLoaded. UpdateView refreshes the grid and restores a selection.
 * Selection changes write the chosen cell's indices back through the track monikers, reload a
 * target list box and refresh the widgets that depend on this one. Two flags, _isUpdatingView and
 * _isUpdatingUISelection, stop a selection the code makes itself from being written back as if the
 * user had made it. Per-cell message sending, wrap counts and clipboard copy and paste are handled
 * through the same field manager and ClipboardHelper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;
using AspenTech.Engineering.GridControls.EventArgs;
using System.Xml.Linq;
using System.Windows.Markup;
using AspenHysysUnmanagedWrapper;
using System.Windows.Controls;

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// Child elements written inside this widget in XAML are added to the Fields collection.
    /// </summary>
    [ContentProperty("Fields")]	
	public class MatrixWidget : OdfWidget
	{
		/// <summary>
		/// The same value is offered as an int and as two strings, with and without a trailing
		/// decimal point, so it can be matched in numeric or text form; this class does not read
		/// any of them.
		/// </summary>
		public const int DefaultEmptyNumber = -32767;
		public const string DefaultEmptyNumberText = "-32767";
		public const string DefaultEmptyNumberTextWithDecimal = "-32767.";

        public ListBox TargetListBox { get; set; }
        public bool IsWorksheet { get; set; }
        public bool IsTransposed { get; set; }
        public bool ShowLabels { get; set; }
        public bool ShowLeftLabels { get; set; }
        public string ShowUnits { get; set; }
        public int LabelWidth { get; set; }
        public int CellWidth { get; set; }
        public int CellHeight { get; set; }
        public string TrackSpecXMoniker { get; set; }
        public string TrackSpecYMoniker { get; set; }
        public string UniqueTag { get; set; }
        public string ObjInspectEntries { get; set; }
        public string EnterMotion { get; set; }
        public string ExtendedEnterMotion { get; set; }
        public string WrapAfter { get; set; }
        public string WrapColumns { get; set; }
        public string WrapAfter2 { get; set; }
        public string WrapAfterMoniker { get; set; }
        public bool CombineFixAndDynInfos { get; set; }
        public int CountOfFixInfos { get; set; }
        public bool IsDropAllowed { get; set; }
        public bool AutoExpandMatrix { get; set; }
        public bool UseTrackIndexToInitialSelection { get; set; }
        public bool DisableSendTo { get; set; }
        private string _flyByDescription;
        /// <summary>
        /// The setter looks for the two-character sequence of a backslash followed by n, not a real
        /// newline, and keeps only the text after its first occurrence: "Title\nBody" becomes
        /// "Body". A null or empty value leaves the previous description unchanged.
        /// </summary>
        public string FlyByDescription
        {
            get
            {
                return _flyByDescription;
            }
            set
            {
                string HysysDescription = value;
                if (!string.IsNullOrEmpty(HysysDescription))
                {
                    if (HysysDescription.Contains("\\n"))
                    {
                        _flyByDescription = HysysDescription.Substring(HysysDescription.IndexOf("\\n") + "\\n".Length); 
                    }
                    else
                    {
                        _flyByDescription = HysysDescription;
                    }
                }
            }
        }

	    private bool _isControlAllowedDrag;
	    /// <summary>
	    /// This is false until InitializeDragAndDropCapabilities runs during the first Loaded
	    /// event; nothing else sets the backing field.
	    /// </summary>
	    public override bool IsControlAllowedDrag
		{
			get 
			{
                return _isControlAllowedDrag;
			}        
		}


        private bool _isControlAllowedDrop;
        public override bool IsControlAllowedDrop
		{
		get 
			{
			return _isControlAllowedDrop;
			}        
		}       


	#region UI
		
		
        /// <summary>
        /// The constructor creates this grid and also stores it in the inherited _control, so the
        /// base class and this widget share one instance.
        /// </summary>
        public MatrixGridControl GridControl { get; private set; }
       
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<MatrixWidgetField> Fields { get; private set; }

    	/// <summary>
    	/// This checks only that WrapAfter has text; it does not check that the text is a number.
    	/// </summary>
    	public bool ShouldWrap
    	{
    		get
    		{
    			return !string.IsNullOrEmpty(WrapAfter);
    		}
    	}

		public FieldMgr FieldManager
		{
			get { return _fieldmgr; }
		}
		
		private MatrixWidgetLoader Loader { get; set; }

		/// <summary>
		/// When we load the first time, we need to do initial selection
		/// </summary>
	    private bool _everLoaded;
	    /// <summary>
	    /// Loading is left to OnLoaded because fields declared in XAML are added to Fields only
	    /// after the constructor has run.
	    /// </summary>
	    public MatrixWidget()
		{ 
			TimingDebugger.BeingTimingBlock("MatrixWidget.Ctor");

			_control = GridControl = new MatrixGridControl(this);
           
			Fields = new ObservableCollection<MatrixWidgetField>();
				
			Loader = new MatrixWidgetLoader(this);
			Loaded += OnLoaded;
			TimingDebugger.EndTimingBlock();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// This event can be called multiple times 
			// - more than what we realized, and more than what Microsoft/Adaptive told
			// This usually should not be a problem - as we are designed for WPF and Scrollviewer etc.
			// But, ODF won't deal with it prefectly, especially we need to guarantee "only once" for some code
			if (_everLoaded)
			{
				return;
			}

			_everLoaded = true;

 			// WidgetLoaded runs last, so the loader has built the grid and the drag and drop flags
 			// are set before it is called.
 			TimingDebugger.BeingTimingBlock("MatrixWidget.Loader.Load");
			Loader.Load();
			TimingDebugger.EndTimingBlock();

 			TimingDebugger.BeingTimingBlock("MatrixWidget.InitializeDragAndDropCapabilities");
			InitializeDragAndDropCapabilities();
			TimingDebugger.EndTimingBlock();

			TimingDebugger.BeingTimingBlock("MatrixWidget.WidgetLoaded");
			WidgetLoaded();
			TimingDebugger.EndTimingBlock();
		}
	    private bool _isUpdatingView;
		/// <summary>
		/// While _isUpdatingView is set, selection changes raised by the loader rebuilding rows or
		/// by TryUpdateCellSelection are ignored and track monikers are not written. The finally
		/// block clears the flag even if a step throws.
		/// </summary>
		public override void UpdateView()
		{
			TimingDebugger.BeingTimingBlock("MatrixWidget.UpdateView");
		    try
		    {
		        _isUpdatingView = true;
                Loader.UpdateView();

                RetrieveEnableData();

                TryUpdateCellSelection();

                base.UpdateView();
		    }
            finally
		    {
		        _isUpdatingView = false;
		    }

			TimingDebugger.EndTimingBlock();
		}
 
	    public void OnCurrentCellChanged(DataCellInfo oldValue, DataCellInfo newValue)
		{        
		}

        public void OnSelectionChanged()
        {
			if (_isUpdatingView)
			{
				return;
			}

            // When nothing is selected, FirstOrDefault returns the default DataCellInfo, which
            // reports IsEmpty.
            DataCellInfo selectedCell = GridControl.TotalOrderedSelectedCells.FirstOrDefault();
            
            if (selectedCell.IsEmpty)
            {
                // If the selection was emptied by TryUpdateCellSelection itself, calling it again
                // here would recurse, so a new default selection is tried only for selection
                // changes made by the user.
                if (!_isUpdatingUISelection)
                {
                    TryUpdateCellSelection();
                }

                return;
            }

            // SpreadSheet itself is infant, not know what should this do for the Labels (when it is spreadsheet)
            // for now, if we select a label, we won't change it
            if (!(selectedCell.Column is MatrixLabelDataColumn))
            {
                TrackSpecXandY(selectedCell);            
            }

            UpdateTargetListBox(selectedCell);
            
            UpdateSourceWidgetsEnablement();
		}
        
		public void OnFirstTimeGridLoaded()
		{
			TryUpdateCellSelection();
		}

		/// <summary>
		/// These three methods only pass their arguments through to the field manager.
		/// </summary>
		public string GetHysysDataForMoniker(string moniker, ViewableReqType dataType, string varTypeMoniker = null, string dataFormat = null, string unitTypeMoniker = null, string fixedUnit = null)
		{
			return _fieldmgr.GetData(dataType, moniker, varTypeMoniker, dataFormat, unitTypeMoniker, fixedUnit);
		}

		public string GetHysysDataForLabelMoniker(string labelMoniker, string dataMoniker, int dimensionSize)
		{
			return _fieldmgr.GetLabelData(labelMoniker, dataMoniker, dimensionSize);
		}

        public string GetHysysDataForLabelFontMoniker(string labelFontMoniker, int dimensionSize)
		{
            return _fieldmgr.GetLabelFontData(labelFontMoniker, dimensionSize);
		}

        // wrap at for "regular fields" only.
        private int? _regularFieldsWrapAfter;
        /// <summary>
        /// The result is cached until clearCache is true. WrapAfter2 gives the base count, and
        /// WrapAfterMoniker can override it. For example, with WrapAfter2 "3" and a moniker whose
        /// first child element holds "4.7", the result is 4. If the moniker returns nothing or text
        /// that is not a number, the result stays 3.
        /// </summary>
        public int GetRegularFieldsWrapAfter(bool clearCache = false)
        {
            if (clearCache)
            {
                _regularFieldsWrapAfter = null;
            }

            if (!_regularFieldsWrapAfter.HasValue)
            {
                int wrapAt = 0;
                // int.TryParse runs before the moniker check, so a numeric WrapAfter2 is kept even
                // when WrapAfterMoniker is empty. An empty or non-numeric WrapAfter2 gives 0.
                if (!string.IsNullOrEmpty(WrapAfter2) 
                    && int.TryParse(WrapAfter2, out wrapAt)
                    && !string.IsNullOrEmpty(WrapAfterMoniker))
                {
                    string returnData = FieldManager.GetData(ViewableReqType.Vt_int, WrapAfterMoniker);
                    if (!string.IsNullOrEmpty(returnData))
                    {
                        // The returned text must be well-formed XML, or XDocument.Parse throws.
                        // Only the first child of the root is read.
                        XElement element = XDocument.Parse(returnData).Root.Elements().FirstOrDefault();
                        if (element != null)
                        {
                            double wrapAtDouble = 0;
                            if (double.TryParse(element.Value, out wrapAtDouble))
                            {
                                wrapAt = (int)wrapAtDouble;
                            }
                        }
                    }
                }

                _regularFieldsWrapAfter = wrapAt;
            }
            
            return _regularFieldsWrapAfter.Value;
        }

		#region Send To
        /// <summary>
        /// A cell with no field, or whose field has no Message, sends nothing.
        /// </summary>
        public void SendMessage(IDataCell cell)
        {
            if (cell == null)
            {
                return;
            }

            MatrixWidgetField field = cell.GetField();
            if (field == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(field.Message))
            {
                return;
            }

            DataCellInfo dataCellInfo = new DataCellInfo(cell.Row, cell.Column);
            int? index1 = dataCellInfo.GetDataIndex1();
            int? index2 = dataCellInfo.GetDataIndex2();
            
            // add the moniker
            string prefixMoniker = GetPrefixeMonikerForMessage(cell, field);

            // This tests for any '[' but replaces only the exact "[]" pair with index 0.
            if (field.CellTextsInSameDirection && prefixMoniker.IndexOf('[') >= 0)
            {
                prefixMoniker = prefixMoniker.Replace("[]", "0");
            }
            
            // Messages are separated by ';' and empty pieces are skipped, so "a;;b" sends two
            // messages.
            string[] messageStrings = field.Message.Split(';');
            foreach (string message in messageStrings)
            {
                if (string.IsNullOrEmpty(message))
                {
                    continue;
                }

                string newMessage = message;
                // For transposed worksheets, a message with both %x and %y is sent without the
                // prefix, and only when both indices exist. Any other message is sent unchanged
                // after the prefix.
                if (IsWorksheet && IsTransposed)
                {
                    // %x and %y are replaced in a different method for worksheets
                    if (message.Contains("%y") && message.Contains("%x"))
                    {
                        // We might want to change the if checks dependent on which fields fail when hitting Enter. 
                        // Then again, if y gets causes an error and x is okay, then checks needs to stay so it can send just y.
                        if (index1.HasValue && index2.HasValue)
                        {
                            newMessage = newMessage.Replace("%x", index1.Value.ToString());
                            newMessage = newMessage.Replace("%y", index2.Value.ToString());
                            FieldManager.SendMessage(newMessage);
                        }                        
                    }
                    else
                    {
                        // This is quite troublesome. Every message could be a set data with a different moniker and index. In this instance I assume that index1 and index2 ARE INCORRECT and
                        // will use a message that contains the full moniker.
                        FieldManager.SendMessage(prefixMoniker + newMessage);                        
                    }
                }
                else
                {
                    // Here %x is not replaced and %s is removed. For example, prefix "Feed",
                    // message ":Temp%y" and index2 2 send "Feed:Temp2".
                    if (message.Contains("%y") && index2.HasValue)
                    {
                        newMessage = newMessage.Replace("%y", index2.Value.ToString());
                    }
                    if(message.Contains("%s"))
                    {
                        newMessage = newMessage.Replace("%s", "");
                    }
                    FieldManager.SendMessage(prefixMoniker + newMessage);
                }
            }
        }

        #endregion

        #region Tracking

		/// <summary>
		/// A missing or negative first index writes "0" rather than leaving the moniker unchanged.
		/// No write happens during UpdateView or when no moniker is set.
		/// </summary>
		private void TrackSpecX(DataCellInfo cell)
		{
			if (_isUpdatingView)
			{
				return;
			}

			if (string.IsNullOrEmpty(TrackSpecXMoniker))
			{
				return;
			}

			int? dataX = cell.GetDataIndex1();
            if (dataX.HasValue && dataX.Value >= 0)
			{
				_fieldmgr.SetData(ViewableReqType.Vt_int, TrackSpecXMoniker, dataX.Value.ToString());
			}
			else
			{
				_fieldmgr.SetData(ViewableReqType.Vt_int, TrackSpecXMoniker, "0");
			}
			
		}

        /// <summary>
        /// This works like TrackSpecX but uses the second data index and TrackSpecYMoniker.
        /// </summary>
        private void TrackSpecY(DataCellInfo cell)
		{
			if (_isUpdatingView)
			{
				return;
			}
			if (string.IsNullOrEmpty(TrackSpecYMoniker))
			{
				return;
			}

            int? dataY = cell.GetDataIndex2();
			if (dataY.HasValue && dataY.Value >= 0)
			{
				_fieldmgr.SetData(ViewableReqType.Vt_int, TrackSpecYMoniker, dataY.Value.ToString());
			}
			else
			{
				_fieldmgr.SetData(ViewableReqType.Vt_int, TrackSpecYMoniker, "0");
			}				
		}

        /// <summary>
        /// When the selection was made by TryUpdateCellSelection, the indices already came from the
        /// track monikers, so writing them back is skipped.
        /// </summary>
        private void TrackSpecXandY(DataCellInfo cell)
        {
            if (_isUpdatingUISelection)
            {
                return;
            }

            TrackSpecX(cell);
            TrackSpecY(cell);            
        }
        
        private bool _isUpdatingUISelection;
		/// <summary>
		/// There are two modes. Without track-index selection, the first data cell is selected if
		/// nothing is selected. With it, the cell is chosen from the stored track indices. The flag
		/// set here is cleared in finally, even on the early returns.
		/// </summary>
		private void TryUpdateCellSelection()
		{
			if (GridControl == null || GridControl.DataSource == null)
			{
				return;
			}

			try
			{
				_isUpdatingUISelection = true;
				if (!UseTrackIndexToInitialSelection)
				{
					/* In Exchanger, we want to always initial selection, and we follow this list to determine which index to start
						IIterProperty.TRACK_SPECX2
						IIterProperty.TRACK_SPECY2
						IIterProperty.TRACK_SPECX
						IIterProperty.TRACK_SPECY
					*/					
					// Only do initial selection if ther is no existing selection.
					if (!GridControl.HasSelection)
					{
					    int rowIndex = 0;
					    int columnIndex = 0;
					    var firstColumn = GridControl.DataSource.Columns.FirstOrDefault();
					    // A leading label column is skipped, so the first data cell is at column
					    // 1.
					    if ((firstColumn as MatrixLabelDataColumn) != null)
					    {
					        columnIndex = 1;
					    }

						// An empty grid, or one with only a label column, gets no selection.
						if (GridControl.DataSource.Rows.Count > rowIndex && GridControl.DataSource.Columns.Count > columnIndex)
						{
							DataCellInfo initialSelection = new DataCellInfo(GridControl.DataSource.Rows[rowIndex], GridControl.DataSource.Columns[columnIndex]);
							GridControl.SelectCell(initialSelection, true /*clearExistingSelection*/, true /*ignoreIfAlreadySelected*/);
                            // The cell is scrolled into view only when the form is visible; it is
                            // still selected when the form is hidden.
                            if (_fieldmgr.IsFormVisible())
                            {
                                GridControl.ScrollIntoView(initialSelection);                            
                            }
                        }
					}
				}
				else
				{
                    int? trackIndexY = _fieldmgr.GetIntegerData(TrackSpecYMoniker);
                    // Without a stored Y index, the existing selection is left alone.
                    if (!trackIndexY.HasValue)
                    {
                        return;
                    }

                    var selectedCell = GridControl.OrderedSelectedCells.FirstOrDefault();
                    if (!selectedCell.IsEmpty)
                    {
                        var dataRow = selectedCell.Row as MatrixDataRow;
                        // If the first selected row already matches the tracked row, the user's
                        // choice of column in that row is kept.
                        if (selectedCell.Row != null && dataRow.RowIndex == trackIndexY)
                        {
                            return;
                        }
                    }

					// A whole-column selection is kept as it is.
					if (GridControl.SelectedColumns.Count() > 0)
                    {
                        return;
                    }

					// x track
                    int? trackIndexX = _fieldmgr.GetIntegerData(TrackSpecXMoniker);
                    if (!trackIndexX.HasValue)
                    {
                        trackIndexX = 0;
                    }

                    // X is used directly as an index into Columns, label columns included. A
                    // missing or out-of-range value falls back to 0: with 5 columns, 7 becomes 0.
                    if (trackIndexX.Value < 0 || trackIndexX.Value >= GridControl.DataSource.Columns.Count)
                    {
                        trackIndexX = 0;                    
                    }

                                        
                    // y track
					if (trackIndexY.Value >= 0 && GridControl.DataSource.Rows.Count > trackIndexY.Value)
                    {
						DataCellInfo initialSelection = new DataCellInfo(GridControl.DataSource.Rows[trackIndexY.Value], GridControl.DataSource.Columns[trackIndexX.Value]);
						GridControl.SelectCell(initialSelection, true /*clearExistingSelection*/, true /*ignoreIfAlreadySelected*/);
                        if (_fieldmgr.IsFormVisible())
                        {
                            GridControl.ScrollIntoView(initialSelection);                            
                        }
                        
                    }					
				}
			}
			finally
			{
				_isUpdatingUISelection = false;
			}

		}

		// Take selected cell to update label
		private void UpdateTargetListBox(DataCellInfo cell)
		{
			if (TargetListBox == null)
			{
				return;
			}

			if (Fields.Count == 0)
			{
				return;
			}

			int? index2 = cell.GetDataIndex2();
			if (index2.HasValue)
			{
			// need to get the label moniker based on the selection
				string moniker = Fields[0].Moniker; // same label for all field
				moniker = moniker.Replace("[]", index2.Value.ToString());
				// I don't know for sure, but there are cases that moniker might starts with a ":"
				if (moniker.StartsWith(":"))
				{
					moniker = moniker.Substring(1);
				}
				// and there are cases that it contains things we need to remove
				if (moniker.Contains(':'))
				{
					moniker = moniker.Substring(0, moniker.IndexOf(':'));
				}

				TargetListBox.Reload(moniker);
			}
		}

		/// <summary>
		/// Each sourced widget is cast to OdfWidget, so every entry must be one.
		/// </summary>
		private void UpdateSourceWidgetsEnablement()
		{
			if (_sourcedwidgets == null)
			{
				return;
			}

			for (int i = 0; i < _sourcedwidgets.Count; i++)
			{
				((OdfWidget)_sourcedwidgets[i]).UpdateEnable();
			}
		}
#        endregion

		#region Drag and drop
	
        /// <summary>
        /// A widget that is not a worksheet can always be dragged. A worksheet can be dragged only
        /// if at least one field allows dragging. Dropping follows IsDropAllowed alone.
        /// </summary>
        private void InitializeDragAndDropCapabilities()
		{
			if (!IsWorksheet)
			{
				_isControlAllowedDrag = true;
			}
			else
			{
				_isControlAllowedDrag = false;
			}

			// look at the fields to determine if this field should be allowed drag from
			if (Fields != null && Fields.Count > 0)
			{				
				foreach (MatrixWidgetField field in Fields)
				{										
					if (field.IsControlAllowedDrag)
					{
						// we have one valid drag field, it means th widget should be ableto drag
						_isControlAllowedDrag = true;
						break;
					}
				}
			}

			// delcare capability of Drop allow
			_isControlAllowedDrop = false;
			if (IsDropAllowed)
			{
				_isControlAllowedDrop = true;
			}
		}
 
		#endregion

		#region Clipboard
		
		internal void InternalCopyWithLabel()
		{
			// IncludesLabelToCopy is static, so it is reset in finally to keep later plain copies
			// from including labels.
			ClipboardHelper.IncludesLabelToCopy = true;
			try
			{
				DoCopy();
			}
			finally
			{
				ClipboardHelper.IncludesLabelToCopy = false;
			}
		}

		internal void InternalCopy()
		{
			DoCopy();
		}
		
		internal void InternalClearAfterCopyForCut()
		{
			ClipboardHelper.InternalClearAfterCopyForCut(this);
		}

        /// <summary>
        /// doit is passed through unchanged to ClipboardHelper.InternalDoCopy, which produces the
        /// result.
        /// </summary>
        public override CPCBRetVal DataCopy(bool doit)
        {
            return ClipboardHelper.InternalDoCopy(this, doit);

        }

		/// <summary>
		/// Formats are checked in RecognizedFormats order. The first one present with non-empty
		/// data becomes ObjectCopyPackage, and its OS text is saved for GetCopiedClipboardText. If
		/// no format matches, ObjectCopyPackage is left as it was.
		/// </summary>
		internal void OnDataPasting(GridControlPastingEventArgs e)
		{
            CHysysClipboardMgrHelper.GetOSClipBoard();
		    foreach (string format in DragDropPackage.RecognizedFormats)
		    { // finding the data copied from widget . If data is not copied from widget then dont paste from widget.Continue with normal paste.
		        if (System.Windows.Clipboard.ContainsData(format))
                {
		            // Enum.Parse throws unless each recognized format name matches a
		            // DataFormatEnum member name.
		            var pasteFormat = (DragDropPackage.DataFormatEnum)Enum.Parse(typeof(DragDropPackage.DataFormatEnum), format);
		            string clipboardData = System.Windows.Clipboard.GetData(format).ToString();
		            if (!string.IsNullOrEmpty(clipboardData))
                    {
		                ClipboardHelper.ObjectCopyPackage = new DragDropPackage(pasteFormat, clipboardData);
                        _OSClipboardContent = System.Windows.Clipboard.GetText();
                        break;
                    }		            
		        }
		    }

            // If the helper handles the paste, cancelling the event stops the grid's own paste.
            if (ClipboardHelper.InternalDoPaste(this, e))
            {
                e.Cancel = true;
            }
		}

        internal string GetCopiedClipboardText()
        {
            return _OSClipboardContent;
        }
		#endregion
		#endregion // UI

		#region Helper
        /// <summary>
        /// A prefix is built only when the message starts with ':'; otherwise it is empty. The cell
        /// moniker loses a leading ':' and is cut before its next ':', so "Feed:Temp" gives "Feed".
        /// For the two XY table types, colons become '/' first, so "Feed:Curve" is kept whole as
        /// "Feed/Curve".
        /// </summary>
        private static string GetPrefixeMonikerForMessage(IDataCell cell, MatrixWidgetField field)
		{
			string prefixMoniker = string.Empty;

			// it does not matter if we need to get moniker or not, we still call it for verification
			if (field.Message.FirstOrDefault() == ':')
			{
				prefixMoniker = cell.GetMoniker();
				if (prefixMoniker.FirstOrDefault() == ':')
				{
					prefixMoniker = prefixMoniker.Substring(1);
				}

				// In the case of XY then the X value is the oUniqueTag, and Y value is the moniker I don't know why.
				if (field.DataType == ViewableReqType.Vt_dimensionalfunctiontableXY || field.DataType == ViewableReqType.Vt_twodfunctiontableXY)
				{
					prefixMoniker = prefixMoniker.Replace(':', '/');
				}

				int colonIndex = prefixMoniker.IndexOf(':');
				// colonIndex > 0 rather than >= 0, so a moniker that still starts with ':' after
				// the first strip is not cut down to an empty string.
				if (colonIndex > 0)
				{
					prefixMoniker = prefixMoniker.Substring(0, colonIndex);
				}
			}
			return prefixMoniker;
		}
		#endregion
		
		#region Media
		
		/// <summary>
		/// These brushes are static and shared by every instance. Label and data cells use the same
		/// system brush.
		/// </summary>
		public static readonly Brush LabelCellBackground = SystemColors.ControlLightLightBrush;
		public static readonly Brush HeaderCellBackground = SystemColors.ControlLightBrush;
		public static readonly Brush DataCellBackground = SystemColors.ControlLightLightBrush;
		
		#endregion
	}
}
