/*
 * Builds the XML data document and the DataGrid columns for a matrix whose values run across
 * columns. Each LoadMatrixInfo call adds one or more "row" elements, each holding a label cell
 * "col1" and value cells "col2", "col3" and so on. Grid columns are added only as needed, and when
 * _wrapafter is set they are split across extra sub-grids. When rows load, cells in "bool" and
 * "button" rows are replaced by image check boxes or buttons whose Tag is the cell's "a" address,
 * and clicks flow back through CellDataChanged or SendMessage. Label-column clicks record
 * multi-row selections, and engine track indexes are mapped to grid row and column positions.
 */
namespace Odf2Xaml
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Media;
  using System.Xml;
  using System.Collections.Generic;
  using AspenTech.AspenHysys.Infrastructure;
  using System.Windows.Input;

  public class HMatrix : MatrixBase
  {
	  /// <summary>
	  /// Running count of row elements across the LoadMatrixInfo calls of one load. AddRow writes
	  /// it as the "row" attribute and then increments it; removing an empty row decrements it.
	  /// </summary>
	  private int _totalrows;

    /// <summary>
    /// Runs once per MatrixInfo, with colno counting the calls. It reads the label and data
    /// documents, works out the wrapping and the unit, and adds the first row. On the first call it
    /// also creates the label columns. It then walks the value nodes, writing one cell element per
    /// value and adding grid columns on demand.
    /// </summary>
    protected override void LoadMatrixInfo(XmlDocument doc, ref int colno, MatrixInfo info, int infoindex)
    {
      // Timing
      TimingDebugger.BeingTimingBlock("LoadMatrixInfo.Section1");
	    // Only the first call resets the counter, so row numbers keep increasing across the later
	    // infos of the same load.
	    if (colno == 1)
	    {
		    _totalrows = 0;
	    }


	    XmlNode firstList = null;
      
      XmlDocument labelMonikerDoc = null;
      XmlDocument dataListDoc = null;
      int rowNumberWithoutUnitRow = 0;
      int  columnIndex = 0;

      // Without an info the values come from this widget's own label moniker. With one, the labels
      // come from the info's LabelMoniker and the values from info.GetData().
      if (info == null)
      {
        if (this.LabelMoniker != null)
        {
          dataListDoc = this.GetLabelMonikerData(false);
        }
      }
      else
      {
        if (info.LabelMoniker != null)
        {
          labelMonikerDoc = this.GetLabelData(info.LabelMoniker, info.Moniker, 0);
        
          if (labelMonikerDoc != null)
          {
            firstList = labelMonikerDoc.DocumentElement;

            // When the labels are wrapped in an array, this steps into its first element, so
            // firstList is the label node for the first row. It is moved on with NextSibling each
            // time a new row starts.
            if (firstList.FirstChild.Name == "array")
            {
              firstList = firstList.FirstChild.FirstChild;
            }
          }
        }

        dataListDoc = info.GetData();
      }

      bool inputEnabled = true;

      if (dataListDoc != null)
      {
          // A root attribute HasData="False" blanks every cell's text below and marks each cell
          // loaded="False".
          if (dataListDoc.DocumentElement.HasAttribute("HasData") &&
              dataListDoc.DocumentElement.Attributes["HasData"].InnerText == "False")
          {
              inputEnabled = false;
          }
      }

      TimingDebugger.EndTimingBlock();

      // The wrapping is worked out only once, because _nstacks stays nonzero afterwards. Example:
      // 7 values with _wrapafter 3 give ceil(7/3) = 3 stacks, so CreateSiblings makes the extra
      // grids. Without a value/array node there is a single stack.
      if ((_wrapafter > 0) && (_nstacks == 0) && (dataListDoc != null))
      { // columns have not been wrapped yet
        XmlNode dataArray = dataListDoc.SelectSingleNode("value/array");
        if (dataArray != null)
        {
          _nstacks = (int)Math.Ceiling((double)dataArray.ChildNodes.Count / (double)_wrapafter);
          if (_nstacks > 1)
          { // now create our new stacks
            CreateSiblings();
          }
        }
        else
        {
          _nstacks = 1;
        }
      }

      TimingDebugger.BeingTimingBlock("LoadMatrixInfo.Units begin");
      string unit = null;
      XmlNode unitList = null;

      // The unit comes from info.Units first, then from the first Unit node in the data (directly
      // or inside a nested array). The numeric unit lookup is used only when no unit node list was
      // found. NoUnitsInLabel="True" clears whatever unit was found.
      if (ShowUnits == "Left" || ShowUnits == "Both")
      {
        if (dataListDoc != null)
        {
          if (info != null && info.Units != null)
          {
            unit = info.Units;
          }

          if (unit == null)
          {
            if (dataListDoc.DocumentElement.FirstChild.Name == "array")
            {
              unitList = dataListDoc.DocumentElement.FirstChild.FirstChild;
            }
            else
            {
              unitList = dataListDoc.DocumentElement;
            }

            if (unitList != null)
            {
              XmlNode firstUnitNode = unitList.SelectSingleNode("Unit | array/value/Unit");
              
              if (firstUnitNode != null)
              {
                unit = firstUnitNode.InnerText;
              }
              else if (info != null)
              {
                unit = info.Units;
              }
            }
            else if (info != null && (info is NumericMatrixInfo) && 
              info.Moniker != null)
            {
              unit = ((NumericMatrixInfo)info).GetUnitOnly(false);
            }
          }

          if (info != null && info.NoUnitsInLabel == "True")
          {
            unit = null;
          }
        }
      }

      // The first row is added before any value is read, even when there is no data document. It
      // is removed again only in the empty two-dimensional case below.
      XmlElement row = this.AddRow(doc, info, firstList, unit, infoindex, rowNumberWithoutUnitRow, ref columnIndex);
      TimingDebugger.EndTimingBlock();

      // Timing
      TimingDebugger.BeingTimingBlock("LoadMatrixInfo.Create label Columns");
      // Label columns are created only on the first info. The main grid gets a column bound to
      // "col1", and each of the _nstacks - 1 sub-grids gets its own label column sharing the same
      // binding.
      if (colno == 1 && LabelWidth > 0)
      {
        var labelBinding = new Binding();
        labelBinding.XPath = "col1";

        var labelcolumn = new DataGridTextColumn();

        if (!Stacked && !_noheader)
        {
          labelcolumn.Header = new EmptyHeader(this, null);
        }
      
        labelcolumn.IsReadOnly = true;
        if (LabelWidth > 0)
        {
          labelcolumn.Width = LabelWidth - 3; // -3 to prevent horizontal scrollbar
        }
        labelcolumn.Binding = labelBinding;
        // _labelcolumn is set by AddRow once a label cell has been written. It selects the label
        // style, which is called with no column name.
        if (_labelcolumn)
        {
          labelcolumn.CellStyle = this.SetColumnStyle(null, false, true);
        }
        else
        {
          labelcolumn.CellStyle = this.SetColumnStyle("col1", false, false);
        }

        _grid.Columns.Add(labelcolumn);

        for (int i = 0; i < _nstacks - 1; i++)
        {
          var stackLabelColumn = new DataGridTextColumn();
          stackLabelColumn.IsReadOnly = true;
          if (LabelWidth > 0)
          {
            stackLabelColumn.Width = LabelWidth - 3; // -3 to prevent horizontal scrollbar
          }
          stackLabelColumn.Binding = labelBinding;
          stackLabelColumn.CellStyle = this.SetColumnStyle(null, false, true);
          _subgrids[i].Columns.Add(stackLabelColumn);
        }
      }
      TimingDebugger.EndTimingBlock();

      if (dataListDoc != null)
      {
        // index is the column position of the next value. It starts at 1 when a label column holds
        // "col1", so the first value becomes "col2".
        int index = LabelWidth > 0 ? 1 : 0;
        bool run_same_name = false;
        XmlNode colList = null;
        XmlNode rowList = null;
        
        // Under value/array, either each child is a single value (one row), or each child wraps an
        // inner array. In the second case colList walks the outer children and rowList walks the
        // values inside the current one.
        XmlNode dlt = dataListDoc.SelectSingleNode("value/array");
        if (dlt != null)
        {
          rowList = dlt.FirstChild;
          if (rowList != null && rowList.FirstChild.Name == "array")
          {
            colList = rowList;
            rowList = rowList.FirstChild.FirstChild;

            if (info != null && info.RunDirection != null)
            {
              // RunDirection "Same" reads just the first value of each inner array and places them
              // all on one row, using the multiline cell text.
              run_same_name = info.RunDirection == "Same";
            }
          }
			    else if (rowList == null && info != null && info.NumRunningDim() == 2)
			    {
				    // _totalrows is decremented to undo the increment made by AddRow.
				    doc.DocumentElement.RemoveChild(row); // The row is empty so remove it
				    _totalrows--;
				    return;
			    }
        }
        else
        {
          rowList = dataListDoc.DocumentElement;
          // For an attach info whose moniker contains "[]", an empty first child means there are
          // no items, so no value cells are created.
          if (info is AttachMatrixInfo && info.Moniker.Contains("[]") && rowList.FirstChild != null &&
            string.IsNullOrEmpty(rowList.FirstChild.InnerText))
          {
            rowList = null;
          }
        }


        // Timing
        TimingDebugger.BeingTimingBlock("LoadMatrixInfo.Create Column");
        while (rowList != null)
        {
          // Only "value" elements produce cells. Other siblings are stepped over without using a
          // column position.
          if (rowList.Name == "value")
          {
            index++;

            string text;
            // The text is chosen in this order: blank when input is disabled, otherwise the
            // widget's own formatting, the multiline text for "Same" runs, or the info's cell
            // text.
            if (!inputEnabled)
            {
              text = string.Empty;              
            }
            else if (info == null)
            {
              text = this.GetCellText(rowList);
            }
            else if (run_same_name)
            {
              text = info.GetMultilineCellText(rowList);
            }
            else
            {
              text = info.GetCellText(rowList);
            }

            bool addcolumn = false;
            OdfDataGrid grid = null;
            // Without wrapping, a column is added only while the grid has fewer columns than
            // index, so later rows reuse the columns made by the first row. With wrapping and a
            // label column, _wrapafter 3 gives stack 0 the indexes 2 to 4 and stack 1 the indexes
            // 5 to 7. A stack adds a column while its count (which includes its label column) is
            // at most index - firstcol.
            if (_wrapafter == 0)
            {
              grid = _grid;
              addcolumn = (_grid.Columns.Count < index);
            }
            else
            {
              for (int i = 0; i < _nstacks; i++)
              {
                int firstcol = _wrapafter * i + 1;
                int lastcol = firstcol + _wrapafter;
                
                grid = (i == 0) ? _grid : _subgrids[i - 1];

                addcolumn = (index > firstcol) && (index <= lastcol) && 
                            (grid.Columns.Count <= (index - firstcol));

                if (addcolumn)
                {
                  break;
                }
              }
            }

            if (addcolumn)
            {
              var binding = new Binding();
              string colname = "col" + index.ToString();
              binding.XPath = colname;
              var ctemp = new DataGridTextColumn();
              if (!this.Stacked && !_noheader)
              {
                ctemp.Header = new EmptyHeader(this, text);
              }
              if (CellWidth > 0)
              {
					      ctemp.Width = CellWidth - 3; // -3 to prevent horizontal scrollbar
              }
              ctemp.Binding = binding;
              ctemp.CellStyle = this.SetColumnStyle(colname, false, false);
              grid.Columns.Add(ctemp);
            }

            // The cell element is named after the column it binds to, and its text is trimmed.
            var profilenode = AddElement(doc, row, "col" + index.ToString(), string.IsNullOrEmpty(text) ? text : text.Trim());

            if (!inputEnabled)
            {
              AddAttribute(doc, profilenode, "loaded", "False");
            }

            SetCellTextAlignment(doc, profilenode, rowList, info);
            if (info != null && info.ViewOnly != "True")
            {
              SetCellColor(doc, profilenode, rowList, info);
            }
            if (info != null)
            {
              // The "a" address is "infoindex column row". Check boxes and buttons later use it as
              // their Tag, and a label cell carries -1 as its column.
              string alist = infoindex.ToString() + " " + columnIndex.ToString() + " " + rowNumberWithoutUnitRow.ToString();
              AddAttribute(doc, profilenode, "a", alist);
              
              string cellUnitStr = null;
              // The cell's unit comes from UnitFromVarType if set, otherwise from the value's own
              // Unit child. Only a non-empty unit sets showUnit to true.
              if (info.UnitFromVarType != null)
              {
                cellUnitStr = info.UnitFromVarType;
              }
              else if (rowList.SelectSingleNode("Unit") != null)
              {
                cellUnitStr = rowList.SelectSingleNode("Unit").InnerText;
              }

              if (cellUnitStr != null && !string.IsNullOrEmpty(cellUnitStr))
              {
                AddAttribute(doc, profilenode, "unit", cellUnitStr);
                AddAttribute(doc, profilenode, "showUnit", "true");
              }
              else
              {
                AddAttribute(doc, profilenode, "showUnit", "false");
              }
            }

            columnIndex++;
          }

          // In a "Same" run the loop moves to the next outer array and takes its first value,
          // staying on the same row, and it stops when the outer arrays run out.
          rowList = rowList.NextSibling;
          if (run_same_name)
          {
            colList = colList.NextSibling;
            if (colList == null)
            {
              break;
            }

            rowList = colList.FirstChild.FirstChild;
          }
          else
          {
            // When the current inner array is used up, the next outer array starts a new row.
            // index is reset, the label and unit nodes advance in step, the row number goes up by
            // one and columnIndex goes back to 0.
            if (rowList == null && colList != null)
            {
              colList = colList.NextSibling;
              if (colList != null)
              {
                index = LabelWidth > 0 ? 1 : 0;
                if (firstList != null)
                {
                  firstList = firstList.NextSibling;
                }
                if (unitList != null)
                {
                  unitList = unitList.NextSibling;
                }
                unit = null;
                if (unitList != null)
                {
                  XmlNode untNode = unitList.SelectSingleNode("Unit | array/value/Unit");
                  if (untNode != null)
                  {
                    unit = untNode.InnerText;
                  }
                }

                rowNumberWithoutUnitRow++;
                columnIndex = 0;
                row = this.AddRow(doc, info, firstList, unit, infoindex, rowNumberWithoutUnitRow, ref columnIndex);
                rowList = colList.FirstChild.FirstChild;
              }
            }
          }
        }

        // Timing
        TimingDebugger.EndTimingBlock();
      }
    }

    /// <summary>
    /// Rows follow the X track moniker and columns follow the Y one, matching GetRowFromMoniker and
    /// GetColumnFromMoniker.
    /// </summary>
    protected override string GetTrackRowMoniker()
    {
      return this.TrackSpecXMoniker;
    }

    protected override string GetTrackColumnMoniker()
    {
      return this.TrackSpecYMoniker;
    }


    /// <summary>
    /// Returns the height of the realized first row times the number of row elements; for example 5
    /// rows of 22 give 110. It returns 0 when there is no document or row 0 has no container yet.
    /// </summary>
    protected override double GridLoaded()
    {
      double height = 0;

      if (_baseDoc != null)
      {
        int rowcount = _baseDoc.SelectNodes("/Data/row").Count;
        var gridrow = (DataGridRow)_grid.ItemContainerGenerator.ContainerFromIndex(0);
        if (gridrow != null)
        {
          height = gridrow.ActualHeight * rowcount;
        }
      }

      return height;
    }

    protected override void GridLoadingRow(DataGridRow gridrow)
    {
      // Added because if the grid is loading the rows in the background, the grid might move
      // before we set the click event for the image check box and we might miss the click.
      gridrow.Loaded += gridrow_Loaded; 

      // The style is applied now and again on Loaded. Cells whose content is not yet available are
      // skipped by the null check in gridrow_ApplyCellStyle, so the second pass picks them up.
      this.gridrow_ApplyCellStyle(gridrow);
    }

    void gridrow_Loaded(object sender, RoutedEventArgs e)
    {
      var gridrow = (DataGridRow)sender;
      this.gridrow_ApplyCellStyle(gridrow);
    }

    /// <summary>
    /// For each column, the column's SortMemberPath is used as an XPath to find that column's cell
    /// element in the row node, and label cells are skipped. In rows marked "bool" the cell content
    /// is replaced by a check box, and in rows marked "button" by a button. A cell's
    /// isEnable="false" disables the control.
    /// </summary>
    void gridrow_ApplyCellStyle(DataGridRow gridrow)
    {
      DataGrid grid = this.GetDataGridFromChild(gridrow);
      if (gridrow.DataContext is XmlNode)
      {
        var context = (XmlNode)gridrow.DataContext;

        for (int i = 0; i < grid.Columns.Count; i++)
        {
          var colnode = context.SelectSingleNode(grid.Columns[i].SortMemberPath) as XmlElement;
          if (colnode != null && colnode.Attributes["label"] == null)
          {
            FrameworkElement fwelement = grid.Columns[i].GetCellContent(gridrow);
            if (fwelement != null)
            {
              var cell = (DataGridCell)fwelement.Parent;
              if (context.Attributes["bool"] != null)
              {
                var checkbox = GetCheckBoxCell(context, colnode, cell);

                if (colnode.Attributes["isEnable"] != null &&
                    colnode.Attributes["isEnable"].InnerText == "false")
                {
                  checkbox.IsEnabled = false;
                }

                if (colnode.Attributes["a"] != null)
                {
                  checkbox.Tag = colnode.Attributes["a"].Value;
                  // Check boxes are keyed by their "a" address. A row that is built again replaces
                  // the old entry rather than adding a duplicate key.
                  if (_checkboxes.Contains(checkbox.Tag))
                  {
                    _checkboxes[checkbox.Tag] = checkbox;
                  }
                  else
                  {
                    _checkboxes.Add(checkbox.Tag, checkbox);
                  }
                }
              }
              else if (context.Attributes["button"] != null)
              {
                var button = GetDataGridCellButton(context, colnode, cell);
                if (colnode.Attributes["isEnable"] != null &&
                    colnode.Attributes["isEnable"].InnerText == "false")
                {
                  button.IsEnabled = false;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// When a row is unloaded, the content of each realized cell is cleared and the Loaded handler
    /// is detached, so the generated check boxes and buttons are released.
    /// </summary>
    protected override void GridUnloadingRow(DataGridRow row)
    {
      foreach (var col in GetDataGridFromChild(row).Columns)
      {
        if (col != null && row.DataContext is XmlNode)
        {
          var context = (XmlNode)row.DataContext;
          var colnode = context.SelectSingleNode(col.SortMemberPath);
          var fwelement = col.GetCellContent(row);
          if (fwelement != null)
          {
            var cell = (DataGridCell)fwelement.Parent;
            cell.Content = null;
            row.Loaded -= this.gridrow_Loaded;
          }
        }
      }
    }


    /// <summary>
    /// The true, false and third-state icons come from the row's attributes, falling back to the
    /// BooleanMatrixInfo defaults. The initial state comes from the cell text, and clicks go to
    /// checkbox_Checked. The check box sits in a borderless Border 2 smaller than the cell, so a
    /// 24-high cell gives 22 and cells of 2 or less give 0.
    /// </summary>
    ImageCheckBox GetCheckBoxCell(XmlNode context, XmlNode colnode, DataGridCell cell)
    {
      string trueiconfile = null;
      if (context.Attributes["trueIcon"] == null)
      {
        trueiconfile = BooleanMatrixInfo.DefaultTrueIcon;
      }
      else
      {
        trueiconfile = context.Attributes["trueIcon"].Value;
      }
      string falseiconfile  = null; 
      if (context.Attributes["falseIcon"] == null)
      {
        falseiconfile = BooleanMatrixInfo.DefaultFalseIcon;
      }
      else
      {
        falseiconfile = context.Attributes["falseIcon"].Value;
      }
      string thirdstateiconfile = null;
      if (context.Attributes["thirdStateIcon"] == null)
      {
        thirdstateiconfile = BooleanMatrixInfo.DefaultThirdStateIcon;
      }
      else
      {
        thirdstateiconfile = context.Attributes["thirdStateIcon"].Value;
      }

      var checkbox = new ImageCheckBox();
      checkbox.TrueIcon = BooleanMatrixInfo.GetIconImage(trueiconfile);
      checkbox.FalseIcon = BooleanMatrixInfo.GetIconImage(falseiconfile);
      checkbox.ThirdStateIcon = BooleanMatrixInfo.GetIconImage(thirdstateiconfile);
      checkbox.Template = Global.resourcedictionary["imageCheckBoxTemplate"] as ControlTemplate;
      checkbox.HorizontalAlignment = HorizontalAlignment.Center;
      checkbox.VerticalAlignment = VerticalAlignment.Center;
      BooleanMatrixInfo.SetCheckedFromValue(colnode.InnerText, checkbox);
      checkbox.Click += this.checkbox_Checked;
      var b = new Border();
		  b.Height = cell.ActualHeight > 2 ? cell.ActualHeight - 2 : 0; // subtract 2 so it doesn't cutoff the border
      b.BorderThickness = new Thickness(0);
      b.Child = checkbox;
      cell.Content = b;

      return checkbox;
    }

    /// <summary>
    /// The button's Tag is the cell's "a" address, which btn_Pressed sends on. If the row names an
    /// image file, the button shows that image and is centred. Otherwise the style binds its
    /// content to the cell element by name, and it stretches to fill the cell.
    /// </summary>
    System.Windows.Controls.Button GetDataGridCellButton(XmlNode context, XmlNode colnode, DataGridCell cell)
    {
      var btn = new System.Windows.Controls.Button();
      btn.Click += this.btn_Pressed;
      var buttonstyle = new Style(typeof(System.Windows.Controls.Button), Global.resourcedictionary["Button"] as Style);
      if (colnode.Attributes["a"] != null)
      {
        btn.Tag = colnode.Attributes["a"].Value;
      }


      if (context.Attributes["imagefile"] != null)
      {
        ImageSource source = OdfWidget.GetImageSource(context.Attributes["imagefile"].Value);
        if (source != null)
        {
          var image = new Image
          {
            Source = source
          };
          btn.Content = image;
        }
        btn.HorizontalAlignment = HorizontalAlignment.Center;
      }
      else
      {
        var contentsetter = new Setter(System.Windows.Controls.Button.ContentProperty, new Binding() { XPath = colnode.Name });
        buttonstyle.Setters.Add(contentsetter);
        btn.HorizontalAlignment = HorizontalAlignment.Stretch;
      }

      btn.VerticalAlignment = VerticalAlignment.Stretch;

      var b = new Border();
      b.BorderThickness = new Thickness(0);
      b.Child = btn;
      cell.Content = b;

      btn.Style = buttonstyle;
      return btn;
    }

    /// <summary>
    /// Only clicks on the first displayed column while _selectedStarted rebuild _selectedrows.
    /// Shift selects the range between the lowest selected index and the clicked row, so selected 2
    /// and clicked 5 gives 2 to 5. Control keeps the current selection and adds the clicked row. A
    /// plain click records only the clicked row.
    /// </summary>
    protected override void Cell_PreviewLeftDown(object sender, MouseButtonEventArgs e)
    {
      base.Cell_PreviewLeftDown(sender, e);
      var cell = sender as DataGridCell;
      var grid = this.GetDataGridFromChild(cell);

      if (grid != null && cell != null && cell.Column.DisplayIndex == 0 && _selectedStarted)
      {

        FrameworkElement parent = cell;
        while (parent != null && parent.GetType() != typeof(DataGridRow))
          parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;

        if (parent == null) return;

        var row = parent as System.Windows.Controls.DataGridRow;

        var rowIndex = grid.ItemContainerGenerator.IndexFromContainer(row);
        var ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        var shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

        _selectedrows.Clear();
        if (shiftPressed && grid.SelectedItems.Count > 0 && grid.Items != null)
        {
          // If no selected item has a realized container, the list is empty and FirstOrDefault
          // gives 0, so the range starts at row 0.
          var firstIndex = GetSelectedRowIds(grid).OrderBy(x => x).FirstOrDefault();
          var start = Math.Min(firstIndex, rowIndex);
          var end = Math.Max(firstIndex, rowIndex);

          for (int i = start; i <= end; i++)
          {
            _selectedrows.Add(i);
          }
        }
        else
        {
          if (ctrlPressed)
          {
            var selected = GetSelectedRowIds(grid);
            _selectedrows.AddRange(selected);
          }
          _selectedrows.Add(rowIndex);
        }
      }

      //We need to make sure the second click
      //gets passed off to the drag drop code,
      //but we also need the double click to be 
      //detected as a double-click.
      if (e.ClickCount == 2 && e.Handled)
      {
        e.Handled = false;
      }
    }

    /// <summary>
    /// Only items with a generated container and a non-negative index are counted, so selected rows
    /// that have not been realized are left out.
    /// </summary>
    private List<int> GetSelectedRowIds(DataGrid grid)
    {
      var selectedRowIds = new List<int>();

      foreach (var item in grid.SelectedItems)
      {
        var row = grid.ItemContainerGenerator.ContainerFromItem(item);
        if (row != null)
        {
          int rowIndex = grid.ItemContainerGenerator.IndexFromContainer(row);
          if (rowIndex >= 0)
          {
            selectedRowIds.Add(rowIndex);
          }
        }
      }
      return selectedRowIds;
    }

    /// <summary>
    /// Appends a row element numbered from _totalrows with filter "in". An attribute named after
    /// the info type carries info.Index, and numeric rows also carry the unit. A label is written
    /// only when LabelWidth &gt; 0, and the unit is added in brackets, so "Temperature" with unit
    /// "C" becomes "Temperature [C]". That text is also stored back into LabelWithUnits.
    /// </summary>
    private XmlElement AddRow(XmlDocument doc, MatrixInfo info, XmlNode labelnode, string unit, int infoindex, int rowindex, ref int colindex)
    {
      var row = this.AddElement(doc, doc.DocumentElement, "row", null);
      AddAttribute(doc, row, "row", _totalrows.ToString());
      AddAttribute(doc, row, "filter", "in");
		  _totalrows++;

      if (info is EnumMatrixInfo)
      {
        AddAttribute(doc, row, "enum", info.Index.ToString());
      }
      else if (info is BooleanMatrixInfo)
      {
        AddAttribute(doc, row, "bool", info.Index.ToString());

        var boolInfo = info as BooleanMatrixInfo;
        if (!string.IsNullOrEmpty(boolInfo.TrueIcon))
        {
          AddAttribute(doc, row, "trueIcon", boolInfo.TrueIcon);
          AddAttribute(doc, row, "falseIcon", boolInfo.FalseIcon);
          AddAttribute(doc, row, "thirdStateIcon", boolInfo.ThirdStateIcon);
        }
      }
      else if (info is NumericMatrixInfo)
      {
        AddAttribute(doc, row, "info", info.Index.ToString());
        AddAttribute(doc, row, "unit", unit);
      }
      else if (info is ButtonInGridMatrixInfo)
      {
        AddAttribute(doc, row, "button", info.Index.ToString());

        var imageFileName = (info as ButtonInGridMatrixInfo).ImageFileName;
        if (!string.IsNullOrEmpty(imageFileName))
        {
          AddAttribute(doc, row, "imagefile", imageFileName);
        }
      }

      string label = null;
      if (labelnode != null)
      {
        label = labelnode.FirstChild.InnerText;
      }
      else if (info != null)
      {
        label = info.Label;
      }
      if (label != null && LabelWidth > 0)
      {
        // TrimEnd with an empty character array trims trailing white space.
        label = label.TrimEnd(new char[] { });
        if (!string.IsNullOrEmpty(unit))
        {
          label = label + " [" + unit + "]";
          info.LabelWithUnits = label;
        }
        _labelcolumn = true;
        var profilenode = this.AddElement(doc, row, "col1", label);
        AddAttribute(doc, profilenode, "label", "true");
        string alist = infoindex.ToString() + " -1 " + rowindex.ToString();
        AddAttribute(doc, profilenode, "a", alist);
        if (info.BoldLabel == "True")
        {
          AddAttribute(doc, profilenode, "fontWeight", "Bold");
          AddAttribute(doc, row, "BoldLabel", "true");
        }
      }

      return row;
    }

    /// <summary>
    /// Nothing is sent while _cellmodified is set or the check box has no tag. Checked sends "1.0"
    /// and anything else, including the third state, sends "0.0". The value is formatted with the
    /// invariant culture and keyed by the tag address.
    /// </summary>
    private void checkbox_Checked(object sender, RoutedEventArgs e)
    {
      var checkbox = (CheckBox)sender;
        if (checkbox.Tag != null && !_cellmodified)
        {
          double newvalue = 0;
          string tag = (string)checkbox.Tag;
          string moniker = tag;

          if (checkbox.IsChecked.HasValue && checkbox.IsChecked == true)
          {
				    newvalue = 1; // Yes
          }
          else
          {
            newvalue = 0; // No
          }

          this.CellDataChanged(moniker, newvalue.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    void btn_Pressed(object sender, RoutedEventArgs e)
    {
      var btn = sender as System.Windows.Controls.Button;
      if (btn != null && btn.Tag is string)
      {
        this.SendMessage((string)btn.Tag);
      }
    }

    /// <summary>
    /// Reselects only when the engine's position differs from _currow or _curcol, clearing the
    /// earlier selection first.
    /// </summary>
    protected override void SelectCellFromMoniker()
    {
      int rowindex = this.GetRowFromMoniker();
      int colindex = this.GetColumnFromMoniker();
      if (rowindex != _currow || colindex != _curcol)
      {
        if (_grid != null && _grid.SelectedCells.Count > 0)
        {
          _grid.SelectedCells.Clear();
        }

        this.SelectCell(colindex, rowindex);
      }
    }

    /// <summary>
    /// -1 from the engine means there is no track index, so _curcol is kept. Otherwise the index is
    /// shifted past the label column; for example engine 2 with labels shown gives 3. An index
    /// still at 0 is moved to 1 when labels are shown.
    /// </summary>
    protected override int GetColumnFromMoniker()
    {
      int index = _curcol;

      int curarrayindex = this.GetTrackSpecValueFromEngine(this.TrackSpecYMoniker);
      if (curarrayindex != -1)
      {
        index = curarrayindex;
        if (this.ShowLeftLabels || LabelWidth > 0)
        {
          index++;
        }
      }

      if (index == 0)
      {
        if (this.ShowLeftLabels || LabelWidth > 0)
        {
          index++;
        }
      }

      return index;
    }

    /// <summary>
    /// Works like GetColumnFromMoniker, but the shift applies only when top labels are shown and a
    /// label moniker exists.
    /// </summary>
    protected override int GetRowFromMoniker()
    {
      int index = _currow;

      int curarrayindex = this.GetTrackSpecValueFromEngine(this.TrackSpecXMoniker);
      if (curarrayindex != -1)
      {
        index = curarrayindex;
        if (this.ShowLabels && this.LabelMoniker != null)
        {
          index++;
        }

      }

      if (index == 0 && this.ShowLabels && this.LabelMoniker != null)
      {
        index++;
      }

      return index;
    }

  }
}
