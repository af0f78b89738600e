/*
 * Backs a spreadsheet-style matrix field: it reads per-cell metadata through the field manager,
 * sorts cells into kinds, and builds, edits, copies and pastes cell values. On view initialisation
 * or update, UpdateSpreadSheetData refreshes the value and unit cell lists, reloads the
 * formula-flag data while emptying the error memo, and reloads the import, export and visible cell
 * sets with their texts and tooltips. CreateDataCellInternal then reads these caches to decide
 * what each displayed cell holds. UpdateCellData writes edits back, converting units and choosing
 * a Real or Text request, and MultipleDelete brackets a batch so cleared cells are written
 * together at the end. Cells are keyed by names such as "A1", built from column and row indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Xml.XPath;

using AspenTech.Engineering.GridControls;
using AspenTech.AspenHysys.Infrastructure;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// Several collections here must stay aligned by index: each CellNamesInfo set pairs with a
    /// text list and a tooltip list read in the same enum order, and _unitCells pairs with
    /// _unitTexts. UpdateSpreadSheetData rebuilds them together, so readers between updates see one
    /// consistent snapshot.
    /// </summary>
    public class MatrixWidgetSpreadSheetField : MatrixWidgetField
    {
        #region Member

        /// <summary>
        /// Cells named through ":Enum.505.[]"; membership here turns the export menu item on and
        /// import off.
        /// </summary>
        private readonly CellNamesInfo _cellNames = new CellNamesInfo();
        /// <summary>
        /// Cells whose var-type text is "CellValue"; _unitCells holds cells of any other type
        /// except "Unknown".
        /// </summary>
        private readonly List<string> _valueCells = new List<string>();
        private readonly List<string> _unitCells = new List<string>();

        /// <summary>
        /// CreateDataCellInternal checks these sets after errors, in the order export, import,
        /// visible, to pick the stored text a cell shows.
        /// </summary>
        private readonly CellNamesInfo _importCells = new CellNamesInfo();
        private readonly CellNamesInfo _exportCells = new CellNamesInfo();
        private readonly CellNamesInfo _visibleCells = new CellNamesInfo();
        /// <summary>
        /// Cells whose first value element was empty when last built; a cell leaves this list once
        /// backup or value text appears. GetMenuItemsEnablement reads it.
        /// </summary>
        private readonly List<string> _blankCells = new List<string>();

        /// <summary>
        /// Unit type text for the entry of _unitCells at the same index; it is passed to the field
        /// manager to fetch the unit option list.
        /// </summary>
        private readonly List<string> _unitTexts = new List<string>();
        /// <summary>
        /// These texts and the tooltips below line up by index with the enum values of the matching
        /// CellNamesInfo set, as found by its IndexOf.
        /// </summary>
        private readonly List<string> _importTexts = new List<string>();
        private readonly List<string> _exportTexts = new List<string>();
        private readonly List<string> _visibleTexts = new List<string>();

        private readonly List<string> _importToolTips = new List<string>();
        private readonly List<string> _exportToolTips = new List<string>();
        private readonly List<string> _visibleToolTips = new List<string>();

        /// <summary>
        /// Memo of error codes per cell, filled lazily by GetCellError and emptied whenever the
        /// formula-flag document is reloaded.
        /// </summary>
        private readonly Dictionary<DataCellInfo, SCIERR> _errorCellsDict =
            new Dictionary<DataCellInfo, SCIERR>();
        /// <summary>
        /// Formula-flag XML read from IsFormulaMoniker; while it is null every cell reports
        /// ERR_NONE.
        /// </summary>
        private XDocument _errorDocument;
        /// <summary>
        /// Raw text of ":CellText.502.[]" fetched at the start of UpdateOtherFormulaCells and
        /// reused by LoadVisibleTexts instead of a second request.
        /// </summary>
        private string _lastvisibletext;
        /// <summary>
        /// True between MultipleDelete(true) and MultipleDelete(false); while set, deletions are
        /// queued into _monikersToRemove instead of being written at once.
        /// </summary>
        private bool _multicelldelete;
        /// <summary>
        /// Monikers queued for clearing during a batch; a moniker already queued is not added
        /// again.
        /// </summary>
        private readonly List<string> _monikersToRemove = new List<string>();
        #endregion

        #region Property

        /// <summary>
        /// Unit system moniker handed to the clipboard helpers when resolving display units during
        /// copy and paste.
        /// </summary>
        public string UnitSystemMoniker
        {
            get;
            set;
        }

        /// <summary>
        /// Read whole for the formula-flag document, and filled with column and row indexes by
        /// GetIsFomulaMoniker for a single cell's flag.
        /// </summary>
        public string IsFormulaMoniker
        {
            get;
            set;
        }

        /// <summary>
        /// Its "[].[]" placeholder is replaced by "column.row" in ParseErrorCellInternal to query
        /// one cell's error enum.
        /// </summary>
        public string FormulaErrorMoniker
        {
            get;
            set;
        }

        public string ExtraCellEnumTextMoniker
        {
            get;
            set;
        }

        #endregion

        #region Construction

        public MatrixWidgetSpreadSheetField()
        {
            // Units display is switched on for every instance, stored as the string "True".
            ShowCellUnits = System.Boolean.TrueString;
        }
        #endregion

        /// <summary>
        /// Brackets a batch delete: call with true before the cell updates and with false after
        /// them. Starting empties any stale queue; finishing writes an empty Real value to each
        /// queued moniker in queue order, then empties the queue. Without the closing call, nothing
        /// queued is ever cleared.
        /// </summary>
        public void MultipleDelete(bool bStart)
        {
            if(bStart)
            {
                _multicelldelete = true;
                _monikersToRemove.Clear();
            }
            else
            {
                _multicelldelete = false;
                foreach (string dataMoniker in _monikersToRemove)
                {
                    _fieldmgr.SetData(ViewableReqType.Real, dataMoniker, string.Empty, null, null, null, null); 
                }
                _monikersToRemove.Clear();
            }
        }

        #region Override

        public override void OnViewInitialized()
        {
            TimingDebugger.BeingTimingBlock("MatrixWidgetSpreadSheetField.UpdateSpreadSheetData");
            // Runs before the base call, which builds the cells and so calls
            // CreateDataCellInternal against these caches.
            UpdateSpreadSheetData();
            TimingDebugger.EndTimingBlock();
            base.OnViewInitialized();
        }

        public override void OnViewUpdated()
        {
            // Caches are rebuilt before the base update so redrawn cells see fresh import, export
            // and error data.
            UpdateSpreadSheetData();
            base.OnViewUpdated();
        }

        /// <summary>
        /// Chooses a cell's content by precedence: an error cell shows its error name; otherwise
        /// the export, import and visible sets, checked in that order, supply stored text and
        /// tooltip; failing those, backup text from the field's own moniker is used, and last the
        /// first child of the value XML. For example, a cell in both the export and import sets
        /// shows its export text.
        /// </summary>
        protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn column)
        {
            var cellName = GetCellName(row, column);

            if (IsAnErrorCell(row, column))
            {
                // Marks the value XML with a status of 1 before returning the error cell; when the
                // element is absent the XML is left alone.
                var element = xdoc.Root.Element("VarStat");
                if (element != null)
                {
                    element.Value = "1";
                }
                return DataRow.CreateDataCell(GetCellError(row, column).GetErrorName());
            }

            string text;
            string tooltip;
            if (this._exportCells.Contains(cellName))
            {
                // IndexOf gives the cell's position in the enum list, which is also its position
                // in the text and tooltip lists loaded in the same order.
                text = this._exportTexts[this._exportCells.IndexOf(cellName)];
                tooltip = _exportToolTips[_exportCells.IndexOf(cellName)];
                return this.CreateDataCellHelper(text, row, column, tooltip);
            }

           
            if (this._importCells.Contains(cellName))
            {
                text = this._importTexts[this._importCells.IndexOf(cellName)];
                tooltip = _importToolTips[_importCells.IndexOf(cellName)];
                return this.CreateDataCellHelper(text, row, column, tooltip);
            }

            if (this._visibleCells.Contains(cellName))
            {
                text = this._visibleTexts[this._visibleCells.IndexOf(cellName)];
                tooltip = _visibleToolTips[_visibleCells.IndexOf(cellName)];
                return this.CreateDataCellHelper(text, row, column, tooltip);
            }

            string data = null;
            ////set data from backup moniker
            string text2=GetBackupText2(row, column);
            // Backup text takes priority over the value XML; text that HiddenString flags is
            // replaced by HiddenText. Having content means the cell is no longer blank.
            if (!string.IsNullOrEmpty(text2))
            {
                if (this.HiddenString(text2))
                    data = HiddenText;
                else
                    data = text2;
                if (this._blankCells.Contains(cellName))
                    this._blankCells.Remove(cellName);
            }

            // Reached only when the backup text was empty or missing.
            if (data == null) // try other first
            {
                // Get the first element of the value array.
                var element = xdoc.Root.Elements().First();
                data = element == null ? null : element.Value;
                // An empty first value marks the cell blank and retries the backup text, which can
                // still be null; a non-empty value takes the cell off the blank list.
                if (string.IsNullOrEmpty(data))
                {
                    if (!this._blankCells.Contains(cellName))
                        this._blankCells.Add(cellName);
                    data = GetBackupText2(row, column);
                }
                else if (this._blankCells.Contains(cellName))
                    this._blankCells.Remove(cellName);
            }
             
            return this.CreateDataCellHelper(data, row, column);
        }

        /// <summary>
        /// For unit cells, text such as "12.5 kPa" is split at the first space into the value
        /// "12.5" and units "kPa"; text with no space, or with a space at index 0, keeps the whole
        /// string as value with null units. Other cells take the text unchanged, and a tooltip is
        /// set only when non-empty.
        /// </summary>
        private IDataCell CreateDataCellHelper(string text, MatrixDataRow row, MatrixDataColumn column, string tooltip = "")
        {
            var cellName = GetCellName(row, column);
            IDataCell cell = null;
            if (_unitCells.Contains(cellName))
            {
                var current = text;
                string units = null;
                if (!string.IsNullOrEmpty(text))
                {
                    int sp = text.IndexOf(' ');
                    if (sp > 0)
                    {
                        units = text.Substring(sp + 1);
                        current = text.Substring(0, sp);
                    }
                }
                cell = DataRow.CreateDataCell(current);
                cell.CurrentUnits = units;
            }
            else
            {
                cell = DataRow.CreateDataCell(text);
            }
            if (!string.IsNullOrEmpty(tooltip) && null != cell)
                cell.Tooltip = tooltip;
            return cell;
        }
        #endregion

        #region Public

        /// <summary>
        /// IsValueCell and IsUnitsCell look up the name built from the cell's row and column in
        /// lists filled by UpdateValueCellsAndUnitCells, so both return false before the first
        /// refresh.
        /// </summary>
        public bool IsValueCell(IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            var cellName = GetCellName(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            return _valueCells.Contains(cellName);
        }

        public bool IsUnitsCell(IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            var cellName = GetCellName(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            return _unitCells.Contains(cellName);
        }

        /// <summary>
        /// Returns null for a cell that is not a unit cell; otherwise fetches the unit option list
        /// XML for the unit type stored at the same index in _unitTexts.
        /// </summary>
        public string GetUnitsListXml(IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            var cellName = GetCellName(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            if (!_unitCells.Contains(cellName))
            {
                return null;
            }
            
            var index = _unitCells.IndexOf(cellName);
            var unitText = _unitTexts[index];
            return _fieldmgr.GetData(ViewableReqType.UnitOptList, unitText);
        }

        /// <summary>
        /// Writes an edited value to the cell's moniker. A null value during a batch delete is only
        /// queued. Otherwise the value is shaped by cell kind: error cells accept only formula
        /// text; import, export and unit cells are stripped of units, converted and sent as Real;
        /// visible cells go as Real unless the text or the cell is a formula; everything else goes
        /// as Text.
        /// </summary>
        public void UpdateCellData(IDataCell cell, object oldValue, object newValue)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            string Moniker = cell.GetMoniker();
            if (newValue == null && _multicelldelete)
            {
                if (!_monikersToRemove.Contains(Moniker))
                    _monikersToRemove.Add(Moniker);
                return;
            }
            // Outside a batch delete, a null value becomes an empty string and is written at once.
            string dataValue = newValue == null ? string.Empty : newValue.ToString();
            var cellName = GetCellName(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            var infraType = ViewableReqType.Text;
            // determine whether is FormulaData
            bool bFormulaData = false;
            // The cell counts as formula data when its formula-flag moniker reads a non-blank
            // value whose ExtractInt result is nonzero.
            var isFormulaMoniker = GetIsFomulaMoniker(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            string isFormulaString = _fieldmgr.GetData(ViewableReqType.Real, isFormulaMoniker);
            if (!string.IsNullOrWhiteSpace(isFormulaString) && ExtractInt(isFormulaString)!=0)
            {
                bFormulaData = true;
            }
            if (IsAnErrorCell(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn))
            {
                // Entering formula text that starts with "=" or "@" into a formula error cell
                // stores ERR_NONE for it, so it renders as data next time; any other input is
                // replaced by DefaultEmptyText.
                if (bFormulaData && !string.IsNullOrWhiteSpace(dataValue) && (dataValue.StartsWith("=") || dataValue.StartsWith("@")))
                {
                    _errorCellsDict[new DataCellInfo(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn)] = SCIERR.ERR_NONE;
                }
                else
                {
                    dataValue = DefaultEmptyText; 
                }
            }
            else if (this._importCells.Contains(cellName) || this._exportCells.Contains(cellName) || (!string.IsNullOrEmpty(cell.CurrentUnits) && !bFormulaData))
            {
                ////if the change cell is BinaryAInputCell_HandleJunction & delete handel, do Nothing
                if (_importCells.Contains(cellName) && _multicelldelete)
                {
                    // During a batch delete, an import cell edited with a non-null value is queued
                    // like a deletion and not written now.
                    if (!_monikersToRemove.Contains(Moniker))
                        _monikersToRemove.Add(Moniker);
                    return;
                }
                ////Unit data
                string curUnit = cell.CurrentUnits;
                // Strips the cell's current units, so "5 kPa" with units "kPa" becomes "5".
                // Otherwise the part after the first space is taken as the entered units, so "5
                // bar" gives value "5" and units "bar".
                if (!string.IsNullOrEmpty(curUnit))
                {
                    if (dataValue.EndsWith(curUnit))
                        dataValue = dataValue.Substring(0, dataValue.Length - curUnit.Length).Trim();
                    else if (dataValue.Contains(' '))
                    {
                         int sp = dataValue.IndexOf(' ');
                         if (sp > 0)
                         {
                             curUnit = dataValue.Substring(sp + 1);
                             dataValue = dataValue.Substring(0, sp);
                         }
                    }
                }
                double dataTemp = 0.0;
                // Numeric input is converted using the UCT attribute of the cell's units XML as
                // the unit system and the entered units as source, then formatted with "G30";
                // non-numeric text is sent unchanged.
                if (double.TryParse(dataValue, out dataTemp))
                {
                    var oldUnit = cell.GetUnitsListXml();
                    if (!string.IsNullOrEmpty(oldUnit))
                    {
                        var cellUnitElement = XDocument.Parse(oldUnit).Root.Attribute("UCT");
                        string unitSys = cellUnitElement.Value;

                        dataValue = _fieldmgr.Hysys.ConvertUnit(unitSys, dataTemp, null, curUnit).ToString("G30");
                    }
                }
                // Every import, export or unit cell reaching here is written as Real, whether or
                // not a conversion ran.
                infraType = ViewableReqType.Real;
            }
            else if (this._visibleCells.Contains(cellName))
            {
                // do not change the text, when update formuladatat
                if (!IsFormulaData(dataValue) && (!bFormulaData)) // string( "=@+("
                {
                    // Plain entries in visible cells go as Real; formula text such as "=A1" or
                    // "(1+2)", or any cell flagged as formula, keeps the Text type.
                    infraType = ViewableReqType.Real;
                }
            }
            
            if (!string.IsNullOrEmpty(dataValue))
            {
                // Real values use a dot as decimal separator, so "1,5" is sent as "1.5"; Text
                // values keep their commas.
                if( infraType==ViewableReqType.Real || infraType == ViewableReqType.ComplexUnitsRealValue)
                    dataValue = dataValue.Replace(',', '.');
            }

            _fieldmgr.SetData(infraType, Moniker, dataValue);
        }

        /// <summary>
        /// Derives context menu states from set membership, with later rules overriding earlier
        /// ones. For example, a cell in both _cellNames and _importCells ends with export, view,
        /// disconnect and edit on and import off; a value cell that is neither visible nor blank
        /// then loses import and edit.
        /// </summary>
        public void GetMenuItemsEnablement(IDataCell cell, out bool isViewEnabled, out bool isImportEnabled, out bool isExportEnabled, out bool isDisconnectEnabled, out bool isEditEnabled)
        {
            isViewEnabled = false;
            isDisconnectEnabled = false;
            isImportEnabled = true;
            isEditEnabled = false;

            var cellName = GetCellName(cell.Row as MatrixDataRow, cell.Column as MatrixDataColumn);
            if (_cellNames.Contains(cellName))
            {
                isExportEnabled = true;
                isImportEnabled = false;
            }
            else
            {
                isExportEnabled = false;
            }

            if (this._importCells.Contains(cellName))
            {
                isViewEnabled = true;
                isDisconnectEnabled = true;
                isEditEnabled = true;
                isImportEnabled = false;
            }
               
            if (this._exportCells.Contains(cellName))
            {
                isViewEnabled = true;
                isDisconnectEnabled = true;
            }
            if (this._valueCells.Contains(cellName) && !this._visibleCells.Contains(cellName) && !this._blankCells.Contains(cellName))
            {
                isImportEnabled = false;
                isEditEnabled = false;
            }
        }

        /// <summary>
        /// Reads the tracked formula XML and reports whether its root "text" element holds
        /// non-blank content; an empty reply or a missing element gives false.
        /// </summary>
        public bool IsTrackedCellFormula()
        {
            var text = _fieldmgr.GetData(ViewableReqType.Text, ":TrackedCellFormula");
            if (!string.IsNullOrWhiteSpace(text))
            {
                var formulaDocument = XDocument.Parse(text);
                if (formulaDocument != null)
                {
                    var textElement = formulaDocument.Root.Element("text");
                    if (textElement != null)
                    {
                        return !string.IsNullOrWhiteSpace(textElement.Value);
                    }
                }
            }
            return false;

        }

        #endregion

        #region Private

        private void UpdateSpreadSheetData()
        {
            //Because in grid cell widget we can not get valyeType Moniker, and enum moniker information from grid data row, so we read 
            // data from our field
            TimingDebugger.BeingTimingBlock("MatrixWidgetSpreadSheetField.UpdateValueCellsAndUnitCells");
            // The three steps run in this order on every init and update, and each one replaces
            // its own caches wholesale.
            this.UpdateValueCellsAndUnitCells();
            TimingDebugger.EndTimingBlock();
            // Parse data to get which row is formula/error
            TimingDebugger.BeingTimingBlock("MatrixWidgetSpreadSheetField.UpdateFormulaErrorCells");
            // Reloads the formula-flag document and empties the error memo, so error codes are
            // queried again lazily for the new data.
            this.UpdateFormulaErrorCells();
            TimingDebugger.EndTimingBlock();
            // Base on data to get import and export cells.
            TimingDebugger.BeingTimingBlock("MatrixWidgetSpreadSheetField.UpdateOtherFormulaCells");
            // Loads the cell name sets together with their texts and tooltips, keeping each set
            // aligned with its lists.
            this.UpdateOtherFormulaCells();
            TimingDebugger.EndTimingBlock();


        }

        /// <summary>
        /// Walks the var-type XML: each outer array/value entry i and each nested text j name a
        /// cell by letter and 1-based number, so i = 2, j = 0 gives "C1". "CellValue" marks a value
        /// cell, "Unknown" is skipped, and any other text marks a unit cell whose unit type is that
        /// text. With no VarTypeMoniker the previous lists are kept.
        /// </summary>
        private void UpdateValueCellsAndUnitCells()
        {
            if (string.IsNullOrEmpty(VarTypeMoniker))
            {
                return ;
            }

            _valueCells.Clear();
            _unitCells.Clear();
            _unitTexts.Clear();

            var xdoc = XDocument.Parse(_fieldmgr.GetData(ViewableReqType.Text, VarTypeMoniker));
            for (var i = 0; i < xdoc.Root.XPathSelectElements("array/value").Count(); i++)
            {
                var vts = xdoc.Root.XPathSelectElements("array/value")
                              .ElementAt(i);
                for (var j = 0; j < vts.XPathSelectElements("array/value/text").Count(); j++)
                {

                    var key = "" + (char)('A' + (char)i) + (j + 1);

                    var text = vts.XPathSelectElements("array/value/text")
                                   .ElementAt(j);
                    if (string.Equals(text.Value, "CellValue", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _valueCells.Add(key);
                    }
                    else if (!string.Equals(text.Value, "Unknown", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _unitCells.Add(key);
                        _unitTexts.Add(text.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the formula-flag XML shown below for later per-cell error lookups. Both monikers
        /// must be set; otherwise the earlier document and memo stay unchanged.
        /// </summary>
        private void UpdateFormulaErrorCells()
        {
            //Base on HAPI, the xml data return by get data is just like this:
			/*
				<?xml version="1.0" encoding="utf-16"?>
				<value>
				  <backup source="0" />
				  <array>
					<value>
					  <array>
						<value>
						  <float>-32767</float>
						</value>
						<value>
						  <float>-32767</float>
						</value>
					  </array>
					</value>
					<value>
					  <array>
						<value>
						  <float>0</float>
						</value>
						<value>
						  <float>-32767</float>
						</value>
					  </array>
					</value>
				  </array>
				</value>
			*/	
            // where each column is one entry in global value array.
            // and each row is one entry in the  'array/value' internal array.
			
            if (string.IsNullOrEmpty(IsFormulaMoniker))
            {
                return ;
            }

            if (string.IsNullOrEmpty(FormulaErrorMoniker))
            {
                return ;
            }

           
            // here always use Formula moniker, because row is bind in datacell
            string content = _fieldmgr.GetData(ViewableReqType.Real, IsFormulaMoniker);
            _errorDocument = XDocument.Parse(content);
            this._errorCellsDict.Clear();
        }

        /// <summary>
        /// Memoized lookup: the first call for a row and column parses and stores the code, and
        /// later calls return the stored one until UpdateFormulaErrorCells empties the memo or
        /// UpdateCellData overwrites the entry.
        /// </summary>
        private SCIERR GetCellError(MatrixDataRow row, MatrixDataColumn column)
        {
            var key = new DataCellInfo(row, column);
            SCIERR error;
            if (_errorCellsDict.TryGetValue(key, out error))
            {
                return error;
            }

            // O(d)
            error = ParseErrorCellInternal(row, column);

            // O(1)
            _errorCellsDict.Add(key, error);
            return error;
        }

        private bool IsAnErrorCell(MatrixDataRow row, MatrixDataColumn column)
        {
            return GetCellError(row, column) != SCIERR.ERR_NONE;
        }

        /// <summary>
        /// Finds the column entry by column index and the row's float by row index in the
        /// formula-flag document; only when both exist does it ask the field manager for the error
        /// enum, with "[].[]" in FormulaErrorMoniker replaced by "column.row", so column 1, row 3
        /// gives "1.3". A missing document or element, or a non-integer enum, yields ERR_NONE.
        /// </summary>
        private SCIERR ParseErrorCellInternal(MatrixDataRow row, MatrixDataColumn column)
        {
            if (_errorDocument != null)
            {
                var columnIndex = column.DisplayIndex;
                // Binary field columns use their sub-index instead of the display index;
                // GetCellName, GetBackupText2 and GetIsFomulaMoniker apply the same rule.
                if (column is MatrixBinaryFieldDataColumn)
                {
                    columnIndex = (column as MatrixBinaryFieldDataColumn).FieldSubIndex;
                }
                // O(d) search
                var columnElement = _errorDocument.Root.XPathSelectElements("array/value").ElementAtOrDefault(columnIndex);
                if (columnElement != null)
                {
                    // O(d) search
                    var cellElement = columnElement.XPathSelectElements("array/value/float").ElementAtOrDefault(row.RowIndex);
                    if (cellElement != null)
                    {
                        string query = FormulaErrorMoniker.Replace("[].[]", string.Format("{0}.{1}", columnIndex, row.RowIndex));
                        var queryResultDocument = XDocument.Parse(_fieldmgr.GetData(ViewableReqType.Enum, query));
                        if (queryResultDocument != null && queryResultDocument.XPathSelectElement("//enum") != null)
                        {
                            int value = 0;
                            if (Int32.TryParse(queryResultDocument.XPathSelectElement("//enum").Value, out value))
                            {
                                return (SCIERR)value;
                            }
                        }
                    }
                }
            }
            return SCIERR.ERR_NONE;

        }

        /// <summary>
        /// Returns the first node of the option list XML; LoadCellNames casts it to an element, and
        /// a first node that is not an element becomes null, which makes CellNamesInfo.Initialize
        /// throw.
        /// </summary>
        private XNode GetCellList(string moniker)
        {
            TimingDebugger.BeingTimingBlock("_fieldmgr.Hysys.GetInterface().GetOptListByMoniker");
            string xmlString = this._fieldmgr.Hysys.GetInterface().GetOptListByMoniker(moniker, null, ViewableReqType.Enum);
            TimingDebugger.EndTimingBlock();
            return XDocument.Parse(xmlString).FirstNode;
        }

        /// <summary>
        /// Each set is cleared before loading because CellNamesInfo.Initialize adds to existing
        /// contents. Texts and tooltips are read in enum order so their indexes match
        /// CellNamesInfo.IndexOf. Always returns true.
        /// </summary>
        private bool UpdateOtherFormulaCells()
        {
            TimingDebugger.BeingTimingBlock("_fieldmgr.GetData(ViewableReqType.Text, :CellText.502.[])");
            var text = _fieldmgr.GetData(ViewableReqType.Text, ":CellText.502.[]");
            TimingDebugger.EndTimingBlock();
            // Cached before the visible texts are loaded, since those parse this text instead of
            // re-reading their moniker.
            _lastvisibletext = text;
            this._cellNames.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :Enum.505.[]");
            LoadCellNames(":Enum.505.[]", this._cellNames);
            TimingDebugger.EndTimingBlock();

            this._importCells.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :Enum.500.[]");
            LoadCellNames(":Enum.500.[]", this._importCells);
            TimingDebugger.EndTimingBlock();

            this._exportCells.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :Enum.501.[]");
            LoadCellNames(":Enum.501.[]", this._exportCells);
            TimingDebugger.EndTimingBlock();

            this._visibleCells.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :Enum.502.[]");
            LoadCellNames(":Enum.502.[]", this._visibleCells);
            TimingDebugger.EndTimingBlock();

            this._importTexts.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellText.507.[]");
            this._importTexts.AddRange(LoadCellTexts(":CellText.507.[]"));
            TimingDebugger.EndTimingBlock();

            this._exportTexts.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellText.508.[]");
            this._exportTexts.AddRange(LoadCellTexts(":CellText.508.[]"));
            TimingDebugger.EndTimingBlock();

            this._visibleTexts.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellText.509.[]");
            // Whenever the cache above is non-null, the visible texts come from it and not from
            // the moniker passed here.
            this._visibleTexts.AddRange(LoadVisibleTexts(":CellText.509.[]"));
            TimingDebugger.EndTimingBlock();

            this._importToolTips.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellFlyBy.500.[]");
            this._importToolTips.AddRange(LoadCellTexts(":CellFlyBy.500.[]"));
            TimingDebugger.EndTimingBlock();

            this._exportToolTips.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellFlyBy.501.[]");
            this._exportToolTips.AddRange(LoadCellTexts(":CellFlyBy.501.[]"));
            TimingDebugger.EndTimingBlock();

            this._visibleToolTips.Clear();
            TimingDebugger.BeingTimingBlock("LoadCellNames :CellFlyBy.502.[]");
            this._visibleToolTips.AddRange(LoadCellTexts(":CellFlyBy.502.[]"));
            TimingDebugger.EndTimingBlock();
            return true;
        }

        /// <summary>
        /// Builds a name set from two requests on the same moniker: the option list maps option
        /// values to cell names, and the enum reply lists the values currently present.
        /// </summary>
        private void LoadCellNames(string moniker, CellNamesInfo cellNamesInfo)
        {
            TimingDebugger.BeingTimingBlock("MatrixWidgetSpreadSheetField.GetCellList");
            var cellList = this.GetCellList(moniker);
            TimingDebugger.EndTimingBlock();
            TimingDebugger.BeingTimingBlock(string.Format("this._fieldmgr.GetData(ViewableReqType.EnumWithoutOptList, {0})",
                                                          moniker));
            var xmlString = this._fieldmgr.GetData(ViewableReqType.EnumWithoutOptList, moniker);
            TimingDebugger.EndTimingBlock();
            var document = XDocument.Parse(xmlString);
            cellNamesInfo.Initialize(cellList as XElement, document);
        }

        /// <summary>
        /// Lazy iterator: the request runs only when enumerated, which AddRange does straight away.
        /// Yields each text element's value in document order.
        /// </summary>
        private IEnumerable<string> LoadCellTexts(string moniker)
        {
            var xdoc = XDocument.Parse(this._fieldmgr.GetData(ViewableReqType.Text, moniker));

            foreach (var element in xdoc.XPathSelectElements("//text"))
            {
                yield return element.Value;
            }
        }

        /// <summary>
        /// Yields one string per nested value item; an item whose text equals DefaultEmptyText and
        /// whose VarStat is "1" yields an empty string instead, so that cell shows blank.
        /// </summary>
        private IEnumerable<string> LoadVisibleTexts(string moniker)
        {
            string text;
            if (null != this._lastvisibletext)
                text = this._lastvisibletext;
            else
                text = _fieldmgr.GetData(ViewableReqType.Text, moniker);
            var xdoc = XDocument.Parse(text);

            foreach (var element in xdoc.XPathSelectElements("//value/array/value"))
            {
                var value = element.Element("text");
                var varStatElement = element.Element("VarStat");
                if (string.Equals(value.Value, DefaultEmptyText, StringComparison.InvariantCultureIgnoreCase)
                 && string.Equals(varStatElement.Value, "1", StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return string.Empty;
                }
                else
                {
                    yield return value.Value;
                }

            }
        }

        /// <summary>
        /// Fills Moniker with the column and then the row index, reads the field's value for that
        /// cell, and returns the value of the root's first child. Returns null when the reply is
        /// empty or that value is empty or counted empty by IsHysysEmpty.
        /// </summary>
        private string GetBackupText2(MatrixDataRow row, MatrixDataColumn column)
        {

            var rowIndex = row.RowIndex;
            var columnIndex = column.DisplayIndex;
            if (column is MatrixBinaryFieldDataColumn)
            {
                columnIndex = (column as MatrixBinaryFieldDataColumn).FieldSubIndex;
            }
            var strMoniker = this.Moniker.FillMoniker(columnIndex, rowIndex);
            var strXml = this._fieldmgr.GetData(ViewableReqType.Real, strMoniker);
            if (!string.IsNullOrEmpty(strXml))
            {
                var xdocText = XDocument.Parse(strXml);
                var backup = (XElement)xdocText.Root.FirstNode;
                var data = backup.Value;
                if (!(string.IsNullOrEmpty(data) || data.IsHysysEmpty()))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// True when the first character is "=", "@", "+" or "("; null or empty text is not formula
        /// data.
        /// </summary>
        private static bool IsFormulaData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            return "=@+(".IndexOf(data[0]) >= 0;
        }
        /// <summary>
        /// Builds a name from the column index and the 1-based row: index 0 with row 0 gives "A1";
        /// index 27 with row 4 gives depth 1 and offset 1, so "AB5".
        /// </summary>
        private static string GetCellName(MatrixDataRow row, MatrixDataColumn column)
        {
            var rowIndex = row.RowIndex + 1;
            var columnIndex = column.DisplayIndex;
            if (column is MatrixBinaryFieldDataColumn)
            {
                columnIndex = (column as MatrixBinaryFieldDataColumn).FieldSubIndex;
            }
            int depth = (int)(columnIndex / 26);
            int offset = columnIndex % 26;
            if (0 == depth)
            {
                return string.Format("{0}{1}", (char)('A' + offset), rowIndex);
            }
            else
            {
                return string.Format("{0}{1}{2}", (char)('A' - 1 + depth), (char)('A' + offset), rowIndex);
            }
        }

        /// <summary>
        /// Fills IsFormulaMoniker with the column and then the row index, choosing the column index
        /// by the same rule as GetCellName.
        /// </summary>
        private string GetIsFomulaMoniker(MatrixDataRow row, MatrixDataColumn column)
        {
            var columnIndex = column.DisplayIndex;
            if (column is MatrixBinaryFieldDataColumn)
            {
                columnIndex = (column as MatrixBinaryFieldDataColumn).FieldSubIndex;
            }
            var rowIndex = row.RowIndex;
            return this.IsFormulaMoniker.FillMoniker(columnIndex, rowIndex);
        }
        #endregion

        #region Drag_Drop

        /// <summary>
        /// The dry pass returns Success without touching the clipboard. On the real pass, when
        /// FindVarTypeValueDisplayValue succeeds, it adds the cell text at x, y, then the number
        /// with its default index and units unless it equals DefaultEmptyNumber, then the formula
        /// and source coordinates when the source's boolean at the two indexes reads 1.0.
        /// </summary>
        internal override CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            if (!doit)
                return CPCBRetVal.Success;
            // The last two dot-separated tokens of the target moniker are the cell indexes, so a
            // moniker ending ".4.7" gives 4 and 7; a non-numeric token makes Convert.ToInt32
            // throw.
            var monikerTokens = targetMoniker.Split('.');
            int valueIndex1 = Convert.ToInt32(monikerTokens[monikerTokens.Length - 2]);
            int valueIndex2 = Convert.ToInt32(monikerTokens[monikerTokens.Length - 1]);
            double customValue = 0.0;
            double displayValue = 0.0;
            int defIndex = 0;
            if (CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue(GetViewableHandle(), targetMoniker, varTypeMoniker, UnitSystemMoniker,
                                                            ref defIndex, ref customValue, ref displayValue))
            {
                CHysysClipboardMgrHelper.CBAddText(data.ValueAsString, x, y);
                if (customValue != MatrixWidget.DefaultEmptyNumber)
                {
                    string units = data.GetCurrentUnits();
                    CHysysClipboardMgrHelper.CBAddNumber(customValue, defIndex.ToString(), units, x, y);
                }
                IHysysViewable fromView = Hysys.GetInterface().GetAttachedObject(targetMoniker, false);
                if (fromView.GetRealValue(string.Format(":Boolean.506.{0}.{1}", valueIndex1, valueIndex2)) == 1.0)
                {
                    CHysysClipboardMgrHelper.CBAddFormula(fromView.GetTextValue(string.Format("CellFormula.504.{0}.{1}", valueIndex1, valueIndex2)), x, y);
                    CHysysClipboardMgrHelper.CBAddCoords(valueIndex1, valueIndex2, x, y);
                }
            }
            return base.DoDataCopy(ownerWidget, data, x, y, targetMoniker, varTypeMoniker, doit);
        }

        /// <summary>
        /// Read-only cells refuse pastes. On the real pass one value is written by priority: a
        /// number stored under the cell's display-unit default index, then any number converted to
        /// the current units, then plain text. A number equal to DefaultEmptyNumber is used only
        /// when no text is on the clipboard. A formula, if present, is written separately and a
        /// message asks for it to be updated from its source coordinates.
        /// </summary>
        internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
        {
            if (data.IsReadOnly)
                return CPCBRetVal.CopyError;
            if (doit)
            {
                var monikerTokens = targetMoniker.Split('.');
                int depth_1 = (int)Convert.ToInt32(monikerTokens[monikerTokens.Length - 2]);
                int offset_1 = (int)Convert.ToInt32(monikerTokens[monikerTokens.Length - 1]);
                string lpText = null;
                string lpFormula = null;
                double lpNumberExpUnits = Double.NaN;
                string lpUnitsTextExpUnits = null;
                IHysysViewable toView = Hysys.GetInterface().GetAttachedObject(targetMoniker, false);
                // Fills the var-type moniker with the two target indexes to look up this cell's
                // display units.
                string expMoniker = FillSpMoniker(VarTypeMoniker, depth_1, offset_1); ;
                string currentUnitsExpUnits = null;
                int defIndexExpUnits = 0;
                string customDefIndex = null;
                double lpNumber = Double.NaN;
                if (CHysysClipboardMgrHelper.FindVarTypeDisplayUnit(GetViewableHandle(), expMoniker, UnitSystemMoniker, ref defIndexExpUnits, ref currentUnitsExpUnits))
                {
                    customDefIndex = defIndexExpUnits.ToString();
                }
                CPCBRetVal retCodeCustom = CPCBRetVal.NotFound;
                if (!string.IsNullOrEmpty(customDefIndex))
                    retCodeCustom = CHysysClipboardMgrHelper.CBFindNumber(ref lpNumber, customDefIndex, x, y);
                CPCBRetVal retCodeNumert = CHysysClipboardMgrHelper.CBFindAnyNumber(ref lpNumberExpUnits, ref lpUnitsTextExpUnits, x, y);
                CPCBRetVal retCodeFormula = CHysysClipboardMgrHelper.CBFindFormula(ref lpFormula, x, y);
                CPCBRetVal retCodeText = CHysysClipboardMgrHelper.CBFindText(ref lpText, x, y);
                if (retCodeCustom == CPCBRetVal.Success && !Double.IsNaN(lpNumber)
                    && (retCodeText != CPCBRetVal.Success || lpNumber != MatrixWidget.DefaultEmptyNumber))
                {
                    ownerWidget.FieldManager.SetData(DataType, targetMoniker, lpNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (retCodeNumert == CPCBRetVal.Success && !Double.IsNaN(lpNumberExpUnits)
                    && (retCodeText != CPCBRetVal.Success || lpNumberExpUnits != MatrixWidget.DefaultEmptyNumber))
                {
                    if (!string.IsNullOrEmpty(currentUnitsExpUnits))
                        lpNumberExpUnits = _fieldmgr.Hysys.ConvertUnit(customDefIndex, lpNumberExpUnits, null, currentUnitsExpUnits);
                    ownerWidget.FieldManager.SetData(DataType, targetMoniker, lpNumberExpUnits.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (retCodeText == CPCBRetVal.Success)
                {
                    ownerWidget.FieldManager.SetData(DataType, targetMoniker, lpText);
                }
                // Runs whichever value branch was taken, including none.
                if (retCodeFormula == CPCBRetVal.Success)
                {
                    ownerWidget.FieldManager.SetData(ViewableReqType.Text, string.Format("CellFormula.504.{0}.{1}", depth_1, offset_1), lpFormula);
                    int x_src = 0;
                    int y_src = 0;
                    // The update message is sent only when source coordinates are on the clipboard
                    // too, such as those DoDataCopy adds.
                    if (CHysysClipboardMgrHelper.CBFindCoords(ref x_src, ref y_src, x, y) == CPCBRetVal.Success)
                        ownerWidget.FieldManager.SendMessage(string.Format("UpdateFormula {0} {1} {2} {3}", depth_1, offset_1, x_src, y_src));
                }
            }
            return base.DoDataPaste(ownerWidget, data, x, y, targetMoniker, doit);
        }

        /// <summary>
        /// Replaces the first two "[" positions, each with the character after it, by the indexes:
        /// "X.[].[]" with 3 and 5 gives "X.3.[]" and then "X.3.5". A null moniker gives null, and a
        /// single placeholder receives only index1.
        /// </summary>
        private string FillSpMoniker(string moniker, int index1, int index2)
        {
            if (moniker == null)
                return null;
            var indexFirst = moniker.IndexOf('[');
            if (indexFirst < 0)
                return moniker;
            var seg1 = moniker.Remove(indexFirst, 2).Insert(indexFirst, index1.ToString());
            var indexSecond = seg1.IndexOf('[');
            if (indexSecond < 0)
                return seg1;
            return seg1.Remove(indexSecond, 2).Insert(indexSecond, index2.ToString());
        }
        #endregion

        #region CellNamesInfo

        /// <summary>
        /// Two-way map between option values and cell names, plus the list of enum values currently
        /// reported. A name counts as present only when it maps to a value found in that list, and
        /// its index is that value's position there.
        /// </summary>
        private class CellNamesInfo
        {
            private readonly Dictionary<string, string> _valueToCellsDict = new Dictionary<string, string>();
            private readonly Dictionary<string, string> _cellToValuesDict = new Dictionary<string, string>();
            private readonly List<string> _enumValues = new List<string>(); 

            public CellNamesInfo()
            {
            }

            /// <summary>
            /// Throws on null arguments. Adds to any existing contents instead of replacing them,
            /// so callers clear first.
            /// </summary>
            public void Initialize(System.Xml.Linq.XElement optionListElement, XDocument enumDocument)
            {
                if (optionListElement == null)
                {
                    throw new ArgumentNullException("optionListElement");
                }
                if (enumDocument == null)
                {
                    throw new ArgumentNullException("enumDocument");
                }
                this.InitializeMapping(optionListElement);
                this.InitializeEnumValues(enumDocument);
            }

            public void Clear()
            {
                this._valueToCellsDict.Clear();
                this._cellToValuesDict.Clear();
                this._enumValues.Clear();
            }

            /// <summary>
            /// Unknown names, and names whose value is absent from the enum list, return false.
            /// </summary>
            public bool Contains(string cellName)
            {
                string value = null;
                if (!this._cellToValuesDict.TryGetValue(cellName, out value))
                {
                    return false;
                }

                return null != value && this._enumValues.Contains(value);
            }

            /// <summary>
            /// Returns the first position of the cell's value in the enum list, or -1; this index
            /// selects the matching entry in the parallel text and tooltip lists.
            /// </summary>
            public int IndexOf(string cellName)
            {
                string value = null;
                if (this._cellToValuesDict.TryGetValue(cellName, out value) && null != value)
                {
                    return this._enumValues.IndexOf(value);
                }
                return -1;
            }

            /// <summary>
            /// Only Option elements with a non-empty value attribute and non-empty text are mapped;
            /// a repeated value or name keeps the last mapping.
            /// </summary>
            private void InitializeMapping(System.Xml.Linq.XElement optionListElement)
            {
                foreach (XElement elem in optionListElement.Elements("Option"))
                {
                    var attr = elem.Attribute("value");
                    if (null != attr)
                    {
                        if (!string.IsNullOrEmpty(attr.Value) && !string.IsNullOrEmpty(elem.Value))
                        {
                            _valueToCellsDict[attr.Value] = elem.Value;
                            _cellToValuesDict[elem.Value] = attr.Value;
                        }
                    }
             
                }
            }

            /// <summary>
            /// Collects every enum element in the document, in order and including duplicates; that
            /// order defines the indexes IndexOf returns.
            /// </summary>
            private void InitializeEnumValues(XDocument enumDocument)
            {
                foreach (XElement elem in enumDocument.Root.XPathSelectElements("//enum"))
                {
                    _enumValues.Add(elem.Value);
                }
            }
        }
        #endregion
    }
}
