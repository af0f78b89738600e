/*
 * A resource editor widget whose control depends on ResourceType: "Font" and "Color" get a button
 * that previews the current value and sends Message on double-click, and any other non-null type
 * gets an Infragistics colour picker. On load it fetches HYSYS data once and shows it through
 * Update. Later refreshes arrive through UpdateView. Colours chosen in the picker go back as
 * "R,G,B" text through SendData. The _inUpdate flag is set while Update writes into the picker, so
 * the picker's change event does not echo that value back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Windows.Media;
using System.Windows.Automation;
using AspenTech.AspenHysys.Infrastructure;
using System.Collections.Generic;
using Infragistics.Controls.Editors;

namespace Odf2Xaml
{
    /// <summary>
    /// An OdfWidget for editting resources
    /// </summary>
    public class EditResourceWidget : OdfWidget
    {
        /// <summary>
        /// Resource type.
        /// </summary>
        private string _resourceType;

        /// <summary>
        /// Gets or sets Resource Type.
        /// </summary>
        public string ResourceType
        {
            get
            {
                return _resourceType;
            }

            set
            {
                _resourceType = value;
                // The control is built here, so ResourceType must be set before the Loaded handler
                // or Update casts _control.
                if (_resourceType == "Font" || _resourceType == "Color")
                {
                    // Only the first assignment that reaches this point creates a control; setting
                    // the type again keeps the existing one.
                    if (_control == null)
                    {
                        _control = new System.Windows.Controls.Button();
                        (_control as System.Windows.Controls.Button).MouseDoubleClick += EditResourceWidget_MouseDoubleClick;
                    }
                }
                else
                {
                    // A null type creates no control at all.
                    if ((value != null) && _control == null)
                    {
                        // The picker's main palette is ten fixed RGB colours added in this order.
                        ColorPalette cp = new ColorPalette();
                        cp.Colors.Add(Colors.Black);
                        cp.Colors.Add(Colors.White);
                        cp.Colors.Add(Color.FromRgb(255, 190, 190));
                        cp.Colors.Add(Color.FromRgb(190, 255, 190));
                        cp.Colors.Add(Color.FromRgb(190, 190, 255));
                        cp.Colors.Add(Color.FromRgb(255, 255, 190));
                        cp.Colors.Add(Color.FromRgb(255, 190, 255));
                        cp.Colors.Add(Color.FromRgb(190, 255, 255));
                        cp.Colors.Add(Color.FromRgb(255, 190, 085));
                        cp.Colors.Add(Color.FromRgb(190, 255, 085));

                        _control = new XamColorPicker() { CurrentPalette = cp, DerivedPalettesCount = 10 };
                        // The style is applied right after the picker is assigned to _control.
                        SetStyle("xamColorPickerStyle");
                        (_control as XamColorPicker).SelectedColorChanged += EditResourceWidget_SelectedColorChanged;
                    }
                }                
            }
        }

        private string _scaleMoniker;
        public string ScaleMoniker
        {
            get { return _scaleMoniker; }
            set { _scaleMoniker = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditResourceWidget"/> class.
        /// </summary>
        public EditResourceWidget()
        {
            // Loaded can fire more than once, so the handler separates per-load work from one-time
            // setup.
            this.Loaded += EditResourceWidget_Loaded;
        }

        /// <summary>
        /// Handles the Loaded event of the EditResourceWidget control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void EditResourceWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // The template is reapplied on every Loaded, before the _bLoaded guard.
            if (ResourceType == "Font")
            {
                (_control as System.Windows.Controls.Button).Template = GetTemplate("TemplateForEditResourceWidget");
            }
            else if (ResourceType == "Color")
            {
                (_control as System.Windows.Controls.Button).Template = GetTemplate("TemplateForColorResourceWidget");
            }
            if (_bLoaded == true)
            {
                return;
            }

            // One-time setup runs in order: register the widget, show the current data, then apply
            // the background.
            WidgetLoaded();
            Update(null);
            ApplyBackgroundColor();
            _bLoaded = true;
        }

        private void EditResourceWidget_SelectedColorChanged(object sender, SelectedColorChangedEventArgs e)
        {
            // Update sets SelectedColor while _inUpdate is true, and this return keeps that value
            // from being sent back.
            if (_inUpdate)
                return;
            XamColorPicker pk = _control as XamColorPicker;
            if (pk != null)
            {
                Color? c = pk.SelectedColor;
                if (c.HasValue)
                {
                    Color cc = c.Value;
                    // For example, a picked colour with R=255, G=190, B=85 is sent as
                    // "255,190,85".
                    SendData(cc.R.ToString() + "," + cc.G.ToString() + "," + cc.B.ToString());
                }
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the EditResourceWidget control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        void EditResourceWidget_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no Message there is nothing to send.
            if (string.IsNullOrEmpty(Message))
            {
                return;
            }

            // Each part is sent in turn, so "A;B" produces two messages, first A then B.
            string[] MsgA = Message.Split(';');    // Separated by semicolon
            for (int i = 0; i < MsgA.Length; i++)
            {
                if (this.TargetWidget != null)
                {
                    // When a target widget is named, the nearest widget with that name decides
                    // whether the message needs a root moniker.
                    OdfWidget widget = _fieldmgr.FindNearestWidget(this.TargetWidget, this.ID);

                    // To find out whether the target moniker is located behind a field widget or not
                    // If so, use the targe moniker specified in the Mat/List by the field widget
                    if (widget is AttachList && widget.ReferencedMoniker != null)
                    {
                        _fieldmgr.SendMessageWithRoot(widget.ReferencedMoniker, MsgA[i]);
                    }
                    else
                    {
                        _fieldmgr.SendMessage(MsgA[i]);
                    }
                }
                else
                {
                    _fieldmgr.SendMessage(MsgA[i]);
                }
            }
        }

        /// <summary>
        /// Updates the view
        /// </summary>
        override public void UpdateView()
        {
            // Before the one-time load setup runs there is no control state to refresh.
            if (_bLoaded == false)
            {
                return;
            }

            // If the enable data retrieval is true...
            RetrieveEnableData();

            // Get the Hysys data
            string newdata = GetHysysData();

            // Empty or unchanged data is skipped, unless IsNeedExtraUpdating asks for a redraw
            // anyway.
            if (string.IsNullOrEmpty(newdata) || newdata == _lastdata)
            {
                if (!IsNeedExtraUpdating())
                {
                    return;
                }
            }

            // Update rereads the data itself, so the argument passed here does not change what is
            // shown; _lastdata is only stored for the next comparison.
            Update(_lastdata);
            _lastdata = newdata;
        }

        protected virtual bool IsNeedExtraUpdating()
        {
            // A scale moniker longer than one character forces a refresh, because the scale can
            // change even when the font data does not.
            return ScaleMoniker != null && ScaleMoniker.Length > 1;
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        private void UpdateColorContent()
        {
            // The data is expected to be XML whose first element's first child holds the colour
            // text.
            string colorText = base.GetHysysData();
            if (colorText != null && colorText != "")
            {
                XmlDocument _xmldoc = new XmlDocument();
                _xmldoc.LoadXml(colorText);
                // Splitting on spaces and commas accepts "255 0 128" or "255,0,128" as R, G and B.
                string[] items = _xmldoc.FirstChild.FirstChild.InnerText.Split(' ', ',');
                System.Windows.Controls.Button btn = (System.Windows.Controls.Button)_control;
                if (btn != null)
                {
                    Color c = new Color();
                    byte tmp;
                    // A channel that fails to parse stays 0, because TryParse outputs 0 on
                    // failure.
                    byte.TryParse(items[0], out tmp);
                    c.R = tmp;
                    byte.TryParse(items[1], out tmp);
                    c.G = tmp;
                    byte.TryParse(items[2], out tmp);
                    c.B = tmp;
                    // Alpha is always set to fully opaque, so the preview never shows
                    // transparency.
                    c.A = 255;
                    Brush br = new SolidColorBrush(c);
                    btn.Background = br;
                }
            }
        }

        private void UpdateFontContent()
        {
            System.Windows.Controls.Button btn = _control as System.Windows.Controls.Button;
            // The white background resets any colour a previous update left on the button.
            btn.Background = System.Windows.Media.Brushes.White;

            // Element 1 = Font name
            // Element 2 = Size in points
            // Element 3 = Style
            double dScale = 1.0;
            string[] list;
            TextBlock tb;
            double pt;

            // Without a scale moniker, dScale stays 1.0 and the font size is used unscaled.
            if (ScaleMoniker != null)
            {
                // request the form size
                string szscale = _fieldmgr.GetData(ViewableReqType.Form, ScaleMoniker, null, null, null, null, null, null);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(szscale);
                double.TryParse(doc.FirstChild.FirstChild.InnerText, out dScale);
                // A scale below 0.2, including a failed parse that left 0, falls back to 1.0, and
                // one above 5 is capped at 5, so 7 becomes 5.
                if (dScale < 0.2)
                {
                    dScale = 1.0;
                }
                if (dScale > 5)
                {
                    dScale = 5;
                }
            }

            // The font data is comma-separated: family, point size, style code.
            string szcontent = _fieldmgr.GetData(ViewableReqType.Font, TargetMoniker, null, null, null, null, null, null);
            // Every dash is removed before the split, so a negative number loses its sign.
            szcontent = szcontent.Replace("-", string.Empty);
            list = szcontent.Split(new char[] { ',' });
            tb = new TextBlock();
            tb.Text = AspenTech.AspenHysys.Localization.HysysShellDialogsResource.AlphabetSentence;

            btn.FontFamily = new FontFamily(list[0]);
            pt = LocalizationHelper.ConvertToDouble(list[1]);
            // A size of exactly 1 is shown as 13 points.
            if (pt == 1)
            {
                pt = 13;
            }

            // For example, a size of 10 with a scale of 1.5 gives a 15-point preview.
            pt *= dScale;

            btn.FontSize = pt; // font point size
            // The style code combines 1 for bold, 2 for italic and 4 for underline, so 5 means
            // bold and underlined; codes outside 1 to 7 give plain text.
            switch (Convert.ToInt32(list[2]))
            {
                case 1:
                    btn.FontWeight = System.Windows.FontWeights.Bold;
                    btn.FontStyle = System.Windows.FontStyles.Normal;
                    tb.TextDecorations = null;
                    break;
                case 2:
                    btn.FontStyle = System.Windows.FontStyles.Italic;
                    btn.FontWeight = System.Windows.FontWeights.Regular;
                    tb.TextDecorations = null;
                    break;
                case 3:
                    btn.FontWeight = System.Windows.FontWeights.Bold;
                    btn.FontStyle = System.Windows.FontStyles.Italic;
                    tb.TextDecorations = null;
                    break;
                case 4:
                    // Underline goes on the TextBlock, while weight and style go on the button and
                    // are inherited by the TextBlock.
                    tb.TextDecorations = TextDecorations.Underline;
                    btn.FontWeight = System.Windows.FontWeights.Regular;
                    btn.FontStyle = System.Windows.FontStyles.Normal;
                    break;
                case 5:
                    btn.FontWeight = System.Windows.FontWeights.Bold;
                    tb.TextDecorations = TextDecorations.Underline;
                    btn.FontStyle = System.Windows.FontStyles.Normal;
                    break;
                case 6:
                    btn.FontStyle = System.Windows.FontStyles.Italic;
                    tb.TextDecorations = TextDecorations.Underline;
                    btn.FontWeight = System.Windows.FontWeights.Regular;
                    break;
                case 7:
                    btn.FontWeight = System.Windows.FontWeights.Bold;
                    btn.FontStyle = System.Windows.FontStyles.Italic;
                    tb.TextDecorations = TextDecorations.Underline;
                    break;
                default:
                    btn.FontWeight = System.Windows.FontWeights.Regular;
                    btn.FontStyle = System.Windows.FontStyles.Normal;
                    tb.TextDecorations = null;
                    break;
            }
            // The sample text is rebuilt on each update, so decorations from earlier updates do
            // not carry over.
            btn.Content = tb;
        }

        /// <summary>
        /// Updates the specified lastdata.
        /// </summary>
        /// <param name="lastdata">
        /// The lastdata.
        /// </param>
        protected override void Update(string lastdata)
        {
            // The flag stays set for the whole update so the picker's change handler ignores these
            // changes.
            _inUpdate = true;
            if (ResourceType == "Font")    // Font
            {
                UpdateFontContent();
            }
            else if (ResourceType == "Color")    // Color
            {
                UpdateColorContent();
            }
            else
            {
                // Any other resource type loads its colour into the picker using the same XML
                // layout as the colour button.
                string szcontent = base.GetHysysData();
                if (szcontent != null && szcontent != "")
                {
                    XmlDocument _xmldoc = new XmlDocument();
                    _xmldoc.LoadXml(szcontent);
                    string[] items = _xmldoc.FirstChild.FirstChild.InnerText.Split(' ', ',');
                    XamColorPicker pk = _control as XamColorPicker;
                    if (pk != null)
                    {
                        // Unlike the colour button path, byte.Parse throws if a channel is not a
                        // number from 0 to 255.
                        pk.SelectedColor = Color.FromRgb(byte.Parse(items[0]), byte.Parse(items[1]), byte.Parse(items[2]));
                    }
                }
            }
            _inUpdate = false;
        }

        private bool _inUpdate = false;
    }
}
