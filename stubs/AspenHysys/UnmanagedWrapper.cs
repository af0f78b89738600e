// Stand-in for the Aspen HYSYS host program (AspenHysysUnmanagedWrapper, its C++/CLI wrapper): the host's internal
// clipboard, drag & drop / send-to targets and a few helpers. A plain stand-in: there is no host behind it, so the
// clipboard holds nothing, nothing is found and nothing is dropped.
using System;

namespace AspenHysysUnmanagedWrapper
{
    using AspenTech.AspenHysys.Infrastructure;

    public static class CHysysClipboardMgrHelper
    {
        public static void ClearInternalClipBoard() { }
        public static void UpdateInternalClipBoard() { }
        public static void PutOSClipBoard() { }
        public static void GetOSClipBoard() { }

        public static void PeekOSClipBoard(ref string content) { }

        public static void CBAddText(string text, int x, int y) { }
        public static void CBAddText(string text, IntPtr x, IntPtr y) { }
        public static void CBAddNumber(double value, string varType, string units, int x, int y) { }
        public static void CBAddNumber(double value, string varType, string units, IntPtr x, IntPtr y) { }
        public static void CBAddVariable(long viewableHandle, string moniker, int x, int y) { }
        public static void CBAddVariable(long viewableHandle, string moniker, IntPtr x, IntPtr y) { }
        public static void CBAddFormula(string formula, int x, int y) { }
        public static void CBAddCoords(int xSrc, int ySrc, int x, int y) { }

        public static CPCBRetVal CBFindText(ref string text, int x = 0, int y = 0)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindNumber(ref double value, string varType, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindNumber(ref double value, string varType, IntPtr x, IntPtr y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindDisplayNumber(ref double value, string varType, ref string text, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindDisplayNumber(ref double value, string varType, ref string text, IntPtr x, IntPtr y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindAnyNumber(ref double value, ref string unitsText, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindFormula(ref string formula, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static CPCBRetVal CBFindCoords(ref int xSrc, ref int ySrc, int x, int y)
        {
            return CPCBRetVal.NotFound;
        }

        public static bool FindNextXY(ref int x, ref int y, bool flag)
        {
            return false;
        }

        public static bool FindVarTypeAndValue(long viewableHandle, string moniker, ref int varType, ref double value)
        {
            return false;
        }

        public static bool FindVarTypeDisplayUnit(long viewableHandle, string moniker, string unitSystemMoniker, ref int varType, ref string displayUnit)
        {
            return false;
        }

        public static bool FindVarTypeValueDisplayValue(long viewableHandle, string moniker, string varTypeMoniker, string unitSystemOrDisplayUnits, ref int varType, ref double value, ref double displayValue)
        {
            return false;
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

        public static void FindActualVariableMsg(long viewableHandle, string moniker, ref long variableHandle, ref string variableMsg) { }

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
