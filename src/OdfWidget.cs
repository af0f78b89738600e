using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Xml;
using System.Text.RegularExpressions;
using AspenTech.AspenHysys.Infrastructure;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Localization;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Globalization;

namespace Odf2Xaml
{
    /// <summary>
    /// A placeholder element that holds the ODF attributes of one form widget and reads and writes
    /// its data through FieldMgr by moniker. In WidgetLoaded it replaces itself in its parent panel
    /// with the WPF control held in _control.
    /// </summary>
    public class OdfWidget : FrameworkElement
    {
        /// <summary>
        /// Shared by all widgets. DoCopy stores what was put on the OS clipboard, and DoPaste
        /// refreshes it from the clipboard text.
        /// </summary>
        protected static string _OSClipboardContent = null;
        
        protected const string Unitless = "65";
        

        private static int sElement = 0;
        private const string ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public static bool errorBoxIsOpen = false;
        protected FrameworkElement _control;
        protected bool _bLoaded;
        public XmlDocument _loadeddata;
        bool _absoluteposition;

        protected string _lastdata;
        protected ArrayList _sourcedwidgets;
        protected FieldMgr _fieldmgr;
        int element;
        int _tabindex;
        private double _left;
        private double _top;

        private string _message;
        private string _groupbox;


        private static XmlDocument _IconMap = null;
        private UIElement _lastRegisteredDragDropControl = null;

        /// <summary>
        /// Shared by all widgets and keyed by image file name. A failed load is stored as null.
        /// </summary>
        private static readonly Dictionary<string, System.Windows.Media.ImageSource> _imageSources = new Dictionary<string, System.Windows.Media.ImageSource>();
        /// <summary>
        /// Dependency property allow any dependency object to contain a reference to its owning
        /// OdfWidget object.
        /// </summary>
        public static readonly DependencyProperty OwnerWidgetProperty =
            DependencyProperty.RegisterAttached("OwnerWidget", typeof(OdfWidget), typeof(OdfWidget), new FrameworkPropertyMetadata(null));

        public static OdfWidget lastFocusedWidget;
        

        /// <summary>
        /// A field manager is obtained only when Global.formbuilder exists. Members that use
        /// _fieldmgr without a check, such as Hysys, the GroupBox setter and GetTextData, need it.
        /// Automation IDs are assigned on Loaded because ID and _control are set after
        /// construction.
        /// </summary>
        public OdfWidget()
        {
            // Each instance takes the next static counter value, so element numbers are unique
            // within the process, in construction order.
            element = sElement++;
            _bLoaded = false;
            _loadeddata = null;
            _tabindex = -1;
            if (Global.formbuilder != null)
                _fieldmgr = Global.formbuilder.AddToWidgetList(this);
            Loaded += new RoutedEventHandler(OdfWidget_Loaded);
        }


        /// <summary>
        /// Grid row and column set on the placeholder are passed on to _control, which replaces it
        /// in the panel. Values set before _control exists are not passed on by this method.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_control != null)
            {
                if (e.Property == Grid.ColumnProperty)
                {
                    _control.SetValue(Grid.ColumnProperty, e.NewValue);
                    return;
                }
                if (e.Property == Grid.RowProperty)
                {
                    _control.SetValue(Grid.RowProperty, e.NewValue);
                }
            }

        }

        private void OdfWidget_Loaded(object sender, RoutedEventArgs e)
        {
            AssignAutomationIDs();
        }

        protected virtual void AssignAutomationIDs()
        {
            if (ID != null)
            {
                if (_control != null)
                    AutomationProperties.SetAutomationId(_control, ID);
                
            }
        }

        /// <summary>
        /// Return the HysysInterface for this widget should some derived class need it.
        /// </summary>
        public HysysInterface Hysys
        {
            get { return _fieldmgr.Hysys; }
        }

        /// <summary>
        /// id is the unique identifier for this particular Window class. This is assigned sequentially
        /// as the parser runs through the included xaml. Keeping these unique is essential to
        /// identifying different windows uniquely throughout this program. Careful inspection of
        /// the generated xaml will show the id values.
        /// This set method sets the initial window id.
        /// </summary>
        public int id
        {
            set
            {
                Global.AddWidget(this, value);
            }
        }


        public int TabIndex
        {
            get { return _tabindex; }
            set { _tabindex = value; }
        }


        /// <summary>
        /// Left is actually the x position in a grid.
        /// </summary>
        public double Left
        {
            get
            {
                return _left;
            }
            set
            {
                if (_control != null)
                {
                    Thickness t = _control.Margin;
                    t.Left = value;
                    _control.Margin = t;
                    _left = value;
                }
                _absoluteposition = true;
            }
        }

        /// <summary>
        /// Top is actually the y position in a grid.
        /// </summary>
        public double Top
        {
            get
            {
                return _top;
            }
            set
            {
                if (_control != null)
                {
                    Thickness t = _control.Margin;
                    t.Top = value;
                    _control.Margin = t;
                    _top = value;
                }
                _absoluteposition = true;
            }
        }

        /// <summary>
        /// ID: this id is used for unit testing. It is NOT the same as 'id', the island id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// viewvisibility may be present on any widget in a form.
        /// </summary>
        public string viewvisibility { get; set; }

