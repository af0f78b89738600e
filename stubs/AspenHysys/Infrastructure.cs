// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure): a plain stand-in with the
// enums, interfaces and helpers the widget library calls, so that it compiles and runs outside HYSYS.
using System;
using Microsoft.Practices.Composite.Logging;
using Unity;

namespace AspenTech.AspenHysys.Infrastructure
{
    /// <summary>What a viewable request asks for. The names come from several HYSYS versions; 0 (GET_NONE) means
    /// "no particular type"; 1 to 4 are the data types string, float, attachment and enum (the moniker test window
    /// casts them from its data-type box, OdfWidget.GetViewableReqType names them).</summary>
    public enum ViewableReqType
    {
        GET_NONE = 0,
        GET_STRING = 1,
        GET_LABELED_VALUE = 2,
        GET_ATTACH = 3,
        GET_VALUE = 4,
        Attach,
        Complex,
        ComplexUnitsRealValue,
        CurDisplayStr,
        CurIndex,
        CurIndexDisplayStr,
        CxsStrVar,
        CxsVar,
        DATATYPE,
        DefaultViewable,
        Description,
        Diagnostic,
        DisplayData,
        Double,
        EOGridForms_Dyn_Generic_Filtered,
        EXECUTE,
        EngUnitIdentifier,
        Enum,
        EnumWithoutOptList,
        EnumeratedStateValue,
        Float,
        Font,
        Form,
        FormattedUnitString,
        FormattedValueString,
        GET_ATTACHLIST,
        GET_ENABLE,
        GET_FONT,
        GET_HIDDEN,
        GET_OBJECT_PROP,
        GET_UNITS,
        GET_UNITSNAME,
        GenericStack,
        GetHints,
        GivenString,
        Int,
        LIST,
        NaN,
        OBR_Array,
        OBR_CellName,
        OBR_EnumValue,
        OBR_Integer,
        OBR_String,
        OwningObject,
        PartnerHandle,
        Plot,
        PortPropViewable,
        Property,
        PropertyRead,
        REQTYPE_NumericValue,
        REQ_ENUMISTEXT,
        REQ_ENUMTEXT,
        REQ_ENUMWITHOUTOPTLIST_TEXT,
        RTMatInfo,
        Real,
        ReqTypeObjLabel,
        ReqTypeObjVar,
        SET_ATTACH,
        SET_LABELED_VALUE,
        SET_STRING,
        SET_UNITS,
        SET_VALUE,
        Setting,
        SpecifiedParam,
        StateInformation,
        String,
        Support,
        TCVVarID,
        Text,
        TextAttach,
        TypeReal,
        TypeVector,
        Unit,
        UnitOptList,
        UnitVariableValue,
        VALUES,
        VIEWABLEREQ_TYPE_SCALARREAL,
        VIEWABLEREQ_TYPE_VARTYPEPREFS,
        VIEWABLEREQ_TYPE_VARTYPETEXT,
        VIEWABLEREQ_TYPE_VARTYPEUNIT,
        VIEWABLE_GETSTATE,
        VIEWABLE_GETSTATEFROMENUM,
        VIEWTYPE_BOTH_CELL,
        VIEWTYPE_TEXT,
        VIEWTYPE_VALUE,
        VIZ_GETENUMLIST,
        VIZ_GETVALUE,
        VIZ_SETENUM,
        VIZ_SETVALUE,
        VR_INTEGER,
        VR_REAL,
        VR_TEXT,
        Value,
        ValueBasic,
        VarBool,
        Variable,
        ViewableReqSpec,
        ViewableReqSpecValue,
        Vt_dimensionalfunctiontableXY,
        Vt_int,
        Vt_twodfunctiontableXY,
        eVT_ViewableValue
    }

    /// <summary>Result of a clipboard copy or paste. The several names for success share the value 0.</summary>
    public enum CPCBRetVal
    {
        CPCB_OK = 0,
        CPCB_NoError = 0,
        CPCB_RetVal_OK = 0,
        CPCBEOK = 0,
        CPCBRetValOK = 0,
        CPCBRetVal_OK = 0,
        CPCBRetVal_SUCCESS = 0,
        E_OK = 0,
        OK = 0,
        ReturnOk = 0,
        RV_OK = 0,
        S_OK = 0,
        Success = 0,
        cpcbrOk = 0,
        CPCBEFAILED = 1,
        CPCBEHIDDEN = 2,
        CPCBRetValReadOnly = 3,
        CPCBRetValWrongData = 4,
        CPCBRetVal_FAILURE_COPYDATA_FAILED = 5,
        CPCBRetVal_IGNORE = 6,
        CPCBRetVal_NoActiveCase = 7,
        CPCBRetVal_NoCopyPackage = 8,
        CPCBRetVal_Nothing = 9,
        CPCBRetVal_OtherMethod = 10,
        CPCBRetVal_OtherReason = 11,
        CPCB_NOT_ALLOWED = 12,
        CPCB_NULL_CLIP = 13,
        CPCB_ReadOnly = 14,
        CPCB_SpecTypeMismatch = 15,
        CPCB_WrongBase = 16,
        CheckForMore = 17,
        CopyError = 18,
        DATA_CLEAR = 19,
        DATA_STORE = 20,
        E_NA = 21,
        E_READONLY = 22,
        Err_BadField = 23,
        NotFound = 24,
        RV_PropertyReadOnly = 25,
        ReturnOkCloseMatrix = 26,
        S_HAS_NO_CHANGES = 27,
        Unknown = 28,
        ViewOnly = 29,
        Warn_DifferenceInSize = 30
    }

