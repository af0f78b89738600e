using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using AspenTech.AspenHysys.Infrastructure;
using System.Windows.Forms;

namespace Odf2Xaml
{
    /// <summary>
    /// Class for defining an ActiveX property to be used in an ActiveX widget
    /// </summary>
    public class AxProperty
    {
        public AxProperty() { }
        /// <summary>
        /// An empty RefType means the value flows from the moniker into the control; a non-empty
        /// one means it flows from the control back to the moniker. Type is "Text", "Long", "Real"
        /// or "Boolean"; any other is skipped.
        /// </summary>
        public string Name { get; set; }
        public string Type { get; set; }
        public string Moniker { get; set; }
        public string RefType { get; set; }
    }

    /// <summary>
    /// Class for defining an ActiveX event to be used in an ActiveX widget
    /// </summary>
    public class AxEvent
    {
        public AxEvent() { }
        public string Name { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Hosts an ActiveX control chosen by CLSID inside a WindowsFormsHost, or a WPF Calendar for
    /// one CLSID, and moves listed property values between the control and monikers.
    /// </summary>
    public class ActiveXWidget : OdfWidget
    {
        ///<summary>
        /// The host control for the ActiveX control
        ///</summary>
        protected System.Windows.Forms.Integration.WindowsFormsHost _formsHost = null;
        protected AxHost _axHost = null;
        protected object _axObject = null;
        /// <summary>
        /// Passed by reference to SetAXControlInfo and ClearAXControlInfo; reset to zero on
        /// closing.
        /// </summary>
        protected IntPtr _axEventSinkHolder = IntPtr.Zero;

        /// <summary>
        /// The collection of properties to be associated with an object moniker
        /// </summary>
        public Collection<AxProperty> AxPropertyList { get; set; }
        /// <summary>
        /// The collection of events with an associated message
        /// </summary>
        public Collection<AxEvent> AxEventList { get; set; }
        /// <summary>
        /// The CLSID for the ActiveX object
        /// </summary>
        public string CLSID { get; set; }
        public string InitializationText { get; set; }
        public string MenuTitle { get; set; }
        public string UniqueTag { get; set; }
        public string DrawBorder { get; set; }
        public string NoAlterExtent { get; set; }
        /// <summary>
        /// Indicates whether the ActiveX is a .Net COM object
        /// </summary>
        public bool DotNetComObject { get; set; }

        /// <summary>
        /// constructor to create the ActiveXWidget control
        /// </summary>
        public ActiveXWidget()
        {
            // Use Windows Forms version of ActiveX Object Host to fully support events
            _formsHost = new System.Windows.Forms.Integration.WindowsFormsHost();

            // The Host is the actual control, not the ActiveX
            _control = _formsHost;

            
            // Empty lists, so the loops below run zero times when the form lists no properties or
            // events.
            AxPropertyList = new Collection<AxProperty>();
            AxEventList = new Collection<AxEvent>();

            Loaded += new System.Windows.RoutedEventHandler(Control_Loaded);            
        }

        /// <summary>
        /// event handler for Control_Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Control_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire again when the widget is re-added to the tree; this keeps the
            // control from being created twice.
            if (_bLoaded) return;
            // This CLSID gets a WPF Calendar instead of an ActiveX host, with no registry check.
            // The match is exact, so the CLSID must be given without braces and in this case.
            if (CLSID == "8E27C92B-1264-101C-8A2F-040224009C02")
            {
                // indicate that it is a Calendar control
                BuildCalendar();
                return;
            }
            // Runs before the CLSID check, so it runs even when no control can be created.
            WidgetLoaded();
            try
            {
                // An unregistered CLSID leaves the host empty and _bLoaded false, so the next
                // Loaded tries again.
                if (!CheckCLSID(CLSID)) return;

                // create the control and associate the CLSID with the control
                _axHost = new DyanmicAxHost("{" + CLSID + "}");
                // The AxHost is parented into the forms host before the control is created; GetOcx
                // then gives the COM object that the property helpers reflect over.
                _formsHost.Child = _axHost;
                _axHost.CreateControl();
                _axObject = _axHost.GetOcx();

                // This code is to make the ActiveX control the Background color, in HYSYS case it needs the custom background color ie. 0xe9f2fc))
                ApplyBackgroundColor(null);

                // Set only after creation succeeded; any exception leaves it false, so OnLoaded is
                // skipped.
                _bLoaded = true;
            }
            catch (COMException ex)
            {
                // A "class not registered" failure returns quietly; every other failure also
                // leaves the widget empty.
                int CLASS_NOT_REGISTERED = unchecked((int)0x80040154L);

                if (ex.ErrorCode == CLASS_NOT_REGISTERED)
                    return;
            }
            catch (Exception)
            {
            }
            if (_bLoaded) OnLoaded();
        }

        private void BuildCalendar()
        {
            try
            {
                // The Calendar replaces the forms host as _control, so the forms host is never
                // shown for this widget.
                Calendar cal = new Calendar();
                cal.SelectedDatesChanged += calendar_SelectedDatesChanged;
                _control = cal;
                // Day, month and year default to 0; a date is selected only when all three are
                // read as positive. An impossible date, such as day 31 of month 2, makes DateTime
                // throw, the throw is swallowed, and nothing is selected.
                int iDay = 0;
                int iMonth = 0;
                int iYear = 0;
                foreach (AxProperty prop in AxPropertyList)
                {
                    if (string.IsNullOrEmpty(prop.RefType) && !string.IsNullOrEmpty(prop.Moniker))
                    {
                        switch (prop.Name)
                        {
                            case "Day":
                                // Values are parsed as float with the current culture and
                                // truncated, so "12.0" gives 12; an unparsable value throws and
                                // ends the reading loop.
                                iDay = (int)float.Parse(GetTextData(prop.Moniker, ViewableReqType.VR_REAL));
                                break;
                            case "Month":
                                iMonth = (int)float.Parse(GetTextData(prop.Moniker, ViewableReqType.VR_REAL));
                                break;
                            case "Year":
                                iYear = (int)float.Parse(GetTextData(prop.Moniker, ViewableReqType.VR_REAL));
                                break;
                        }
                    }
                }
                if ((iYear > 0) && (iMonth > 0) && (iDay > 0))
                {
                    cal.SelectedDate = new DateTime(iYear, iMonth, iDay);
                }
            }
            catch (Exception)
            {
            }
            // Marked loaded even when reading failed. It is set only after SelectedDate is
            // assigned, so the change event raised by that assignment writes nothing back.
            WidgetLoaded();
            _bLoaded = true;
        }

        private void calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores changes before load, including the initial date set in BuildCalendar.
            if (_bLoaded == false) return;
            // check to set if FilteredMoniker exists
            var cal = _control as System.Windows.Controls.Calendar;
            if (cal == null || cal.SelectedDate == null) return;
            foreach (AxProperty prop in AxPropertyList)
            {
                // Only properties with a RefType are written back, each part of the date in its
                // own SetData call.
                if (!string.IsNullOrEmpty(prop.RefType) && !string.IsNullOrEmpty(prop.Moniker))
                {
                    switch (prop.Name)
                    {
                        case "Day":
                            _fieldmgr.SetData(ViewableReqType.VR_REAL, prop.Moniker, cal.SelectedDate.Value.Day.ToString(), null,null,null,null);
                            break;
                        case "Month":
                            _fieldmgr.SetData(ViewableReqType.VR_REAL, prop.Moniker, cal.SelectedDate.Value.Month.ToString(), null, null, null, null);
                            break;
                        case "Year":
                            _fieldmgr.SetData(ViewableReqType.VR_REAL, prop.Moniker, cal.SelectedDate.Value.Year.ToString(), null, null, null, null);
                            break;    
                    }
                }
            }            
        }

