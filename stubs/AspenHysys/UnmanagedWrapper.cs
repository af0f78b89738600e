// Stand-in for the Aspen HYSYS host program (AspenHysysUnmanagedWrapper, its C++/CLI wrapper): the host's internal
// clipboard, drag & drop / send-to targets and a few helpers. A plain stand-in: there is no host behind it, so
// nothing is dropped; a variable is the moniker on the in-memory object of its handle; the clipboard is a small text
// clipboard (cells by x and y, a variable's cell the text of its value, put on and taken from the system clipboard
// as tab-separated text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AspenHysysUnmanagedWrapper
{
    using AspenTech.AspenHysys.Infrastructure;

    public static class CHysysClipboardMgrHelper
    {
        // The text of each cell, by row (y) and column (x).
        private static readonly SortedDictionary<(int Y, int X), string> _cells = new SortedDictionary<(int Y, int X), string>();

        public static void ClearInternalClipBoard()
        {
            _cells.Clear();
        }

        public static void UpdateInternalClipBoard() { }

        /// <summary>Puts the cells on the system clipboard: a line per row, the columns separated by tabs.</summary>
        public static void PutOSClipBoard()
        {
            if (_cells.Count == 0)
                return;
            int minX = _cells.Keys.Min(c => c.X);
            int maxX = _cells.Keys.Max(c => c.X);
            StringBuilder sb = new StringBuilder();
            for (int y = _cells.Keys.First().Y; y <= _cells.Keys.Last().Y; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    string text;
                    if (_cells.TryGetValue((y, x), out text))
                        sb.Append(text);
                    sb.Append(x < maxX ? "\t" : "\r\n");
                }
            }
            System.Windows.Clipboard.SetText(sb.ToString());
        }

        /// <summary>Takes the cells from the text on the system clipboard (tab-separated columns, a line per row).</summary>
        public static void GetOSClipBoard()
        {
            _cells.Clear();
            if (!System.Windows.Clipboard.ContainsText())
                return;
            string[] lines = System.Windows.Clipboard.GetText().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            for (int y = 0; y < lines.Length; y++)
            {
                string[] texts = lines[y].Split('\t');
                for (int x = 0; x < texts.Length; x++)
                {
                    if (texts[x].Length > 0)
                        _cells[(y, x)] = texts[x];
                }
            }
        }

        public static void PeekOSClipBoard(ref string content) { }

        public static void CBAddText(string text, int x, int y)
        {
            if (text != null)
                _cells[(y, x)] = text;
        }

        public static void CBAddText(string text, IntPtr x, IntPtr y)
        {
            CBAddText(text, (int)x, (int)y);
        }

        public static void CBAddNumber(double value, string varType, string units, int x, int y)
        {
            CBAddText(string.IsNullOrEmpty(units) ? value.ToString(CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture) + " " + units, x, y);
        }

        public static void CBAddNumber(double value, string varType, string units, IntPtr x, IntPtr y)
        {
            CBAddNumber(value, varType, units, (int)x, (int)y);
        }
        /// <summary>A variable's cell: its value's text (and units), unless the cell already holds a text.</summary>
        public static void CBAddVariable(long viewableHandle, string moniker, int x, int y)
        {
            string text = null, units = null;
            if (!_cells.ContainsKey((y, x)) && FindVariable(viewableHandle, moniker, ref text, ref units))
                CBAddText(string.IsNullOrEmpty(units) ? text : text + " " + units, x, y);
        }

        public static void CBAddVariable(long viewableHandle, string moniker, IntPtr x, IntPtr y)
        {
            CBAddVariable(viewableHandle, moniker, (int)x, (int)y);
        }

        // The text of the variable's value and its units, read from the object with the handle.
        private static bool FindVariable(long viewableHandle, string moniker, ref string text, ref string units)
        {
            InMemoryViewable viewable = InMemoryViewable.FromHandle(viewableHandle);
            string xml = viewable == null || moniker == null ? null : viewable.GetValue(moniker, ViewableReqType.Value, null, null, null, null, null, false);
            if (xml == null || !xml.StartsWith("<"))
                return false;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);
            System.Xml.XmlNode first = doc.DocumentElement.FirstChild;
            System.Xml.XmlNode unit = doc.DocumentElement.SelectSingleNode("Unit");
            text = first == null ? doc.DocumentElement.InnerText : first.InnerText;
            units = unit == null ? null : unit.InnerText;
            return true;
        }

        // The variable's number; the stand-in knows no variable types, so varType stays as it is.
        private static bool FindNumber(long viewableHandle, string moniker, ref double value)
        {
            string text = null, units = null;
            return FindVariable(viewableHandle, moniker, ref text, ref units) &&
                double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
        public static void CBAddFormula(string formula, int x, int y) { }
        public static void CBAddCoords(int xSrc, int ySrc, int x, int y) { }

        public static CPCBRetVal CBFindText(ref string text, int x = 0, int y = 0)
        {
            string found;
            if (!_cells.TryGetValue((y, x), out found))
                return CPCBRetVal.NotFound;
            text = found;
            return CPCBRetVal.OK;
        }

        public static CPCBRetVal CBFindNumber(ref double value, string varType, int x, int y)
        {
            string units = null;
            return CBFindAnyNumber(ref value, ref units, x, y);
        }

        public static CPCBRetVal CBFindNumber(ref double value, string varType, IntPtr x, IntPtr y)
        {
            return CBFindNumber(ref value, varType, (int)x, (int)y);
        }

        public static CPCBRetVal CBFindDisplayNumber(ref double value, string varType, ref string text, int x, int y)
        {
            return CBFindAnyNumber(ref value, ref text, x, y);
        }

        public static CPCBRetVal CBFindDisplayNumber(ref double value, string varType, ref string text, IntPtr x, IntPtr y)
        {
            return CBFindAnyNumber(ref value, ref text, (int)x, (int)y);
        }

        /// <summary>The number a cell's text starts with ("101.3 kPa"), and the units after it.</summary>
        public static CPCBRetVal CBFindAnyNumber(ref double value, ref string unitsText, int x, int y)
        {
            string text = null;
            double number;
            if (CBFindText(ref text, x, y) != CPCBRetVal.OK)
                return CPCBRetVal.NotFound;
            string[] parts = text.Trim().Split(new char[] { ' ' }, 2);
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return CPCBRetVal.NotFound;
            value = number;
            unitsText = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            return CPCBRetVal.OK;
        }

        public static CPCBRetVal CBFindFormula(ref string formula, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindCoords(ref int xSrc, ref int ySrc, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        /// <summary>Moves x and y to the next cell after them (row by row), false after the last.</summary>
        public static bool FindNextXY(ref int x, ref int y, bool flag)
        {
            foreach ((int Y, int X) cell in _cells.Keys)
            {
                if (cell.CompareTo((y, x)) > 0)
                {
                    x = cell.X;
                    y = cell.Y;
                    return true;
                }
            }
            return false;
        }

        public static bool FindVarTypeAndValue(long viewableHandle, string moniker, ref int varType, ref double value)
        {
            return FindNumber(viewableHandle, moniker, ref value);
        }

        public static bool FindVarTypeDisplayUnit(long viewableHandle, string moniker, string unitSystemMoniker, ref int varType, ref string displayUnit)
        {
            return false;
        }

        /// <summary>The variable's number, shown as it is held (the stand-in has no unit sets to display it in).</summary>
        public static bool FindVarTypeValueDisplayValue(long viewableHandle, string moniker, string varTypeMoniker, string unitSystemOrDisplayUnits, ref int varType, ref double value, ref double displayValue)
        {
            if (!FindNumber(viewableHandle, moniker, ref value))
                return false;
            displayValue = value;
            return true;
        }

        /// <summary>No unit tables: the value stays as it is.</summary>
        public static void ConvertToDisplayValue(int varType, ref double value) { }

        public static void ConvertFromDisplayValue(int varType, string units, ref double value) { }

        public static void ErrorDialog(CPCBRetVal code) { }
    }

    public static class CDragDropHelper
    {
        public static long CreateNewDropObj(int targetKind)
        {
            return 0;
        }

        public static string GetVarsSendToHysys()
        {
            return null;
        }

        public static bool SpreadShtSize(long spreadsheetHandle, ref int a, ref int b)
        {
            return false;
        }

        public static void AppendRowsToSpreadSht(long spreadsheetHandle, int count) { }
        public static void AppendColsToSpreadSht(long spreadsheetHandle, int count) { }

        public static bool CanDropToEO(long viewableHandle, long sourceHandle, string monikers)
        {
            return false;
        }

        public static bool HasDragDropSourceViewableObject(long handle)
        {
            return false;
        }

        /// <summary>The variable behind a moniker: in the stand-in, the moniker on the object itself.</summary>
        public static void FindActualVariableMsg(long viewableHandle, string moniker, ref long variableHandle, ref string variableMsg)
        {
            variableHandle = viewableHandle;
            variableMsg = moniker;
        }

        public static void DropToCaseStudy(long target, long source, string desc) { }
        public static void DropToDataFit(long target, long source, string desc) { }
        public static void DropToDataFitParam(long target, long source, string desc) { }
        public static void DropToOnlineConnectivity(long target, long source, string desc) { }
        public static void DropToUtilityPIMSSprt(long target, long source, string desc, int index) { }
        public static void DropToComponentListIthPosition(long target, long source, string desc, int index) { }
        public static void DropToComponentListFromPure(long target, long source, string desc, int index) { }
        public static void DropToComponentListFromHypos(long target, long source, string desc, int index) { }
        public static void DropToHYPlanUtil(long target, long source, string desc, int a, int b) { }
        public static void DropToEO(long target, long source, string desc, string widgetId, int x, int y) { }
        public static void DropToSpreadSheet(long target, string targetDesc, long source, string desc) { }
    }

    public static class CHysysAppSession
    {
        public static void EdittingValue(bool editing) { }
    }

    public class CRefsysAssayMgr
    {
        public long AFAMAssayStreamHandle(string guid)
        {
            return 0;
        }
    }

    public static class CControlsHelper
    {
        /// <summary>The host's icons are not here: no handle.</summary>
        public static IntPtr IconHandleFromResource(string iconName)
        {
            return IntPtr.Zero;
        }
    }

    public static class PFormatUtils
    {
        public static string GetDisplayText(string pformat)
        {
            return pformat;
        }

        public static string GetUserPFormat(string text)
        {
            return text;
        }
    }
}
