/*
 * Builds and refreshes the grid behind a MatrixWidget. Load, and UpdateView once loading has
 * happened, first refresh worksheet widgets. They resolve UniqueTag, fetch matrix-info XML through
 * the FieldManager and, when that XML differs case-insensitively from the last one applied,
 * replace the dynamically created fields with ones parsed from it. Each field then recomputes its
 * dimension info, and the grid gets a fresh MatrixDataTable laid out regular or transposed, with
 * or without wrapping. When only data or sizes change, UpdateView refreshes the existing table
 * where it can. After rebuilds and refreshes, records of a fixed enum field are hidden and the
 * current cell is moved off hidden rows or columns.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

#endregion

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// One loader serves one widget. Load must run before UpdateView does anything, because
    /// UpdateView returns early until IsLoaded has been set.
    /// </summary>
    class MatrixWidgetLoader
    {
        private MatrixWidget Widget { get; set; }


        /// <summary>
        /// Set by the first Load and never cleared in this class, so UpdateView stays a no-op only
        /// until then.
        /// </summary>
        private bool IsLoaded { get; set; }

        /// <summary>
        /// Null until the first UpdateUniqueTag call, then fixed to whether UniqueTag was null at
        /// that moment. A tag later filled with string.Empty or loaded from ObjInspectEntries still
        /// counts as originally null, so it is reloaded on every call.
        /// </summary>
        private bool? _isOriginalUniqueTagNull;
        /// <summary>
        /// Last matrix-info XML that was applied. It starts null, so the first fetch triggers a
        /// field rebuild unless GetData also returns null.
        /// </summary>
        private string _lastMatrixInfoXmlFromUniqueTag;

        /// <summary>
        /// Throws ArgumentNullException for a null widget. The SizeChanged subscription is made
        /// here, before Load, but the handler bails out while the DataSource is not a
        /// MatrixDataTable.
        /// </summary>
        public MatrixWidgetLoader(MatrixWidget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");
            Widget = widget;
            Widget.GridControl.SizeChanged += GridControl_SizeChanged;

        }
        /// <summary>
        /// Can be called repeatedly. Each call recomputes dimension info and rebuilds the table,
        /// while the dynamic field list is only rebuilt when the fetched XML changed.
        /// </summary>
        public void Load()
        {

            // Only marks the loader as loaded; nothing else depends on this branch.
            if (!IsLoaded)
            {
                IsLoaded = true;
              
            }

            // UniqueTag must be resolved before GetData, because it is the key passed with the
            // RTMatInfo request.
            if (Widget.IsWorksheet)
            {
                // Each BeingTimingBlock is paired with an EndTimingBlock around exactly one step.
                TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.UpdateUniqueTag");
                UpdateUniqueTag();
                TimingDebugger.EndTimingBlock();
                TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.Widget.FieldManager.GetData(ViewableReqType.RTMatInfo, this.Widget.UniqueTag)");
                var xml = Widget.FieldManager.GetData(ViewableReqType.RTMatInfo, Widget.UniqueTag);
                TimingDebugger.EndTimingBlock();
                // Clearing must precede loading: LoadFieldsFromXml only appends, so without the
                // clear the previous dynamic fields would remain next to the new ones.
                if (!string.Equals(_lastMatrixInfoXmlFromUniqueTag, xml,StringComparison.InvariantCultureIgnoreCase))
                {
                    TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.ClearDynamicallyCreatedFields");
                    ClearDynamicallyCreatedFields();
                    TimingDebugger.EndTimingBlock();
                    TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.LoadFieldsFromXml");
                    LoadFieldsFromXml(xml);
                    TimingDebugger.EndTimingBlock();
                    // Recorded only after parsing succeeds. If XDocument.Parse throws, the old XML
                    // stays stored and the next call compares against it again.
                    _lastMatrixInfoXmlFromUniqueTag = xml;
                }
            }

            TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.Widget.Fields.InitializeDimensionInfo");
            // Dimension info has to be current before InitializeGridControl, which filters and
            // lays out fields by Dimension and by SizeDimensionOne/Two.
            foreach (var field in Widget.Fields)
            {
                field.InitializeDimensionInfo(Widget);
            }
            TimingDebugger.EndTimingBlock();

            TimingDebugger.BeingTimingBlock("MatrixWidgetLoader.InitializeGridControl");
            InitializeGridControl();
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Rebuilds the wrapped transposed table only when a width change alters how many value
        /// columns fit. Example: with 10 columns and room for 4, the table holds a label plus 4
        /// columns, 5 in all; 4+1 equals 5, so nothing happens. Widening to fit 5 gives 6, which
        /// differs, so a rebuild follows.
        /// </summary>
        private void GridControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!Widget.IsWorksheet)
                return;

            if (!Widget.ShouldWrap)
                return;

            if (!e.WidthChanged)
                return;

            var dataTable = Widget.GridControl.DataSource as MatrixDataTable;

            if (dataTable == null)
                return;

            var columnsCount = CalculateTransposedColumnsCount();

            var columnsCountAfterWrapping = GetColumnsCountAfterWrapping(columnsCount);

            // The +1 accounts for the frozen label column that
            // InitializeTransposedGridControlWithWrap always adds first.
            if (columnsCountAfterWrapping + 1 != dataTable.Columns.Count)
            {
                InitializeTransposedGridControlWithWrap(columnsCount);
                // The new table needs the fixed-enum hiding applied again, and the current cell
                // moved if it lands on a hidden record.
                UpdateRecordsVisibility(this.Widget);
            }
        }

        /// <summary>
        /// Refresh path. Before Load it does nothing, and with no DataSource it falls back to a
        /// full Load. For worksheets whose XML changed it rebuilds fields and grid and returns.
        /// Otherwise it takes the lighter path in UpdateViewWhenNoFieldsChanged.
        /// </summary>
        public void UpdateView()
        {
            if (!IsLoaded)
                return;

            // A null DataSource also results when InitializeGridControl found no valid fields and
            // cleared it, so a later update reruns Load from scratch.
            if (Widget.GridControl.DataSource == null)
            {
                Load();
                return;
            }
            if (Widget.IsWorksheet)
            {
                UpdateUniqueTag();

                var shouldRecreateFields = false;
                var xml = Widget.FieldManager.GetData(ViewableReqType.RTMatInfo, Widget.UniqueTag);
                if (!string.Equals(_lastMatrixInfoXmlFromUniqueTag, xml, StringComparison.InvariantCultureIgnoreCase))
                {
                    shouldRecreateFields = true; 
                    ClearDynamicallyCreatedFields();
                    LoadFieldsFromXml(xml);
                    _lastMatrixInfoXmlFromUniqueTag = xml;
                }

                // A replaced field list skips the change detection of
                // UpdateViewWhenNoFieldsChanged and goes straight to a full rebuild.
                if (shouldRecreateFields)
                {
                    foreach (var field in Widget.Fields)
                    {
                        field.InitializeDimensionInfo(Widget);
                    }
                    InitializeGridControl();
                    return;
                }
            }

            // Rows, Columns and Table objects of Grid might cache some custom values like
            // disable cell editing or a changed MatrixLabelField.Moniker so they have to be recreated when
            // the source data of the Grid changes
            UpdateViewWhenNoFieldsChanged();
        }

        /// <summary>
        /// Leaves UniqueTag non-null in every case, so the GetData calls receive string.Empty
        /// rather than null.
        /// </summary>
        private void UpdateUniqueTag()
        {
            // Captured only on the first call; later calls see the tag this method itself
            // assigned.
            if (!_isOriginalUniqueTagNull.HasValue)
                _isOriginalUniqueTagNull = (Widget.UniqueTag == null);

            // Only widgets whose tag started out null take it from ObjInspectEntries, and they do
            // so on every call, so changed entries are picked up. A null result is turned into
            // string.Empty by the next check.
            if (_isOriginalUniqueTagNull.Value && Widget.ObjInspectEntries != null)
                Widget.UniqueTag = LoadUniqueTagFromObjInspectEntries();

            if (Widget.UniqueTag == null)
                Widget.UniqueTag = string.Empty;
        }
        /// <summary>
        /// Returns the v1 attribute of the first child of the element the builder finds for the
        /// entries. It returns null when the element, its first child or the attribute is missing.
        /// </summary>
        private string LoadUniqueTagFromObjInspectEntries()
        {
            var objInspectElement = Widget.FieldManager.Builder.FindGenObjInList(Widget.ObjInspectEntries);

            if (objInspectElement != null)
            {
                if (objInspectElement.FirstChild != null)
                {
                    if (objInspectElement.FirstChild.Attributes["v1"] != null)
                        return objInspectElement.FirstChild.Attributes["v1"].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Null or empty XML adds nothing. After a clear, that leaves only the fields that were not
        /// dynamically created.
        /// </summary>
        private void LoadFieldsFromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;

            var matrixInfoElement = XDocument.Parse(xml).Root;
            // The XPath is absolute and uses the descendant axis, so RTMatInfo elements are found
            // at any depth, including the root element itself if it has that name.
            var fieldElements = matrixInfoElement.XPathSelectElements(@"//RTMatInfo");
            foreach (var element in fieldElements)
            {
                var field = CreateFieldFrom(element);
                if (field == null)
                    continue;

                // The flag lets ClearDynamicallyCreatedFields remove exactly these fields on the
                // next XML change. Fields are appended in document order after the existing ones.
                field.IsDynamicallyCreated = true;
                Widget.Fields.Add(field);
            }
        }

        /// <summary>
        /// Chooses the field class from the Type child, then applies every other child element as a
        /// property. Elements whose type is unsupported produce null and are skipped by the caller.
        /// </summary>
        private MatrixWidgetField CreateFieldFrom(XElement element)
        {
            var typeElement = element.Element("Type");
            var field = CreateFieldFromType(typeElement.Value);
            if (field != null)
            {
                foreach (var propertyElement in element.Elements())
                {
                    // A reference comparison skips the Type element itself. Child names that
                    // InitializeFieldWith does not handle fall through its switch unchanged.
                    if (propertyElement == typeElement)
                        continue;

                    InitializeFieldWith(field, propertyElement);
                }
            }
            return field;
        }

        /// <summary>
        /// Matches the Type text exactly and case-sensitively. Unknown names return null, and
        /// LoadFieldsFromXml drops that element.
        /// </summary>
        private MatrixWidgetField CreateFieldFromType(string matrixName)
        {
            switch (matrixName)
            {
                case "TextMatrixInfo":
                    return new MatrixWidgetTextField();
                case "NumericMatrixInfo":
                    return new MatrixWidgetNumericField();
                case "BooleanMatrixInfo":
                    return new MatrixWidgetBooleanField();
                case "AttachMatrixInfo":
                    return new MatrixWidgetAttachField();
                case "WSAttachMatrixInfo":
                    // Worksheet MatrixWidget never uses AttachMatrixInfo
                    return new MatrixWidgetWSAttachField();
                case "EnumMatrixInfo":
                    return new MatrixWidgetEnumField();
                default:
                    return null; // skip unsupported field type
            }
        }

        /// <summary>
        /// Child elements are applied in document order. The field being built is added to
        /// Widget.Fields only after all its properties are set, so the numeric-field counts below
        /// cover earlier fields only.
        /// </summary>
        private void InitializeFieldWith(MatrixWidgetField field, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Msg":
                    field.Message = element.Value;
                    break;
                case "Moniker":
                    // if the ary contains fixinfo, it will remove the fixinfo moniker since it has already been read in FillFixInfoD2
                    var moniker = element.Value;
                    // Example: with 5 numeric fields already in Widget.Fields and CountOfFixInfos
                    // of 2, "a.99999.b" becomes "a.3.b". Replace changes every occurrence in the
                    // string.
                    if (moniker.Contains(".99999."))
                    {
                        var fixInfoIndex = Widget.Fields.Count(f => f is MatrixWidgetNumericField) - Widget.CountOfFixInfos;
                        moniker = moniker.Replace(".99999.", "." + fixInfoIndex + ".");
                    }
                    field.Moniker = moniker;
                    break;
                case "UnitMoniker":
                    var variableTypeMoniker = element.Value;
                    // Same index rule as for Moniker, applied to the value stored in
                    // VarTypeMoniker.
                    if (variableTypeMoniker.Contains(".99999."))
                    {
                        var fixInfoIndex = Widget.Fields.Count(f => f is MatrixWidgetNumericField) - Widget.CountOfFixInfos;
                        variableTypeMoniker = variableTypeMoniker.Replace(".99999.", "." + fixInfoIndex + ".");
                    }
                    field.VarTypeMoniker = variableTypeMoniker;
                    break;
                case "UnitTypeMoniker":
                    var unitTypeMoniker = element.Value;
                    // Same index rule again, for UnitTypeMoniker.
                    if (unitTypeMoniker.Contains(".99999."))
                    {
                        var unitTypeMonikerFixInfoIndex = Widget.Fields.Count(f => f is MatrixWidgetNumericField) - Widget.CountOfFixInfos;
                        unitTypeMoniker = unitTypeMoniker.Replace(".99999.", "." + unitTypeMonikerFixInfoIndex + ".");
                    }
                    field.UnitTypeMoniker = unitTypeMoniker;
                    break;
                case "Label":
                    field.Label = element.Value;
                    break;
                case "LabelMoniker":
                    field.LabelMoniker = element.Value;
                    break;
                case "BoldLabel":
                    field.BoldLabel = element.Value;
                    break;
                case "ViewOnly":
                    // Only the exact text Y sets the flag, and it is stored as the string "True".
                    // Any other value leaves the field's current ViewOnly untouched.
                    if (element.Value == "Y")
                        field.ViewOnly = "True";
                    break;
                case "EmptyText":
                    field.EmptyText = element.Value;
                    break;
                case "HiddenText":
                    field.HiddenText = element.Value;
                    break;
                case "Format":
                    field.Format = element.Value;
                    break;
                case "Width":
                    // Unparsable, zero or negative widths leave Width unset. A valid width is
                    // scaled by the builder's ScaleFactor, so 80 at a scale of 1.25 gives 100.
                    double width = 0;
                    double.TryParse(element.Value, out width);
                    if (width > 0)
                        field.Width = width * Widget.FieldManager.Builder.ScaleFactor;
                    break;
                case "ShowCellUnits":
                    // Like ViewOnly: only Y sets "True", and other values change nothing.
                    if (element.Value == "Y")
                        field.ShowCellUnits = "True";
                    break;
                case "ExpandType":
                    // "0" maps to Always and "1" to Never. Any other text, including an empty
                    // value, maps to NotSpecified.
                    if (element.Value == "0")
                        field.ExpandType = FieldExpandType.Always;
                    else if (element.Value == "1")
                        field.ExpandType = FieldExpandType.Never;
                    else
                        field.ExpandType = FieldExpandType.NotSpecified;
                    break;
                case "DeleteMessage":
                    field.DeleteMessage = element.Value;
                    break;
            }
        }

        /// <summary>
        /// Replaces the grid's DataSource with a newly built table, or clears it when no field is
        /// valid. It then applies any pending initial cell position.
        /// </summary>
        private void InitializeGridControl()
        {
            
            var fields = GetValidFields().ToList();
            // With no valid fields the old table is dropped, which sends a later UpdateView back
            // through Load.
            if (fields.Count > 0)
            {
                // Multiline is only switched on in this class, never off. This check looks at
                // every field in Widget.Fields, not only the valid ones.
                if (!Widget.GridControl.IsMultilineAllowedInCell)
                    Widget.GridControl.IsMultilineAllowedInCell = Widget.Fields.FirstOrDefault(f => f.CellTextsInSameDirection) != null;

                // Initialize MatrixWidgetFields and MatrixDataColumns
                foreach (var field in fields)
                {
                    // OnViewInitialized runs for valid fields only, and before any column or table
                    // is created.
                    field.OnViewInitialized();
                }

                if (Widget.IsTransposed)
                    InitializeTransposedGridControl();
                else
                    InitializeRegularGridControl();

                // Runs after DataSource has been replaced, so the hiding applies to the new rows
                // and columns.
                UpdateRecordsVisibility(this.Widget);
                // MatrixLabel can be Multi-Lined
                if (!Widget.GridControl.IsMultilineAllowedInCell)
                {
                    // Only the first column is inspected. The as-casts yield null when it is a
                    // value column, for example in a regular layout without left labels.
                    var dataTable = this.Widget.GridControl.DataSource as DataTable;
                    if (dataTable != null)
                    {
                        var column = dataTable.Columns.FirstOrDefault() as MatrixLabelDataColumn;
                        if (column != null)
                        {
                            if (column.HasMultilinesInSingleRow)
                            {
                                Widget.GridControl.IsMultilineAllowedInCell = true;
                            }
                        }
                    }
                }
            }
            else if (Widget.GridControl.DataSource != null)
            {
                Widget.GridControl.DataSource = null;
            }
            // A pending initial position is applied once after layout and then cleared, so later
            // rebuilds don't jump back to it. X is passed first and Y second.
            if (Widget.GridControl.InitPos != null)
            {
                Widget.GridControl.SelectedCell((int)Widget.GridControl.InitPos.Value.X,
                    (int)Widget.GridControl.InitPos.Value.Y);
                Widget.GridControl.InitPos = null;
            }
        }

        /// <summary>
        /// A field is valid when either size is non-negative. This filter decides whether a table
        /// is built and which fields are initialized, while the layout methods below iterate all of
        /// Widget.Fields.
        /// </summary>
        private IEnumerable<MatrixWidgetField> GetValidFields()
        {
            return Widget.Fields.Where(f => f.SizeDimensionOne >= 0 || f.SizeDimensionTwo >= 0);
        }

        // Create and initialize table object just once if it contains any resizable(calculated) column or field
        private void InitializeRegularGridControl()
        {
            // GetRegularFieldsWrapAfter(true) decides whether to wrap, and the false variant
            // supplies the wrap width. A result of zero or less means no wrapping.
            if (Widget.GetRegularFieldsWrapAfter(true) <= 0)
                InitializeRegularGridControlWithoutWrap();
            else
                InitializeRegularGridControlWithWrap(Widget.GetRegularFieldsWrapAfter(false));

        }
        /// <summary>
        /// Order of columns: Fields created by matrix.ary's order
        /// </summary>
        private void InitializeRegularGridControlWithoutWrap()
        {
            // The row count is the largest element count over the fields: SizeDimensionOne for
            // one-dimensional fields, SizeDimensionTwo for two-dimensional ones, and 1 for a
            // zero-dimensional field whose SizeDimensionOne is 1.
            var rowsCount = 0;
            var columns = new List<MatrixDataColumn>();
            if (Widget.ShowLeftLabels && !string.IsNullOrEmpty(Widget.LabelMoniker))
                AddColumnToList(columns, new MatrixLabelDataColumn(Widget, Widget.LabelMoniker, Widget.LabelFontMoniker) { IsFrozen = true });

            for (var i = 0; i < Widget.Fields.Count; i++)
            {
                var field = Widget.Fields[i];
                // One-dimensional and zero-dimensional fields each take a single column, in field
                // order.
                if (field.Dimension == MatrixWidgetFieldDimension.One)
                {
                    AddColumnToList(columns, new MatrixRegularFieldDataColumn(Widget, field));

                    if (field.SizeDimensionOne > rowsCount)
                    {
                        rowsCount = field.SizeDimensionOne;
                    }
                }
                else if (field.Dimension == MatrixWidgetFieldDimension.Zero)
                {
                    AddColumnToList(columns, new MatrixRegularFieldDataColumn(Widget, field));

                    if (rowsCount < 1 && field.SizeDimensionOne == 1)
                        rowsCount = 1;
                }
                else
                {
                    // A two-dimensional field expands into SizeDimensionOne columns, one per
                    // sub-field index j. Example: a field with sizes 3 and 4 adds three columns
                    // and raises rowsCount to at least 4.
                    for (var j = 0; j < field.SizeDimensionOne; j++)
                    {
                        AddColumnToList(columns, new MatrixBinaryFieldDataColumn(Widget, field, j));
                    }

                    if (field.SizeDimensionTwo > rowsCount)
                    {
                        rowsCount = field.SizeDimensionTwo;
                    }
                }
            }
            var dataTable = new MatrixDataTable(Widget, columns);
            dataTable.InitializeRows(rowsCount);
            Widget.GridControl.DataSource = dataTable;
        }
        // Can't initialize rows and columns entirely once, since the number of this table may vary when do wrap
        // Order of columns: Label Column, Wrapped Value Columns in one row(Set Fields one by one), Next Row's Label Column, Wrapped Value Columns in Next Row(Set Fields one by one again)...(e.g. |Label|Amount|Yield(|Label|Amount|Yield))
        private void InitializeRegularGridControlWithWrap(int wrapAt)
        {
            var columns = new List<MatrixDataColumn>();

            // Insert Label column
            if (Widget.ShowLeftLabels && !string.IsNullOrEmpty(Widget.LabelMoniker))
                AddColumnToList(columns, new MatrixLabelDataColumn(Widget, Widget.LabelMoniker, Widget.LabelFontMoniker) { IsFrozen = true });

            // Initialize columns
            var initColumnsCount = Math.Min(Widget.Fields.Sum(f => f.Dimension == MatrixWidgetFieldDimension.Two ? f.SizeDimensionOne : 1), wrapAt);
            // Each field is one value slot, and a two-dimensional field gives one slot per
            // sub-field; the column count is that total capped at wrapAt. Example: Zero, One and a
            // Two field with SizeDimensionOne 3 give 1+1+3=5 slots, and a wrapAt of 4 yields 4
            // overlapped columns.
            for (var i = 0; i < initColumnsCount; i++)
            {
                AddColumnToList(columns, new MatrixOverlappedDataColumn(Widget));
            }

            // Initialize Rows
            var unitColumnsCount = initColumnsCount;
            // The slots are dealt in field order into groups of unitColumnsCount, and each group's
            // height is the largest element count among its slots.
            var unitRowsCount = 0;
            var unitColumnIndex = 0;
            var grourRows = new List<int>();

            foreach (var field in Widget.Fields)
            {
                if (field.Dimension == MatrixWidgetFieldDimension.Zero)
                {
                    // A zero-dimensional field fills one slot one row high.
                    UpdateGroupIndexes(unitColumnsCount, 1, ref unitRowsCount, ref unitColumnIndex, grourRows);
                }
                else if (field.Dimension == MatrixWidgetFieldDimension.One)
                {
                    UpdateGroupIndexes(unitColumnsCount, field.SizeDimensionOne, ref unitRowsCount, ref unitColumnIndex, grourRows);
                }
                else
                {
                    for (var i = 0; i < field.SizeDimensionOne; i++)
                    {
                        UpdateGroupIndexes(unitColumnsCount, field.SizeDimensionTwo, ref unitRowsCount, ref unitColumnIndex, grourRows);
                    }
                }
            }

            var dataTable = new MatrixDataTable(Widget, columns);
            // Rows are created group by group, each carrying its group index i and its row j
            // within the group. Group heights of [5, 2] give seven rows.
            for (var i = 0; i < grourRows.Count; i++)
            {
                var rowsCount = grourRows[i];
                for (var j = 0; j < rowsCount; j++)
                {
                    dataTable.Rows.Add(new MatrixDataRow(dataTable, dataTable.Columns, i, j));
                }
            }

            Widget.GridControl.DataSource = dataTable;
        }

        /// <summary>
        /// Adds one slot to the current group, raising the group height to fieldRows if larger, and
        /// closes the group once it holds unitColumnsCount slots. Example: with 4 columns and slot
        /// heights 2, 5, 1, 3, the fourth call records a group of 5 rows and resets both counters.
        /// </summary>
        private void UpdateGroupIndexes(int unitColumnsCount, int fieldRows, ref int unitRowsCount, ref int unitColumnIndex, List<int> grourRows)
        {
            unitRowsCount = Math.Max(unitRowsCount, fieldRows);
            unitColumnIndex++;
            if (unitColumnIndex >= unitColumnsCount)
            {
                grourRows.Add(unitRowsCount);
                unitColumnIndex = 0;
                unitRowsCount = 0;
            }
        }

        /// <summary>
        /// The column count is the widest element count over all fields. ShouldWrap then decides
        /// whether those columns are split into groups that fit the grid width.
        /// </summary>
        private void InitializeTransposedGridControl()
        {
            var columnsCount = CalculateTransposedColumnsCount();
            if (Widget.ShouldWrap)
                InitializeTransposedGridControlWithWrap(columnsCount);
            else
                InitializeTransposedGridControlWithoutWrap(columnsCount);
        }
        /// <summary>
        /// Order of rows: Fields' Order, order in array of % field
        /// Order of columns: Labels with path(e.g. obj.name=row1)
        /// </summary>
        /// <param name="columnsCount"></param>
        private void InitializeTransposedGridControlWithWrap(int columnsCount)
        {
            var columns = new List<MatrixDataColumn>();

            // Example: 10 columns with room for 4 give 4 value columns and ceiling(10/4) = 3
            // groups. Each group repeats the rows of every field.
            var finalColumnsCount = GetColumnsCountAfterWrapping(columnsCount);
            var groupCount = (int)Math.Ceiling((double)columnsCount / (double)finalColumnsCount);
            // Transposed layouts always get the frozen label column, unlike the regular layout,
            // which adds it only with ShowLeftLabels and a LabelMoniker.
            AddColumnToList(columns, new MatrixLabelDataColumn(Widget, Widget.LabelMoniker, Widget.LabelFontMoniker) { IsFrozen = true });
            for (var i = 0; i < finalColumnsCount; i++)
            {
                AddColumnToList(columns, new MatrixTransposedDataColumn(Widget, i));
            }

            var dataTable = new MatrixDataTable(Widget, columns);

            for (var i = 0; i < groupCount; i++)
            {
                var rowIndex = 0;
                var isBoldRow = false;
                // Every field gets a row in every group, and a two-dimensional field gets one row
                // per sub-field. rowIndex restarts at zero for each group, while the group index i
                // is passed to every row.
                foreach (var field in Widget.Fields)
                {
                    if (field.Dimension != MatrixWidgetFieldDimension.Two)
                    {
                        var matrixRow = new MatrixDataRow(dataTable, field, dataTable.Columns, rowIndex, i, 0);
                        // The first row added in each group is flagged as the header row, so every
                        // wrapped group starts with one.
                        if (!isBoldRow)
                        {
                            matrixRow.IsTransposedHeaderRow = true;
                            isBoldRow = true;
                        }
                        dataTable.Rows.Add(matrixRow);

                        rowIndex++;
                    }
                    else
                    {
                        for (var j = 0; j < field.SizeDimensionOne; j++)
                        {
                            var matrixRow = new MatrixDataRow(dataTable, field, dataTable.Columns, rowIndex, i, j);
                            if (!isBoldRow)
                            {
                                matrixRow.IsTransposedHeaderRow = true;
                                isBoldRow = true;
                            }
                            dataTable.Rows.Add(matrixRow);

                            rowIndex++;
                        }
                    }
                }
            }

            Widget.GridControl.DataSource = dataTable;
        }
        /// <summary>
        /// Order of rows: Fields' Order, order in array of % field
        /// Order of columns: Labels with path(e.g. obj.name=row1)
        /// </summary>
        /// <param name="columnsCount"></param>
        private void InitializeTransposedGridControlWithoutWrap(int columnsCount)
        {
            var columns = new List<MatrixDataColumn>();

            AddColumnToList(columns, new MatrixLabelDataColumn(Widget, Widget.LabelMoniker, Widget.LabelFontMoniker) { IsFrozen = true });
            for (var i = 0; i < columnsCount; i++)
            {
                AddColumnToList(columns, new MatrixTransposedDataColumn(Widget, i));
            }

            var dataTable = new MatrixDataTable(Widget, columns);

            var currentIndex = 0;
            // Unlike the wrapped layout, a non-two-dimensional field only gets a row when its
            // SizeDimensionOne is at least 1, and no row is flagged as a header.
            foreach (var field in Widget.Fields)
            {
                if (field.Dimension == MatrixWidgetFieldDimension.Two)
                {
                    for (var i = 0; i < field.SizeDimensionOne; i++)
                    {
                        // There is a single group here, so the group index is always 0 and the
                        // last argument is the sub-field index.
                        var row = new MatrixDataRow(dataTable, field, dataTable.Columns, currentIndex, 0, i);
                        dataTable.Rows.Add(row);
                        currentIndex++;
                    }
                }
                else if (field.SizeDimensionOne >= 1) // variable
                {
                    var row = new MatrixDataRow(dataTable, field, dataTable.Columns, currentIndex, 0, 0);
                    dataTable.Rows.Add(row);
                    currentIndex++;
                }
            }

            Widget.GridControl.DataSource = dataTable;
        }

        /// <summary>
        /// The matches are copied to a list first, because removing from Widget.Fields while
        /// enumerating the lazy Where query would modify the collection being enumerated.
        /// </summary>
        private void ClearDynamicallyCreatedFields()
        {
            var dynamicFields = Widget.Fields.Where(f => f.IsDynamicallyCreated).ToList();
            foreach (var field in dynamicFields)
            {
                Widget.Fields.Remove(field);
            }
        }

        /// <summary>
        /// Recomputes each field's dimension info and compares the values from before and after.
        /// The flags are only ever set, never cleared, so the caller's initial false values
        /// accumulate across all fields.
        /// </summary>
        private void UpdateDimensionInfo(IEnumerable<MatrixWidgetField> fields, ref bool dChanged,
            ref bool elementsChanged, ref bool subFieldsChanged)
        {
            foreach (var field in fields)
            {
                var fieldDimension = field.Dimension;
                var oldSizeDimensionOne = field.SizeDimensionOne;
                var oldSizeDimensionTwo = field.SizeDimensionTwo;

                field.InitializeDimensionInfo(Widget);

                // Compares the old dimension against the new one, while the size checks below
                // branch on the new dimension.
                if (!dChanged && fieldDimension != field.Dimension)
                {
                    dChanged = true;
                }

                if (field.Dimension == MatrixWidgetFieldDimension.One)
                {
                    if (!elementsChanged && oldSizeDimensionOne != field.SizeDimensionOne)
                    {
                        elementsChanged = true;
                    }
                }
                else if (field.Dimension == MatrixWidgetFieldDimension.Two)
                {
                    if (!subFieldsChanged && oldSizeDimensionOne != field.SizeDimensionOne)
                    {
                        subFieldsChanged = true;
                    }
                    if (!elementsChanged && oldSizeDimensionTwo != field.SizeDimensionTwo)
                    {
                        elementsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the current table when the layout can stay, and notifies fields, then columns,
        /// then refreshes rows. Otherwise it falls back to a full InitializeGridControl.
        /// </summary>
        private void UpdateViewWhenNoFieldsChanged()
        {
            var dChanged = false;
            var sizeOneChanged = false; // whether SizeDimensionOne of Dimension "%one" or "%two" changed
            var sizeTwoChanged = false; // whether SizeDimensionTwo of "%two" changed

            UpdateDimensionInfo(Widget.Fields, ref dChanged, ref sizeOneChanged, ref sizeTwoChanged);
            // Example: a regular, unwrapped grid whose one-dimensional field grows from 3 to 5
            // sets only the second flag. It is not transposed and the third flag stays false, so
            // no rebuild happens, and UpdateRows then resizes the table to 5 rows.
            if (dChanged
            // Number of Column may change, so gridview has to be re-initialized
                || (Widget.IsTransposed && (sizeOneChanged || sizeTwoChanged))
                || (!Widget.IsTransposed && sizeTwoChanged)
                || ((Widget.GetRegularFieldsWrapAfter(true) > 0) && sizeOneChanged))
            {
                InitializeGridControl();
                return;
            }

            // Fields are notified before columns, and both before rows are resized or refreshed.
            foreach (var field in Widget.Fields)
            {
                field.OnViewUpdated();
            }
            // The foreach casts every column of the current DataSource to MatrixDataColumn.
            foreach (MatrixDataColumn column in Widget.GridControl.DataSource.Columns)
            {
                column.OnViewUpdated();
            }

            if (Widget.IsTransposed)
                UpdateTransposedRows();
            else
                UpdateRows();
            UpdateRecordsVisibility(Widget);
        }

        /// <summary>
        /// In the unwrapped layout it recomputes the row count. The rule is the one
        /// InitializeRegularGridControlWithoutWrap uses, except that a zero-dimensional field
        /// counts as 1 whatever its SizeDimensionOne is. The table is resized only when the count
        /// differs; otherwise its data is refreshed in place.
        /// </summary>
        private void UpdateRows()
        {
            // Create and initialize table object just once if it contains any resizable(calculated) column or field
            if (Widget.GetRegularFieldsWrapAfter(false) <= 0)
            {
                var wrapAfter = 0;
                for (var i = 0; i < Widget.Fields.Count; i++)
                {
                    MatrixWidgetField field = Widget.Fields[i];
                    if (field.Dimension == MatrixWidgetFieldDimension.One)
                    {
                        if (field.SizeDimensionOne > wrapAfter)
                        {
                            wrapAfter = field.SizeDimensionOne;
                        }
                    }
                    else if (field.Dimension == MatrixWidgetFieldDimension.Zero)
                    {
                        if (wrapAfter < 1) wrapAfter = 1;
                    }
                    else if (field.SizeDimensionTwo > wrapAfter)
                    {
                        wrapAfter = field.SizeDimensionTwo;
                    }
                }

                var table = Widget.GridControl.DataSource as MatrixDataTable;
                if (table.Rows.Count != wrapAfter)
                {
                    // FromUpdateView is true only for the duration of the table call and is reset
                    // right after it.
                    table.FromUpdateView = true;
                    // The factory is handed to the table so it can create rows by index x.
                    table.UpdateRows(wrapAfter, x => new MatrixDataRow(table, table.Columns, x));
                    table.FromUpdateView = false;
                }
                else
                {
                    table.FromUpdateView = true;
                    table.RefreshData();
                    table.FromUpdateView = false;
                }
            }
            else
            {
                // The wrapped layout only refreshes data in place; its rows are not resized here.
                var dataTable = Widget.GridControl.DataSource as MatrixDataTable;
                dataTable.FromUpdateView = true;
                dataTable.RefreshData();
                dataTable.FromUpdateView = false;
            }
        }

        /// <summary>
        /// Transposed tables are only refreshed. Any size or dimension change in a transposed grid
        /// was already routed to a full rebuild by UpdateViewWhenNoFieldsChanged.
        /// </summary>
        private void UpdateTransposedRows()
        {
            Widget.GridControl.DataSource.RefreshData();
        }

        /// <summary>
        /// Acts only when the first enum field is a fixed enum. Records it reports as added are
        /// hidden, as rows in the regular layout and as value columns in the transposed layout, and
        /// everything else is made visible. The current cell is captured first so it can be moved
        /// if it ends up hidden.
        /// </summary>
        private void UpdateRecordsVisibility(MatrixWidget widget)
        {
            if (widget == null || widget.GridControl == null || widget.GridControl.DataSource == null)
                return;

            var enumField = widget.Fields.FirstOrDefault(x => x is MatrixWidgetEnumField) as MatrixWidgetEnumField;
            if (enumField == null)
                return;
            if (!enumField.IsFixedEnum)
                return;

            var currentCell = widget.GridControl.CurrentCell;
            var table = widget.GridControl.DataSource as MatrixDataTable;

            if (!widget.IsTransposed)
            {
                foreach (MatrixDataRow row in table.Rows)
                {
                    // The row's RowIndex is the record number passed to IsAddedRecord.
                    if (enumField.IsAddedRecord(row.RowIndex))
                        row.Visibility = Visibility.Hidden;
                    else
                        row.Visibility = Visibility.Visible;
                }
            }
            else
            {
                foreach (var column in table.Columns)
                {
                    // The label column is not a MatrixTransposedDataColumn, so it always stays
                    // visible.
                    if (column is MatrixTransposedDataColumn && enumField.IsAddedRecord(((MatrixTransposedDataColumn)column).TransposedColumnIndex))
                        column.Visibility = Visibility.Hidden;
                    else
                        column.Visibility = Visibility.Visible;
                }
            }

            RestoreCurrentCell(currentCell);
        }

        /// <summary>
        /// Keeps the current cell if both its row and column are still visible. Otherwise it keeps
        /// whichever of the two is visible and searches only forward for the rest. Example: a cell
        /// in hidden row 3 with rows 4 and 5 visible moves to row 4 in the same column. If nothing
        /// later is visible, selection and current cell are cleared.
        /// </summary>
        private void RestoreCurrentCell(DataCellInfo currentCell)
        {
            if (currentCell.IsEmpty)
                return;

            if (currentCell.Row.Visibility == Visibility.Visible && currentCell.Column.Visibility == Visibility.Visible)
                return;

            
            var table = currentCell.Row.DataTable;
            if (table == null)
                return;
            
            if (table.GridControl == null)
                return;

            DataRow newRow = null;
            if (currentCell.Row.Visibility == Visibility.Visible)
                newRow = currentCell.Row;

            DataColumn newColumn = null;
            if (currentCell.Column.Visibility == Visibility.Visible)
                newColumn = currentCell.Column;

            if (newRow == null)
            {
                // Rows are searched by their index in the table, starting just after the hidden
                // row.
                for (var i = table.Rows.IndexOf(currentCell.Row) + 1; i < table.Rows.Count; i++)
                {
                    var row = table.Rows[i];
                    if (row.Visibility == Visibility.Visible)
                    {
                        newRow = row;
                        break;
                    }
                }
            }

            if (newColumn == null)
            {
                // Columns are searched by display index, so a reordered grid moves to the next
                // column on screen rather than the next in the table.
                for (var i = currentCell.Column.DisplayIndex + 1; i < table.Columns.Count; i++)
                {
                    var column = table.GridControl.ColumnFromDisplayIndex(i);
                    if (column.Visibility == Visibility.Visible)
                    {
                        newColumn = column;
                        break;
                    }
                }
            }

            if (newRow != null && newColumn != null)
            {
                var newCell = new DataCellInfo(newRow, newColumn);
                table.GridControl.SelectCell(newCell, true, true);
            }
            else
            {
                table.GridControl.DeselectAll();
                table.GridControl.CurrentCell = new DataCellInfo();
            }
        }

        /// <summary>
        /// The transposed layout spreads elements across columns, so the width is the largest
        /// element count. That is 1 for zero-dimensional, SizeDimensionOne for one-dimensional and
        /// SizeDimensionTwo for two-dimensional fields. Fields of size 1, size 6 and a 3x4 matrix
        /// give 6, and an empty field list gives 0.
        /// </summary>
        private int CalculateTransposedColumnsCount()
        {
            var columnsCount = 0;

            foreach (var field in Widget.Fields)
            {
                if (field.Dimension == MatrixWidgetFieldDimension.Zero)
                {
                    // % n
                    columnsCount = Math.Max(columnsCount, 1);
                }
                else if (field.Dimension == MatrixWidgetFieldDimension.One)
                {
                    // % one
                    columnsCount = Math.Max(columnsCount, field.SizeDimensionOne);
                }
                else
                {
                    // % two
                    columnsCount = Math.Max(columnsCount, field.SizeDimensionTwo);
                }
            }

            return columnsCount;
        }

        /// <summary>
        /// Fits whole cells into the grid width after subtracting a margin of 3, the label width
        /// and 27 when row headers show. The result is capped at totalColumns. Example: width 500,
        /// label 100, cell 60 and no row headers give 397/60, floored to 6. It returns 1 when the
        /// width or CellWidth is not positive or no whole cell fits.
        /// </summary>
        private int GetColumnsCountAfterWrapping(int totalColumns)
        {
            var margin = 3;
            var width = Widget.GridControl.ActualWidth - margin - Widget.LabelWidth;
            if (Widget.GridControl.HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row))
                width -= 27;

            if (width > 0 && Widget.CellWidth > 0)
            {
                var count = (int)Math.Floor(width / Widget.CellWidth);
                if (count >= 1)
                {
                    return count <= totalColumns ? count : totalColumns;
                }
            }
            return 1;
        }

        /// <summary>
        /// Need this method to make sure the 'DataColumn.Initialize' method is called once.
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="column"></param>
        private void AddColumnToList(IList<MatrixDataColumn> columns, MatrixDataColumn column)
        {
            // Initialize runs before the column joins the list. Every column built in this class
            // is added through this helper.
            column.Initialize();
            columns.Add(column);
        }
    }
}
