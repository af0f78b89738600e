/*
 * Supplies the label column of a matrix grid, producing each row's label cell with its text, font
 * weight and tooltip. A row that carries a transposed field takes its label, bold flag, tooltip
 * and monikers from that field. Other rows index into two lists of labels and font weights, which
 * TryInitializeLabels reads once from the host as XML arrays and caches. OnViewUpdated drops both
 * caches so the next lookup reads them again. Cells are built in CreateDataCellInternal, which the
 * base CreateDataCell calls after its null check on the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using AspenTech.Engineering.GridControls;
using System.Xml.XPath;

namespace Odf2Xaml.Matrix2
{
  public class MatrixLabelDataColumn : MatrixDataColumn
  {
    #region Properties

    public string LabelMoniker { get; private set; }

    public string LabelFontMoniker { get; private set; }

    /// <summary>
    /// True when any cached label contains a line feed. In a transposed layout this getter never
    /// loads labels itself, so it stays false unless labels were already cached.
    /// </summary>
    public bool HasMultilinesInSingleRow
    {
      get
      {
        if (_labels == null && !OwnerWidget.IsTransposed)
        {
          TryInitializeLabels();
        }

        if (_labels != null)
        {
          return _labels.FirstOrDefault(s => s.Contains('\n')) != null;
        }

        return false;
      }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Label texts, one per child of the host's "array" element, indexed by row position; null
    /// until loaded or when the host returned no usable label data.
    /// </summary>
    private List<string> _labels;
    /// <summary>
    /// Font weights parallel to _labels, preset to Normal for each label and replaced wholesale
    /// when LabelFontMoniker yields data, so its length can differ from _labels.
    /// </summary>
    private List<FontWeight> _labelFonts;

    #endregion

    #region Public Methods

    public MatrixLabelDataColumn(MatrixWidget ownerWidget, string labelMoniker, string labelFontMoniker)
        : base(ownerWidget)
    {
      LabelMoniker = labelMoniker;
      LabelFontMoniker = labelFontMoniker;
    }

    /// <summary>
    /// A LabelWidth of zero or less leaves the column's current width untouched.
    /// </summary>
    public override void Initialize()
    {
      if (OwnerWidget.LabelWidth > 0)
      {
        Width = OwnerWidget.LabelWidth;
      }
    }

    public override void OnViewUpdated()
    {
      // Clearing both caches forces TryInitializeLabels to query the host again on the next label
      // lookup.
      _labels = null;
      _labelFonts = null;
      base.OnViewUpdated();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns null when no label is found for the row, so this column then supplies no cell for
    /// it.
    /// </summary>
    protected override IDataCell CreateDataCellInternal(MatrixDataRow row)
    {
      var labels = FindRowLabel(row);

      if (labels != null)
      {
        var dc = DataRow.CreateDataCell(labels, true, null, default(CellUIType), null, MatrixWidget.LabelCellBackground);

        // FindRowLabel runs first, which for rows without a transposed field loads the caches that
        // FindRowFontWeight reads from _labelFonts.
        dc.FontWeight = FindRowFontWeight(row);

        if (row.IsTransposedHeaderRow)
        {
          dc.Background = MatrixWidget.HeaderCellBackground;
        }
        else if (row.TransposedField!=null)
        {
          dc.Tooltip = GetTooltip(row);
        }
        // Transposed header rows get no tooltip; any other row without one falls back to its own
        // label text.
        if (!row.IsTransposedHeaderRow && dc.Tooltip == null)
        {
          dc.Tooltip = labels;
        }

        return dc;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Rows with a transposed field ask that field for the text, passing FieldSubDimension for
    /// two-dimensional fields; other rows index the cached labels.
    /// </summary>
    private string FindRowLabel(MatrixDataRow row)
    {
      if (row.TransposedField != null)
      {
        if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.Two)
        {
          return row.TransposedField.GetLabelText(OwnerWidget, row.FieldSubDimension);
        }
        else
        {
          return row.TransposedField.GetLabelText(OwnerWidget);
        }
      }

      TryInitializeLabels();
      if (_labels != null)
      {
        var rowIndex = row.RowIndex;
        // When regular fields wrap, the row's position in DataTable.Rows replaces RowIndex as the
        // list index.
        if (OwnerWidget.GetRegularFieldsWrapAfter(false) > 0)
        {
          rowIndex = row.DataTable.Rows.IndexOf(row);
        }

        // Guards the lookup: with three cached labels, a row index of 5 yields null.
        if (_labels.Count > rowIndex)
        {
          return _labels[rowIndex];
        }
      }

      return null;
    }

    /// <summary>
    /// A transposed field is bold only when BoldLabel is exactly "True"; otherwise the weight comes
    /// from _labelFonts using the same index rule as FindRowLabel, defaulting to Normal.
    /// </summary>
    private FontWeight FindRowFontWeight(MatrixDataRow row)
    {
      if (row.TransposedField != null && row.TransposedField.BoldLabel == "True")
      {
        return FontWeights.Bold;
      }

      if (_labelFonts != null)
      {
        var rowIndex = row.RowIndex;
        if (OwnerWidget.GetRegularFieldsWrapAfter(false) > 0)
        {
          rowIndex = row.DataTable.Rows.IndexOf(row);
        }

        if (_labelFonts.Count > rowIndex)
        {
          return _labelFonts[rowIndex];
        }
      }

      return FontWeights.Normal;
    }

    /// <summary>
    /// Only transposed rows have a cell moniker, filled according to field dimension: zero uses the
    /// moniker as is, one fills it with -1, and two fills it with FieldSubDimension and -1.
    /// </summary>
    protected override string GetCellMonikerInternal(MatrixDataRow row)
    {
      if (row.TransposedField != null)
      {
        if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.Zero)
        {
          return row.TransposedField.Moniker;
        }
        else if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.One)
        {
          return row.TransposedField.Moniker.FillMoniker(-1);
        }
        else
        {
          return row.TransposedField.Moniker.FillMoniker(row.FieldSubDimension, -1);
        }
      }

      return null;
    }

    /// <summary>
    /// Builds the unit type moniker by the same dimension rules as GetCellMonikerInternal.
    /// </summary>
    protected override string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
    {
      if (row.TransposedField != null)
      {
        if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.Zero)
        {
          return row.TransposedField.UnitTypeMoniker;
        }
        else if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.One)
        {
          return row.TransposedField.UnitTypeMoniker.FillMoniker(-1);
        }
        else
        {
          return row.TransposedField.UnitTypeMoniker.FillMoniker(row.FieldSubDimension, -1);
        }
      }

      return null;
    }

    /// <summary>
    /// Does nothing when labels are already cached or the grid's DataSource is not a
    /// MatrixDataTable; XDocument.Parse throws if the host returns malformed XML.
    /// </summary>
    public void TryInitializeLabels()
    {
      if (_labels == null)
      {
        var dataTable = OwnerWidget.GridControl.DataSource as MatrixDataTable;

        if (dataTable != null)
        {
          // These monikers are optional in ODF
          var labelText = OwnerWidget.GetHysysDataForLabelMoniker(LabelMoniker, null, dataTable.Rows.Count); // passing rowCount here is not the most efficient, but can fix our non-regular column labeling

          if (!string.IsNullOrEmpty(labelText))
          {
            var labelDoc = XDocument.Parse(labelText);

            if (labelDoc != null)
            {
              // Labels live in the "array" child of the root; each child element's value becomes
              // one label.
              var labelRoot = labelDoc.Root.XPathSelectElement("array");
              if (labelRoot != null)
              {
                _labels = new List<string>();
                _labelFonts = new List<FontWeight>();
                foreach (var label in labelRoot.Elements())
                {
                  _labels.Add(label.Value);
                  _labelFonts.Add(FontWeights.Normal);
                }
              }
            }
          }

          // When a font moniker is set, its array supersedes the Normal defaults above, one weight
          // per element.
          if (!string.IsNullOrEmpty(LabelFontMoniker))
          {
            _labelFonts = new List<FontWeight>();
            var labelFontText = OwnerWidget.GetHysysDataForLabelFontMoniker(LabelFontMoniker, dataTable.Rows.Count);
            var fontDoc = XDocument.Parse(labelFontText);

            var fontRoot = fontDoc.Root.XPathSelectElement("array");
            if (fontRoot != null)
            {
              foreach (var fonts in fontRoot.Elements())
              {
                var fontWeight = FontWeights.Normal;

                // Leaving this as a 'if' so that when we need to modify more attributes, it will be easier.
                if (IsBoldLabel(fonts))
                {
                  fontWeight = FontWeights.Bold;
                }
                _labelFonts.Add(fontWeight);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A node counts as bold when it or any descendant named BoldLabelFont has the exact value
    /// "True".
    /// </summary>
    private bool IsBoldLabel(XElement labelFontNode)
    {
      var boldLabelNodes = labelFontNode.DescendantsAndSelf("BoldLabelFont");

      foreach (var labelNode in boldLabelNodes)
      {
        if (labelNode.Value == "True")
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// The transposed field's own description takes precedence over the widget's; null when both
    /// are empty.
    /// </summary>
    private string GetTooltip(MatrixDataRow row)
    {
      if (row.TransposedField != null && !String.IsNullOrEmpty(row.TransposedField.FlyByDescription))
      {
        return row.TransposedField.FlyByDescription;
      }

      if (!String.IsNullOrEmpty(OwnerWidget.FlyByDescription))
      {
        return OwnerWidget.FlyByDescription;
      }

      return null;
    }
    #endregion
  }
}
