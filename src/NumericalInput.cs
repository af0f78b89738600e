/*
 * Shows, edits and writes back one numeric process value as a right-aligned WPF text box, with a
 * popup combo for choosing its unit. Update reads the loaded XML to fill the unit list and set
 * Value and Unit, then draws the text with or without the unit suffix depending on focus. User
 * text goes through SendText, which extracts the number, accepts h:m:s time text, and hands the
 * normalized string to SendData. SendData applies the clamp range and queues the write on the
 * dispatcher. Clipboard copy and paste, drag packages and a context menu that sends the variable
 * to other objects all build their data from TargetMoniker, or Moniker as a fallback where the
 * code checks it. The _inSend and _updating flags, together with the active popup, keep refreshes
 * and sends from overlapping.
 */
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Localization;
using Microsoft.Practices.Composite.Presentation.Commands;
using Odf2Xaml.Matrix2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;

namespace Odf2Xaml
{
    /// <summary>
    /// Inherited members used throughout include _control (cast to the inner TextBox), _fieldmgr
    /// (the GetData and SetData gateway), _loadeddata (the last loaded XmlDocument), the monikers
    /// and ExtractData.
    /// </summary>
    public class NumericalInput : TextBox, INumericFieldInterface
    {
        /// <summary>
        /// _popup is built once in the constructor. _activepopup is set only when ShowPopup opens
        /// it, and is cleared by CloseMyPopup or MyPopupClosed, so IsPopUpOpened reflects only a
        /// popup opened by this widget.
        /// </summary>
        private PopupComboBox _popup;
        private PopupComboBox _activepopup;
        /// <summary>
        /// _manager.HasFocus decides whether Update and the NFIValue setter draw the focused form
        /// (raw number) or the unfocused form (number plus unit).
        /// </summary>
        private NumericWithUnitsManager _manager;
        /// <summary>
        /// True only while Update runs; exposed through NFIUpdating.
        /// </summary>
        private bool _updating;
        private MenuItem SendTo;
        /// <summary>
        /// FillEnumList clears and refills this same instance and never reassigns it, so the
        /// reference passed to the popup in the constructor remains the current list.
        /// </summary>
        public ArrayList enumlist = new ArrayList();

        /// <summary>
        /// Bounds default to the full double range, so nothing is rejected until setClampingValues
        /// narrows them; SendData checks them only for text that parses as a number.
        /// </summary>
        private double lowerClampValue = double.MinValue;
        private double upperClampValue = double.MaxValue;

        /// <summary>
        /// _popup must exist before the manager is built, because the manager receives both _popup
        /// and _popup.Combo; the context menu and alignment are then applied to the inner text box.
        /// </summary>
        public NumericalInput() : base()
        {
            _popup = new PopupComboBox(enumlist, this);
            AutomationProperties.SetAutomationId(_popup, "OdfNumericalInput_PopupComboBox");
            _manager = new NumericWithUnitsManager(this, this, _control, _popup, _popup.Combo, false);
            CreateContextMenu(_control as System.Windows.Controls.TextBox);
            (_control as System.Windows.Controls.TextBox).TextAlignment = TextAlignment.Right;
        }

        public FrameworkElement myControl
        {
            get { return _control; }
        }

        /// <summary>
        /// Always the numeric-value request type; every GetData and SetData call in this class
        /// passes it.
        /// </summary>
        public ViewableReqType DataType
        {
            get { return ViewableReqType.REQTYPE_NumericValue; }
        }

        /// <summary>
        /// When true, several paths change: Update leaves Value alone, SendText takes the last
        /// space- or colon-separated token, the focused draw does not write text, the unit combo is
        /// disabled, and the unfocused draw takes its status from the VarStat element.
        /// </summary>
        public bool CallFromLevel { get; set; }

        /// <summary>
        /// Forgets the active popup first so IsPopUpOpened is false, then calls ProcessEnter.
        /// </summary>
        public void MyPopupClosed()
        {
            _activepopup = null;
            ProcessEnter();
        }

        public override bool IsControlAllowedDrag { get { return true; } }

        /// <summary>
        /// TargetMoniker takes precedence over Moniker; with neither set, null is returned and no
        /// package is built.
        /// </summary>
        protected override DragDropPackage CreateDragDropPackage(System.Windows.Input.MouseEventArgs e)
        {
            DragDropPackage package = null;
            if (TargetMoniker != null)
            {
                package = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                CreateDragDropPackage(TargetMoniker, package);
            }
            else if (Moniker != null)
            {
                package = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                CreateDragDropPackage(Moniker, package);
            }
            return package;
        }

        public string Value { get; set; }
        public string Unit { get; set; }
        public string Format { get; set; }
        public string TimeFormat { get; set; }
        public string DisplayUnits { get; set; }