        /// <summary>
        /// This method will check the CLSID to make sure it is a valid COM object
        /// </summary>
        /// <param name="clsid"></param>
        /// <returns></returns>
        private bool CheckCLSID(string clsid)
        {            
            if (string.IsNullOrWhiteSpace(clsid))
                return false;

            try
            {
                string keyName = null;
                // On a 64-bit system only the Wow6432Node view is searched, so only registrations
                // found there pass.
                if (Environment.Is64BitOperatingSystem)
                {
                    keyName = string.Format("Wow6432Node\\CLSID\\{{{0}}}", clsid);                    
                }
                else
                {
                    // Doubled braces produce literal ones: clsid "X" gives CLSID\{X}.
                    keyName = string.Format(@"CLSID\{{{0}}}", clsid);
                }

                Microsoft.Win32.RegistryKey name = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyName);
                if (name != null)
                    return true;
            }
            catch
            {
                // Any registry error counts as not registered.
                return false;
            }
            return false;
        }

        /// <summary>
        /// event handler for OnLoaded event
        /// </summary>
        protected virtual void OnLoaded()
        {
            // Moniker values reach the control before its unique tag is registered.
            SetAllPropertyValues();

            // Initialize the ActiveX with the correct moniker
            if (!string.IsNullOrEmpty(UniqueTag))
            {
                // GetIUnknownForObject adds a reference; the Release right after the call balances
                // it.
                IntPtr iUnk = Marshal.GetIUnknownForObject(_axObject);
                Hysys.SetAXControlInfo(iUnk, UniqueTag, ref _axEventSinkHolder);
                Marshal.Release(iUnk);
                iUnk = IntPtr.Zero;
                // Redraws after registration.
                _axHost.Refresh();
            }
        }

