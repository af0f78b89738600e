using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Text;
using System.Xml.XPath;

using AspenTech.Engineering.GridControls;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Localization;
using AspenHysysUnmanagedWrapper;
using System.Windows.Media;


namespace Odf2Xaml.Matrix2
{
	public class MatrixWidgetField : OdfWidget
	{
		private string _flyByDescription;

		// Caching for getting multiple label cells
		private List<string> _labels;

		// Caching for getting multiple unit type moniker cells
		private List<string> _unitTypeMonikerResults;

		public static string DefaultEmptyText => ODFWidgetRes.Str_Empty;

		//
		// Original attributes
		//
		public string Label { get; set; }
		public string EmptyText { get; set; } 
		public string ShowCellUnits { get; set; }    
		public string Format { get; set; }
		public string TimeFormat { get; set; }
		public string RunDirection { get; set; }
		public int Index { get; set; }
        public string BoldLabel { get; set; }
		public string VarTypeMoniker { get; set; }
		public string NoUnitsInLabel { get; set; }
		public string Units { get; set; }
		public string UnitTypeMoniker { get; set; }
		public string AlignWest { get; set; }
		public string NoCreate { get; set; }
        public string SpecEmpty { get; set; }
		public string Sort { get; set; }
		public string HiddenText { get; set; }
		public string Expand { get; set; }
		public string DisableVariableBoundChecking { get; set; }