    public enum ViewableVarType
    {
        VIEWABLEVARTYPE_UNIT
    }

    [Flags]
    public enum ViewableDisableBoundsCheck
    {
        None = 0,
        CheckLowerBound = 1,
        CheckUpperBound = 2
    }

    public enum ProblemModes
    {
        SimulationMode
    }

    public enum ViewRecype
    {
        VIEWRECYPE_Input
    }

    /// <summary>A HYSYS object as the forms see it: values are read and written by moniker.</summary>
    public interface IHysysViewable
    {
        long ViewableHandle();
        IHysysViewable GetAttachedObject(string moniker, bool flag);
        string GetValue(string moniker, ViewableReqType type, string varTypeMon, string dataFormat, string unitTypeMon, string fixedUnit, string unitsysMon, bool viewOnly);
        void SetValue(string moniker, string data, ViewableReqType type, ViewableDisableBoundsCheck mask, string varTypeMon, string unitTypeMon, string fixedUnit, string unitsysMon);
        string GetTextValue(string moniker);
        void SetTextValue(string moniker, string value);
        double GetRealValue(string moniker);
        void SetRealValue(string moniker, double value);
        string GetDimInfo(string moniker, ViewableReqType type);
        string GetLabelFontData(string labelfontmoniker, string dimsize);
        string GetLabelMonikerKnownDimValues(string labelmoniker, string dimsize);
        string GetLabelMonikerTextValues(string labelmoniker, string datamoniker);
        string GetOptListByMoniker(string moniker, string indices, ViewableReqType type);
        string GetUnitListByMoniker(string moniker, string varTypeMon, string indices, ViewableReqType type);
        void SendMessage(string field, string message);
        void SendPlotMessage(string moniker, string message);
        void DisplayErrorMsg(string err, string[] data);
        double ConvertUnit(string uct, double value, string oldUnit, string newUnit);
        double ConvertUnitGetFormat(string uct, double value, string oldUnit, string newUnit, out string formattedValue);
        string GetOwnedObjects(string objecttype);
        string GetTypeTree(string objecttype, string iFactId);
        string GetAttachmentTree(string foldermoniker, string levelmoniker, string folderIconMoniker, string levelIconMoniker);
        string AttachedName(long handle);
        string GetTypeName(string typehandle);
        void SetAttachObject(string rootmoniker, string trackspecmoniker, string attachmenttype, string child);
        void SetAXControlInfo(IntPtr dispAx, string uniqueTag, ref IntPtr eventSinkHolder);
        void ClearAXControlInfo(IntPtr dispAx, string uniqueTag, ref IntPtr eventSinkHolder);
        string GetFlyByDescription(string moniker, string varTypeMon);
        int GetEnumStateValue(ViewableReqType type, string moniker, string value);
        string GetTypePickerAutoScanFactories();
        bool GetIsRestricted(string moniker);
    }

    public interface IHysysViewableCreator
    {
        IHysysViewable GetViewableFromHandle(long handle);
    }

    /// <summary>Marks the element that presents a viewable (a form).</summary>
    public interface IHysysViewablePresenter
    {
    }

    public interface IHysysDocument
    {
        ProblemModes ActiveMode { get; }
    }

    public interface IHysysApplication
    {
        IHysysDocument ActiveDocument { get; }
    }

    public static class SystemEnvironment
    {
        private static readonly ILoggerFacade _logger = new TraceLogger();

        public static string ApplicationName
        {
            get { return "Aspen HYSYS"; }
        }

        public static ILoggerFacade Logger
        {
            get { return _logger; }
        }

        private class TraceLogger : ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0} ({1}): {2}", category, priority, message));
            }
        }
    }

    public static class ExceptionHelper
    {
        public static void Log(Exception ex, IUnityContainer container, string applicationName, string source, bool showExceptionMessage = false)
        {
            SystemEnvironment.Logger.Log(string.Format("{0} {1}: {2}", applicationName, source, ex), Category.Exception, Priority.High);
        }
    }

    public static class HysysAppConstants
    {
        /// <summary>The value HYSYS uses for "empty".</summary>
        public const double FEMPTY = -32767.0;
    }
}