        /// <summary>
        /// event handler for Window OnClosing event
        /// </summary>
        public override void OnClosing()
        {
            // Unregister events
             if (_axObject != null)
             {
                IntPtr iUnk = Marshal.GetIUnknownForObject(_axObject);
                // The same add-and-release pairing as in OnLoaded.
                Hysys.ClearAXControlInfo(iUnk, UniqueTag, ref _axEventSinkHolder);
                Marshal.Release(iUnk);
                iUnk = IntPtr.Zero;
            }
            _axEventSinkHolder = IntPtr.Zero;

            // For a .NET COM object the AxHost is not disposed and _axObject is kept; otherwise
            // both are released.
            if (!DotNetComObject)
            {
                if (_axHost != null)
                    _axHost.Dispose();

                _axObject = null;
            }
            _axHost = null;
            if (_formsHost != null)
            {
                _formsHost.Child = null;
                _formsHost.Dispose();
                _formsHost = null;
            }
            _control = null;

            // Base handling runs last, after the widget's own resources are released.
            base.OnClosing();
        }

        /// <summary>
        /// Helper method to retrieve a property from the ActiveX control
        /// </summary>
        /// <param name="sPropName"></param>
        /// <returns></returns>
        private object GetProperty(string sPropName)
        {
            object oPropValue = null;
            
            try
            {
                // Late-bound call on the COM object; any failure, such as a missing property or a
                // COM error, gives null.
                oPropValue = _axObject.GetType().InvokeMember(sPropName, BindingFlags.GetProperty, null, _axObject, null);                
            }
            catch (Exception)
            {
                oPropValue = null;
            }
            return oPropValue;
        }

        /// <summary>
        /// Helper method to set a property on an ActiveX control
        /// </summary>
        /// <param name="sPropName"></param>
        /// <param name="oPropValue"></param>
        private void SetProperty(string sPropName, object oPropValue)
        {
            try
            {
                // Failures are ignored, so the control keeps its previous value.
                _axObject.GetType().InvokeMember(sPropName, BindingFlags.SetProperty, null, _axObject, new object[] { oPropValue });
            }
            catch (Exception)
            {
                // Failure to find property
            }        
        }

        /// <summary>
        /// Helper method to retrieve a property from the ActiveX control by its name
        /// </summary>
        /// <param name="sPropName"></param>
        /// <returns></returns>
        public object GetPropertyValue(string sPropName)
        {
            object oPropValue = null;
            
            // Only names in AxPropertyList can be reached; the first match wins, and an unlisted
            // name gives null.
            foreach (AxProperty axProp in AxPropertyList)
            {
                if (axProp.Name == sPropName)
                {
                    oPropValue = GetProperty(axProp.Name);
                    break;
                }
            }
            return oPropValue;
        }