        /// <summary>
        /// True only for a popup opened through ShowPopup that is still open; Update uses this to
        /// avoid refreshing under an open popup.
        /// </summary>
        public bool IsPopUpOpened
        {
            get
            {
                return _activepopup != null && _activepopup.IsOpen;
            }
        }

        /// <summary>
        /// Closing twice is harmless because the reference is nulled after the first close.
        /// </summary>
        public void CloseMyPopup()
        {
            if (_activepopup != null)
            {
                _activepopup.Close();
                _activepopup = null;
            }
        }

        /// <summary>
        /// Shows the unit chooser only when the box is writable and at least one unit was loaded;
        /// it is 100 wide, as tall as the text box, placed to its right, and preselects the current
        /// Unit.
        /// </summary>
        private void ShowPopup()
        {
            var nitdlg = (System.Windows.Controls.TextBox)_control;
            if (_popup != null && !nitdlg.IsReadOnly && _popup.Combo.Items.Count > 0)
            {
                _popup.Width = 100;
                _popup.Height = _control.ActualHeight;
                _popup.Placement = PlacementMode.Right;
                _popup.PlacementTarget = _control;
                _popup.Open(this);
                _popup.SelectItem(Unit);
                _activepopup = _popup;
            }
        }

        /// <summary>
        /// Builds the read moniker by prefixing the nearest widget's referenced moniker. For
        /// example, reference "A" with moniker "B:C" gives "A/B:C", moniker "X" gives "A:X", and
        /// moniker ":X" gives "A:X" with no separator added. An AttachList parent leaves the
        /// moniker unprefixed and passes the reference as the root to GetDataWithRoot instead. An
        /// empty Format falls back to TimeFormat.
        /// </summary>
        protected override string GetHysysData()
        {
            string data = null;
            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    bool isAttachListChild = false;
                    // This snippet is added to fix CR 488009. It will get the Target Widget and in case of value in loop
                    //locates the correct Referenced Moniker if available and then returns Target Moniker + Referenced Moniker for correct 
                    //HYSYS data retrieval
                    string referenceMoniker = null;
                    string moniker = TargetMoniker != null ? TargetMoniker : Moniker;
                    if (TargetWidget != null)
                    {
                        var refWidget = _fieldmgr.FindNearestWidget(TargetWidget, this.ID);
                        if (refWidget != null)
                        {
                            referenceMoniker = refWidget.ReferencedMoniker;
                            // Special case - if the widget is an Attachlist then we need to append attach list id 
                            // to the target moniker
                            if (refWidget is AttachList)
                                isAttachListChild = true;
                            else if (referenceMoniker != null)
                            {
                                if (!moniker.StartsWith(":"))
                                {
                                    if (moniker.Contains(":"))
                                        referenceMoniker += "/";
                                    else
                                        referenceMoniker += ":";
                                }
                                moniker = referenceMoniker + moniker;
                            }
                        }
                    }
                    // An AttachList parent with a null referenced moniker ends up in the plain
                    // GetData call with the unprefixed moniker.
                    if (isAttachListChild && (referenceMoniker != null))
                    {
                        data = _fieldmgr.GetDataWithRoot(referenceMoniker, DataType, moniker, null, String.IsNullOrEmpty(Format) ? TimeFormat : Format, null, DisplayUnits, ViewOnly);
                    }
                    else
                        data = _fieldmgr.GetData(DataType, moniker, null, String.IsNullOrEmpty(Format) ? TimeFormat : Format, null, DisplayUnits, ViewOnly);
                }

            }
            return data;
        }

        /// <summary>
        /// Reads a caller-supplied moniker as is, with no reference-moniker prefixing; it returns
        /// null without a field manager.
        /// </summary>
        protected override string GetHysysData(string moniker)
        {
            if (_fieldmgr != null)
            {
                return _fieldmgr.GetData(DataType, moniker, null, String.IsNullOrEmpty(Format) ? TimeFormat : Format, null, DisplayUnits, ViewOnly);
            }
            return null;
        }

        /// <summary>
        /// Write path. It applies the same prefixing as GetHysysData but has no AttachList case,
        /// normalizes a decimal comma, checks the clamp range, and queues SetData on the
        /// dispatcher, so the write happens after this method returns.
        /// </summary>
        protected override void SendData(string data)
        {
            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    // This snippet is added to fix CR 488009. It will get the Target Widget and in case of value in loop
                    //locates the correct Referenced Moniker if available and then returns Target Moniker + Referenced Moniker for correct 
                    //HYSYS data retrieval
                    string monikerdata = TargetMoniker != null ? TargetMoniker : Moniker;

                    if (TargetWidget != null)
                    {
                        var refWidget = _fieldmgr.FindNearestWidget(TargetWidget, this.ID);
                        if (refWidget != null)
                        {
                            string referenceMoniker = refWidget.ReferencedMoniker;
                            if (referenceMoniker != null)
                            {
                                if (!monikerdata.StartsWith(":"))
                                {
                                    if (monikerdata.Contains(":"))
                                        referenceMoniker += "/";
                                    else
                                        referenceMoniker += ":";
                                }
                                monikerdata = referenceMoniker + monikerdata;
                            }
                        }
                    }

                    if (monikerdata != null)
                    {
                        string strNewData = data;
                        // A decimal comma becomes a dot so invariant parsing works, for example
                        // "1,5" becomes "1.5".
                        if (!String.IsNullOrEmpty(data))
                            strNewData = data.Replace(',', '.');
                        double dValue;
                        // Only parseable numbers are range-checked; text that does not parse is
                        // still sent unchecked. With clamps of 0 and 100, "150" triggers the
                        // out-of-range message and returns without any SetData.
                        if(LocalizationHelper.DoubleTryParseInvariant(strNewData, out dValue))
                        {
                            if(dValue > upperClampValue || dValue < lowerClampValue)
                            {
                                _fieldmgr.SendMessage(":IssueOutOfRangeMessage");
                                return;
                            }
                        }

                        // Unit is copied into a local so the queued delegate writes the unit
                        // current at send time, even if Update changes Unit before the dispatcher
                        // runs it.
                        string unit = Unit;
                        this.Dispatcher.BeginInvoke(new Action(
                            delegate ()
                            {
                                _inSend = true;
                                _fieldmgr.SetData(DataType, monikerdata, strNewData, null, null, unit);
                                _inSend = false;
                            }), new object[] { }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Equal bounds are allowed and accept exactly one value; lower greater than upper throws
        /// before either field changes.
        /// </summary>
        public void setClampingValues(double lowerClamp, double upperClamp)
        {
            if (lowerClamp > upperClamp)
                throw new ArgumentException("Lower clamping value was greater than upper clamping value");

            lowerClampValue = lowerClamp;
            upperClampValue = upperClamp;
        }

        /// <summary>
        /// Skipped while an opened popup holds keyboard focus, so a refresh cannot overwrite what
        /// the user is choosing.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (IsPopUpOpened && _control != null && _control.IsKeyboardFocusWithin)
                return;
            _updating = true;
            if (_loadeddata != null)
            {
                if (_loadeddata.FirstChild != null)
                {
                    int varStat;
                    if (ExtractData(out varStat) != "")
                    {
                        if (!CallFromLevel)
                            Value = _loadeddata.FirstChild.FirstChild.InnerText;
                    }
                    // "//UnitList/.." selects the parent of the first UnitList element anywhere in
                    // the document; when one exists, units are refilled before Unit is read.
                    XmlNode root = _loadeddata.SelectSingleNode("//UnitList/..");
                    if (root != null)
                    {
                        FillEnumList(root);
                        // Unit is reset first, so a missing Unit node leaves it empty rather than
                        // keeping the previous unit.
                        Unit = "";
                        XmlNode unitnode = _loadeddata.FirstChild.SelectSingleNode("Unit");
                        if (unitnode != null)
                            Unit = unitnode.InnerText;
                        _popup.SelectItem(Unit);
                    }
                    else
                    {
                        _popup.SelectItem(null);
                    }
                    if (_manager.HasFocus)
                    {
                        NFIDrawWithFocus();
                    }
                    else
                    {
                        NFIDrawWithoutFocus();
                    }
                }
            }
            _updating = false;
        }

        /// <summary>
        /// Commits typed text. It exits early when both old and new are empty and guards re-entry
        /// with _inSend. An empty entry is sent as a clear. Otherwise it extracts the numeric
        /// token, parses it invariantly (with h:m:s as a fallback when TimeFormat is set), and
        /// sends only when the text differs from the loaded value.
        /// </summary>
        protected override void SendText()
        {
            System.Windows.Controls.TextBox txt = (System.Windows.Controls.TextBox)_control;
            if (txt.IsReadOnly)
                return;
            string t = txt.Text;
            // The localized empty placeholder counts as an empty entry.
            if (t == ODFWidgetRes.Str_empty1)
            {
                t = "";
            }
            int vs;
            string orig = ExtractData(out vs);
            if (String.IsNullOrEmpty(orig) && String.IsNullOrEmpty(t))
            {
                return;
            }
            // _inSend blocks nested commits; every return after it is set resets it.
            if (_inSend)
            {
                return;
            }
            _inSend = true;
            if (EmptyString(orig) && EmptyString(t))
            {
                _inSend = false;
                return;
            }
            if (string.IsNullOrEmpty(t))
            {
                SendData(t);
                _inSend = false;
                return;
            }
            int ix = -1;
            double newVal;
            bool parseResult;
            string parseStr;
            if (CallFromLevel)
            {
                // In level mode the last token wins, for example "Level: 12.5" splits into "Level"
                // and "12.5", giving "12.5".
                char[] delims = new[] { ' ', ':' };
                var parsedStrings = t.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                if (parsedStrings.Count() > 0)
                    t = parsedStrings.Last();
            }
            else
            {
                // Otherwise everything from the first space on (the displayed unit) is dropped, so
                // "12.5 kPa" becomes "12.5".
                ix = t.IndexOf(' ');
                if (ix >= 0)
                    t = t.Substring(0, ix);
            }
            parseResult = true;
            parseStr = t;
            if (!String.IsNullOrEmpty(t))
                parseStr = t.Replace(',', '.');
            if (!LocalizationHelper.DoubleTryParseInvariant(parseStr, out newVal))
            {
                if (TimeFormat != null)
                {
                    // Time text becomes seconds, so with TimeFormat set "1:30" is sent as "90".
                    parseResult = GetDoubleFromFormattedString(parseStr, out newVal);
                    if (parseResult)
                        parseStr = newVal.ToString();
                }
                else
                    parseResult = false;
            }
            if (!parseResult)
            {
                // On bad input the view is redrawn from loaded data and a "NumberNotEntered" error
                // is raised.
                UpdateView();
                if (_fieldmgr != null)
                    _fieldmgr.SendErrorMsg("NumberNotEntered", System.Array.Empty<string>());
            }
            else
            {
                if (CallFromLevel)
                {
                    double d;
                    // In level mode orig is reformatted with Format and the display text maps back
                    // to Value, so an unchanged display does not count as an edit.
                    if (Format != null && double.TryParse(orig, out d))
                        orig = d.ToString(OdfWidget.ConvertFormat(Format));
                    if (t == DisplayText)
                        t = Value;
                }
                // The comparison uses the extracted token, but what is sent is parseStr, which is
                // normalized and possibly converted from time text.
                if (t != orig)
                {
                    t = parseStr;
                    SendData(t);
                    UpdateView();
                }
                else
                {
                    if (CallFromLevel)
                        txt.Text = DisplayText;
                }
            }
            _inSend = false;
        }

        /// <summary>
        /// Splits on ':' with empty parts dropped. One part is seconds, two are min:sec, and three
        /// are hr:min:sec. Any other count leaves the flags false and fails. For example, "1:02:03"
        /// gives 3600+120+3 = 3723 and "2:30" gives 150. Components are not range-checked, so
        /// "0:90" gives 90. On failure, seconds is 0.
        /// </summary>
        private bool GetDoubleFromFormattedString(String source, out double seconds)
        {
            var minHrSec = source.Trim().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            bool hrResult = false, minResult = false, secResult = false;
            double hr = -1, min = -1, sec = -1;
            switch (minHrSec.Length)
            {
                case 1:
                    hrResult = true;
                    hr = 0;
                    minResult = true;
                    min = 0;
                    secResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[0].Trim(), out sec);
                    break;
                case 2:
                    hrResult = true;
                    hr = 0;
                    minResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[0].Trim(), out min);
                    secResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[1].Trim(), out sec);
                    break;
                case 3:
                    hrResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[0].Trim(), out hr);
                    minResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[1].Trim(), out min);
                    secResult = LocalizationHelper.DoubleTryParseInvariant(minHrSec[2].Trim(), out sec);
                    break;
            }
            seconds = 0;
            var parseResult = hrResult && minResult && secResult;
            if (parseResult)
                seconds = hr*3600 + min*60 + sec;
            return parseResult;
        }
        /// <summary>
        /// Rebuilds the unit list from the UnitList child of root. The popup is closed during the
        /// rebuild and its open state is restored afterwards. A missing UnitList empties both the
        /// popup and enumlist. The UCT attribute, or null, is copied to the popup.
        /// </summary>
        private void FillEnumList(XmlNode root)
        {
            bool isopen = _popup.IsOpen;
            _popup.IsOpen = false;
            XmlNode unit = null;
            if (root != null)
            {
                unit = root.SelectSingleNode("UnitList");
            }
            if (unit == null)
            {
                _popup.Clear();
                enumlist.Clear();
                return;
            }
            string uct = null;
            if (unit.Attributes["UCT"] != null)
            {
                uct = unit.Attributes["UCT"].Value;
            }
            _popup.UCT = uct;
            enumlist.Clear();

            // Duplicates are skipped and first-seen order is kept, so "m", "ft", "m" yields "m",
            // "ft".
            foreach (XmlNode nd in unit.SelectNodes("Unit"))
            {
                if (!enumlist.Contains(nd.InnerText))
                    enumlist.Add(nd.InnerText);
            }

            _popup.Clear();

            int cnt = enumlist.Count;
            for (int i = 0; i < cnt; i++)
            {
                _popup.Add((string)enumlist[i]);
            }
            _popup.IsOpen = isopen;
            if (CallFromLevel)
                _popup.DisableCombo();
        }

        /// <summary>
        /// With doit false nothing is done and success is returned. Otherwise the package is built
        /// from TargetMoniker only. The first variable reference, the SI number and a display
        /// string are added to the clipboard. A failed type/value lookup returns the failure code
        /// after the variable may already have been added.
        /// </summary>
        public override CPCBRetVal DataCopy(bool doit)
        {
            CPCBRetVal ret_val = CPCBRetVal.CPCBRetVal_SUCCESS;
            if (doit)
            {
                ClipboardHelper.ObjectCopyPackage = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                CreateDragDropPackage(TargetMoniker, ClipboardHelper.ObjectCopyPackage);
                var package = ClipboardHelper.ObjectCopyPackage;
                if (package.VarDescs.Count() >= 1)
                {
                    CHysysClipboardMgrHelper.CBAddVariable(package.ViewableHandles.ElementAt<long>(0), package.VarDescs.ElementAt<String>(0), (IntPtr)0, (IntPtr)0);
                }
                double dVal = 0.0;
                double dDisplayValue = 0.0;
                int type = 0;
                if (CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue(GetViewableHandle(), TargetMoniker, null, null, ref type, ref dVal, ref dDisplayValue))
                {
                    CHysysClipboardMgrHelper.CBAddNumber(dVal, type.ToString(), Unit, (IntPtr)0, (IntPtr)0);
                    string dispValStr = null;
                    // Type 44 with no unit is rendered by CreateTimeText from the raw value; other
                    // values use the display value, formatted by Format when one is set.
                    if (type == 44 && String.IsNullOrEmpty(Unit))
                        dispValStr = CreateTimeText(Format, dVal);
                    else if (!String.IsNullOrEmpty(Format))
                        dispValStr = dDisplayValue.ToString(Odf2Xaml.OdfWidget.ConvertFormat(Format));
                    else
                        dispValStr = dDisplayValue.ToString();
                    CHysysClipboardMgrHelper.CBAddText(dispValStr, (IntPtr)0, (IntPtr)0);
                }
                else
                    ret_val = CPCBRetVal.CPCBRetVal_FAILURE_COPYDATA_FAILED;
            }
            return ret_val;
        }

        /// <summary>
        /// A read-only or non-TextBox control is IGNORE even when doit is false. It tries first a
        /// number matching the target's variable type, converted to display units, and then a
        /// display number using Unitless. Either is written to the box and sent through SendData,
        /// so the clamp check applies. If the type lookup fails, success is returned with nothing
        /// pasted.
        /// </summary>
        public override CPCBRetVal DataPaste(bool doit)
        {
            CPCBRetVal ret_val = CPCBRetVal.CPCBRetVal_SUCCESS;
            System.Windows.Controls.TextBox txtbox = _control as System.Windows.Controls.TextBox;
            if (txtbox == null || txtbox.IsReadOnly)
            {
                ret_val = CPCBRetVal.CPCBRetVal_IGNORE;
            }
            else if (doit)
            {
                double dValue = double.NaN;
                string strText = null;
                double dSIValue = 0.0;
                int type = 0;
                if (CHysysClipboardMgrHelper.FindVarTypeAndValue(GetViewableHandle(), TargetMoniker, ref type, ref dSIValue))
                {
                    ret_val = CHysysClipboardMgrHelper.CBFindNumber(ref dValue, type.ToString(), (IntPtr)0, (IntPtr)0);
                    if (ret_val == CPCBRetVal.CPCBRetVal_SUCCESS)
                    {
                        CHysysClipboardMgrHelper.ConvertToDisplayValue(type, ref dValue);
                        // "G30" keeps enough digits to avoid rounding loss, and the comma
                        // replacement keeps the text parseable invariantly.
                        string s = dValue.ToString("G30").Replace(',', '.');
                        txtbox.Text = s;
                        SendData(s);
                    }
                    else
                    {
                        ret_val = CHysysClipboardMgrHelper.CBFindDisplayNumber(ref dValue, Unitless, ref strText, (IntPtr)0, (IntPtr)0);
                        if (ret_val == CPCBRetVal.CPCBRetVal_SUCCESS)
                        {
                            string s = dValue.ToString("G30").Replace(',', '.');
                            txtbox.Text = s;
                            SendData(s);
                        }
                    }
                }
            }
            return ret_val;
        }

        public bool NFIHasUnits
        {
            // _popup is set in the constructor and never cleared in this class, so this is true
            // after construction.
            get { return _popup != null; }
        }

        /// <summary>
        /// Reads the Unit child of the first loaded node; it needs _loadeddata and its FirstChild
        /// to be present.
        /// </summary>
        public string NFIUnit
        {
            get
            {
                int vs;
                string un = null;
                ExtractData(out vs);
                XmlNode unitnode = _loadeddata.FirstChild.SelectSingleNode("Unit");
                if (unitnode != null)
                    un = unitnode.InnerText;
                return un;
            }
        }
        /// <summary>
        /// The getter returns the text up to the first space (dropping the unit suffix), or "" when
        /// the box is blank. The setter writes raw text when focused. When unfocused, it appends
        /// the loaded unit if value, unit and ShowUnit are all set, for example "25" plus "C" gives
        /// "25 C". Without loaded data it does nothing.
        /// </summary>
        public string NFIValue
        {
            get
            {
                string text = "";
                System.Windows.Controls.TextBox nitdlg = (System.Windows.Controls.TextBox)_control;
                if (!string.IsNullOrWhiteSpace(nitdlg.Text))
                {
                    text = nitdlg.Text;
                    if (NFIHasUnits)
                    {
                        int ix = nitdlg.Text.IndexOf(' ');
                        if (ix >= 0)
                            text = text.Substring(0, ix);
                    }
                }
                return text;
            }
            set
            {
                if (_manager.HasFocus)
                {
                    ((System.Windows.Controls.TextBox)_control).Text = value;
                }
                else
                {
                    if (_loadeddata != null)
                    {
                        if (_loadeddata.FirstChild != null)
                        {
                            XmlNode unitnode = _loadeddata.FirstChild.SelectSingleNode("Unit");
                            string unit = "";
                            if (unitnode != null)
                                unit = unitnode.InnerText;
                            System.Windows.Controls.TextBox nitdlg = (System.Windows.Controls.TextBox)_control;
                            nitdlg.Text = value;
                            if (!string.IsNullOrWhiteSpace(value)
                                && !string.IsNullOrWhiteSpace(unit)
                                && ShowUnit != null)
                                nitdlg.Text = nitdlg.Text + " " + unit;
                        }
                    }
                }
            }
        }
        public void NFIShowPopup()
        {
            ShowPopup();
        }
        public void NFIValidate()
        {
            SendText();
        }

        /// <summary>
        /// The base handling runs before the manager's.
        /// </summary>
        public override void HandleErrorBoxInterrupt()
        {
            base.HandleErrorBoxInterrupt();
            _manager.HandleErrorBoxInterrupt();
        }

        /// <summary>
        /// Draws the raw value with no unit for editing. It is skipped right after an Enter-driven
        /// update unless an error box is open. In level mode the text is left as is. Empty data
        /// shows EmptyText, or "" when none is set.
        /// </summary>
        public void NFIDrawWithFocus()
        {
            if (_loadeddata != null)
            {
                if(_updateByEnter && !OdfWidget.errorBoxIsOpen)
                {
                    return;
                }
                int _varStat;
                string text = this.ExtractData(out _varStat);
                System.Windows.Controls.TextBox nitdlg = (System.Windows.Controls.TextBox)_control;
                if (!this.CallFromLevel)
                {
                    if (EmptyString(text))
                    {
                        if (EmptyText != null)
                            nitdlg.Text = EmptyText;
                        else
                            nitdlg.Text = "";
                    }
                    else
                        nitdlg.Text = text;
                }
                // View-only, compared case-insensitively with "true", always uses the input status
                // style.
                if (ViewOnly != null && ViewOnly.Equals("true", StringComparison.OrdinalIgnoreCase))
                    _varStat = (int)ViewRecype.VIEWRECYPE_Input;
                SetStatusStyle(_varStat);
            }
        }

        /// <summary>
        /// Draws the value with its unit when not focused. Blank extracted text leaves the box
        /// unchanged. The unit is not appended to the Str_Empty placeholder or to empty data.
        /// Status becomes input when the box is disabled or view-only; in level mode the VarStat
        /// element overrides this last.
        /// </summary>
        public void NFIDrawWithoutFocus()
        {
            int _varStat;

            string unit = null;
            if (_loadeddata != null)
            {
                if (_loadeddata.FirstChild != null)
                {
                    string text = this.ExtractData(out _varStat);
                    XmlNode unitnode = _loadeddata.FirstChild.SelectSingleNode("Unit");
                    if (unitnode != null)
                        unit = unitnode.InnerText;
                    System.Windows.Controls.TextBox nitdlg = (System.Windows.Controls.TextBox)_control;
                    if (!this.CallFromLevel && !string.IsNullOrWhiteSpace(text))
                    {
                        bool checkEmptyString = EmptyString(text);
                        if (checkEmptyString)
                        {
                            if (EmptyText != null)
                                nitdlg.Text = EmptyText;
                            else
                                nitdlg.Text = "";
                        }
                        else
                        {
                            nitdlg.Text = text;
                        }

                        if (!string.IsNullOrWhiteSpace(unit)
                            && ShowUnit != null
                            && nitdlg.Text != ODFWidgetRes.Str_Empty
                            && !checkEmptyString)
                            nitdlg.Text = nitdlg.Text + " " + unit;
                    }
                    if (!nitdlg.IsEnabled)
                        _varStat = (int) ViewRecype.VIEWRECYPE_Input;

                    if (ViewOnly != null && ViewOnly.Equals("true", StringComparison.OrdinalIgnoreCase))
                        _varStat = (int)ViewRecype.VIEWRECYPE_Input;
                    if (CallFromLevel)
                    {
                        XmlNode xmlNodeV = _loadeddata.DocumentElement.SelectSingleNode("./VarStat");
                        if (xmlNodeV != null)
                            int.TryParse(xmlNodeV.InnerText.Trim(), out _varStat);
                    }

                    SetStatusStyle(_varStat);
                }
            }
        }

        public bool NFIUpdating
        {
            get { return _updating; }
        }

        /// <summary>
        /// Cut, Copy and Paste are routed to the inner text box. The Send To item starts empty and
        /// is filled each time the menu opens.
        /// </summary>
        public void CreateContextMenu(System.Windows.Controls.TextBox txb)
        {
            ContextMenu textboxMenu = new ContextMenu();
            txb.ContextMenu = textboxMenu;
            MenuItem cutItem = new MenuItem();
            cutItem.Command = ApplicationCommands.Cut;
            cutItem.CommandTarget = txb;
            textboxMenu.Items.Add(cutItem);
            MenuItem copyItem = new MenuItem();
            copyItem.Command = ApplicationCommands.Copy;
            copyItem.CommandTarget = txb;
            textboxMenu.Items.Add(copyItem);
            MenuItem pasteItem = new MenuItem();
            pasteItem.Command = ApplicationCommands.Paste;
            pasteItem.CommandTarget = txb;
            textboxMenu.Items.Add(pasteItem);
            SendTo = new MenuItem() { Header = ODFWidgetRes.Menu_SendTo };
            textboxMenu.Items.Add(new Separator());
            textboxMenu.Items.Add(SendTo);
            txb.ContextMenuOpening += Textbox_ContextMenuOpening;
        }


        /// <summary>
        /// Maps each localized menu header to an XPath in the send-to XML. SendToExecuted uses a
        /// key's position in Keys as the index for creating a new target object.
        /// </summary>
        private readonly Dictionary<string, string> sendToMenuMaps = new Dictionary<string, string>()
        {
            { ODFWidgetRes.Menu_SendTo_DataTable, "VarsSendTo/DataBooks" },
            { ODFWidgetRes.Menu_SendTo_StripCharts, "VarsSendTo/StripCharts" },
            { ODFWidgetRes.Menu_SendTo_CaseStudy, "VarsSendTo/CaseStudies" },
            { ODFWidgetRes.Menu_SendTo_DataFit, "VarsSendTo/DataFits" },
            { ODFWidgetRes.Menu_SendTo_PIM, "VarsSendTo/PIMSUtils" },
            { ODFWidgetRes.Menu_SendTo_SpreadSheet, "VarsSendTo/SprdShts" },
        };

        /// <summary>
        /// Rebuilds Send To on every opening from the XML returned by GetVarsSendToHysys. Any load
        /// failure leaves the submenu empty. The menu is then opened manually and the event marked
        /// handled.
        /// </summary>
        private void Textbox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            System.Windows.Controls.TextBox txb = sender as System.Windows.Controls.TextBox;
            if (txb == null || txb.ContextMenu == null || SendTo == null) return;
            SendTo.Items.Clear();
            XmlDocument xmlDoc = null;
            try
            {
                string xmlStr = CDragDropHelper.GetVarsSendToHysys();
                if (!string.IsNullOrEmpty(xmlStr))
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlStr);
                }
            }
            catch { xmlDoc = null; }
            if (xmlDoc != null)
            {
                foreach (var key in sendToMenuMaps.Keys)
                {
                    var mitemSendTo = new MenuItem() { Header = key };
                    var xPath = sendToMenuMaps[key];
                    var nodes = xmlDoc.SelectSingleNode(xPath).ChildNodes;
                    // Data fit and PIM entries appear only when objects exist and get no "Create
                    // New". All other keys always appear with a "Create New" entry whose parameter
                    // ends in "$0".
                    if (key == ODFWidgetRes.Menu_SendTo_DataFit || key == ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        if (nodes != null && nodes.Count > 0)
                            SendTo.Items.Add(mitemSendTo);
                    }
                    else
                    {
                        mitemSendTo.Items.Add(new MenuItem()
                        {
                            Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                            CommandParameter = key + "$0",
                            Header = ODFWidgetRes.Menu_SendTo_CreateNew,
                            CommandTarget = this,
                        });
                        SendTo.Items.Add(mitemSendTo);
                    }
                    if (nodes != null && nodes.Count != 0)
                    {
                        if(key != ODFWidgetRes.Menu_SendTo_DataFit && key != ODFWidgetRes.Menu_SendTo_PIM)
                            mitemSendTo.Items.Add(new Separator());
                        foreach (XmlNode node in nodes)
                        {
                            var mitemForHdl = new MenuItem()
                            {
                                Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                CommandParameter = key + "$" + node.Attributes["handle"].Value,
                                Header = node.InnerText,
                                CommandTarget = this,
                            };
                            if (key == ODFWidgetRes.Menu_SendTo_PIM)
                            {
                                mitemForHdl.Items.Add(new MenuItem()
                                {
                                    Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                    CommandParameter = key + "$" + node.Attributes["handle"].Value + "$1",
                                    Header = ODFWidgetRes.Menu_SendTo_Dependent,
                                    CommandTarget = this,
                                });
                                mitemForHdl.Items.Add(new MenuItem()
                                {
                                    Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                    CommandParameter = key + "$" + node.Attributes["handle"].Value + "$0",
                                    Header = ODFWidgetRes.Menu_SendTo_Independent,
                                    CommandTarget = this
                                });
                            }
                            mitemSendTo.Items.Add(mitemForHdl);
                        }
                    }
                }
            }
            txb.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Runs a Send To choice from its '$'-separated parameter. A handle of 0 creates a new
        /// target by key index. A spreadsheet with an existing handle opens the options dialog and
        /// returns. Otherwise each packaged variable is dropped onto the target.
        /// </summary>
        private void SendToExecuted(object arg)
        {
            string arg_str = arg as string;
            if (arg_str == null) return;
            var argValues = arg_str.Split('$');
            if (argValues == null)
                return;

            DragDropPackage packageObject = null;
            if (TargetMoniker != null)
            {
                packageObject = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                CreateDragDropPackage(TargetMoniker, packageObject);
            }
            else if (Moniker != null)
            {
                packageObject = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                CreateDragDropPackage(Moniker, packageObject);
            }
            if (packageObject == null)
                return;

            long handle = -1L;
            // long.TryParse writes 0 on failure, so an unparsable handle is handled like the
            // Create New entry.
            long.TryParse(argValues[1], out handle);
            if (handle == 0)
                handle = CDragDropHelper.CreateNewDropObj(sendToMenuMaps.Keys.ToList().IndexOf(argValues[0]));
            // for spreadsheet
            else if (argValues[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                var nsendTo = new sendToSprdOpts(handle, packageObject);
                nsendTo.Owner = System.Windows.Application.Current.MainWindow;
                if (nsendTo.ShowDialog() == true)
                    nsendTo.DoSendTo();
                return;
            }

            // Variables fill spreadsheet cells row by row. With cols 2, rows 1 and three
            // variables: cells (0,0) and (0,1) are filled, then the row advances to 1,
            // AppendColsToSpreadSht is called with 1 and rows becomes 2, and the last variable
            // goes to (1,0).
            int curColIndex = 0, curRowIndex = 0, rows = 0, cols = 0;
            bool sizeObtained = CDragDropHelper.SpreadShtSize(handle, ref cols, ref rows);
            for (int i = 0; i < packageObject.ViewableHandles.Count(); i++)
            {
                long curObjHandle = packageObject.ViewableHandles.ElementAt(i);
                string curObjName = packageObject.VarDescs.ElementAt(i);
                if (argValues[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
                {
                    // break when cant get cols and rows of a spreadsheet
                    if (!sizeObtained) break;
                    var cellLocation = string.Format("CellValue.500.{0}.{1}", curRowIndex, curColIndex);
                    CDragDropHelper.DropToSpreadSheet(handle, cellLocation, curObjHandle, curObjName);
                    curColIndex += 1;
                    if (curColIndex == cols)
                    {
                        curRowIndex += 1;
                        curColIndex = 0;
                        if (curRowIndex >= rows && i < packageObject.ViewableHandles.Count() - 1)
                        {
                            CDragDropHelper.AppendColsToSpreadSht(handle, 1);
                            rows += 1;
                        }
                    }
                }
                else if (argValues[0] == ODFWidgetRes.Menu_SendTo_DataFit)
                    CDragDropHelper.DropToDataFit(handle, curObjHandle, curObjName);
                else if (argValues[0] == ODFWidgetRes.Menu_SendTo_PIM)
                {
                    // Defaults to 1 when no third part is present; a third part overrides it via
                    // TryParse.
                    var extendOption = 1;
                    if (argValues.Length == 3)
                        int.TryParse(argValues[2], out extendOption);
                    CDragDropHelper.DropToUtilityPIMSSprt(handle, curObjHandle, curObjName, extendOption);
                }
                else
                    CDragDropHelper.DropToCaseStudy(handle, curObjHandle, curObjName);
            }
        }

        /// <summary>
        /// Every Send To command is always enabled.
        /// </summary>
        private bool SendToCanExecute(object arg)
        {
            return true;
        }
    }
}
