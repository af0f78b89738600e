/*
 * Wraps a WPF radio button as an OdfWidget that belongs to a RadioButtonGroup and reports its
 * selection to it. The button remembers its own checked state, so a check made before it has
 * loaded is applied again when it loads. Once loaded, it forwards each check to the group as
 * either an object type or a numeric code. It also disables itself when the group's target is
 * restricted. It measures its label against the space the template gives it and adds the full
 * label to the tooltip when the text does not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using System.Globalization;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    /// <summary>
    /// One option inside a RadioButtonGroup; SetGroup must run before the button loads for
    /// grouping, automation IDs and data forwarding to work.
    /// </summary>
    public class RadioButton : OdfWidget
    {
        /// <summary>
        /// Stays null until SetGroup is called; every group-related step checks for null first.
        /// </summary>
        RadioButtonGroup _group = null;
        /// <summary>
        /// Tracks the checked state apart from the WPF control, so it survives until the template
        /// exists and blocks repeated Checked notifications.
        /// </summary>
        bool _bIsChecked;
        bool _isLabelTruncated;
        /// <summary>
        /// Cached measurement of DisplayLabel; setting Content to a new value clears it so the next
        /// access measures again.
        /// </summary>
        FormattedText _formattedLabel;
        /// <summary>
        /// Tooltip text after the escape sequences have been processed by the FlyByDescription
        /// setter.
        /// </summary>
        string _flyByDescription;

        public RadioButton()
        {
            _bIsChecked = false;
            _control = new System.Windows.Controls.RadioButton();
            (_control as System.Windows.Controls.RadioButton).Template = this.GetTemplate("TemplateForRadioButton");
            // The inner control is taken out of the tab order.
            KeyboardNavigation.SetIsTabStop(_control, false);
            Loaded += new RoutedEventHandler(Control_Loaded);
            (_control as System.Windows.Controls.RadioButton).Checked += RadioButton_Checked;
            (_control as System.Windows.Controls.RadioButton).Unchecked += RadioButton_Unchecked;
            (_control as System.Windows.Controls.RadioButton).Loaded += RadioButton_Loaded;
        }
        /// <summary>
        /// Runs once the inner control's template exists. If the button sits on the same top line
        /// as its group box and starts inside the box's horizontal span, it shrinks to the template
        /// part's actual size and copies the nearest ancestor control's non-null background.
        /// </summary>
        void RadioButton_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rdb = sender as System.Windows.Controls.RadioButton;
            GroupBox grpbox = _group != null ? _fieldmgr.FindWidget(_group.GroupBox) as GroupBox : null;
            if (rdb != null && grpbox != null && grpbox.Top == Top && grpbox.Left < Left && grpbox.Left + grpbox.Width > Left) 
            {
                System.Windows.Controls.RadioButton widget = 
                    rdb.Template.FindName("PART_RadioButton", rdb) as System.Windows.Controls.RadioButton;
                if (widget != null)
                {
                    _control.Width = widget.ActualWidth;
                    _control.Height = widget.ActualHeight;
                }
                object parent = VisualTreeHelper.GetParent(rdb);
                while (parent != null)
                {
                    Control ctrl = parent as Control;
                    if (ctrl != null && ctrl.Background != null)
                    {
                        rdb.Background = ctrl.Background;
                        break;
                    }
                    parent = VisualTreeHelper.GetParent(parent as DependencyObject);
                }
            }
            // Applies a check that arrived before loading; because Unchecked is ignored until
            // load, that early state is still intact here.
            if (_bIsChecked)
            {
                (sender as System.Windows.Controls.RadioButton).IsChecked = true;
            }
            ApplyBackgroundColor();
            // Sizing last lets label truncation use the final template measurements.
            WidgetSized(new Size(Width, Height));
        }

        /// <summary>
        /// A passed control gets the base colouring; the template element "1_T" is also coloured
        /// whenever BackgroundColour is set.
        /// </summary>
        protected override void ApplyBackgroundColor(object control = null)
        {
            if(control != null)
            {
                base.ApplyBackgroundColor(control);
            }
            if (!String.IsNullOrEmpty(BackgroundColour))
            {
                object element = (_control as System.Windows.Controls.RadioButton).Template.FindName("1_T", _control);
                if(element != null)
                {
                    base.ApplyBackgroundColor(element);
                }
            }
        }

        /// <summary>
        /// An explicit ID takes precedence; otherwise the ID is built from the group, e.g. group ID
        /// "Mode" and Code 3 give "rdb_Mode_3".
        /// </summary>
        protected override void AssignAutomationIDs()
        {
            if (ID != null && _control != null)
            {
                base.AssignAutomationIDs();
            }
            else if (_group != null && _control != null)
            {
                string id = "rdb_" + _group.ID + "_" + Code;
                AutomationProperties.SetAutomationId(_control, id);
            }
        }

        public long Code { get; set; }
        public string ObjectType { get; set; }
        public string Area { get; set; }
        public string Content
        {
            get
            {
                return (string)(_control as System.Windows.Controls.RadioButton).Content;
            }
            set
            {
                // Only a real change resets the cached measurement, so repeated assignments of the
                // same text keep it.
                if (((System.Windows.Controls.RadioButton)_control).Content == null || ((System.Windows.Controls.RadioButton)_control).Content.ToString() != value)
                {
                    ((System.Windows.Controls.RadioButton)_control).Content = value;
                    _formattedLabel = null;
                }
            }
        }
        public System.Windows.Controls.RadioButton Button
        {
            get { return (System.Windows.Controls.RadioButton)_control; }
        }
        /// <summary>
        /// Copying the group's suffixed GroupName keeps WPF exclusivity limited to this group's
        /// buttons.
        /// </summary>
        public void SetGroup(RadioButtonGroup group)
        {
            _group = group;
            Button.GroupName = group.GroupName;
        }

        /// <summary>
        /// When the group has a target moniker, that moniker decides whether the button is enabled.
        /// With a target widget, the moniker gets the nearest widget's ReferencedMoniker as a
        /// prefix before the restriction check; if no such widget is found, the button stays
        /// enabled.
        /// </summary>
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
                return;

            SetStyle("RadioButton");
            System.Windows.Controls.RadioButton button = (System.Windows.Controls.RadioButton)_control;
            button.Background = null;

            WidgetLoaded();

            if (_group != null && !String.IsNullOrEmpty(_group.TargetMoniker))
            {
                if (_group.TargetWidget != null)
                {
                    OdfWidget widget = _fieldmgr.FindNearestWidget(_group.TargetWidget, ID);
                    string EnableMoniker = "";
                    string TargetMoniker = "";
                    if (widget != null)
                    {
                        EnableMoniker = widget.ReferencedMoniker;
                        TargetMoniker = EnableMoniker != null ?
                                        PrefixMoniker(_group.TargetMoniker, EnableMoniker) : _group.TargetMoniker;
                        if (Hysys.GetIsRestricted(TargetMoniker))
                        {
                            button.IsEnabled = false;
                        }
                    }
                }
                else if (Hysys.GetIsRestricted(_group.TargetMoniker))
                {
                    button.IsEnabled = false;
                }
            }
            _bLoaded = true;
        }

        /// <summary>
        /// Ignored before load, so an early check is not lost before RadioButton_Loaded applies it
        /// again.
        /// </summary>
        void RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_bLoaded)
                return;

            _bIsChecked = false;
        }
        /// <summary>
        /// Data goes to the group only after this button has loaded. ObjectType, when set, is sent
        /// as a port-property value; otherwise Code is sent as text with the default request type.
        /// </summary>
        void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_bIsChecked)
                return;

            _bIsChecked = true;

            if (_group != null && _bLoaded)
            {
                if (this.ObjectType != null)
                {
                    _group.ButtonSelected(ViewableReqType.PortPropViewable, this.ObjectType);
                }
                else
                {
                    _group.ButtonSelected(ViewableReqType.DefaultViewable,
                                          this.Code.ToString());
                }
            }
        }

        public override XmlNode Export(XmlDocument doc)
        {
            XmlElement ele = (XmlElement)base.Export(doc);
            AddAttribute(doc, ele, "Content",
                         (string)((System.Windows.Controls.RadioButton)_control).Content);
            return ele;
        }

        /// <summary>
        /// When a presenter is found, the size passed in is replaced by the actual size of the
        /// template's inner "3_T" presenter. Both sides are rounded to five decimals so tiny layout
        /// differences do not flip the flag, e.g. label width 80.0000001 against 80.0 is not
        /// truncated.
        /// </summary>
        public override void WidgetSized(Size size)
        {
            if(FormattedLabel != null)
            {
                System.Windows.Controls.RadioButton rdb = _control as System.Windows.Controls.RadioButton;
                System.Windows.Controls.RadioButton widget = 
                    rdb.Template.FindName("PART_RadioButton", rdb) as System.Windows.Controls.RadioButton;
                System.Windows.Controls.ContentPresenter presenter
                                                    = widget?.Template?.FindName("3_T", widget) as System.Windows.Controls.ContentPresenter;
                if (presenter != null)
                {
                    size.Height = presenter.ActualHeight;
                    size.Width = presenter.ActualWidth;
                }
                IsLabelTruncated = 
                    Math.Round(FormattedLabel.Width, 5) > Math.Round(size.Width, 5) ||
                    Math.Round(FormattedLabel.Height, 5) > Math.Round(size.Height, 5);
            }
            base.WidgetSized(size);
        }

        /// <summary>
        /// Changing the flag rebuilds the tooltip: the label followed by the fly-by text when
        /// truncated, only the fly-by text otherwise.
        /// </summary>
        protected bool IsLabelTruncated
        {
            get { return _isLabelTruncated; }
            set
            {
                if (_isLabelTruncated != value)
                {
                    _isLabelTruncated = value;    
                    if (IsLabelTruncated)
                    {
                        if (string.IsNullOrEmpty(FlyByDescription))
                        {
                            _control.ToolTip = DisplayLabel;
                        }
                        else
                        {
                            _control.ToolTip = DisplayLabel + "\n" + FlyByDescription;
                        }
                    }
                    else
                    {
                        _control.ToolTip = FlyByDescription;
                    }
                }
            }
        }

        /// <summary>
        /// Built lazily from the control's font and the current UI culture's reading direction;
        /// returns null when there is no label, which turns off truncation checks in WidgetSized.
        /// </summary>
        protected FormattedText FormattedLabel
        {
            get
            {
                if (_formattedLabel == null && !String.IsNullOrEmpty(DisplayLabel))
                {
                    var widget = _control as System.Windows.Controls.RadioButton;
                    Typeface typeface = new Typeface(widget.FontFamily, widget.FontStyle,
                                                     widget.FontWeight, widget.FontStretch);
                    CultureInfo culture = CultureInfo.CurrentUICulture;
                    _formattedLabel = new FormattedText(DisplayLabel, culture,
                                                        (culture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight),
                                                        typeface, widget.FontSize, System.Windows.Media.Brushes.Black, new NumberSubstitution(), 1);
                }
                return _formattedLabel;
            }
        }

        /// <summary>
        /// Removes only the first underscore, which WPF treats as the access-key marker: "_Open"
        /// becomes "Open" and "A_B_C" becomes "AB_C".
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                var widget = _control as System.Windows.Controls.RadioButton;
                if (widget.Content == null)
                {
                    return null;
                }
                string label = widget.Content.ToString();
                int underscoreIndex = label.IndexOf('_');
                if (underscoreIndex >= 0)
                {
                    return label.Remove(underscoreIndex, 1);
                }
                else
                {
                    return label;
                }
            }
        }

        public string FlyByDescription
        {
            get
            {
                return _flyByDescription;
            }
            // Null or empty values are ignored, so the previous text and tooltip are kept.
            set
            {
                var describe = value;
                if (!string.IsNullOrEmpty(describe))
                {
                    if (describe.Contains(@"\n"))
                    {
                        // The two-character sequence backslash-n is literal here; everything up to
                        // and including its first occurrence is dropped.
                        describe = describe.Substring(describe.IndexOf(@"\n") + @"\n".Length);
                    }
                    if(describe.StartsWith(@"""n"))
                    {
                        describe = describe.Substring(describe.IndexOf(@"""n") + @"""n".Length);
                    }
                    if (describe.Contains(@"""n"))
                    {
                        // Any quote-n pairs left become newlines, e.g. Title\nLine1"nLine2 ends as
                        // Line1, a newline, then Line2.
                        describe = describe.Replace(@"""n", Environment.NewLine);
                    }
                    _flyByDescription = describe;
                    
                    if (IsLabelTruncated)
                    {
                        _control.ToolTip = DisplayLabel + "\n" + _flyByDescription;
                    }
                    else
                    {
                        _control.ToolTip = _flyByDescription;
                    }
                }
            }
        }
    }
}