        /// <summary>
        /// Helper method to set a property on an ActiveX control by its name
        /// </summary>
        /// <param name="sPropName"></param>
        /// <param name="oPropValue"></param>
        public void SetPropertyValue(string sPropName, object oPropValue)
        {
            foreach (AxProperty axProp in AxPropertyList)
            {
                if (axProp.Name == sPropName)
                {
                    SetProperty(axProp.Name, oPropValue);
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the current property values from the active x control and store them to the field manager
        /// </summary>
        public void GetAllPropertyValues()
        {
            // Does nothing before the control is loaded.
            if (_bLoaded == false) return;
            foreach (AxProperty axprop in AxPropertyList)
            {
                if (!string.IsNullOrEmpty(axprop.RefType) && !string.IsNullOrEmpty(axprop.Moniker))
                {
                    object oPropValue = GetProperty(axprop.Name);
                    if (oPropValue != null)
                    {
                       string sValue = string.Empty;
                        if (axprop.Type == "Text")  //TEXT
                        {
                            sValue = oPropValue.ToString();
                            _fieldmgr.SetData(ViewableReqType.VR_TEXT, axprop.Moniker, sValue,null,null,null,null);
                        }
                        else if (axprop.Type == "Boolean")       //BOOL Type
                        {
                            bool val = false;
                            // Boolean accepts bool, Int16 or Int32 (nonzero is true); any other
                            // type writes "0".
                            if (oPropValue.GetType() == typeof(bool))
                                val = (bool)oPropValue;
                            else if (oPropValue.GetType() == typeof(Int16))
                                val = (Int16)oPropValue != 0;
                            else if (oPropValue.GetType() == typeof(Int32))
                                val = (Int32)oPropValue != 0;

                             _fieldmgr.SetData(ViewableReqType.VR_REAL, axprop.Moniker, val ? "1" : "0",null, null, null, null);
                        }
                        else if (axprop.Type == "Long")          //INT Type
                        {
                            // Long accepts Int16 or Int32; any other type, Int64 included, writes
                            // "0".
                            int val = 0;
                            if (oPropValue.GetType() == typeof(Int16))
                                val = (Int16)oPropValue;
                            else if (oPropValue.GetType() == typeof(Int32))
                                val = (Int32)oPropValue;
                            _fieldmgr.SetData(ViewableReqType.VR_REAL, axprop.Moniker, val.ToString(),null, null, null, null);
                        }
                        else if (axprop.Type == "Real")      //Double Type
                        {
                            // Real accepts double or float; an integer-typed value writes "0".
                            // ToString uses the current culture.
                            double val = 0;
                            if (oPropValue.GetType() == typeof(double))
                                val = (double)oPropValue;
                            else if (oPropValue.GetType() == typeof(float))
                                val = (float)oPropValue;
                             _fieldmgr.SetData(ViewableReqType.VR_REAL, axprop.Moniker, val.ToString(),null, null, null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current property values on active x control from the field manager
        /// </summary>
        public void SetAllPropertyValues()
        {
            if (_bLoaded == false) return;
            foreach (AxProperty axprop in AxPropertyList)
            {
                if (string.IsNullOrEmpty(axprop.RefType) && !string.IsNullOrEmpty(axprop.Moniker))
                {
                    object oPropValue = null;
                    if (axprop.Type == "Text")        // STRING Type
                    {
                        oPropValue = GetTextData(axprop.Moniker, ViewableReqType.VR_TEXT);
                    }
                    else if (axprop.Type == "Long" || axprop.Type == "Real" || axprop.Type == "Boolean")
                    {
                        // All three numeric types share one read; an unparsable value skips the
                        // property, and the control keeps its value.
                        string strNum = GetTextData(axprop.Moniker, ViewableReqType.VR_REAL);
                        double fl = 0.0;
                        if (double.TryParse(strNum,out fl) == false) continue;
                        if (axprop.Type == "Boolean")        //BOOL Type
                        {
                            // Any nonzero value is true, so 0.5 is true.
                            oPropValue = (fl != 0.0) ? true : false;
                        }
                        else if (axprop.Type == "Long")          //INT Type
                        {
                            // The cast truncates toward zero: 2.9 gives 2, and -2.9 gives -2.
                            oPropValue = (int)fl;
                        }
                        else if (axprop.Type == "Real")          //Double Type
                        {
                            oPropValue = fl;
                        }
                    }
                    else
                        continue;
                    SetProperty(axprop.Name, oPropValue);
                }
            }
        }

        /// <summary>
        /// AxHost is abstract, so a subclass is needed to create a host for a CLSID chosen at run
        /// time.
        /// </summary>
        internal class DyanmicAxHost : AxHost
        {
            public DyanmicAxHost(string clsid) : base(clsid)
            {
            }
        }
    }
}