        /// <summary>
        /// Message may be associated with any widget in a form
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            // Each backslash-quote pair is removed entirely, so a\"b\" becomes ab.
            set
            {
                if (value != null && value.Contains("\\\"")) //ditch escape quote
                    _message = value.Replace("\\\"", "");
                else
                    _message = value;
            }
        }


        /// <summary>
        /// TargetMoniker is used in the Viewable argument for all ODF related calls in CHysysAppSession.
        /// </summary>
        public string TargetMoniker { get; set; }

        /// <summary>
        /// TargetViewable is used in the CHysysAppSession method for obtaining the Viewable to use
        /// for the target. Frequently the Viewable is very simply, attachments.
        /// A typical example for the values used in Viewable argument for all ODF related calls might be:
        ///  :ViewableMgr.ViewableEntryData.3[ODFForm:EditElementMatrix.1]
        ///  this string says that get an ViewableMgr instance named ViewableEntryData.
        /// Then from it, get its ViewableEntry with an element id of[ODFForm:EditElementMatrix.1].
        /// Only then, are we ready to call the ODF calls with the target moniker e.g. "AttachMgr:elements".
        /// </summary> 
        public string TargetViewable { get; set; }

        /// <summary>
        /// The field TargetWidget is used to specify the arbitrary Window id to whom this target may belong.
        /// This is used by an AttachList to look up the widget with the given id, and extract the ReferencedMoniker
        /// and which is pasted in-place of the WidgetName in the TargetMoniker.
        /// Typically, ReferencedMoniker is formed from both SourceViewMgr and TargetViewable.
        /// </summary>
        public string TargetWidget { get; set; }

        /// <summary>
        /// SourceViewMgr see TargetViewable argument.
        /// </summary>
        public string SourceViewMgr { get; set; }

        /// <summary>
        /// EnumMoniker is the target moniker used to request the available enumeration string list.
        /// </summary>
        public string EnumMoniker { get; set; }

        /// <summary>
        /// EnableMoniker is the target moniker used to request the enable status of the widget on which the
        /// moniker exists.
        /// </summary>
        public string EnableMoniker { get; set; }

        /// <summary>
        /// EnableFromTarget when not null determines whether the widget sets its enable states based on the 
        /// EnableMoniker evaluated relative to the AttachList with id given by TargetWidget (in the same manner as
        /// the Attachmgr specified by the RefereneceMoniker of the AttachList is used in the Update calls in the widget
        /// heirarchy.  
        /// Example : in the FilteredMatrixPanel panel of attachments -> materials -> matrix; FilteredMatrixPanel is a Grid which
        /// contains the attachlist widget which has id=64 in the material tab at minimum. Also the sibling
        /// Matrix1 in the same panel has TargetWidget=64 and an attribute EnableFromTarget.   
        /// This causes the enable moniker to get evaluated in the context of the referenced viewable on the attachlist.
        /// And hence should be independent of the selected attachment in the the list.  This allows enabling the matrix
        /// when its corresponding element exists in the velelments list.
        /// </summary>
        public string EnableFromTarget { get; set; }

        /// <summary>
        /// LabelMoniker is specific to the widget NumericalDisplay, and specifies the target for retrieving
        /// labeling info in the context of that widget's TargetMoniker.
        /// </summary>
        public string LabelMoniker { get; set; }

        /// <summary>
        /// LabelFontMoniker is specific to NumericalDisplay and specifies the target for retrieveing
        /// the font attributes of the label associated with this widget
        /// </summary>
        public string LabelFontMoniker { get; set; }

        /// <summary>
        /// Moniker is specific to intances of RichTextBox widget as TargetMoniker is not required.
        /// Moniker may be used by other widget, but should be avoided.
        /// </summary>
        public string Moniker { get; set; }

        /// <summary>
        /// StretchWidth when true specifies that the _control should display to the edge of the parent.
        /// </summary>
        public string StretchWidth { get; set; }

        /// <summary>
        /// StretchHeight when true specifies that the _control should display from top of the parent
        /// to the bottom.
        /// </summary>
        public string StretchHeight { get; set; }

        /// <summary>
        /// ShowUnit specifies whether to display only the name of the enumeration selected.
        /// </summary>
        public string ShowUnit { get; set; }

        /// <summary>
        /// EnableOnFalse specifies whether to enable if the value at EnableMoniker is zero or -32767.
        /// </summary>
        public string EnableOnFalse { get; set; }

        /// <summary>
        /// NoBorder: used to specify that a border should not display around a group box.
        /// </summary> 
        public string NoBorder { get; set; }

        /// <summary>
        /// GroupBox: has child relationship. All widgets contained by it refer to it by id in the GroupBox field.
        /// </summary>
        public string GroupBox 
        { 
            get 
            { 
                return _groupbox; 
            }
            // Needs _fieldmgr. The widget is added to the named group box's ChildRen only once.
            // Changing the value does not remove it from a group box it joined earlier.
            set
            {
                _groupbox = value;
                GroupBox gb = _fieldmgr.FindWidget(value) as GroupBox;
                if (gb != null && !gb.ChildRen.Contains(this))
                    gb.ChildRen.Add(this);
            }
        }

        /// <summary>
        /// ViewOnly: when true indicates that only a view of the source of a target may be changed.
        /// </summary>
        public string ViewOnly { get; set; }

        /// <summary>
        /// FixToRight: when true, and this widget is a GroupBox, it is sticking to the right side of the window.
        /// </summary>
        public bool FixToRight { get; set; }

        /// <summary>
        /// FixToBottom: when true, and this widget is a GroupBox, it is sticking to the bottom of the window.
        /// </summary>
        public bool FixToBottom { get; set; }

        /// <summary>
        /// BackgroundColour is valid for all widget types and is a simple string to convert to a SolidColorBrush in the Update() method.
        /// The status prefix will be stripped off to allow use of mstsc colour monikers. Two widgets may not share the same background colour object.
        /// </summary>
        public string BackgroundColour { get; set; }
        /// <summary>
        /// PositionReference specifies the id of another widget. This widget is to be positioned with respect to that widget.
        /// </summary>
        public string PositionReference { get; set; }
        /// <summary>
        /// PositionReferenceWidget is the widget found from the PositionReference id. It is found in FormBuilder.
        /// </summary>
        public OdfWidget PositionReferenceWidget { get; set; }
        /// <summary>
        /// PositionReferenceDepth is the calculated count of recursion back through the PositionReferenceWidgets.
        /// </summary>
        public int PositionReferenceDepth
        {
            // Each reference adds one, so A referring to B, which refers to C with no reference,
            // gives A a depth of 2. The references must not form a cycle.
            get
            {
                if (PositionReferenceWidget != null)
                    return PositionReferenceWidget.PositionReferenceDepth + 1;
                return 0;
            }
        }
        /// <summary>
        /// ODFLayoutTop is required by formbuilder to determine this group's utility in correcting the partitionning.
        /// </summary>
        public double ODFLayoutTop { get; set; }
        /// <summary>
        /// ODFLayoutBottom is required by formbuilder to determine this group's utility in correcting the partitionning.
        /// </summary>
        public double ODFLayoutBottom { get; set; }
        /// <summary>
        /// ODFLayoutLeft is required by formbuilder to determine this group's utility in correcting the partitionning.
        /// </summary>
        public double ODFLayoutLeft { get; set; }
        /// <summary>
        /// ODFLayoutRight is required by formbuilder to determine this group's utility in correcting the partitionning.
        /// </summary>
        public double ODFLayoutRight { get; set; }

        protected string TargetWidgetPrefix
        {
            get
            {
                string prefix = null;
                if (TargetWidget != null)
                {
                    OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                    if (w != null)
                        prefix = w.ReferencedMoniker;
                }
                return prefix;
            }
        }



        /// <summary>
        /// TabOrder is an int?, which means it is optional, this is tab order
        /// </summary>
        public int? TabOrder { get; set; }

        /// <summary>
        /// Reads fresh data on each call. For a Hidden control the previous document is returned,
        /// because RetrieveData skips hidden controls.
        /// </summary>
        public virtual XmlDocument GetData()
        {
            RetrieveData();
            return _loadeddata;
        }

        public virtual void HandleErrorBoxInterrupt()
        {
            //  base case does nothing should be overridden in derived classes that require it.
        }

        /// <summary>
        /// false when there is no control. The setter needs _control. It uses Hidden rather than
        /// Collapsed, so layout space is kept, and RetrieveData skips hidden controls.
        /// </summary>
        public bool ControlVisibility
        {
            get
            {
                if (_control != null) return _control.Visibility == Visibility.Visible;
                return false;
            }
            set
            {
                _control.Visibility = value ? Visibility.Visible : Visibility.Hidden;               
            }
        }

        /// <summary>
        /// Each widget is kept once. These widgets receive UpdateEnable after this widget's own
        /// enable state is read.
        /// </summary>
        public void AddSourcedWidget(OdfWidget widget)
        {
            if (_sourcedwidgets == null)
                _sourcedwidgets = new ArrayList();
            if (!_sourcedwidgets.Contains(widget))
                _sourcedwidgets.Add(widget);
        }

        /// <summary>
        /// null for an empty reply; a reply that is not well-formed XML throws from LoadXml.
        /// </summary>
        protected XmlDocument GetAuxData(string moniker, ViewableReqType type)
        {
            string data = _fieldmgr.GetData(type, moniker, null, null, null, null, null, null);
            if( (data == null) || (data =="") )
                return null;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(data);

            return doc;
        }

        /// <summary>
        /// GetHandleData retieves a string formerly used with the transfer handle ddeadvice.
        /// </summary>
        /// <param name="moniker"></param>
        /// <returns></returns>
        protected string GetHandleData(string moniker, ViewableReqType type)
        {
            string result = "";
            if ((type == ViewableReqType.GET_ATTACH) || (type == ViewableReqType.GET_ATTACHLIST))
            {
                string data = _fieldmgr.GetData(type, moniker,null,null,null,null,null,null);
                if (data == null || data == "")
                    return "";

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(data);
                result = "";
                try
                {
                    XmlAttribute xa = doc.DocumentElement.FirstChild.Attributes[0];
                    if (xa.Name == "handle")
                        result = xa.Value;
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// GetTextData retrieves an int, float, or string xml string from Hysys, and then returns the inner text string of that xml element.
        /// This method is still used in OdfWidget.EnableMoniker processing. ExtractData is used for the other types of retrieved LabeledValue data where additional
        /// information such as Moniker or VarStat values are returned along with the value.
        /// </summary>
        /// <param name="moniker"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected string GetTextData(string moniker, ViewableReqType type)
        {
            string result = null;
            if (TargetWidget != null)
            {
                OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                if (w != null)
                {
                    string refMoniker = w.ReferencedMoniker;
                    if (refMoniker != null && w is AttachList)
                    {
                        // An AttachList whose own TrackSpecMoniker is set and not rooted at ':'
                        // queries without the target's root. Every other AttachList target case
                        // uses the rooted query.
                        if (this is AttachList)
                        {
                            //if TargetWidget attaches to the TrackSpec then mine does not have to since mine already does
                            string mon = (this as AttachList).TrackSpecMoniker;
                            if(mon != null && !mon.StartsWith(":"))
                            {
                                result = _fieldmgr.GetData(type, moniker, null, null, null, null, null, ViewOnly);
                            }
                            else
                                result = _fieldmgr.GetDataWithRoot(refMoniker, type, moniker, null, null, null, null, null, ViewOnly);
                        }
                        else
                            result = _fieldmgr.GetDataWithRoot(refMoniker, type, moniker, null, null, null, null, null, ViewOnly);
                    }
                    else
                        result = _fieldmgr.GetData(type, refMoniker + moniker, null, null, null, null, null, null); 
                    
                }
            }
            else
                result = _fieldmgr.GetData(type, moniker, null, null, null, null, null, null);

            // If TargetWidget is set but cannot be found, result stays null and the method returns
            // "".
            if (result == null || result == "")
                return "";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            // AttachList formatting is applied before the text is taken out.
            if (this is AttachList)
            {
                doc = (this as AttachList).ApplyFormatting(doc);
            }

            result = "";
            try
            {
                result = doc.DocumentElement.FirstChild.InnerText;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// The Hysys interface object sets the result getting values as strings, so ExtractInt converts
        /// it back to an integer.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected int ExtractInt(string result)
        {
            XmlDocument doc = new XmlDocument();
            if (result == "")
                return 0;
            doc.LoadXml(result);

            int input = 0;
            try
            {
                if (doc.DocumentElement.FirstChild.Name == "float")
                {
                    double d = 0.0;
                    if (double.TryParse(doc.DocumentElement.FirstChild.InnerText, out d))
                        input = (int)d;
                }
                else
                    int.TryParse(doc.DocumentElement.FirstChild.InnerText, out input);
            }
            catch
            {


            }
            return input;
        }

        /// <summary>
        /// A comma is treated as the decimal point and the text is parsed invariantly, so "1,5"
        /// gives 1.5. A missing node or text that does not parse gives 0.0. The exact string
        /// "-3.277e+004" gives NaN instead of a number.
        /// </summary>
        protected double ExtractDouble(XmlDocument doc)
        {
            double val = 0.0;
            try
            {
                String valString = doc.DocumentElement.FirstChild.InnerText;

                if (!String.IsNullOrEmpty(valString))
                {
                    valString = doc.DocumentElement.FirstChild.InnerText.Replace(',', '.');
                    if (valString == "-3.277e+004")
                        val = double.NaN;
                    else
                    {
                        double.TryParse(valString, NumberStyles.Any, CultureInfo.InvariantCulture, out val);       // -3.277e+004 causes exception
                    }
                }
            }
            catch
            {

            }
            return val;
        }

        /// <summary>
        /// GetLabelData gets the labeling information for a data entry widget.
        /// </summary>
        /// <param name="labelmoniker"></param>
        /// <param name="datamoniker"></param>
        /// <param name="dimsize"></param>
        /// <returns></returns>
        protected XmlDocument GetLabelData(string labelmoniker, string datamoniker, Int32 dimsize)
        {
            // This one label moniker always uses dimsize 6, whatever the caller passes. Because
            // dimsize is then nonzero, it always goes to FieldMgr.GetLabelData rather than
            // GET_STRING.
            if (labelmoniker == ":InputVarSpecName.630.[]") // 630 for Label moniker , seems to be acid gas KO drum operating pressure
            {                                               // from spec, feed to AG Recycle cooler tvp HX ppdx
                dimsize = 6;                                // 6 for Actual Stripper Steam(Adjustable)?
            }


            string result;
            // results are either LABELDATA or  GET_STRING otherwise we do a GET_LABELED_VALUE
            if ((datamoniker == null) && dimsize == 0) // there's no assocated data dependency here. The string is all there is to return.
            {
                result = _fieldmgr.GetData(ViewableReqType.GET_STRING, labelmoniker, null, null, null, null, null, null);
            }
            else
            {
                result = _fieldmgr.GetLabelData(labelmoniker, datamoniker, dimsize);
            }
            if (result == null || result == "")
                return null;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            return doc;
        }

        /// <summary>
        /// GetLabelFontData gets the font of the text of a data entry widget
        /// </summary>
        /// <param name="labelmoniker"></param>
        /// <returns></returns>
        protected XmlDocument GetLabelFontData(string labelfontmoniker, Int32 dimsize)
        {
            string result = _fieldmgr.GetLabelFontData(labelfontmoniker, dimsize);

            if (result == null || result == "")
                return null;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            return doc;
        }

        /// <summary>
        /// SetToHysysValue will trigger an update view, and this will cause a retrieval
        /// of the data from Hysys. Each widget has it ref entry in FieldMgr m_widgethash table
        /// and will receive a call to Update() or UpdateDialog() processing.
        /// Currently this method is used only when a change is made externally to this
        /// ODFWidget, but needs to have a GUI reflect that change. For example in the case
        /// where an labeled entry widget is changed through the selection of a new fluid package
        /// in the RefSys, the entry widget must revert to the Hysys value.
        /// </summary>
        public virtual void SetToHysysValue()
        {
            _lastdata = null;
            UpdateView();
        }

        /// <summary>
        /// UpdatePFS: The PFTools window is registered through the PFSEditor class in CHysysBuilder.
        /// Therefore FieldMgr refers to PFSEditor through HysysBuilder at runtime, and if UpdatePFS is
        /// triggered then the information is brought current and the window is updated to the current
        /// state in hysys.
        /// </summary>
        public virtual void UpdatePFS() { }
        
        /// <summary>
        /// Does nothing until _bLoaded is true. Enable state is refreshed on every call, even when
        /// the data has not changed. The rest is skipped when the reply is empty or the same as
        /// last time, unless IsNeedExtraUpdating asks for it. In that forced case an empty reply
        /// leaves _loadeddata as an empty document.
        /// </summary>
        public virtual void UpdateView()
        {
            if (!_bLoaded)
                return;

            RetrieveEnableData();

            string input = GetHysysData();

            if ((string.IsNullOrEmpty(input) || input == _lastdata) && !IsNeedExtraUpdating())
            {
                return;
            }

            _loadeddata = new XmlDocument();
            if (!String.IsNullOrEmpty(input))
            {
                // Removes characters that are not allowed in XML so LoadXml does not reject them.
                // _lastdata here keeps the unfiltered string, whereas RetrieveData stores the
                // filtered one.
                _loadeddata.LoadXml(Regex.Replace(input, @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\u10000-\u10FFFF]", ""));
            }

            // Update gets the previous data so an override can compare old with new. _lastdata is
            // replaced only after Update returns.
            Update(_lastdata);

            _lastdata = input;
            // Menu enable states read values from Hysys, so they are queried again after the data
            // changes.
            if (_ODFMenuCommand != null)
                _ODFMenuCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This function can be used by the derived class to have it's own type of extra update logic
        /// Right now , only used in tree view for updating tree view 
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsNeedExtraUpdating()
        {
            return false;
        }

        /// <summary>
        /// The Window with no sizing grips and with titlebar hidden is used to give the window
        /// a zero length and width. In this way composite regions in the file may be used to hide
        /// or show arbitrary widgets on a window. This is done by setting targetmoniker and 
        /// enablemoniker. Both because the update only occurs in OdfWidget.UpdateView where
        /// the input data must not be null or unchanged, and because some of these are tightly
        /// coupled to specialized classes that also require the data.
        /// </summary>
        /// <param name="target"></param>
        public void DelegateUpdate(OdfWidget target)
        {
            // The target gets the same XmlDocument instance and has its TargetMoniker overwritten.
            // Passing null makes the target's Update treat this as having no earlier data.
            target.TargetMoniker = TargetMoniker;
            target._loadeddata = _loadeddata;
            target.Update(null);
        }

        protected virtual void Update(string lastdata)
        {

        }

        protected virtual void ApplyBackgroundColor(OdfWidget widget)
        {
            ApplyBackgroundColor(widget._control);
        }
        /// <summary>
        /// A leading "Status" is removed, so "StatusRed" becomes "Red". A new brush is made on each
        /// call, so no two widgets share one. A failed conversion, or a control with no Background
        /// property, is silently ignored. An empty BackgroundColour does nothing.
        /// </summary>
        protected virtual void ApplyBackgroundColor(object control = null)
        {
            if (!string.IsNullOrEmpty(BackgroundColour))
            {
                if(control == null)
                {
                    control = _control;
                }
                try
                {
                    if (control == null)
                        return;
                    string backgroundstring = BackgroundColour;
                    if (backgroundstring.StartsWith("Status"))
                        backgroundstring = backgroundstring.Substring(6);
                    System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                    System.Windows.Media.SolidColorBrush brush = (SolidColorBrush)bc.ConvertFromString(backgroundstring);
                    ((dynamic)control).Background = brush;

                }
                catch { }
            }
        }

        protected virtual void RevertOldValue(string result)
        {
        }

        public virtual string ReferencedMoniker
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Needs _control. The element is named after the control's runtime type and placed in the
        /// XAML presentation namespace.
        /// </summary>
        public virtual XmlNode Export(XmlDocument doc)
        {
            string nodename = _control.GetType().Name;
            XmlElement node = AddXElement(doc, nodename);
            CommonProperties(doc, node);
            return node;
        }

        /// <summary>
        /// The control's parent is checked first, for after the swap, then the placeholder's
        /// parent, for before it. A parent must be a Panel or null.
        /// </summary>
        public string ParentName
        {
            get
            {
                if (_control != null)
                {
                    Panel p = (Panel)_control.Parent;
                    if (p != null)
                        return p.Name;
                    p = Parent as Panel;
                    if (p != null)
                        return p.Name;
                }
                return "";
            }
        }

        /// <summary>
        /// OnClosing runs even when there is no control. Only the element currently in the panel is
        /// removed.
        /// </summary>
        public virtual void Remove()
        {
            OnClosing();
            if (_control == null)
                return;
            Panel p = (Panel)_control.Parent;
            if (p != null)
            {
                p.Children.Remove(_control);
                return;
            }
            p = Parent as Panel;
            if (p != null)
                p.Children.Remove(this);
        }

        /// <summary>
        /// Only absolutely positioned widgets export alignment and margin. Left 12 and Top 30
        /// export Margin "12,30,0,0".
        /// </summary>
        protected void CommonProperties(XmlDocument doc, XmlElement element)
        {
            if (_absoluteposition)
            {
                if (StretchWidth == "true")
                    AddAttribute(doc, element, "HorizontalAlignment", "Stretch");
                else
                    AddAttribute(doc, element, "HorizontalAlignment", "Left");
                if (StretchHeight == "true")
                    AddAttribute(doc, element, "VerticalAlignment", "Stretch");
                else
                    AddAttribute(doc, element, "VerticalAlignment", "Top");
                Thickness t = _control.Margin;
                string thick = t.Left.ToString() + "," + t.Top.ToString() + ",0,0";
                AddAttribute(doc, element, "Margin", thick);

            }
        }

        /// <summary>
        /// Order matters here. The owner is tagged and the style is applied, layout is copied from
        /// the placeholder, _control is swapped into the panel, and only then are data and enable
        /// state read. A GroupBox gets minimum sizes so it can grow. Absolute positioning forces
        /// Left/Top alignment so the margin acts as coordinates.
        /// </summary>
        protected void WidgetLoaded()
        {
            if (_control != null)
            {
                SetOwnerWidget(_control, this);

                // apply style to the newly created _control if necessary (this should be done before RetreveData())
                if (!(this is RichTextBox))
                {
                    SetStyle(this.GetType().Name);  // if it is richtextbox, set style here would cause exception
                }

                if (this is PlyPicker)
                {
                    _control.HorizontalAlignment = HorizontalAlignment.Stretch;
                    _control.VerticalAlignment = VerticalAlignment.Stretch;
                }
                else
                {
                    if (_absoluteposition)
                        _control.HorizontalAlignment = HorizontalAlignment.Left;
                    else
                        _control.HorizontalAlignment = HorizontalAlignment;
                    if (this is GroupBox)
                        _control.MinWidth = Width;
                    else
                        _control.Width = Width;
                    if (_absoluteposition)
                        _control.VerticalAlignment = VerticalAlignment.Top;
                    else
                        _control.VerticalAlignment = VerticalAlignment;
                    if (this is GroupBox)
                        _control.MinHeight = Height;
                    else
                    {
                        _control.Height = Height;
                        if (ID == "CSVarMatrix" || ID == "MatrixWidget1")
                            _control.MinHeight = Height / 2.0; //reduce MinHeight in attachements table for EO editors.
                    }
                    if (!_absoluteposition)
                        _control.Margin = Margin;
                    _control.Visibility = this.Visibility;
                }

                // The placeholder's parent must be a Panel or null. _control is added before the
                // placeholder is removed, so it takes the placeholder's place in the panel.
                Panel panel = (Panel)this.Parent;
                if (panel != null)
                {
                    panel.Children.Add(_control);
                    panel.Children.Remove(this);
                }
                RetrieveData();
                RetrieveEnableData();
                // Register drag and drop only after _control is in the panel; repeated calls do
                // not subscribe twice for the same element.
                InitializeDragAndDrop();
                if (ContextMenu != null)
                {
                    _control.ContextMenuOpening += new ContextMenuEventHandler(OnControlContextMenuOpening);
                }
                if (TabOrder != null)
                {
                    System.Windows.Input.KeyboardNavigation.SetTabIndex(_control, TabOrder.Value);
                }
            }

        }

        public virtual void WidgetSized(Size size) { }

        /// <summary>
        /// This virtual method may be overridden by a derived class to execute any code as required when a
        /// window is about to be closed by the user.
        /// </summary>
        public virtual void OnClosing()
        {
            if (lastFocusedWidget == this)
                lastFocusedWidget = null;
        }

        public virtual bool IsControlAllowedDrag
        {
            get { return false; }
        }

        public virtual bool IsControlAllowedDrop
        {
            get { return false; }
        }

        protected virtual UIElement DragDropControl
        {
            get { return _control; }
        }

        /// <summary>
        /// Handlers are registered again only when DragDropControl returns a different element. The
        /// element registered earlier keeps its handlers.
        /// </summary>
        private void InitializeDragAndDrop()
        {
            if (DragDropControl == null)
                return;

            if (_lastRegisteredDragDropControl == DragDropControl)
                return;

            InitializeDragAndDrop(DragDropControl);
            _lastRegisteredDragDropControl = DragDropControl;
        }

        protected void InitializeDragAndDrop(UIElement uiobj)
        {
            if (IsControlAllowedDrag)
            {
                uiobj.PreviewMouseLeftButtonDown += DragDropControl_PreviewMouseLeftButtonDown;
                uiobj.PreviewMouseMove += DragDropControl_PreviewMouseMove;
                uiobj.PreviewMouseLeftButtonUp += DragDropControl_PreviewMouseLeftButtonUp;
            }

            // MatrixBase and NumericalInput get drop handlers even when IsControlAllowedDrop is
            // false, so spreadsheet drags can reach them. shouldDragDrop then filters what they
            // actually accept.
            if (IsControlAllowedDrop || WidgetShouldAllowSpreadsheetDragDrop())
            {
                uiobj.PreviewDragEnter += DragDropControl_PreviewDragEnter;
                uiobj.PreviewDragLeave += DragDropControl_PreviewDragLeave;
                uiobj.PreviewDragOver += DragDropControl_PreviewDragOver;
                uiobj.PreviewDrop += DragDropControl_PreviewDrop;
                uiobj.AllowDrop = true;
            }
        }

        public bool _selectedStarted { get; set; }
        /// <summary>
        /// A press on a visible TextBox with nothing selected sets _selectedStarted.
        /// PreviewMouseMove then does not start a drag, so dragging the mouse selects text.
        /// </summary>
        private void DragDropControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(_textBoxEdit == null)
            {
                _textBoxEdit = _control as System.Windows.Controls.TextBox;
            }

            if (_textBoxEdit != null && _textBoxEdit.IsVisible && string.IsNullOrEmpty(_textBoxEdit.SelectedText))
            {
                _selectedStarted = true;
            }
            _lastMouseDownPosition = e.GetPosition(DragDropControl);
        }

        private void DragDropControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsControlAllowedDrag)
                return;

            if (_lastMouseDownPosition == null)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if(_selectedStarted)
            {
                return;
            }
            // A drag starts only after the pointer moves 5 pixels with the left button held.
            // Clearing the press position first means one press starts at most one drag.
            const double dragThreshold = 5.0;       // pixels
            if ((e.GetPosition(DragDropControl) - _lastMouseDownPosition.Value).Length < dragThreshold)
                return;

            _lastMouseDownPosition = null;

            DragDropPackage package = CreateDragDropPackage(e);
            if (package == null)
                return;

            DataObject data = new DataObject();
            data.SetData("WpfHysysDragDropFormat", package, true);

            OnDragDropStarting(data);

            // EdittingValue is held true for as long as DoDragDrop blocks, until the drop ends.
            CHysysAppSession.EdittingValue(true);
            DragDrop.DoDragDrop(DragDropControl, data, DragDropEffects.Copy);
            CHysysAppSession.EdittingValue(false);
            
            return;
        }

        /// <summary>
        /// When IsControlAllowedDrop is true, every drag is accepted without inspecting it.
        /// Otherwise only packages from this same process are accepted. A Hysys package must come
        /// from the Spreadsheet and land on a MatrixBase or NumericalInput. An AFAM package must
        /// carry a Guid that resolves to a nonzero assay stream handle.
        /// </summary>
        private bool shouldDragDrop(DragEventArgs e)
        {
            bool recognized = false;
            if (e != null && !IsControlAllowedDrop)
            {
                object dataObject = null;
                DragDropPackage.DataFormatEnum format = DragDropPackage.GetDataFormatAndObject(e, out dataObject);
                if (format == DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat)
                {
                    DragDropPackage package = dataObject as DragDropPackage;
                    if (package != null)
                    {
                        if (package.ProcessID == Process.GetCurrentProcess().Id)
                        {
                            recognized = WidgetShouldAllowSpreadsheetDragDrop() && package.SourceID == "Spreadsheet";
                        }
                    }
                }
                else if (format == DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat)
                {
                    // assay fold manager drag drop data
                    XmlDocument doc = new XmlDocument();
                    if (dataObject as string != null && !String.IsNullOrEmpty(dataObject as string))
                    {
                        doc.LoadXml(dataObject as string);
                        XmlNode packageNode = doc.SelectSingleNode("//DragDropPackage");

                        if (packageNode != null && packageNode.Attributes["ProcessID"] != null)
                        {
                            int process_id = 0;
                            if (int.TryParse(packageNode.Attributes["ProcessID"].Value, out process_id))
                            {
                                if (process_id == Process.GetCurrentProcess().Id)
                                {
                                    // The leading "//" searches the whole document, not just the
                                    // nodes under packageNode.
                                    XmlNode guidNode = packageNode.SelectSingleNode("//Guid");
                                    if (guidNode != null && guidNode.Attributes["value"] != null)
                                    {
                                        // A new CRefsysAssayMgr is created on every DragOver,
                                        // DragLeave and Drop event that carries an AFAM package.
                                        CRefsysAssayMgr assayMgr = new CRefsysAssayMgr();
                                        long assayHandle = assayMgr.AFAMAssayStreamHandle(guidNode.Attributes["value"].Value);
                                        recognized = assayHandle != 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return (IsControlAllowedDrop || recognized);
        }

        private bool WidgetShouldAllowSpreadsheetDragDrop()
        {
            return this is MatrixBase || this is NumericalInput;
        }

        private void DragDropControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_textBoxEdit != null && _textBoxEdit.IsVisible && _selectedStarted)
            {
                _selectedStarted = false;
            }
            _lastMouseDownPosition = null;
        }

        /// <summary>
        /// DragEnter is passed through without the shouldDragDrop filter; DragOver, DragLeave and
        /// Drop are filtered.
        /// </summary>
        private void DragDropControl_PreviewDragEnter(object sender, DragEventArgs e)
        {
            OnControlDragEnter(e);
        }

        private void DragDropControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (!shouldDragDrop(e))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            OnControlDragOver(e);
        }

        private void DragDropControl_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (!shouldDragDrop(e))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            OnControlDragLeave(e);
        }

        private void DragDropControl_PreviewDrop(object sender, DragEventArgs e)
        {
            if (!shouldDragDrop(e))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            OnControlDrop(e);
        }

        /// <summary>
        /// This is a version of CreateDragDropPackage() which uses the Viewable information
        /// for targetMoniker.
        /// </summary>
        /// <param name="monikerIn"></param>
        /// <param name="package"></param>
        public void CreateDragDropPackage(string monikerIn, DragDropPackage package)
        {

            CreateDragDropPackage(monikerIn, new Tuple<int, int>(0, 0), package);
        }

        /// <summary>
        /// The package's SourceHandle keeps the first contributing viewable. Once a different
        /// viewable adds a variable, the handle becomes 0 and Hetrogenous is set, and it stays that
        /// way for later additions. Handles 5 then 5 keep 5; handles 5 then 7 give 0 and
        /// heterogeneous.
        /// </summary>
        public void CreateDragDropPackage(string monikerIn, Tuple<int, int> dimInfo, DragDropPackage package)
        {
            if (package == null)
                return;
            long viewableHandle = GetViewableHandle();
            if (package.SourceHandle == 0 && !package.Hetrogenous)
            {
                package.SourceHandle = viewableHandle;
            }
            else if (package.SourceHandle != viewableHandle)
            {
                package.SourceHandle = 0;
                package.Hetrogenous = true;
            }

            long targetViewHandle = 0;
            string variableMoniker = null;
            CDragDropHelper.FindActualVariableMsg(viewableHandle, monikerIn, ref targetViewHandle, ref variableMoniker);

            if (package.CanAddVariable(targetViewHandle, variableMoniker))
                package.AddConnectedVariable(targetViewHandle, variableMoniker, dimInfo.Item1, dimInfo.Item2);

            // Each original moniker is recorded once, however many times the same moniker is
            // added.
            if (!package.OriginalMonikers.Contains<string>(monikerIn))
                package.OriginalMonikers.Add(monikerIn);
        }

        protected virtual DragDropPackage CreateDragDropPackage(MouseEventArgs e)
        {
            return null;
        }

        protected virtual void OnDragDropStarting(IDataObject data)
        {
            //base-case
        }

        protected virtual void OnControlDragEnter(DragEventArgs e)
        {
            //base-case
        }

        protected virtual void OnControlDragOver(DragEventArgs e)
        {
            //base-case
        }

        protected virtual void OnControlDragLeave(DragEventArgs e)
        {
            //base-case
        }

        protected virtual void OnControlDrop(DragEventArgs e)
        {
            //base-case
        }

        protected virtual void Enable(bool enabled)
        {
            _control.IsEnabled = enabled;
        }

        /// <summary>
        /// AddElement adds data as XmlElement data of a node whos name is inserted as argument name.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="oRoot"></param>
        /// <param name="name"></param>
        /// <param name="inner"></param>
        /// <returns></returns>
        protected XmlElement AddElement(XmlDocument doc, XmlElement oRoot, string name, string inner)
        {
            XmlElement oElem = doc.CreateElement(name);
            if (inner != null)
            {
                inner = inner.Replace("&", "&amp;");
                inner = inner.Replace("<", "&lt;");
                inner = inner.Replace(">", "&gt;");
                oElem.InnerXml = inner;
            }
            if (oRoot != null)
                oRoot.AppendChild(oElem);
            return oElem;
        }

        protected XmlElement AddXElement(XmlDocument doc, string name)
        {
            XmlElement node = doc.CreateElement(name, ns);
            return node;
        }


        protected void AddAttribute(XmlDocument doc, XmlElement oElem, string name, string value)
        {
            XmlAttribute oAttr = doc.CreateAttribute(name);
            oAttr.Value = value;
            oElem.Attributes.Append(oAttr);
        }

        /// <summary>
        /// The style is looked up by type name, such as "TextEntry". A missing key leaves the style
        /// unchanged. Needs _control.
        /// </summary>
        protected void SetStyle(string type)
        {
            // check whether apropriate style is set for the control
            if (Global.resourcedictionary != null)
            {
                Style pStyle = Global.resourcedictionary[type] as Style;

                if (pStyle != null)
                {
                    _control.Style = pStyle;
                }
            }
        }

        protected ControlTemplate GetTemplate(string type)
        {
            ControlTemplate template = null;
            if (Global.resourcedictionary != null)
            {
                template = Global.resourcedictionary[type] as ControlTemplate;
            } 
            return template;
        }

        /// <summary>
        ///	if status = 0 that means LABELEDVALUE_STATUS_MISSING do nothing
        /// LABELEDVALUE_STATUS_NONE Blue Bold
        /// LABELEDVALUE_STATUS_SOME Blue Italic
        /// LABELEDVALUE_STATUS_USER_SET	Blue bold 
        /// LABELEDVALUE_STATUS_SUSP	Blue italic
        /// LABELEDVALUE_STATUS_GR Blue italic
        /// LABELEDVALUE_STATUS_XRAY	Blue bold
        /// LABELEDVALUE_STATUS_NOTEXPLICIT Blue italic
        /// LABELEDVALUE_STATUS_VALUEONLY	Blue italic
        /// LABELEDVALUE_STATUS_VALUEONLYNA	
        /// LABELEDVALUE_STATUS_MAYWASDIFFICULT	
        /// LABELEDVALUE_STATUS_WASDIFFICULT	
        /// LABELEDVALUE_STATUS_EST	
        /// LABELED VALUE_STATUS_NONSPECIFIC	
        /// LABELEDVALUE_STATUS_DETACHED if ok do pink bold italic
        /// LABELEDVALUE_STATUS_NEVERUSED	do nothing
        /// </summary>
        /// <param name="status"></param>
        protected void SetStatusStyle(int status)
        {
            if (_control is Control)
            {
                Control control = (Control)_control;
                if (status == 1)        // blue bold 
                {
                    control.Foreground = Brushes.Blue;
                    control.FontWeight = FontWeights.Bold;
                    control.FontStyle = FontStyles.Normal;
                    System.Windows.Controls.TextBox textbox = null;
                    if (_control is System.Windows.Controls.TextBox)                    // if textbox, keep it editable if not defined _viewonly
                        textbox = _control as System.Windows.Controls.TextBox;
                    if ((textbox != null) && (ViewOnly == null))
                            textbox.IsReadOnly = false;
                    if (_control is System.Windows.Controls.ComboBox)                   // if combobox, always enable
                        _control.IsEnabled = true;
                }
                else if (status == 2)           // blue italic
                {
                    control.Foreground = Brushes.Blue;
                    control.FontWeight = FontWeights.Normal;    // keep it normal weight for now, leave bold under user option
                    control.FontStyle = FontStyles.Italic;
                    System.Windows.Controls.TextBox textbox = null;
                    if (_control is System.Windows.Controls.TextBox)                    // if textbox, keep it editable if not defined _viewonly
                        textbox = _control as System.Windows.Controls.TextBox;
                    if ((textbox != null) && (ViewOnly == null))
                        textbox.IsReadOnly = false;
                    if (_control is System.Windows.Controls.ComboBox)                   // if combobox, always enable
                        _control.IsEnabled = true;
                }
                else if (status == 0)           // reset
                {
                    control.Foreground = Brushes.Black;
                    control.FontWeight = FontWeights.Normal;
                    control.FontStyle = FontStyles.Normal;
                    System.Windows.Controls.TextBox textbox = null;
                    if (_control is System.Windows.Controls.TextBox)                    // if textbox, make it readonly
                        textbox = _control as System.Windows.Controls.TextBox;
                    if (textbox != null)
                        textbox.IsReadOnly = true;
                    if (_control is System.Windows.Controls.ComboBox)                   // if combobox, disable it
                        _control.IsEnabled = false;
                }
            }
        }

        // ExtractData retrieves Moniker and status also returns the string value to set.
        protected virtual string ExtractData(out int status)
        {
            status = 0;
            if (_loadeddata == null || _loadeddata.FirstChild == null)
                return "";
            XmlNode node = _loadeddata.FirstChild;
            if (node.SelectSingleNode("array/value") != null)
                node = node.SelectSingleNode("array/value");
            string input = node.FirstChild.InnerText;

             XmlNode odeonnode = node.SelectSingleNode("VarStat");
             if (odeonnode != null)
                 int.TryParse(odeonnode.InnerText, out status);
            return input;
        }


        // ExtractData retrieves Moniker and status also returns the string value to set.
        protected virtual string ExtractData(XmlDocument doc, out int status)
        {
            status = 0;
            if (doc == null || doc.FirstChild == null)
                return "";
            XmlNode node = doc.FirstChild;
            if (node.SelectSingleNode("array/value") != null)
                node = node.SelectSingleNode("array/value");
            string input = node.FirstChild.InnerText;  
             XmlNode odeonnode = node.SelectSingleNode("VarStat");
             if (odeonnode != null)
                 int.TryParse(odeonnode.InnerText, out status);
            return input;
        }
        

        /// <summary>
        /// Return true if retieved data string represents an empty string. The Hysys Viewables
        /// implementation sends a double which is assigned by the external call as a double with the max possible value of an int.
        /// This is the bit pattern that represents an empty entry.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected bool EmptyString(string text)
        {
            if (text == "-32767" || text == ODFWidgetRes.Str_Empty)
                return true;

            if (text.StartsWith("-32767.") || text.StartsWith("-3.27"))
            {
                double val = 0.0;
                double.TryParse(text, out val);
                if (val == -32767.0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// "-32768", ignoring surrounding whitespace, marks a hidden value. input must not be null.
        /// </summary>
        protected bool HiddenString(string input)
        {
            if (input.Trim() == "-32768")
                return true;
            return false;
        }
            
        /// <summary>
        /// A Hidden control is skipped entirely and keeps its previous _loadeddata and _lastdata.
        /// An empty reply clears both to null. A Font resource widget keeps the string in _lastdata
        /// but gets an empty document, since its reply is not parsed as XML.
        /// </summary>
        private void RetrieveData()
        {
            if (_control != null && _control.Visibility == System.Windows.Visibility.Hidden)
            {
                return;
            }

            string input = GetHysysData();
            _loadeddata = null;
            _lastdata = null;
            if (!String.IsNullOrEmpty(input))
            {
                input = Regex.Replace(input, @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\u10000-\u10FFFF]", ""); //valid xmlchars
                _lastdata = input;
                _loadeddata = new XmlDocument();
                bool bFont = false;
                if (this is EditResourceWidget)
                    bFont = ((EditResourceWidget)this).ResourceType == "Font";
                if (!bFont)
                    _loadeddata.LoadXml(input);
            }
        }

        public void UpdateEnable()
        {
            RetrieveEnableData();
        }

        /// <summary>
        /// Enable state is read only when EnableMoniker is set. It is prefixed by TargetWidget only
        /// when both TargetWidget and EnableFromTarget are set; TargetWidget alone leaves
        /// EnableMoniker unprefixed. When the target widget is not found, result stays null and the
        /// current enabled state is left as it is.
        /// </summary>
        protected virtual void RetrieveEnableData()
        {
            if (EnableMoniker != null)
            {
                string result = null;
                if (TargetWidget != null && EnableFromTarget != null)
                {
                    OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                    if (w != null)
                    {
                        string refMoniker = w.ReferencedMoniker;
                        if (refMoniker != null && w is AttachList)
                            result = _fieldmgr.GetDataWithRoot(refMoniker, ViewableReqType.GET_LABELED_VALUE, EnableMoniker, null, null, null, null, null, null);
                        else
                            result = _fieldmgr.GetData(ViewableReqType.GET_LABELED_VALUE, refMoniker + EnableMoniker, null, null, null, null, null, null);
                    }
                }
                else
                    result = _fieldmgr.GetData(ViewableReqType.GET_LABELED_VALUE, EnableMoniker, null, null, null, null, null, null);

                if (result != null)
                {
                    int input = ExtractInt(result);
                    // The enable value counts as false when it is 0 or -32767. With EnableOnFalse
                    // unset, false disables the control. With EnableOnFalse set to any value at
                    // all, the rule is inverted and true disables it. For example, a value of 1
                    // enables the control when EnableOnFalse is null and disables it when
                    // EnableOnFalse is "true". An empty reply goes through ExtractInt as 0, so it
                    // counts as false.
                    if ((EnableOnFalse != null && input != -32767 && input != 0) ||
                        (EnableOnFalse == null && ((input == -32767) || (input == 0))))
                    {
                        Enable(false);
                    }
                    else
                    {
                        Enable(true);
                    }
                }
            }

            // Sourced widgets are refreshed even when this widget has no EnableMoniker. Each one
            // recurses through its own sourced list, so these links must not form a cycle.
            if (_sourcedwidgets != null)
            {
                for (int i = 0; i < _sourcedwidgets.Count; i++)
                {
                    ((OdfWidget) _sourcedwidgets[i]).UpdateEnable();
                }
            }
        }

        protected virtual string GetHysysData()
        {
            OdfWidget theWidget = this;
            string result = null;
            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    bool bAttachList = false;
                    string referencedMoniker = null;
                    string moniker = TargetMoniker;
                    if (moniker == null)
                        moniker = Moniker;
                    if (TargetWidget != null)
                    {
                        OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                        if (w != null)
                        {
                            referencedMoniker = w.ReferencedMoniker;

                            // For an AttachList target the moniker is not joined as a string. It
                            // is sent later as a query rooted at the referenced moniker. If that
                            // referenced moniker is null, the plain unprefixed GetData call is
                            // used instead.
                            if (w is AttachList)
                            {
                                bAttachList = true;
                            }
                            else if (referencedMoniker != null)
                            {
                                // Joining rule for a non-AttachList target. A moniker that already
                                // starts with ':' is appended as is. One containing ':' elsewhere
                                // is joined with '/', and any other with ':'. With prefix
                                // ":RxInput": "Temp" gives ":RxInput:Temp", "Sub:Temp" gives
                                // ":RxInput/Sub:Temp", and ":Temp" gives ":RxInput:Temp".
                                if (!moniker.StartsWith(":"))
                                {
                                    if (moniker.Contains(':'))
                                        referencedMoniker = referencedMoniker + '/';
                                    else
                                        referencedMoniker = referencedMoniker + ':';
                                }
                                moniker = referencedMoniker + moniker;
                            }
                        }
                    }
                    ViewableReqType viewableReqType = ViewableReqType.GET_NONE;
                    // The order of these type tests decides the request type. The "ObjectType."
                    // test is reached only for types not matched earlier, so a TextEntry whose
                    // moniker contains "ObjectType." still gets GET_STRING. Unlisted types with no
                    // such moniker send GET_NONE.
                    if (this is MatrixInfo)
                        viewableReqType = (this as MatrixInfo).DataType;
                    else if (this is NumericalInput)
                        viewableReqType = (theWidget as NumericalInput).DataType;
                    else if (this is TextEntry || this is TextList || this is StaticText
                        || this is RichTextBox || this is PasswordEntry || this is FormatEntry || this is FileLocationList)
                        viewableReqType = ViewableReqType.GET_STRING;
                    else if (this is AttachmentName)
                        viewableReqType = ViewableReqType.GET_ATTACH;
                    else if (this is AttachList)
                        viewableReqType = ViewableReqType.LIST;
                    else if ((this is Enumeration) || (this is EnumerationList) || (this is SplitButton))
                        viewableReqType = ViewableReqType.GET_VALUE;
                    else if (this is EditResourceWidget)
                    {
                        if (((EditResourceWidget)this).ResourceType == "Font")
                            viewableReqType = ViewableReqType.GET_FONT;
                        else
                            viewableReqType = ViewableReqType.GET_UNITS;
                    }
                    else if (moniker.Contains("ObjectType."))
                        viewableReqType = ViewableReqType.GET_OBJECT_PROP;           //used for attachvaluelist currently
                    else if (this is UnitEnumeration)
                    {
                        viewableReqType = ViewableReqType.GET_UNITSNAME;
                        //for UnitEnumeration on OdfWidget will go from this point to process its UnitTypeMoniker
                        UnitEnumeration ue = (UnitEnumeration)this;
                        // An explicit UnitType wins over UnitTypeMoniker. When only
                        // UnitTypeMoniker is given, the string it resolves to replaces the moniker
                        // for the GET_UNITSNAME request. That string is "" when the lookup fails.
                        // With neither set, the TargetMoniker is used unchanged.
                        if (ue.UnitType == null)
                        {
                            if (ue.UnitTypeMoniker != null)
                            {
                                moniker = GetTextData(GetUnitTypeMoniker(ue.UnitTypeMoniker, moniker), ViewableReqType.GET_STRING);

                            }
                        }
                        else
                        {
                            moniker = ue.UnitType;
                        }

                    }
                    
                    if( bAttachList == true && referencedMoniker != null)
                        result = _fieldmgr.GetDataWithRoot(referencedMoniker, viewableReqType, moniker, null, null, null, null, null, ViewOnly);
                    else
                        result = _fieldmgr.GetData(viewableReqType, moniker, null, null, null, null, null, ViewOnly); 
                }
            }
            return result;
        }

        /// <summary>
        /// For UnitEnumeration which has UnitTypeMoniker,
        /// before this method use TargetMoniker for get Actual Unit Type Moniker,
        /// but in root view use unitmoniker often causes error.
        /// So do something to combine the two up to reduce the use of TargetWidget attribute.
        /// </summary>
        /// <param name="unitMoniker"></param>
        /// <param name="tarMoniker"></param>
        /// <returns></returns>
        private string GetUnitTypeMoniker(string unitMoniker, string tarMoniker)
        {
            if ((unitMoniker.StartsWith(":")) && !(tarMoniker.StartsWith(":")))
            {
                int i = tarMoniker.LastIndexOf(':');
                if (i == -1)
                    return unitMoniker;

                string tmp = tarMoniker.Substring(0, i);
                tmp += unitMoniker;

                return tmp;
            }

            return unitMoniker;
        }


        /// <summary>
        /// This virtual method is used to evaluate
        /// auxilliary hysys data
        /// </summary>
        /// <param name="moniker"></param>
        /// <returns></returns>
        protected virtual string GetHysysData(string moniker)
        {
            if (_fieldmgr != null)
            {
                ViewableReqType viewableReqType = ViewableReqType.GET_NONE;
                if (this is MatrixInfo)
                    viewableReqType = (this as MatrixInfo).DataType;
                else if (this is NumericalInput)
                    viewableReqType = ViewableReqType.GET_LABELED_VALUE;
                else if (this is TextEntry || this is TextList || this is StaticText
                    || this is RichTextBox || this is PasswordEntry || this is FormatEntry)
                    viewableReqType = ViewableReqType.GET_STRING;
                else if ((this is AttachmentName) || (this is AttachList))
                    viewableReqType = ViewableReqType.GET_ATTACH;
                else if ((this is Enumeration) || (this is EnumerationList) || (this is SplitButton))
                    viewableReqType = ViewableReqType.GET_VALUE;
                else if (this is EditResourceWidget)
                    viewableReqType = ViewableReqType.GET_UNITS;
                else if (moniker.Contains("ObjectType."))
                    viewableReqType = ViewableReqType.GET_OBJECT_PROP;  
                return _fieldmgr.GetData(viewableReqType, moniker, null, null, null, null, null, null);
            }
            return null;
        }

        /// <summary>
        /// Codes not listed, including 9, 10, 14 and 15, map to GET_NONE.
        /// </summary>
        public static ViewableReqType GetViewableReqType(int dataType)
        {
            switch (dataType)
            {
                case 1: // string
                    return ViewableReqType.GET_STRING;
                case 2: // float
                    return ViewableReqType.GET_LABELED_VALUE;
                case 3: // attachment
                    return ViewableReqType.GET_ATTACH;
                case 4: // enum
                    return ViewableReqType.GET_VALUE;
                case 5: // image
                    return ViewableReqType.GET_UNITS;
                case 6: // enable
                    return ViewableReqType.GET_ENABLE;
                case 7: // hidden
                    return ViewableReqType.GET_HIDDEN;
                case 8: // action
                    return ViewableReqType.EXECUTE;
                case 11: // pf table
                    return ViewableReqType.GET_OBJECT_PROP;
                case 12: // units
                    return ViewableReqType.GET_UNITSNAME;
                case 13: // attach list
                    return ViewableReqType.GET_ATTACHLIST;
                case 16: // list
                    return ViewableReqType.LIST;
                default:
                    return ViewableReqType.GET_NONE;
            }
        }

        /// <summary>
        /// Send/Set the data we push back to the host. Right now is only supports back to EnumerationList, Enumeration and
        /// ComboBox components
        /// </summary>
        /// <param name="data">Data to set back to Hysys.</param>
        protected virtual void SendData(string data)
        {
            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    bool bAttachList = false;
                    string referencedMoniker = null;

                    string moniker = TargetMoniker;
                    if (moniker == null)
                        moniker = Moniker;
                    if (TargetWidget != null)
                    {
                        OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                        if (w != null)
                        {
                            referencedMoniker = w.ReferencedMoniker;
                            if (w is AttachList)
                            {
                                bAttachList = true;
                            }
                            else if (referencedMoniker != null)
                            {
                                if (!moniker.StartsWith(":"))
                                {
                                    if (moniker.Contains(':'))
                                        referencedMoniker = referencedMoniker + '/';
                                    else
                                        referencedMoniker = referencedMoniker + ':';
                                }
                                moniker = referencedMoniker + moniker;
                            }

                        }
                    }

                    ViewableReqType viewableReqType = ViewableReqType.SET_LABELED_VALUE;
                    if (this is MatrixInfo)
                        viewableReqType = (this as MatrixInfo).DataType;
                    else if (this is NumericalInput)
                       viewableReqType = ViewableReqType.SET_LABELED_VALUE;
                    else if (this is TextEntry || this is TextList || this is StaticText
                        || this is RichTextBox || this is PasswordEntry || this is UnitEnumeration || this is FormatEntry)
                        viewableReqType = ViewableReqType.SET_STRING;
                    else if (this is AttachmentName || this is AttachList)
                        viewableReqType = ViewableReqType.SET_ATTACH;
                    else if (this is EditResourceWidget)
                        viewableReqType = ViewableReqType.SET_UNITS;
                    else if ((this is Enumeration) || (this is EnumerationList) || (this is EnumerationTree))
                    {
                        viewableReqType = ViewableReqType.SET_VALUE;
                        // This test sits inside the enumeration branch, so NewTextEntry takes
                        // effect only for a ComboBox that is also an Enumeration, EnumerationList
                        // or EnumerationTree.
                        if ((this is ComboBox) && ((this as ComboBox).NewTextEntry))
                            viewableReqType = ViewableReqType.SET_STRING;
                    }

                    if (moniker != null)
                    {
                        if (bAttachList == true && referencedMoniker != null)
                            _fieldmgr.SetDataWithRoot(referencedMoniker, viewableReqType, moniker, data, null, null, null, null);
                        else
                            _fieldmgr.SetData(viewableReqType, moniker, data, null, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// GetMonikerToRetrieveData returns the effective trager Hysys moniker and refreshes the transient referenced moniker. The transient referenced
        /// moniker contains the contents of the includer id=id or parent id=id widget referenced. The referenced moniker is an actual viewable handle
        /// in some cases, or, the containing root moniker like ":" with a name appended e.g. ":RxInput". These anonymous widgets are not directly bound to a target moniker, 
        /// but can be bound to one that exists in the parent or nearest parent with given ID. This is how the referenced moniker is used. The referenced moniker
        /// then prepended to the moniker to give the target moniker used in the ODF calls.
        /// </summary>
        /// <returns></returns>
        public string GetMonikerToRetrieveData()
        {
            if (TargetMoniker != null || Moniker != null)
            {
                string moniker = TargetMoniker;
                if (moniker == null)
                    moniker = Moniker;

                if (TargetWidget != null && _fieldmgr != null)
                {
                    OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                    if (w != null)
                    {
                        string referencedMoniker = w.ReferencedMoniker;
                        if (referencedMoniker != null)
                        {
                            if (!moniker.StartsWith(":"))
                            {
                                if (moniker.Contains(':'))
                                    referencedMoniker = referencedMoniker + '/';
                                else
                                    referencedMoniker = referencedMoniker + ':';
                            }
                            moniker = referencedMoniker + moniker;
                        }
                    }
                }
                return moniker;
            }
            return null;
        }

        protected void wpfControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both computed sizes must be positive, even when only one axis stretches. A widget with a
        /// GroupBox id is made 10 units shorter than the space found.
        /// </summary>
        public void Stretch()
        {
            double maxwidth, maxheight;
            StretchSize(out maxwidth, out maxheight);
            if (maxwidth <= 0 || maxheight <= 0) return;
            if (StretchWidth == "true")
                _control.Width = maxwidth;
            if (StretchHeight == "true")
                _control.Height = GroupBox != null? maxheight - 10 : maxheight;
        }

        /// <summary>
        /// Starts from the actual size. A stretched axis is extended to the parent's edge minus the
        /// margin. If the Grid has other visible children, the nearest one overlapping on the other
        /// axis sets the limit instead, and 10000 marks that none was found. Example: a control at
        /// left 10 with width 100 and a sibling at left 150 give deltax 40 and maxwidth 140. The
        /// parent must be a Grid or null.
        /// </summary>
        protected void StretchSize(out double maxwidth, out double maxheight)
        {
            maxwidth = _control.ActualWidth;
            maxheight = _control.ActualHeight;
            if (StretchWidth == "true" || StretchHeight == "true")
            {
                if (_control.Visibility == Visibility.Visible)
                {
                    Grid parent = (Grid)_control.Parent;
                    if (parent == null) //we are asking the wrong window
                        return;
                    double left = _control.Margin.Left;
                    double top = _control.Margin.Top;

                    if (StretchWidth == "true")
                        maxwidth = parent.ActualWidth - left;
                    if (StretchHeight == "true")
                        maxheight = parent.ActualHeight - top;

                    if (parent.Children.Count > 1)
                    {
                        double right = left + _control.ActualWidth;
                        double bottom = top + _control.ActualHeight;
                        double deltax = 10000;
                        double deltay = 10000;
                        foreach(FrameworkElement child in parent.Children)
                        {
                            if (child != _control && child.Visibility == Visibility.Visible)
                            {
                                if (child is Grid)
                                {
                                    GetGridChildSize(child, top, bottom, left, right, ref deltax, ref deltay);
                                }
                                else
                                {
                                    GetChildSize(child, top, bottom, left, right, ref deltax, ref deltay);
                                }
                            }
                        }
                        if (deltax < 10000)
                            maxwidth = _control.ActualWidth + deltax;
                        if (deltay < 10000)
                            maxheight = _control.ActualHeight + deltay;
                    }
                }
            }
        }


        /// <summary>
        /// Will look for widget blocking inside the Grid
        /// </summary>
        /// <param name="child"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="deltax"></param>
        /// <param name="deltay"></param>
        private void GetGridChildSize(FrameworkElement child, double top, double bottom, double left, double right, ref double deltax, ref double deltay)
        {
            // Only care about child which has contents. As background,icon and contents are into different grid, 
            // here we will treat all child with border and contents. 
            Grid childAsGrid = (Grid)child;
           if (childAsGrid.Children.Count == 1 &&childAsGrid.Children[0] is UserControl)
           {
               foreach (FrameworkElement child2 in ((Grid)((UserControl)childAsGrid.Children[0]).Content).Children)
               {
                   // only pay attention to visible children
                   if (child2.Visibility == Visibility.Visible)
                   {
                       if (child2 is Grid)
                       {
                           GetGridChildSize(child2, top, bottom, left, right, ref deltax, ref deltay);
                       }
                       else
                       {
                           GetChildSize(child2, top, bottom, left, right, ref deltax, ref deltay);
                       }
                   }
               }
           }            
        }

        /// <summary>
        /// if background etc bovered widget, then adjust widget width, or autosize will break widget into invisible.
        /// have not figure out how to recursivly get background widget.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="deltax"></param>
        /// <param name="deltay"></param>
        private void GetChildSize(FrameworkElement child, double top, double bottom, 
                                double left, double right, ref double deltax, ref double deltay)
        {
            double l = child.Margin.Left;
            double r;
            if (child.ActualWidth > 0)
                r = l + child.ActualWidth;
            else
                r = l + child.Width;
            double t = child.Margin.Top;
            double b;
            if (child.ActualHeight > 0)
                b = t + child.ActualHeight;
            else
                b = t + child.Height;
                 
            if (StretchWidth == "true")
            {
                if (t < bottom && b > top)
                {
                    if (l > right)
                    {
                        if ((l - right) < deltax)
                            deltax = l - right;
                    }
                    else if ((l > left) && (l < right))      // to about the background which is covered by widget.
                        deltax = l - right;
                }
            }
            if (StretchHeight == "true")
            {
                if (l < right && r > left)
                {
                    if (t > bottom)
                    {
                        if ((t - bottom) < deltay)
                            deltay = t - bottom;
                    }
                    else if ((t > top) && (t < bottom))     // to about the background which is covered by widget.
                        deltay = t - bottom;
                }
            }
        }

        /// <summary>
        /// convert a give string to a format defined by a given Format string. This is used to display a number with necessary decimal points or significance.
        /// parses input and formats.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        protected  static string ConvertStringToFormat(string input, string format)
        {
            string result = "";
            double num = 0.0;
            if (!string.IsNullOrWhiteSpace(input))
            {
                bool bConverted = true;
                result = input;
                if (!string.IsNullOrWhiteSpace(format))
                {
                    if (double.TryParse(input, out num))
                    { bConverted = true; }
                    else
                    { bConverted = false; }
                    if (bConverted == true)
                    {
                        try
                        {
                            result = num.ToString(ConvertFormat(format));
                        }
                        catch { }
                        if (result.Length > 10 && format.Contains('f') && format != null)
                        {
                            string replacedFormat = format.Replace('f', 'e');
                            result = ConvertStringToFormat(input, replacedFormat);
                        }
                    }
                }

            }
            return result;

        }

        /// <summary>
        /// convert formatting string from Hysys. Chops e/f into ct
        /// </summary>
        /// <param name="Format"></param>
        /// <returns></returns>
        protected static string ConvertFormat(string Format)
        {
            string cFormat = "";
            char wtype = Format[Format.Length - 1];
            int decimalPosition = Format.IndexOf('.');
            if (decimalPosition > 0)
            {
                string format = Format.Substring(decimalPosition + 1, Format.Length - decimalPosition - 2);
                if (wtype == 'e')
                {
                    int sd = -1;
                    if (int.TryParse(format, out sd))
                    {
                        if (sd > -1)
                        {
                            format = (sd - 1).ToString();
                        }
                    }
                }

                cFormat = wtype.ToString() + format;
            }
            return cFormat;
        }

        /// <summary>
        /// Called from any derived class that identifies with an IconKey, the ReturnValue is assigned to a fixture,
        /// such as a CommandButton or Ellipse fill brush. Currently the icons are assigned in IconMap.xml.
        /// </summary>
        /// <param name="IconKey"></param>
        /// <returns></returns>
        protected static ImageSource GetMappedImage(string IconKey)
        {
            if (_IconMap == null)
            {
                _IconMap = new XmlDocument();
                using (Stream stream = typeof(GraphicButton).Assembly.GetManifestResourceStream("Odf2Xaml.Resources.IconMap.xml"))
                    _IconMap.Load(stream);
            }
            string xpath = "/Icons/Icon[@Key=" + EscapeXPathValueString(IconKey ?? "") + "]";
            XmlNode node = _IconMap.SelectSingleNode(xpath);
            if (node != null)           // found the iconkey under this root.
            {
                return GetImageSource(node.Attributes["Name"].Value);
            }
            return null;
        }
        

        /// <summary>
        /// Builds a pack URI from the assembly's full name plus "Images/" and the file name. Images
        /// are frozen when possible and cached per name. A failed load is cached as null and not
        /// retried.
        /// </summary>
        protected static ImageSource GetImageSource(string imageFileName)
        {
            if (!_imageSources.ContainsKey(imageFileName))
            {
                StringBuilder uriString = new StringBuilder();
                uriString.Append("pack://application:,,,/");
                uriString.Append(typeof(OdfWidget).Assembly.FullName);
                uriString.Append(";component/Images/");
                uriString.Append(imageFileName);

                try
                {
                    BitmapImage imageSource = new BitmapImage(new Uri(uriString.ToString(), UriKind.RelativeOrAbsolute));
                    if (imageSource.CanFreeze)
                        imageSource.Freeze();
                    _imageSources.Add(imageFileName, (ImageSource)imageSource);
                }
                catch (Exception)
                {
                    _imageSources.Add(imageFileName, null);
                }
            }           

            return _imageSources[imageFileName];
        }

        /// <summary>
        /// Handles the copy command
        /// </summary>
        /// <param name="sender">copied object</param>
        /// <param name="e"></param>
        protected void OnCopy(object sender, System.Windows.RoutedEventArgs e)
        {
            ClipboardSource = sender;

            DoCopy();

            e.Handled = true;
        }

        /// <summary>
        /// Performs the actual Copy process
        /// </summary>
        protected void DoCopy()
        {
            _lastCopySucceeded = false;
            int i = 1;       //The number of times trying to paste data.
            int nTotalTimes = 40;        //The total time for trying.
            int nDelayMillisecond = 20;     //Delay time of each trying.

            CPCBRetVal result = CPCBRetVal.CPCBRetVal_OtherMethod;
            do
            {
                try
                {
                    result = DataCopy(false);
                    // The dry run DataCopy(false) must report OK before anything is changed. Only
                    // then is the internal clipboard cleared, the real copy made, published to the
                    // OS clipboard, and its content cached for DoPaste.
                    if (result == CPCBRetVal.CPCBRetVal_OK) //only using the OLE process for editing, and clear the internal clipboard after that
                    {
                        CHysysClipboardMgrHelper.ClearInternalClipBoard();
                        DataCopy(true);

                        CHysysClipboardMgrHelper.UpdateInternalClipBoard();
                        CHysysClipboardMgrHelper.PutOSClipBoard();
                        CHysysClipboardMgrHelper.PeekOSClipBoard(ref _OSClipboardContent);
                        _lastCopySucceeded = true;

                        return;
                    }


                }
                catch (Exception)
                { }


                //Delay.
                System.Threading.Thread.Sleep(nDelayMillisecond);
                i++;
            }
            while (i < nTotalTimes);

            CHysysClipboardMgrHelper.ErrorDialog(result);
        }

        /// <summary>
        /// Determines whether the copy command can be executed.
        /// </summary>
        /// <param name="sender">copied object</param>
        /// <param name="e"></param>
        protected void CanCopy(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            ClipboardSource = sender;
            e.CanExecute = DataCopy(false) == CPCBRetVal.CPCBRetVal_OK;
        }

        /// <summary>
        /// Determines whether the cut command can be executed.
        /// </summary>
        /// <param name="sender">cutting object</param>
        /// <param name="e"></param>
        protected void CanCut(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            ClipboardSource = sender;
            e.CanExecute = DataPaste(false) != CPCBRetVal.CPCBRetVal_NoActiveCase;
        }

        /// <summary>
        /// Handles the cut command.
        /// </summary>
        /// <param name="sender">cutting object</param>
        /// <param name="e"></param>
        protected void OnCut(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clear in a cut happens only after the copy step has succeeded, so a failed copy
            // leaves the data in place.
            ClipboardSource = sender;
            OnCopy(sender, e);
            if (_lastCopySucceeded)
                DataClear();
        }

        /// <summary>
        /// Handles the paste command
        /// </summary>
        /// <param name="sender">paste object</param>
        /// <param name="e"></param>
        protected void OnPaste(object sender, System.Windows.RoutedEventArgs e)
        {
            ClipboardDist = sender;

            DoPaste();
            e.Handled = true;
        }

        /// <summary>
        /// Performs the actual paste operation
        /// </summary>
        protected void DoPaste()
        {
            //Let's try to update the clipboard helper object so that it's up to date with 
            //regards to the state of the clipboard.

            CHysysClipboardMgrHelper.GetOSClipBoard();

            // If copy is done in PF and flowsheet is sick, spreadsheet is NOT able to paste:
            // check OS text clipboard first, if not available, then check internal clipboard
            foreach (string format in DragDropPackage.RecognizedFormats)
            {
                if (Clipboard.ContainsData(format))
                {
                    DragDropPackage.DataFormatEnum formatEnum = (DragDropPackage.DataFormatEnum)Enum.Parse(typeof(DragDropPackage.DataFormatEnum), format);
                    string str = Clipboard.GetData(format).ToString();

                    if (!string.IsNullOrEmpty(str))
                    {
                        // need to re-initialize the internal clipboard
                        Matrix2.ClipboardHelper.ObjectCopyPackage = new DragDropPackage(formatEnum, str);
                        _OSClipboardContent = Clipboard.GetText();
                        break;
                    }
                }
            }

            CPCBRetVal result = DataPaste(false); //only perform OLE process

            if (result == CPCBRetVal.CPCBRetVal_OK)
            {
                result = DataPaste(true);

                if (result != CPCBRetVal.CPCBRetVal_OK)
                {
                    CHysysClipboardMgrHelper.ErrorDialog(result);
                }
            }
            else
                CHysysClipboardMgrHelper.ErrorDialog(result);
        }

        /// <summary>
        /// Determines whether the paste command can be executed.
        /// </summary>
        /// <param name="sender">paste object</param>
        /// <param name="e"></param>
        protected void CanPaste(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            ClipboardDist = sender;

            e.CanExecute = (DataPaste(false) != CPCBRetVal.CPCBRetVal_NoActiveCase);
        }

        /// <summary>
        /// Provide a indirection for specific widgets to execute the copy operation.
        /// This method should be overriden by subclasses that need to support it.
        /// </summary>
        /// <returns>Whether the copying process successes. </returns>
        public virtual CPCBRetVal DataCopy(bool doit)
        {
            return CPCBRetVal.CPCBRetVal_OtherReason;
        }

        /// <summary>
        /// Provide a indirection for specific widgets to execute the paste operation.
        /// This method should be overriden by subclasses that need to support it.
        /// </summary>
        /// <returns>Whether the pasting process successes. </returns>
        public virtual CPCBRetVal DataPaste(bool doit)
        {
            return CPCBRetVal.CPCBRetVal_NoCopyPackage;
        }

        public virtual void DataClear()
        {
        }

        /// <summary>
        /// totalTime is in seconds. The sign is written separately and the fraction of a second is
        /// dropped. -3725.8 gives "-" followed by 1 h 2 min 5 s in the given format. TimeSpan moves
        /// 24 hours or more into days, so a format that shows only hours shows 25 hours as 01.
        /// </summary>
        protected string CreateTimeText(string format, double totalTime)
        {
            string result = string.Empty;
            int positiveNegative = 1;
            if (totalTime < 0)
            {
                positiveNegative = -1;
                result = "-";
            }
            int iTotal = (int)Math.Floor(totalTime * positiveNegative);

            int hour = iTotal / 3600;
            int iRemainder = iTotal - hour * 3600;

            int minute = iRemainder / 60;
            int second = (int)(iRemainder - minute * 60 + (totalTime * positiveNegative - iTotal));

            TimeSpan timeSpan = new TimeSpan(hour, minute, second);
            result = result + timeSpan.ToString(format);
            return result;
        }

        /// <summary>
        /// use a IHysysViewable interface object if we can retrieve it from
        /// FieldMgr and the form's RootMoniker. Otherwise use the cached target ViewableHandle. 
        /// Could fail and return 0 when the targetmoniker is structured as in this example:
        /// ".:[OwnerObjType=AirCooler].tube sheet layout:$ComponentArea(".:[OwnerObjType=AirCooler].tube sheet layout bay data:":0,0:)".
        /// The Rootmoniker may no longer exist in the case where a table was displayed. Note that by definition, the PROPERTY data structure
        /// is one for which TargetViewableProperty is valid. 
        /// TargetMoniker can and often should override the rootmoniker for target. Example is the 3 core tables in AirCooler. The ViewableProperty fails, but the targetmoniker
        /// is designed to work.
        /// </summary>
        /// <returns></returns>
        internal long GetViewableHandle()
        {
            if (_fieldmgr != null)
            {
                FormBuilder formBuilder = _fieldmgr.Builder;
                if (formBuilder != null)
                {
                    // searches for a hysys view by root moniker storedin the builder.
                    string rootMoniker = formBuilder.RootMoniker;
                    if (!string.IsNullOrEmpty(rootMoniker))
                    {
                        IHysysViewable pViewable = _fieldmgr.Hysys.GetRoot(rootMoniker);

                        // For instance FlowsheetObjectManager will return null for viewable in the Attachment widget.
                        if (pViewable != null)
                            return pViewable.ViewableHandle();
                    }
                }
                return _fieldmgr.GetTargetViewableHandle();
            }
            return 0;
        }

        /// <summary>
        /// Extends the function ef the WPF VisualTreeHelper method by searching for a specified ancestor.
        /// The second argument (UIElement stopAt = null) is a referenced boundary for the search. In particular the search is stopped before given reference.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="original"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(object original, UIElement stopAt = null) where T : DependencyObject
        {
            DependencyObject parent = original as DependencyObject;
            while (parent != null && parent != stopAt)
            {
                if (parent is T)
                {
                    return (T)parent;
                } 
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            return default(T);
        }

        /// <summary>
        /// Set on _control in WidgetLoaded so event handlers can find the owning widget; null when
        /// it was never set.
        /// </summary>
        public static OdfWidget GetOwnerWidget(DependencyObject obj)
        {
            return (OdfWidget)obj.GetValue(OwnerWidgetProperty);
        }

        public static void SetOwnerWidget(DependencyObject obj, OdfWidget value)
        {
            obj.SetValue(OwnerWidgetProperty, value);
        }
        /// <summary>
        /// returns the type of the owner in string format.
        /// </summary>
        /// <returns></returns>
        protected string OwnerObjType()
        {
            if (_fieldmgr != null)
                return _fieldmgr.GetOwnerObjType(); 
            return null;
        }
        /// <summary>
        /// return the rootmonikers difference is OwnerObjType gives the type as a hysys string,
        /// while the root moniker is something like :EditElementMgr
        /// </summary>
        /// <returns></returns>
        public string GetRootMoniker()
        {
            if (_fieldmgr != null)
                return _fieldmgr.GetRootMoniker();
            return null;
        }
        
        /// <summary>
        /// Frequently used to resolve a pf table root moniker, such as ":$ComponentEntry(":css_comp_id_list":8208663:)" and 
        /// a target moniker which is the actual value of the comp list name. ":css_comp_id_list" prefixes the string and
        /// becomes ":css_comp_id_list:enable_all".
        /// </summary>
        /// <param name="moniker"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        internal static string PrefixMoniker(string moniker, string prefix)
        {
            string result = "";
            string[] Mons = moniker.Split(';');
            for (int i = 0; i < Mons.Length; i++)
            {
                if (i > 0)
                    result += ";";

                if ((Mons[i].StartsWith(":")) && !Mons[i].StartsWith(":^"))// if FlowSheet widget has Moniker like ":FlowSheetName:EnableManipulator,:FlowSheetName:ShowManipulator", then do not do any conversion 
                    result += prefix + Mons[i];
                else
                    result += Mons[i];
            }
            return result;
        }


        //ODF Menu Command (protected inner class)
        protected class ODFMenuItemContext
        {
            public ODFMenuItemContext()
            {
                NegateEnable = false;
            }
            public string Enable { get; set; }
            public double Low { get; set; }
            public double High { get; set; }
            public string Message { get; set; }
            public bool NegateEnable { get; set; }
            public string Moniker { get; set; }
        }
        /// <summary>
        /// v2 and v3 are read before the node name is checked, so every node, Separator included,
        /// must carry both. Values that do not parse become 0. v1 is the enable moniker, v4 the
        /// message and v5 the header. Unknown node names give null.
        /// </summary>
        protected virtual object CreateMenuItem(XmlNode objInspectionEntry)
        {
            if (objInspectionEntry == null)
                return null;
            double low = 0.0;
            double.TryParse(objInspectionEntry.Attributes["v2"].Value, out low);
            double high = 0.0;
            double.TryParse(objInspectionEntry.Attributes["v3"].Value, out high);

            if (objInspectionEntry.Name == "Entry")
            {
                return new MenuItem()
                {
                    Header = objInspectionEntry.Attributes["v5"].Value,
                    CommandTarget = this,
                    Command = ODFMenuCommand,
                    CommandParameter = new ODFMenuItemContext() { Enable = objInspectionEntry.Attributes["v1"].Value, Low = low, High = high, Message = objInspectionEntry.Attributes["v4"].Value }
                };
            }
            if (objInspectionEntry.Name == "NotEntry")
            {
                return new MenuItem()
                {
                    Header = objInspectionEntry.Attributes["v5"].Value,
                    CommandTarget = this,
                    Command = ODFMenuCommand,
                    CommandParameter = new ODFMenuItemContext() { Enable = objInspectionEntry.Attributes["v1"].Value, Low = low, High = high, Message = objInspectionEntry.Attributes["v4"].Value, NegateEnable = true }
                };

            }
            if (objInspectionEntry.Name == "Separator")
            {
                return new Separator();
            }
            return null;
        }

        /// <summary>
        /// Created on first use and shared by all menu items of this widget. UpdateView raises
        /// CanExecuteChanged only once it has been created.
        /// </summary>
        public ICommand ODFMenuCommand
        {
            get
            {
                if (_ODFMenuCommand == null)
                {
                    _ODFMenuCommand = new DelegateCommand<ODFMenuItemContext>(ODFMenuCommand_Exectuted, ODFMenuCommand_CanExectute);
                }
                return _ODFMenuCommand;
            }
        }

        /// <summary>
        /// An empty Message or ":" does nothing. A leading ':' is stripped before sending, and any
        /// exception is swallowed.
        /// </summary>
        protected virtual void ODFMenuCommand_Exectuted(ODFMenuItemContext arg)
        {
            if (arg != null && !string.IsNullOrEmpty(arg.Message) && arg.Message != ":")
            {
                try
                {
                    if (arg.Message.StartsWith(":"))
                        arg.Message = arg.Message.Substring(1);
                    Hysys.GetInterface().SendMessage(arg.Moniker, arg.Message);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// An Entry item is enabled when the value lies within Low to High inclusive. A NotEntry
        /// item is enabled when it lies outside that range. With Low and High both 1, an Entry item
        /// is enabled only at exactly 1. No enable moniker, or ":", means always enabled; any error
        /// disables the item.
        /// </summary>
        protected virtual bool ODFMenuCommand_CanExectute(ODFMenuItemContext arg)
        {
            if (arg != null && !string.IsNullOrEmpty(arg.Enable) && arg.Enable != ":")
            {
                try
                {
                    double result = Hysys.GetInterface().GetRealValue(arg.Enable);
                    if (!arg.NegateEnable)
                        return (result >= arg.Low && result <= arg.High);
                    else
                        return (result < arg.Low || result > arg.High);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        private DelegateCommand<ODFMenuItemContext> _ODFMenuCommand;

        protected void OnControlContextMenuOpening(System.Object sender, ContextMenuEventArgs e)
        {
            DoControlContextMenuOpening(sender, e);
        }
        /// <summary>
        /// Walks from the clicked element up to, but not including, _control. The first element
        /// with its own ContextMenu gets a new menu: its items, a separator, then this widget's
        /// items. Items are copied rather than moved, because a MenuItem element can have only one
        /// parent. Only items whose type is exactly MenuItem or Separator are copied.
        /// </summary>
        protected virtual void DoControlContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DependencyObject parent = e.OriginalSource as DependencyObject;
            while (parent != null && parent != this._control)
            {
                FrameworkElement current = parent as FrameworkElement;
                if (current != null && current.ContextMenu != null)
                {
                    ContextMenu cm = new ContextMenu();
                    foreach (object obj in current.ContextMenu.Items)
                    {
                        if (obj.GetType() == typeof(Separator))
                            cm.Items.Add(new Separator());
                        else if (obj.GetType() == typeof(MenuItem))
                        {
                            MenuItem item = obj as MenuItem;
                            cm.Items.Add(new MenuItem()
                            {
                                Command = item.Command,
                                CommandTarget = item.CommandTarget,
                                CommandParameter = item.CommandParameter,
                                Header = item.Header
                            });
                        }
                    }
                    cm.Items.Add(new Separator());
                    foreach (object obj in ContextMenu.Items)
                    {
                        if (obj.GetType() == typeof(Separator))
                            cm.Items.Add(new Separator());
                        else if (obj.GetType() == typeof(MenuItem))
                        {
                            MenuItem item = obj as MenuItem;
                            cm.Items.Add(new MenuItem()
                            {
                                Command = item.Command,
                                CommandTarget = item.CommandTarget,
                                CommandParameter = item.CommandParameter,
                                Header = item.Header
                            });
                        }
                    }

                    cm.PlacementTarget = current;
                    cm.IsOpen = true;
                    e.Handled = true;
                    break;
                }
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            // If no inner menu was found, the widget's own menu opens. The handler is attached
            // only when ContextMenu is non-null.
            if (!e.Handled)
            {
                ContextMenu.IsOpen = true;
                e.Handled = true;
            }
            base.OnContextMenuOpening(e);
        }
        /// <summary>
        /// Sets the cached OS clipboard content.
        /// </summary>
        /// <param name="str"></param>
        public static void SetOSClipBoardContent(string str)
        {
            _OSClipboardContent = str;
        }

        ///
        /// <summary>EscapeXPathValueString(string value)
        ///
        /// Return an XPath expression to stringify the input value.
        ///
        /// The algorithm is to simply wrap the value with single quotes,
        /// however, if it detects that the value has any single quote chars
        /// then a more complicated concat statement is returned.
        ///
        /// </summary>
        /// <remarks>
        /// We need to accommodate both the possibility a value could contain
        /// both single and double quotes.
        /// </remarks>
        public static string EscapeXPathValueString(string value)
        {
            // if the value contains no single quote then we can just return 
            //   it and wrap it with single quotes.
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // if the value contains no double quotes then we can just return 
            //   it and wrap it with double quotes.
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            // they are both in there
            if (value.IndexOf('\'') < value.IndexOf('"'))
            {
                return "concat(\"" + value.Replace("\"", "\",'\"',\"") + "\")";
            }

            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        #region Variable members
        /// <summary>
        /// Taken from _control at the first mouse press and reused after that.
        /// </summary>
        public System.Windows.Controls.TextBox _textBoxEdit;
        /// <summary>
        /// null means no press is waiting to become a drag.
        /// </summary>
        private Point? _lastMouseDownPosition = null;

        protected object ClipboardSource = null;
        protected object ClipboardDist = null;
        private bool _lastCopySucceeded = false;

        #endregion
    }
}
