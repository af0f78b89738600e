/*
 * Turns monikered data into an XML document of row elements holding col1, col2… cells, and builds
 * the WPF data-grid columns whose XPath bindings read those cells. LoadMatrixInfo runs once per
 * column; a null info means the left label column, and a call with colno 1 resets the shared row
 * counter. That method writes cells and calls ToAddColumn and AddColumn to create any missing
 * columns, spreading them over sibling grids when wrapping is on. AddCell, ClearCell and FilterSet
 * later edit the same _baseDoc rows by cell address or filter attribute. GridLoaded sizes the grid
 * from the first rendered row.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public partial class Matrix : MatrixBase
    {
        /// <summary>
        /// Count of row elements appended so far. Each new row takes it as its "row" attribute
        /// before it is incremented, and AddCell compares against it to decide whether a row must
        /// be appended.
        /// </summary>
        private int _totalrows;
        /// <summary>
        /// Measured height of the first row plus one. GridLoaded keeps it for calls where no row
        /// container can be measured.
        /// </summary>
        private double _rowheight;

        /// <summary>
        /// Acts only on EnumMatrixInfo. In each row, cells with a filter attribute that sit in the
        /// column given by info.Index are switched between "in" and "out" from the selection. A row
        /// is then marked "out" if any of its filtered cells, in any column, is "out".
        /// </summary>
        public override void FilterSet(MatrixInfo info)
        {
            if (!(info is EnumMatrixInfo))
                return;
            EnumMatrixInfo enuminfo = (EnumMatrixInfo)info;
            ArrayList filterlist = enuminfo.filterlist;
            ArrayList filterselection = enuminfo.filterselection;
            int index = info.Index;
            foreach (XmlNode row in _baseDoc.DocumentElement.ChildNodes)
            {
                bool filteredout = false;
                foreach (XmlNode cell in row.ChildNodes)
                {
                    XmlAttribute att = cell.Attributes["filter"];
                    if (att != null)
                    {
                        string filter = att.Value;
                        int cellindex = 0;
                        // Cell names look like "col4", so Substring(3) gives the number.
                        // Subtracting 2 with left labels (col1 holds labels) or 1 otherwise gives
                        // a zero-based data column; for example col4 with left labels gives 2.
                        if (int.TryParse(cell.Name.Substring(3), out cellindex))
                            cellindex -= ShowLeftLabels ? 2 : 1;
                        // filterselection runs parallel to filterlist. For the cell's text, an
                        // entry of 0 switches an "in" cell to "out", and an entry of 1 switches an
                        // "out" cell to "in".
                        if (cellindex == index && filterlist.Contains(cell.InnerText))
                        {
                            int selection = filterlist.IndexOf(cell.InnerText);
                            if (filter == "in" && (int)filterselection[selection] == 0)
                                att.Value = "out";
                            else if (filter == "out" && (int)filterselection[selection] == 1)
                                att.Value = "in";
                        }
                        // Checked after the toggle and for every filtered cell, so an "out" cell
                        // in another enum column keeps the row out.
                        if (att.Value == "out")
                            filteredout = true;
                    }
                }
                // Recomputed from scratch on every call; rows created in this class always carry a
                // filter attribute.
                row.Attributes["filter"].Value = filteredout ? "out" : "in";
            }
        }

        /// <summary>
        /// colno is by ref because one array of arrays can spread over several columns, which
        /// advances it. infoindex is this info's position in the content list and is used for
        /// second-level wrapping and cell addresses.
        /// </summary>
        protected override void LoadMatrixInfo(XmlDocument doc, ref int colno, MatrixInfo info, int infoindex)
        {
            // The first column starts a fresh load, so row numbering begins again at 0.
            if (colno == 1)
                _totalrows = 0;
            XmlNode labelnode = null;
            XmlNode unitlabelnode = null;
            XmlDocument data = null;
            XmlDocument fontdata = null;
            int rowindex = 0;
            // Zero-based data column index placed in each cell's address; it is incremented as
            // extra array columns are emitted.
            int colindex = ShowLeftLabels ? colno - 2 : colno - 1;

            // Label column: the data is the label list, and the font data is requested for the
            // same number of entries as that list has values.
            if (info == null)
            {
                if (LabelMoniker != null)
                    data = GetLabelMonikerData(false);
                if (LabelFontMoniker != null && data != null)
                {
                    int count = data.SelectSingleNode("value/array").ChildNodes.Count;
                    fontdata = GetLabelFontData(LabelFontMoniker, count);
                }
            }
            else
            {
                if (info.LabelMoniker != null)
                {
                    // Label data comes from GetLabelData, with GetAuxData as the fallback. The
                    // deepest of the three paths present is used: a nested array gives its first
                    // inner value, a flat array its first value, and a scalar the value itself.
                    XmlDocument labeldata = GetLabelData(info.LabelMoniker, info.Moniker, 0);
                    if (labeldata == null)
                        labeldata = GetAuxData(info.LabelMoniker, ViewableReqType.Value);
                    if (labeldata != null)
                    {
                        labelnode = labeldata.SelectSingleNode("value/array/value/array/value");
                        if (labelnode == null)
                            labelnode = labeldata.SelectSingleNode("value/array/value");
                        if (labelnode == null)
                            labelnode = labeldata.SelectSingleNode("value");
                    }
                }
                if (info.UnitTypeMoniker != null)
                {
                    string unitmoniker = info.UnitTypeMoniker;
                    // Collapses a doubled index to a single one before the unit query, so
                    // "A.[].[].U" becomes "A.[].U".
                    if (unitmoniker.Contains(".[].[]"))
                        unitmoniker = unitmoniker.Replace(".[].[]", ".[]");
                    string unitxml = _fieldmgr.GetData(ViewableReqType.Value, unitmoniker, null, null, null, null, null, null);
                    if (!string.IsNullOrEmpty(unitxml))
                    {
                        XmlDocument unitdoc = new XmlDocument();
                        // A null resolver keeps LoadXml from fetching external DTDs or entities
                        // named in the returned text.
                        unitdoc.XmlResolver = null;
                        unitdoc.LoadXml(unitxml);
                        unitlabelnode = unitdoc.SelectSingleNode("value/array/value");
                    }
                }
                data = info.GetData();
                // Reset to one column here; it is incremented below for each further inner array
                // that becomes its own column.
                info.TotalColumn = 1;
            }

            bool hasdata = true;
            // A root attribute HasData="False" still produces cells, but they get empty text and
            // loaded="False".
            if (data != null && data.DocumentElement.HasAttribute("HasData") && data.DocumentElement.Attributes["HasData"].InnerText == "False")
                hasdata = false;

            // Stack count is fixed once, from the first data that arrives. With 25 values and
            // _wrapafter 10 it is (25-1)/10+1 = 3, and more than one stack creates sibling grids.
            // Data without an array gives 1.
            if (_wrapafter > 0 && _nstacks == 0 && data != null)
            {
                XmlNode array = data.SelectSingleNode("value/array");
                if (array != null)
                {
                    _nstacks = (array.ChildNodes.Count - 1) / _wrapafter + 1;
                    if (_nstacks > 1)
                        CreateSiblings();
                }
                else
                    _nstacks = 1;
            }

            // Unit precedence: info.Units first, then non-empty unit label text, then the first
            // Unit element found at the flat path or else inside the first nested array.
            string unit = null;
            string headerunit = null;
            if (info != null && info.Units != null)
                unit = info.Units;
            if (unitlabelnode != null)
                unit = UnitLabelText(unitlabelnode);
            if (unit == null && data != null)
            {
                XmlNode unitnode = data.SelectSingleNode("value/array/value/Unit");
                if (unitnode == null)
                {
                    XmlNode firstvalue = data.SelectSingleNode("value/array/value");
                    if (firstvalue != null)
                        unitnode = firstvalue.SelectSingleNode("array/value/Unit");
                }
                if (unitnode != null)
                    unit = unitnode.InnerText;
            }

            // With ShowUnits "Top", the header shows a unit only if every flat Unit element
            // matches the first; zero or one Unit element counts as the same. With "Both" the unit
            // is always shown.
            bool sameunits = true;
            if (ShowUnits == "Top" && data != null)
            {
                XmlNodeList units = data.SelectNodes("value/array/value/Unit");
                if (units != null && units.Count > 1)
                {
                    for (int n = 1; n < units.Count; n++)
                    {
                        if (!units[0].InnerText.Equals(units[n].InnerText))
                        {
                            sameunits = false;
                            break;
                        }
                    }
                }
            }
            if (ShowUnits == "Top" && sameunits || ShowUnits == "Both")
            {
                if (info != null)
                {
                    // A numeric info with no unit found yet asks the info for its unit.
                    // NoUnitsInLabel "True" keeps the unit out of the header, although the cells
                    // still get it.
                    if (unit == null && info is NumericMatrixInfo && info.Moniker != null)
                        unit = ((NumericMatrixInfo)info).GetUnitOnly(false);
                    if (info.NoUnitsInLabel != "True")
                        headerunit = unit;
                }
                else
                    headerunit = unit;
            }

            // The label column goes into the main grid and into each of the _nstacks-1 subgrids,
            // so every stack has its own labels. Data columns are added only for infos below
            // _wrapafter2 (or when it is 0); later infos reuse those columns in extra rows.
            if (info == null)
            {
                AddColumn(_grid, info, colno, labelnode, headerunit);
                for (int stack = 0; stack < _nstacks - 1; stack++)
                    AddColumn(_subgrids[stack], info, colno, labelnode, headerunit);
            }
            else if (_wrapafter2 == 0 || infoindex < _wrapafter2)
            {
                OdfDataGrid grid = null;
                if (ToAddColumn(colno, ref grid))
                    AddColumn(grid, info, colno, labelnode, headerunit);
            }

            if (data != null)
            {
                XmlNode row = null;
                bool wrapped = false;
                // Second-level wrap: the info goes to row infoindex / _wrapafter2 and column
                // position infoindex % _wrapafter2. For example, with _wrapafter2 3 and infoindex
                // 7 it goes to row 2, position 1, so colno is 3 with left labels. A row not found
                // by its row attribute is appended.
                if (_wrapafter2 > 0 && infoindex >= _wrapafter2)
                {
                    wrapped = true;
                    int wraprow = infoindex / _wrapafter2;
                    int wrapcol = infoindex % _wrapafter2;
                    row = doc.SelectSingleNode("/Data/row[@row='" + wraprow.ToString() + "']");
                    if (row == null)
                    {
                        row = AddElement(doc, doc.DocumentElement, "row", null);
                        AddAttribute(doc, (XmlElement)row, "row", _totalrows.ToString());
                        AddAttribute(doc, (XmlElement)row, "filter", "in");
                        _totalrows++;
                    }
                    if (ShowLeftLabels)
                        colno = wrapcol + 2;
                    else
                        colno = wrapcol + 1;
                }
                else if (colno > 1)
                    row = doc.DocumentElement.FirstChild;

                XmlNode arraynode = null;
                bool multiline = false;
                bool secondlevel = false;
                bool emptyexpand = false;
                XmlNode valuenode = null;
                if (data != null)
                {
                    XmlNode array = data.SelectSingleNode("value/array");
                    if (array != null)
                    {
                        valuenode = array.FirstChild;
                        // Nested arrays are handled in one of three ways. A second-level moniker
                        // takes just the first inner value of each outer element. Otherwise each
                        // inner array becomes its own column starting at its first value, and an
                        // empty inner array gets an empty value so it still yields a cell.
                        // RunDirection "Same" instead gives one row per outer element.
                        if (valuenode != null && valuenode.FirstChild.Name == "array")
                        {
                            if (IsSecondLevel(info.Moniker))
                            {
                                secondlevel = true;
                                valuenode = valuenode.FirstChild.FirstChild;
                            }
                            else
                            {
                                arraynode = valuenode;
                                valuenode = arraynode.FirstChild.FirstChild;
                                if (valuenode == null)
                                {
                                    XmlElement emptyvalue = data.CreateElement("value");
                                    emptyvalue.InnerText = "";
                                    arraynode.FirstChild.AppendChild(emptyvalue);
                                    valuenode = arraynode.FirstChild.FirstChild;
                                }
                                if (info.RunDirection != null)
                                    multiline = info.RunDirection == "Same";
                            }
                        }
                    }
                    else
                    {
                        // Without an array the root node itself is the single value. An attach
                        // info with a "[]" moniker, no Expand and an empty first child sets
                        // emptyexpand, which suppresses the cell.
                        valuenode = data.DocumentElement;
                        if (valuenode.FirstChild != null && string.IsNullOrEmpty(valuenode.FirstChild.InnerText) && info is AttachMatrixInfo && info.Moniker.Contains("[]") && info.Expand == null)
                            emptyexpand = true;
                    }
                }

                // Font entries are walked in step with the values, one per row.
                XmlNode fontnode = null;
                if (fontdata != null)
                {
                    XmlNode fontarray = fontdata.SelectSingleNode("value/array");
                    if (fontarray != null)
                        fontnode = fontarray.FirstChild;
                }

                XmlNode rowlabel = labelnode;
                XmlNodeList leftunits = null;
                // Label column with left units: each label gets the unit of the matching row from
                // the first content info's data, nested values preferred, giving text like "Flow
                // [kg/h]".
                if (ShowUnits == "Left" && info == null)
                {
                    MatrixInfo firstinfo = _content.Length != 0 ? _content[0] : null;
                    if (firstinfo != null)
                    {
                        XmlDocument firstdata = firstinfo.GetData();
                        leftunits = firstdata.SelectNodes("value/array/value/array/value");
                        if (leftunits.Count == 0)
                            leftunits = firstdata.SelectNodes("value/array/value");
                    }
                }

                int unitindex = 0;
                // Runs while a value remains to place, or while in array-column mode with further
                // labels left.
                while (valuenode != null || arraynode != null && (labelnode != null && labelnode.NextSibling != null))
                {
                    // Non-value nodes and the emptyexpand case create no cell, but the walk below
                    // still advances.
                    if (valuenode != null && valuenode.Name == "value" && !emptyexpand)
                    {
                        if (!wrapped)
                        {
                            // Unwrapped mode appends a new row for column 1, or when a later
                            // column runs past the existing rows (row became null after
                            // NextSibling). Worksheet matrices with left labels also write the
                            // next label into col1.
                            if (colno == 1 || row == null)
                            {
                                row = AddElement(doc, doc.DocumentElement, "row", null);
                                AddAttribute(doc, (XmlElement)row, "row", _totalrows.ToString());
                                AddAttribute(doc, (XmlElement)row, "filter", "in");
                                _totalrows++;
                                if (this is WorkSheetMatrix && rowlabel != null && ShowLeftLabels)
                                {
                                    if (row.SelectSingleNode("col1") == null)
                                        AddElement(doc, (XmlElement)row, "col1", rowlabel.FirstChild.InnerText);
                                    rowlabel = rowlabel.NextSibling;
                                }
                            }
                        }

                        string celltext;
                        if (!hasdata)
                            celltext = string.Empty;
                        else if (info == null)
                        {
                            // Label cells take the value's first child text; unitindex advances
                            // once per label cell whether or not a unit was found.
                            celltext = valuenode.FirstChild.InnerText;
                            if (leftunits != null && unitindex < leftunits.Count)
                            {
                                XmlNode leftunit = leftunits[unitindex].SelectSingleNode("Unit");
                                if (leftunit != null)
                                    celltext = celltext + " [" + leftunit.InnerText + "]";
                            }
                            unitindex++;
                        }
                        else if (multiline)
                            celltext = info.GetMultilineCellText(valuenode);
                        else
                            celltext = info.GetCellText(valuenode);

                        // The element name col{colno} is what the column's XPath binding in
                        // AddColumn reads.
                        XmlElement cell = AddElement(doc, (XmlElement)row, "col" + colno.ToString(), celltext);
                        if (!hasdata)
                            AddAttribute(doc, cell, "loaded", "False");
                        SetCellTextAlignment(doc, cell, valuenode, info);
                        // Colour is applied for label cells, for cells not marked view-only
                        // "True", or whenever a background colour moniker is set.
                        if (info == null || info.ViewOnly != "True" || !string.IsNullOrEmpty(info.BGColourMoniker))
                            SetCellColor(doc, cell, valuenode, info);

                        if (fontnode != null)
                        {
                            XmlNode boldnode = fontnode.SelectSingleNode("BoldLabelFont");
                            if (boldnode != null && boldnode.InnerText.Equals("True", StringComparison.OrdinalIgnoreCase))
                            {
                                if (cell.Attributes["fontWeight"] != null)
                                    cell.Attributes["fontWeight"].Value = "Bold";
                                else if (doc != null)
                                    AddAttribute(doc, cell, "fontWeight", "Bold");
                            }
                        }

                        // UnitFromVarType wins over the value's own Unit. With no unit, showUnit
                        // is "false"; a found unit also replaces the running unit used for the
                        // unit attribute of this and later cells.
                        if (info != null)
                        {
                            string cellunit = null;
                            if (info.UnitFromVarType != null)
                                cellunit = info.UnitFromVarType;
                            else
                            {
                                XmlNode cellunitnode = valuenode.SelectSingleNode("Unit");
                                if (cellunitnode != null)
                                    cellunit = cellunitnode.InnerText.Trim();
                            }
                            if (string.IsNullOrEmpty(cellunit))
                                AddAttribute(doc, cell, "showUnit", "false");
                            else
                            {
                                AddAttribute(doc, cell, "showUnit", "true");
                                unit = cellunit;
                            }

                            // Address format is "infoindex rowindex colindex", for example "2 5
                            // 0". ClearCell matches it exactly, and AddCell reads the first part
                            // as column and the second as row.
                            string address = infoindex.ToString() + " " + rowindex.ToString() + " " + colindex.ToString();
                            AddAttribute(doc, cell, "a", address);
                            if (info is EnumMatrixInfo)
                            {
                                AddAttribute(doc, cell, "enum", info.Index.ToString());
                                AddAttribute(doc, cell, "filter", "in");
                            }
                            else if (info is NumericMatrixInfo)
                            {
                                AddAttribute(doc, cell, "info", info.Index.ToString());
                                AddAttribute(doc, cell, "unit", unit);
                            }
                            else if (info is SpreadSheetMatrixInfo)
                            {
                                AddAttribute(doc, cell, "info", info.Index.ToString());
                                // For spreadsheet cells that are not value cells, text after the
                                // first space becomes the unit, so "12.5 kPa" gives "kPa";
                                // otherwise the running unit is used.
                                int space = celltext.IndexOf(' ');
                                if (space >= 0 && !((SpreadSheetMatrixInfo)info).IsValueCell(address))
                                {
                                    unit = celltext.Substring(space + 1);
                                    AddAttribute(doc, cell, "unit", unit);
                                }
                                else
                                    AddAttribute(doc, cell, "unit", unit);
                            }
                            else if (info is FormatMatrixInfo)
                            {
                                XmlNode textnode = valuenode.SelectSingleNode("text");
                                if (textnode != null)
                                    AddAttribute(doc, cell, "format", textnode.InnerText);
                            }
                        }

                        // Only later columns step through existing rows; column 1 makes a new row
                        // for each value instead.
                        if (colno > 1)
                            row = row.NextSibling;
                        rowindex++;
                    }

                    // Second level: step to the next outer element and take the first value of its
                    // inner array.
                    if (secondlevel)
                    {
                        valuenode = valuenode.ParentNode.ParentNode.NextSibling;
                        if (valuenode != null)
                            valuenode = valuenode.FirstChild.FirstChild;
                    }
                    else if (valuenode != null)
                    {
                        valuenode = valuenode.NextSibling;
                        if (fontnode != null)
                            fontnode = fontnode.NextSibling;
                    }

                    // Multiline: step to the next inner array and start from its first value; the
                    // loop ends when there is none.
                    if (multiline)
                    {
                        arraynode = arraynode.NextSibling;
                        if (arraynode == null)
                            break;
                        valuenode = arraynode.FirstChild.FirstChild;
                    }
                    else if (valuenode == null && arraynode != null)
                    {
                        arraynode = arraynode.NextSibling;
                        if (arraynode != null)
                        {
                            colno = colno + 1;
                            if (labelnode != null)
                                labelnode = labelnode.NextSibling;
                            if (unitlabelnode != null)
                                unitlabelnode = unitlabelnode.NextSibling;
                            unit = null;
                            if (unitlabelnode != null)
                                unit = UnitLabelText(unitlabelnode);
                            if (unit == null)
                            {
                                XmlNode arrayunit = arraynode.SelectSingleNode("array/value/Unit");
                                if (arrayunit == null)
                                    arrayunit = arraynode.SelectSingleNode("array/value/array/value/Unit");
                                if (arrayunit != null)
                                    unit = arrayunit.InnerText;
                            }
                            // The header unit here follows only the ShowUnits setting; the
                            // same-units check done above is not repeated for these columns.
                            if (ShowUnits == "Top" || ShowUnits == "Both")
                                headerunit = unit;
                            else
                                headerunit = null;
                            OdfDataGrid columngrid = null;
                            if (ToAddColumn(colno, ref columngrid))
                                AddColumn(columngrid, info, colno, labelnode, headerunit);
                            valuenode = arraynode.FirstChild.FirstChild;
                            row = doc.DocumentElement.FirstChild;
                            colindex++;
                            info.TotalColumn++;
                            rowindex = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a missing or empty first child, so callers fall back to other unit
        /// sources.
        /// </summary>
        private string UnitLabelText(XmlNode unitlabelnode)
        {
            if (unitlabelnode.FirstChild != null && unitlabelnode.FirstChild.InnerText != "")
                return unitlabelnode.FirstChild.InnerText;
            return null;
        }

        /// <summary>
        /// Returns false for any moniker containing "[]" or whose last dot segment is not an
        /// integer, and true otherwise. "S.T.3" gives true, "S.T" gives false, and a moniker with
        /// no dot gives true.
        /// </summary>
        private bool IsSecondLevel(string moniker)
        {
            if (moniker.Contains("[]"))
                return false;
            int dot = moniker.LastIndexOf('.');
            if (dot >= 0)
            {
                int number = 0;
                if (!int.TryParse(moniker.Substring(dot + 1), out number))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one cell to _baseDoc for a new value. The column comes from the first address part,
        /// shifted as in FilterSet (0 becomes col2 with left labels). A rowno at or past _totalrows
        /// appends exactly one row; otherwise the row is looked up by the second address part.
        /// </summary>
        public override void AddCell(MatrixInfo info, int rowno, string address, XmlNode newnode)
        {
            string[] parts = address.Split();
            int col = 0;
            if (int.TryParse(parts[0], out col))
                col += ShowLeftLabels ? 2 : 1;
            XmlNode row;
            if (rowno >= _totalrows)
            {
                row = AddElement(_baseDoc, _baseDoc.DocumentElement, "row", null);
                AddAttribute(_baseDoc, (XmlElement)row, "row", _totalrows.ToString());
                AddAttribute(_baseDoc, (XmlElement)row, "filter", "in");
                _totalrows++;
            }
            else
                row = _baseDoc.SelectSingleNode("Data/row[@row='" + parts[1] + "']");

            // Unlike LoadMatrixInfo, this sets no unit, showUnit or font attributes; only enum and
            // numeric infos get extra attributes.
            string celltext = info.GetCellText(newnode);
            XmlElement cell = AddElement(_baseDoc, (XmlElement)row, "col" + col.ToString(), celltext);
            SetCellTextAlignment(_baseDoc, cell, newnode, info);
            if (info.ViewOnly != "True")
                SetCellColor(_baseDoc, cell, newnode, info);
            AddAttribute(_baseDoc, cell, "a", address);
            if (info is EnumMatrixInfo)
            {
                AddAttribute(_baseDoc, cell, "enum", info.Index.ToString());
                AddAttribute(_baseDoc, cell, "filter", "in");
                return;
            }
            if (info is NumericMatrixInfo)
                AddAttribute(_baseDoc, cell, "info", info.Index.ToString());
        }

        /// <summary>
        /// Removes the first cell whose address matches, and drops its row once empty so no blank
        /// row remains bound to the grid.
        /// </summary>
        public override void ClearCell(MatrixInfo info, string address)
        {
            XmlNode cell = _baseDoc.SelectSingleNode("/Data/row/*[@a='" + address + "']");
            if (cell != null)
            {
                XmlNode row = cell.ParentNode;
                row.RemoveChild(cell);
                if (row.ChildNodes.Count == 0)
                    row.ParentNode.RemoveChild(row);
            }
        }

        /// <summary>
        /// Height equals the first row's actual height times the item count. When the container is
        /// missing or unmeasured (height 1 or less), the cached _rowheight is used instead. Rows of
        /// 20 give 200 for 10 items, and a later fallback gives 21 × 10 = 210; if no row was ever
        /// measured it gives 0.
        /// </summary>
        protected override double GridLoaded()
        {
            double height = 0;
            int count = _grid.Items.Count;
            DataGridRow firstrow = (DataGridRow)_grid.ItemContainerGenerator.ContainerFromIndex(0);
            if (firstrow != null && firstrow.ActualHeight > 1)
            {
                _rowheight = firstrow.ActualHeight + 1;
                height = firstrow.ActualHeight * count;
            }
            else
                height = _rowheight * count;
            return height;
        }

        /// <summary>
        /// Chooses the column type: a checkbox for boolean infos, a text-with-browse column for
        /// text infos with a browse message, and a plain text column otherwise. Button infos
        /// replace it below and return early.
        /// </summary>
        private void AddColumn(OdfDataGrid grid, MatrixInfo info, int colno, XmlNode labelnode, string unit)
        {
            DataGridBoundColumn column;
            bool bold = false;
            if (info is BooleanMatrixInfo)
            {
                column = new OdfDataGridCheckBoxColumn(this, info.ViewOnly);
                column.CellStyle = SetColumnStyle("BooleanMatrixInfo", false, false);
                BooleanMatrixInfo boolinfo = info as BooleanMatrixInfo;
                // Defaults are written back into the info, so later uses of it see the filled
                // icons.
                if (string.IsNullOrEmpty(boolinfo.FalseIcon))
                    boolinfo.FalseIcon = BooleanMatrixInfo.DefaultFalseIcon;
                if (string.IsNullOrEmpty(boolinfo.TrueIcon))
                    boolinfo.TrueIcon = BooleanMatrixInfo.DefaultTrueIcon;
                if (string.IsNullOrEmpty(boolinfo.ThirdStateIcon))
                    boolinfo.ThirdStateIcon = BooleanMatrixInfo.DefaultThirdStateIcon;
                Style checkstyle = BuildImageCheckBoxTemplate(boolinfo);
                column.ElementStyle = checkstyle;
                column.EditingElementStyle = checkstyle;
            }
            else if (info is TextMatrixInfo && ((TextMatrixInfo)info).BrowseButtonMessage != null)
            {
                OdfDataGridTextWithBrowseColumn browsecolumn = new OdfDataGridTextWithBrowseColumn();
                browsecolumn.OdfMatrix = this;
                TextMatrixInfo textinfo = info as TextMatrixInfo;
                if (textinfo.BrowseButtonIcon != null)
                    browsecolumn.BrowseButtonIcon = OdfWidget.GetMappedImage(textinfo.BrowseButtonIcon);
                column = browsecolumn;
            }
            else
            {
                column = new DataGridTextColumn();
                column.CanUserReorder = false;
            }

            // The label column is read-only, and so is any info whose ViewOnly has any non-null
            // value.
            if (info == null || info.ViewOnly != null)
                column.IsReadOnly = true;
            // A default width from CellWidth, reduced by 3; a positive info.Width overrides it
            // below.
            if (CellWidth > 0)
                column.Width = CellWidth - 3;

            Binding binding = new Binding();
            string path = "col" + colno.ToString();
            binding.XPath = path;
            column.Binding = binding;
            if (info != null && info.BoldLabel == "True")
                bold = true;

            // The button column reuses the same binding and takes its header from the label node,
            // else the info label. Its early return skips the shared header style.
            if (info is ButtonInGridMatrixInfo)
            {
                OdfDataGridButtonColumn buttoncolumn = new OdfDataGridButtonColumn(this, info as ButtonInGridMatrixInfo, binding);
                string buttonlabel = null;
                if (labelnode != null)
                    buttonlabel = labelnode.FirstChild.InnerText;
                else if (info.Label != null)
                    buttonlabel = info.Label.ToString().TrimEnd();
                buttoncolumn.Header = new ColumnHeader(this, info, buttonlabel, bold, false);
                if (info.Width > 0)
                    buttoncolumn.Width = info.Width;
                Style cellstyle = new Style();
                cellstyle.TargetType = typeof(DataGridCell);
                cellstyle.BasedOn = Global.resourcedictionary["CellStyle"] as Style;
                buttoncolumn.CellStyle = cellstyle;
                grid.Columns.Add(buttoncolumn);
                return;
            }

            if (info != null)
            {
                if (info is NumericMatrixInfo)
                    column.CanUserSort = false;
                if (info is EnumMatrixInfo)
                {
                    if (labelnode != null)
                        column.Header = new ColumnHeader(this, info, labelnode.FirstChild.InnerText, bold, false);
                    else
                        column.Header = new ColumnHeader(this, info, null, bold, false);
                    column.CellStyle = SetColumnStyle(path, false, false);
                }
                else
                {
                    // Text and browse columns get a cell style keyed by their binding path,
                    // flagged for background colour when a colour moniker is set.
                    if (column is OdfDataGridTextWithBrowseColumn)
                        column.CellStyle = SetColumnStyle(path, !string.IsNullOrEmpty(info.BGColourMoniker), false);
                    if (column is DataGridTextColumn)
                        column.CellStyle = SetColumnStyle(path, !string.IsNullOrEmpty(info.BGColourMoniker), false);
                    string label;
                    if (labelnode != null)
                        label = labelnode.FirstChild.InnerText;
                    else if (info.Label != null)
                        label = info.Label.ToString().TrimEnd();
                    else
                        label = null;
                    // With a unit the header reads, for example, "Temp [C]", and the last argument
                    // is true. A unit with an empty label still sets that flag while the label
                    // stays empty.
                    if (string.IsNullOrEmpty(unit))
                        column.Header = new ColumnHeader(this, info, label, bold, false);
                    else
                    {
                        if (!string.IsNullOrEmpty(label))
                            label = label + " [" + unit + "]";
                        column.Header = new ColumnHeader(this, info, label, bold, true);
                    }
                }
                if (info.Width > 0)
                    column.Width = info.Width - 3;
            }
            else if (LabelWidth > 0)
            {
                if (LabelFontMoniker != null)
                    column.CellStyle = SetColumnStyle("col1", false, false);
                else
                    column.CellStyle = SetColumnStyle(null, false, false);
                column.Header = new ColumnHeader(this, info, null, bold, false);
                column.Width = LabelWidth - 3;
                column.CanUserSort = false;
            }

            // Columns whose header was never set, such as a label column with LabelWidth 0, keep
            // the default header style.
            if (column.Header is ColumnHeader)
                column.HeaderStyle = Global.resourcedictionary["ColumnHeaderStyle"] as Style;
            grid.Columns.Add(column);
        }

        /// <summary>
        /// Builds a checkbox style whose template is a Grid holding three icon elements tagged
        /// True, False and ThirdState. Its opacity is bound to the checkbox's IsEnabled through a
        /// converter, and the content is centred both ways.
        /// </summary>
        private static Style BuildImageCheckBoxTemplate(BooleanMatrixInfo booleanCol)
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(Grid));
            panel.AppendChild(BooleanMatrixInfo.GetIconElementFactory(booleanCol.TrueIcon, "True"));
            panel.AppendChild(BooleanMatrixInfo.GetIconElementFactory(booleanCol.FalseIcon, "False"));
            panel.AppendChild(BooleanMatrixInfo.GetIconElementFactory(booleanCol.ThirdStateIcon, "ThirdState"));
            panel.SetBinding(UIElement.OpacityProperty, new Binding("IsEnabled")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Converter = CheckBoxOpacityConverter.Converter
            });
            ControlTemplate template = new ControlTemplate(typeof(CheckBox));
            template.VisualTree = panel;
            Setter templatesetter = new Setter(Control.TemplateProperty, template);
            return new Style()
            {
                Setters =
                {
                    templatesetter,
                    new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                }
            };
        }

        /// <summary>
        /// Chooses the grid for colno and reports whether that column is still missing. Without
        /// wrapping, it adds when the main grid has fewer than colno columns. With wrapping, stack
        /// s covers colno in (first, last]; for example, _wrapafter 4 with left labels gives stack
        /// 0 columns 2–5 and stack 1 columns 6–9. If no stack matches, it returns false with grid
        /// left at the last stack.
        /// </summary>
        private bool ToAddColumn(int colno, ref OdfDataGrid grid)
        {
            bool add = false;
            if (_wrapafter == 0)
            {
                grid = _grid;
                add = _grid.Columns.Count < colno;
            }
            else
            {
                for (int stack = 0; stack < _nstacks; stack++)
                {
                    int first;
                    if (ShowLeftLabels)
                        first = _wrapafter * stack + 1;
                    else
                        first = _wrapafter * stack;
                    int last = first + _wrapafter;
                    grid = stack == 0 ? _grid : _subgrids[stack - 1];
                    // Counts include the stack's label column, so for colno 6 in stack 1 (first 5)
                    // it adds only while the subgrid has at most one column.
                    add = colno > first && colno <= last && !(grid.Columns.Count > colno - first);
                    if (add)
                        break;
                }
            }
            return add;
        }
    }
}