		public string FlyByDescription
		{
			get
			{
				return _flyByDescription;
			}

			// Null or empty values are ignored, so the previous description stays. Text up to the
			// first literal backslash-n is dropped, then a leading quote-n is dropped, and the
			// remaining quote-n pairs become newlines. For example, Title\nFirst"nSecond becomes
			// First, a newline, then Second.
			set
			{
				var pattern = value;

				if (!string.IsNullOrEmpty(pattern))
				{
					if (pattern.Contains(@"\n"))
					{
						pattern = pattern.Substring(pattern.IndexOf(@"\n") + @"\n".Length);
					}

					if (pattern.StartsWith(@"""n"))
					{
						pattern = pattern.Substring(pattern.IndexOf(@"""n") + @"""n".Length);
					}

					if (pattern.Contains(@"""n"))
					{
						pattern = pattern.Replace(@"""n", Environment.NewLine);
					}

					_flyByDescription = pattern;
				}
			}
		}

		public FieldExpandType ExpandType { get; set; }

		public string DeleteMessage { get; set; }

		//
		// Synethized attributes
		//
		public virtual ViewableReqType DataType => ViewableReqType.ViewableReqSpec;

		public bool CellTextsInSameDirection => string.Equals(RunDirection, "Same", StringComparison.InvariantCultureIgnoreCase);

		public bool ShouldDisplayUnitsInCell => string.Equals(ShowCellUnits, "True", StringComparison.InvariantCultureIgnoreCase);

		public MatrixWidgetFieldDimension Dimension { get; private set; }

		public int SizeDimensionOne { get; private set; }

		public int SizeDimensionTwo { get; private set; }

		public HorizontalAlignment CellTextAlignment
		{
			get
			{
				// "true" stretches the text rather than left-aligning it. Any other value
				// right-aligns.
				return string.Equals(AlignWest, "true", StringComparison.InvariantCultureIgnoreCase) ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
			}
		}

		/// <summary>
		/// Set by the loader on fields built from RTMatInfo XML, so a reload can remove them.
		/// </summary>
		internal bool IsDynamicallyCreated { get; set; }

		/// <summary>
		/// Fields stay unchanged when the viewable or Moniker is null. Monikers with "[]" are sized
		/// from their dim info; a plain moniker becomes Scalar with size 1, and missing dim info
		/// gives Scalar with size 0. A Dim count other than one or two leaves the previous values.
		/// </summary>
		public void InitializeDimensionInfo(MatrixWidget ownerWidget)
		{
			if (ownerWidget == null)
			{
				throw new ArgumentNullException("widget");
			}

			IHysysViewable viewableModel = ownerWidget.GetExecuteViewable();
			if (viewableModel != null)
			{
				if (this.Moniker != null)
				{
					var moniker = this.Moniker;
					if (moniker.Contains(@"[]"))
					{
						// This is an XPath moniker, determine dimensionality first
						var dimInfo = viewableModel.GetDimInfo(moniker, this.DataType);

						if (CheckDimInfo(dimInfo))
						{
							var xdoc = XDocument.Parse(dimInfo);
							var elements = xdoc.Root.Elements("Dim").ToList();
							if (elements.Count == 1)
							{
								// The int casts throw when Low or High is missing or not an
								// integer.
								var low = (int)elements[0].Attribute("Low");
								var high = (int)elements[0].Attribute("High");
								Dimension = MatrixWidgetFieldDimension.One;
								// Low 0 and High 4 give 5 rows, or 6 when ExpandType is Always.
								SizeDimensionOne = high - low + 1;
								if (ExpandType == FieldExpandType.Always)
								{
									++SizeDimensionOne;
								}

								SizeDimensionTwo = 0;
							}
							else if (elements.Count == 2)
							{
								var lowOne = (int)elements[0].Attribute("Low");
								var highOne = (int)elements[0].Attribute("High");
								var lowTwo = (int)elements[1].Attribute("Low");
								var highTwo = (int)elements[1].Attribute("High");
								// With RunDirection "Same" the second dimension is dropped, and
								// the field becomes one-dimensional, sized by the first Dim only.
								if (this.CellTextsInSameDirection)
								{
									Dimension = MatrixWidgetFieldDimension.One;
									SizeDimensionOne = highOne - lowOne + 1;
									SizeDimensionTwo = 0;
								}
								else
								{
									Dimension = MatrixWidgetFieldDimension.Two;
									SizeDimensionOne = highOne - lowOne + 1;
									SizeDimensionTwo = highTwo - lowTwo + 1;
								}
							}
						}
						else
						{
							Dimension = MatrixWidgetFieldDimension.Scalar;
							SizeDimensionOne = 0;
							SizeDimensionTwo = 0;
						}
					}
					else
					{
						Dimension = MatrixWidgetFieldDimension.Scalar;
						SizeDimensionOne = 1;
						SizeDimensionTwo = 0;
					}
				}
			}
		}

		/// <summary>
		/// The raw XML is kept in Tag. The Format mask is skipped for numeric and text fields.
		/// ViewOnly "true" cells keep their default styling and editability.
		/// </summary>
		public IDataCell CreateDataCell(string xmlData, MatrixDataRow row, MatrixDataColumn colulmn)
		{
			var xdoc = XDocument.Parse(xmlData);
			var dc = CreateDataCellInternal(xdoc, row, colulmn);
			dc.NumberToTextConverter = NumberValueToTextConverter.Default;
			dc.Tag = xmlData;
			if (!(this is MatrixWidgetNumericField) &&
				!(this is MatrixWidgetTextField) &&
				!string.IsNullOrEmpty(this.Format))
			{
				dc.Mask = ConvertFormat(Format);
			}

			if (!string.Equals(ViewOnly, "true", StringComparison.InvariantCultureIgnoreCase))
			{
				UpdateCellStatus(xdoc, dc);
			}

			return dc;
		}

		/// <summary>
		/// The root's first node must be an element; its text becomes the cell value.
		/// </summary>
		protected virtual IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
		{
			var xml = xdoc.Root.FirstNode as XElement;
			var cellValue = xml.Value;

			var dc = DataRow.CreateDataCell(
				cellValue, 
				false,
				null,
				CellUIType.Text,
				null,
				null,
				null,
				null,
				null);
			return dc;
		}

		/// <summary>
		/// Null data saves as DefaultEmptyNumberText.
		/// </summary>
		public virtual string ConvertDataAsSaveString(IDataCell dc, object data)
		{
			if (data != null)
			{
				return data.ToString();
			}
			else
			{
				return MatrixWidget.DefaultEmptyNumberText;
			}
		}

		public override void UpdateView()
		{
		}
      
		public virtual void OnViewInitialized()
		{
			// Clear label caches
			_labels = null;

			// Clear unit type moniker caches
			_unitTypeMonikerResults = null;
		}

		public virtual void OnViewUpdated()
		{
			// Clear label caches
			_labels = null;

			// Clear unit type moniker caches
			_unitTypeMonikerResults = null;
		}

		/// <summary>
		/// Only exact matches, ignoring case, count as empty, so whitespace variants pass as valid
		/// dim info.
		/// </summary>
		private bool CheckDimInfo(string dimInfo)
		{
			if(dimInfo == null)
			{
				return false;
			}

			if(string.Equals(dimInfo, "<Data/>", StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}

			if(string.Equals(dimInfo, "<Data><Dim/></Data>", StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Unit fields keep VarStat under a value element; other fields keep it at the root. Only
		/// "0" makes the cell read-only. Other values, or no VarStat, leave the cell as created.
		/// </summary>
		private void UpdateCellStatus(XDocument cellDoc, IDataCell dc)
		{
			XElement varStatReq = null;

			if (this is MatrixWidgetUnitField)
			{
				var value = cellDoc.Root.Element("value");
				if (value != null)
				{
					varStatReq = value.Element("VarStat");
				}
			}
			else
			{
				varStatReq = cellDoc.Root.Element("VarStat");
			}

			// Determine if this cell is required and those not
			if (varStatReq == null)
			{
				return;
			}

			string varStat = varStatReq.Value;

			if (string.Equals(varStat, "0", StringComparison.InvariantCultureIgnoreCase))
			{
				//non-required, read-only field
				dc.Foreground = System.Windows.Media.Brushes.Black;
				dc.FontStyle = System.Windows.FontStyles.Normal;
				dc.FontWeight = System.Windows.FontWeights.Normal;
				dc.IsReadOnly = true;
				return;
			}

			if (string.Equals(varStat, "1", StringComparison.InvariantCultureIgnoreCase))
			{
				//required and ok field
				dc.Foreground = System.Windows.Media.Brushes.Blue;
				dc.FontStyle = System.Windows.FontStyles.Normal;
				dc.FontWeight = System.Windows.FontWeights.Bold;
				return;
			}

			if (string.Equals(varStat, "2", StringComparison.InvariantCultureIgnoreCase))
			{
				// forced calc and unsolved field
				dc.Foreground = System.Windows.Media.Brushes.Blue;
				dc.FontStyle = System.Windows.FontStyles.Italic;
				dc.FontWeight = System.Windows.FontWeights.Normal;
				return;
			}
		}

		/// <summary>
		/// Label wins over LabelMoniker. From moniker data, the first element is used, or the first
		/// child when that element is an array. The result is null when neither yields text.
		/// </summary>
		internal string GetLabelText(MatrixWidget ownerWidget)
		{
			// If Label is specified, use it directly
			if (!string.IsNullOrEmpty(Label))
			{
				return ConcatenateUnitsForLabel(ownerWidget, Label);
			}

			// If LabelMoniker is specified, get the labels from the viewable model
			if (!string.IsNullOrEmpty(LabelMoniker))
			{
				var strData = ownerWidget.GetHysysDataForLabelMoniker(LabelMoniker, this.Moniker, 0);
				if (!string.IsNullOrEmpty(strData))
				{
					// Format can be either of the following:
					// 1. single non-array element
					// 2. an array element with exactly one child
					var firstNode = XDocument.Parse(strData).Root.FirstNode as XElement;
					if (firstNode != null && string.Equals(firstNode.Name.LocalName, "array", StringComparison.InvariantCultureIgnoreCase))
					{
						// Get the first value
						firstNode = firstNode.FirstNode as XElement;
					}

					if (firstNode != null)
					{
						return ConcatenateUnitsForLabel(ownerWidget, firstNode.Value);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when the labels are unavailable or fieldSubIndex is past the end.
		/// </summary>
		internal string GetLabelText(MatrixWidget ownerWidget, int fieldSubIndex)
		{
			TryInitializeLabels(ownerWidget);

			if (_labels != null && _labels.Count > fieldSubIndex)
			{
				return ConcatenateUnitsForLabel(ownerWidget, _labels[fieldSubIndex], fieldSubIndex);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The list is filled once per view init or update. With empty data or no array it stays
		/// null, so each call queries again.
		/// </summary>
		private void TryInitializeLabels(MatrixWidget ownerWidget)
		{
			if (_labels == null)
			{
				var strData = ownerWidget.GetHysysDataForLabelMoniker(LabelMoniker, null, SizeDimensionOne);
				if (!string.IsNullOrEmpty(strData))
				{
					// Format of data:
					//		if one-dimensional, <data><array><value>Frac Feed 1</value><value>Frac Feed 2</value></array></data>
					//		if two-dimensional, <data><array><value>G:1</value><value>G:2</value></array></data>
					var xdoc = XDocument.Parse(strData);
					var xArray = xdoc.Root.XPathSelectElement("array");
					if (xArray != null)
					{
						_labels = new List<string>();
						foreach (var xValue in xArray.Elements())
						{
							_labels.Add(xValue.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// The label is unchanged when units are hidden or empty, and the unit stands alone when
		/// the label is empty. Transposed headers keep the unit on the same line; other headers put
		/// it on a new line.
		/// </summary>
		private string ConcatenateUnitsForLabel(MatrixWidget ownerWidget, string label, int? fieldSubIndex = null)
		{
			if (!ShouldDisplayUnitsInHeader(ownerWidget))
			{
				return label;
			}

			var unit = GetUnitsInHeader(ownerWidget, fieldSubIndex);
			if (string.IsNullOrEmpty(unit))
			{
				return label;
			}

			if (string.IsNullOrEmpty(label))
			{
				return unit;
			}

			if (ownerWidget.IsTransposed)
			{
				return $"{label} [{unit}]";
			}
			else
			{
				return $"{label}\n[{unit}]";
			}
		}

		/// <summary>
		/// NoUnitsInLabel "true" always wins. Regular headers sit on top, so "Top" or "Both"
		/// applies; transposed headers sit on the left, so "Left" or "Both" applies.
		/// </summary>
		private bool ShouldDisplayUnitsInHeader(MatrixWidget widget)
		{
			if (string.Equals(NoUnitsInLabel, "true", StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}

			if (!widget.IsTransposed)
			{
				return string.Equals(widget.ShowUnits, "Top", StringComparison.InvariantCultureIgnoreCase) ||
					string.Equals(widget.ShowUnits, "Both", StringComparison.InvariantCultureIgnoreCase);
			}
			else
			{
				return string.Equals(widget.ShowUnits, "Left", StringComparison.InvariantCultureIgnoreCase) ||
					string.Equals(widget.ShowUnits, "Both", StringComparison.InvariantCultureIgnoreCase);
			}
		}

		/// <summary>
		/// Units come from Units first, then the cached UnitTypeMoniker list, then the Unit of a
		/// numeric field's variable. The result is null when none applies.
		/// </summary>
		private string GetUnitsInHeader(MatrixWidget widget, int? fieldSubIndex)
		{
			if (!string.IsNullOrEmpty(Units))
			{
				return Units;
			}

			if (!string.IsNullOrEmpty(UnitTypeMoniker))
			{
				if (_unitTypeMonikerResults == null)
				{
					var strMoniker = this.UnitTypeMoniker;
					if (strMoniker != null)
					{
						// Both array levels are collapsed into one request. Every value element at
						// any depth must have an element as its first node.
						strMoniker = strMoniker.Replace(".[].[]", ".[]");
					}

					var result = widget.FieldManager.GetData(ViewableReqType.ViewableReqSpec, strMoniker);
					var xdoc = XDocument.Parse(result);

					// Format of data:
					//		if one-dimensional, <data><array><value>..</value><value>..</value></array></data>
					//		if two-dimensional, <data><array><value><array><value>..</value><value>..</value></array></value>...</array></data>
					_unitTypeMonikerResults = new List<string>();
					var xValues = xdoc.Root.XPathSelectElements("//array/value");
					foreach (var x in xValues)
					{
						_unitTypeMonikerResults.Add((x.FirstNode as XElement).Value);
					}
				}

				// Without a sub-index the field's position in widget.Fields picks the entry. An
				// index out of range falls through to the moniker lookup.
				var index = fieldSubIndex.HasValue ? fieldSubIndex.Value : widget.Fields.IndexOf(this);
				if (_unitTypeMonikerResults.Count > index)
				{
					return _unitTypeMonikerResults[index];
				}
			}

			// Extract unit type from the moniker if possible
			if (!string.IsNullOrEmpty(Moniker) && 
				this is MatrixWidgetNumericField)
			{
				var strNewVarMoniker = this.Moniker;
				// The first ".[]" takes the sub-index and the rest take ".0", so "A.[].B.[]" with
				// sub-index 2 becomes "A.2.B.0". A moniker that starts with ".[]" gets no
				// sub-index.
				if (fieldSubIndex.HasValue)
				{
					var index = strNewVarMoniker.IndexOf(".[]");
					if (index > 0)
					{
						var frontString = strNewVarMoniker.Substring(0, index);
						var backString = strNewVarMoniker.Substring(index + 3);
						strNewVarMoniker = string.Format("{0}.{1}{2}", frontString, fieldSubIndex.Value, backString);
					}
				}
				strNewVarMoniker = strNewVarMoniker.Replace(".[]", ".0");

				var result = widget.FieldManager.GetData(ViewableReqType.ViewableReqSpecValue, strNewVarMoniker);
				if (!string.IsNullOrEmpty(result))
				{
					var xdoc = XDocument.Parse(result);
					// A root Unit is preferred over the Unit of the first array value.
					var xUnit = xdoc.Root.XPathSelectElement("Unit");
					if (xUnit != null)
					{
						return xUnit.Value;
					}

					xUnit = xdoc.Root.XPathSelectElement("array/value/Unit");
					if (xUnit != null)
					{
						return xUnit.Value;
					}
				}
			}

			return null;
		}

		// Combine many strings generated from the value nodes to a long string, add new line if necessary
		protected string GenerateCellTextInLines(XDocument xdoc, string valueNodeName)
		{
			var sb = new StringBuilder();
			var xValues = xdoc.Root.XPathSelectElements("array/value");
			foreach (var xValue in xValues)
			{
				XElement xText = xValue.Element(valueNodeName);
				if (xText != null)
				{
					if (!string.IsNullOrEmpty(xText.Value))
					{
						if (sb.Length > 0)
						{
							sb.AppendLine();
						}

						if (xText.Value.IsHysysEmpty())
						{
							sb.AppendLine();
						}
						else
						{
							sb.Append(xText.Value);
						}
					}
				}
			}

			return sb.ToString();
		}

		public static bool HasValuesArray(XDocument xdoc)
		{
			return xdoc.Root.Element("array") != null;
		}

		/// <summary>
		/// Copies labels to the targeted variable moniker through clipboard
		/// </summary>
		/// <param name="ownerWidget">Parent Widget</param>
		/// <param name="data">Data cell</param>
		/// <param name="x">Cell x index</param>
		/// <param name="y">Cell y index</param>
		/// <param name="displayHeader">Current header text</param>
		/// <param name="doit">True for a paste, False to apply this when user presses the paste button</param>
		/// <returns>Cut and Paste result structure</returns>
		internal virtual CPCBRetVal DoDataCopyLabels(MatrixWidget ownerWidget, IDataCell data, int x, int y, string labelMoniker, string displayHeader, bool doit)
		{
			CPCBRetVal retVal = 0;

			// Nothing is added unless doit. The label goes on the header axis: column -1 when
			// transposed, row -1 otherwise.
			if (doit)
			{
				if (ownerWidget.IsTransposed)
				{
					x = -1;
				}
				else
				{
					y = -1;
				}

				// Add label variable first if available
				// This should be done after setting the axis to target
				if (!string.IsNullOrEmpty(labelMoniker))
				{
					CHysysClipboardMgrHelper.CBAddVariable(this.GetViewableHandle(), labelMoniker, x, y);
				}

				// Override regular text with label
				var txt = this.Label;
				// The header text is preferred when it starts with Label, so units appended to the
				// header are copied too.
				if (txt == null || (displayHeader != null && displayHeader.StartsWith(txt)))
				{
					txt = displayHeader;
				}

				CHysysClipboardMgrHelper.CBAddText(txt, x, y);
			}

			return retVal;
		}

		/// <summary>
		/// Copies cell UI contents to the targeted variable moniker through clipboard
		/// </summary>
		/// <param name="ownerWidget">Parent Widget</param>
		/// <param name="data">Data cell</param>
		/// <param name="x">Cell x index</param>
		/// <param name="y">Cell y index</param>
		/// <param name="targetMoniker">Target variable moniker to paste</param>
		/// <param name="varTypeMoniker">Target variable type moniker to paste</param>
		/// <param name="doit">True for a paste, False to apply this when user presses the paste button</param>
		/// <returns>Cut and Paste result structure</returns>
		internal virtual CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
		{
			// Only when doit. The resolved handle and variable from FindActualVariableMsg are
			// added, not targetMoniker.
			CPCBRetVal retVal = 0;

			if (doit)
			{
				long viewGuid = ownerWidget.GetViewableHandle();
				long handle = 0;
				string aVarMon = null;

				// Verify actual target variable
				CDragDropHelper.FindActualVariableMsg(viewGuid, targetMoniker, ref handle, ref aVarMon);

				CHysysClipboardMgrHelper.CBAddVariable(handle, aVarMon, x, y);
			}

			return retVal;
		}

		/// <summary>
		/// Pastes cell UI contents to the targeted variable moniker 
		/// </summary>
		/// <param name="ownerWidget">Parent Widget</param>
		/// <param name="data">Data cell</param>
		/// <param name="x">Cell x index</param>
		/// <param name="y">Cell y index</param>
		/// <param name="targetMoniker">Target variable moniker to paste</param>
		/// <param name="doit">True for a paste, False to apply this when user pastes the clipboard data</param>
		/// <returns>Cut and Paste result structure</returns>
		internal virtual CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
		{
			// This base version changes nothing and always returns cpcbrOk.
			return CPCBRetVal.cpcbrOk;
		}
	}
}
