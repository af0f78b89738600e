// Stand-in for the Aspen HYSYS host program's string resources (AspenTech.AspenHysys.Localization): a plain
// stand-in whose static string properties return plain English text.
namespace AspenTech.AspenHysys.Localization
{
    /// <summary>Texts of the form widgets (menus, the empty value).</summary>
    public static class ODFWidgetRes
    {
        /// <summary>
        /// Each text here is a fixed English literal, so it stays the same whatever the current UI
        /// culture, where a localized resource class would look its texts up for the culture in
        /// use.
        /// </summary>
        public static string Menu_Add_Import_Variable
        {
            get { return "Add Import Variable"; }
        }

        public static string Menu_Copy
        {
            get { return "Copy"; }
        }

        public static string Menu_Disconnect
        {
            get { return "Disconnect"; }
        }

        public static string Menu_Edit_Import_Variable
        {
            get { return "Edit Import Variable"; }
        }

        public static string Menu_Export_Formula_Result
        {
            get { return "Export Formula Result"; }
        }

        public static string Menu_Hide_This_Column
        {
            get { return "Hide This Column"; }
        }

        public static string Menu_More_Column_Filter
        {
            get { return "More Column Filters..."; }
        }

        public static string Menu_Order_Hide_Reveal
        {
            get { return "Order/Hide/Reveal Columns..."; }
        }

        public static string Menu_Paste
        {
            get { return "Paste"; }
        }

        public static string Menu_SelectAll
        {
            get { return "Select All"; }
        }

        public static string Menu_SendTo
        {
            get { return "Send To"; }
        }

        public static string Menu_SendTo_CaseStudy
        {
            get { return "Case Study"; }
        }

        public static string Menu_SendTo_CreateNew
        {
            get { return "Create New..."; }
        }

        public static string Menu_SendTo_DataFit
        {
            get { return "Data Fit"; }
        }

        public static string Menu_SendTo_DataTable
        {
            get { return "Data Table"; }
        }

        public static string Menu_SendTo_Dependent
        {
            get { return "Dependent Variables"; }
        }

        public static string Menu_SendTo_Independent
        {
            get { return "Independent Variables"; }
        }

        public static string Menu_SendTo_PIM
        {
            get { return "PIMS Utility"; }
        }

        public static string Menu_SendTo_SpreadSheet
        {
            get { return "Spreadsheet"; }
        }

        public static string Menu_SendTo_StripCharts
        {
            get { return "Strip Charts"; }
        }

        public static string Menu_Show_All_Columns
        {
            get { return "Show All Columns"; }
        }

        public static string Menu_Size_All_Column_To_Fit
        {
            get { return "Size All Columns to Fit"; }
        }

        public static string Menu_Size_Column_To_Fit
        {
            get { return "Size Column to Fit"; }
        }

        public static string Menu_View_Associated_Object
        {
            get { return "View Associated Object"; }
        }

        public static string Str_Empty
        {
            get { return "<empty>"; }
        }

        public static string Str_empty1
        {
            get { return "<empty>"; }
        }
    }

    /// <summary>Texts of the shell (edit menu).</summary>
    public static class HysysShellRes
    {
        public static string Copy
        {
            get { return "Copy"; }
        }

        public static string Cut
        {
            get { return "Cut"; }
        }

        public static string Paste
        {
            get { return "Paste"; }
        }
    }

    /// <summary>Texts of the shell dialogs.</summary>
    public static class HysysShellDialogsResource
    {
        public static string AlphabetSentence
        {
            get { return "The quick brown fox jumps over the lazy dog"; }
        }
    }
}

namespace AspenTech.AspenHysys.Localization.Properties
{
    /// <summary>Texts of the object context menus.</summary>
    public static class Resources
    {
        /// <summary>
        /// This class has the shape of the Properties.Resources class that Visual Studio generates,
        /// but it has no ResourceManager or Culture members. Each property returns a fixed literal
        /// instead of reading the string from the assembly's resources for the current culture.
        /// </summary>
        public static string Connections
        {
            get { return "Connections"; }
        }

        public static string Delete
        {
            get { return "Delete"; }
        }

        public static string FindInPFD
        {
            get { return "Find in PFD"; }
        }

        public static string HideObject
        {
            get { return "Hide"; }
        }

        public static string Print
        {
            get { return "Print"; }
        }

        public static string View
        {
            get { return "View"; }
        }
    }
}
