/*
 * Wraps a WPF text box as a widget that shows the value behind its moniker and sends edits back.
 * Update refreshes the text from the loaded data unless the user is in the middle of an edit.
 * Edits are committed through SendText on Enter or on focus loss, or on every key-up when
 * SpecAllChars is set. The flags _updateByEnter and _updatebypaste carry state from KeyDown and
 * DataPaste into Update and LostFocus, so a value already sent is not sent again. Copy and paste
 * use the clipboard helper, and pasted text is cut to LengthAllowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Windows.Input;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    /// <summary>
    /// _control is created in the constructor as a WPF TextBox, and the members cast to it on that
    /// basis. The widget base supplies data loading, status styling and sending.
    /// </summary>
    public class TextBox : OdfWidget
    {
        public TextBox()
            : base()
        {
            // Handlers attach to the inner control; only Loaded is attached to this widget itself.
            _control = new System.Windows.Controls.TextBox();
            Loaded += new RoutedEventHandler(Control_Loaded);
            ((System.Windows.Controls.TextBox)_control).LostFocus += new RoutedEventHandler(TextBox_LostFocus);
            ((System.Windows.Controls.TextBox)_control).KeyDown += new KeyEventHandler(TextBox_KeyDown);
            ((System.Windows.Controls.TextBox)_control).KeyUp += new KeyEventHandler(TextBox_KeyUp);
            _control.IsEnabledChanged += new DependencyPropertyChangedEventHandler(IsEnabledPropertyChanged);
            ((System.Windows.Controls.TextBox)_control).TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            _control.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            _control.MouseEnter += new MouseEventHandler(TextBox_MouseEnter);
        }

        public string EmptyText { get; set; }
        public string EnterMessage { get; set; }
        public string SpecAllChars { get; set; }
        public string MultiLine { get; set; }
        public string NoWordWrap { get; set; }
        public string LengthAllowed { get; set; }
        public string UseMonoSpaceFont { get; set; }
        public string Bold { get; set; }

        /// <summary>
        /// Write-only: sets the tooltip, first removing a leading quote-then-n prefix. For example,
        /// the value "nAbc becomes Abc. Null or empty leaves the existing tooltip as it is.
        /// </summary>
        public string FlyByDescription
        {
            set
            {
                string fly = value;
                if (!string.IsNullOrEmpty(fly))
                {
                    if (fly.StartsWith("\"n"))
                    {
                        fly = fly.Substring(fly.IndexOf("\"n") + "\"n".Length);
                    }

                    _control.ToolTip = fly;
                }
            }
        }

        /// <summary>
        /// Parsed from LengthAllowed with invariant culture, and 0 when LengthAllowed is unset. WPF
        /// treats a MaxLength of 0 as no limit, and so does the paste code.
        /// </summary>
        protected int MaxLength
        {
            get
            {
                int m = 0;
                if (!string.IsNullOrEmpty(LengthAllowed))
                {
                    LocalizationHelper.Int32TryParseInvariant(LengthAllowed, out m);
                }
                return m;
            }
        }

        /// <summary>
        /// _isTextChanged and _isOnFocus together mean the user is typing, which stops Update from
        /// overwriting the text. _updateByEnter marks that Enter committed the value, _inSend
        /// blocks re-entry into SendText, and _updatebypaste marks that a paste already sent the
        /// text.
        /// </summary>
        protected bool _isTextChanged;
        protected bool _isOnFocus;
        protected bool _updateByEnter;
        protected bool _inSend;
        private bool _updatebypaste;
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _isTextChanged = true;
        }

        /// <summary>
        /// For an editable NumericalInput with CallFromLevel, the shown text is replaced by its raw
        /// Value, or emptied when Value is null. SelectAll is queued on the dispatcher, so it runs
        /// after the current focus handling finishes.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _isOnFocus = true;

            System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
            if (tb != null)
            {
                NumericalInput ntb = this as NumericalInput;
                if ((ntb != null) && (ntb.CallFromLevel) && !(tb.IsReadOnly))
                {
                    if (ntb.Value != null)
                    {
                        tb.Text = ntb.Value;
                    }
                    else
                    {
                        tb.Text = "";
                    }
                }

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    tb.SelectAll();
                }));
            }
        }

        /// <summary>
        /// Runs only once, because _bLoaded makes later Loaded events return at once. Single-line
        /// boxes get a fixed height of 24 and multi-line ones wrap. ViewOnly makes the box
        /// read-only and applies status 0 styling. Copy, paste and cut are routed to this widget's
        /// handlers, and _bLoaded is set last.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
            {
                return;
            }

            this.WidgetLoaded();

            System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
            if (MultiLine != null)
            {
                tb.TextWrapping = TextWrapping.Wrap;
            }
            else
            {
                _control.Height = 24;
            }

            if (ViewOnly != null)
            {
                tb.IsReadOnly = true;
            }

            if (NoBorder != null)
            {
                tb.BorderBrush = null;
            }

            if (UseMonoSpaceFont != null)
            {
                // The family list is a fallback: the second family is used for characters Courier
                // New lacks.
                tb.FontFamily = new FontFamily("Courier New, GlobalMonospace.CompositeFont");
            }

            SetStyle("TextBox");
            // Update(null) applies text only once _loadeddata exists; before that it does nothing.
            Update(null);
            if (ViewOnly != null)
            {
                int status = 0;
                SetStatusStyle(status);
            }

            // Bold acts only on the exact string True, while the other switches here act on any
            // non-null value.
            if (Bold == "True")
            {
                tb.FontWeight = FontWeights.Bold;
            }

            tb.MaxLength = MaxLength;
            tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, CanCopy));
            tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste, CanPaste));
            tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut, CanCut));
            ApplyBackgroundColor(null);
            _bLoaded = true;
        }

        /// <summary>
        /// For a NumericalInput with a target moniker, the tooltip is rebuilt on each hover from
        /// the flyby description, one TextBlock per line. An empty description leaves no tooltip.
        /// </summary>
        public void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            //We don't want the description cover the "NumericalInput" flyby.
            if (this is NumericalInput && TargetMoniker != null)
            {
                this._control.ToolTip = null;
                string completeMoniker = FormBuilder.ConcatenateMonikers(GetRootMoniker(), TargetMoniker);
                string description = Hysys.GetFlyByDescription(completeMoniker);
                if (!string.IsNullOrEmpty(description))
                {
                    string[] lines = description.Split('\n');
                    StackPanel stacker = new StackPanel();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        TextBlock tblock = new TextBlock();
                        tblock.Text = lines[i];
                        tblock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        stacker.Children.Add(tblock);
                    }
                    _control.ToolTip = stacker;
                }
            }
        }

        /// <summary>
        /// After Enter the text is always replaced and selected. Otherwise it is replaced only when
        /// it differs from the data and the user is not both focused and typing. A ViewOnly value
        /// of exactly true forces status 0 before styling.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (_loadeddata != null) // has been loaded once
            {
                int status;
                string data = ExtractData(out status);

                System.Windows.Controls.TextBox textbox = _control as System.Windows.Controls.TextBox;
                if (_updateByEnter != false)
                {
                    textbox.Text = data;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        textbox.SelectAll();
                    }));
                }
                else if (!string.Equals(textbox.Text, data))
                {   //don't call textbox.GetMarginAt(GetCharacterIndex) here,exception raised
                    // For example, a focused box where nothing has been typed still refreshes,
                    // while typed text is kept until focus is lost.
                    if (!_isOnFocus || !_isTextChanged)
                    {
                        textbox.Text = data;
                    }
                }

                if (ViewOnly != null && ViewOnly.Equals("true", StringComparison.CurrentCulture))
                {
                    status = 0;
                }
                SetStatusStyle(status);
            }
        }

        /// <summary>
        /// Clears the edit flags, then sends the text except in these cases: Enter or paste already
        /// sent it (and those flags are used up here), the widget is a NumericalInput, no data has
        /// loaded, the status is 0, or the box is ViewOnly.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isOnFocus = false;
            _isTextChanged = false;
            if (this == OdfWidget.lastFocusedWidget)
            {
                OdfWidget.lastFocusedWidget = null;
            }

            if (_updateByEnter != false || _updatebypaste != false)
            {
                _updateByEnter = false;
                _updatebypaste = false;
                return;
            }

            if (!(this is NumericalInput) && _loadeddata != null)
            {
                int status;
                string data = ExtractData(out status);

                if (status == 0 || ViewOnly != null)
                {
                    return;
                }

                this.SendText();
            }
        }

        /// <summary>
        /// Sends the text only when the status is nonzero and the box is not ViewOnly; the enter
        /// message is posted in either case.
        /// </summary>
        protected virtual void ProcessEnter()
        {
            int status;
            string data = ExtractData(out status);
            if (status != 0 && ViewOnly == null)
            {
                this.SendText();
            }

            this.SendEnterMsg();
        }

        /// <summary>
        /// Posts EnterMessage through the field manager, then empties the box.
        /// </summary>
        private void SendEnterMsg()
        {
            if (EnterMessage != null)
            {
                _fieldmgr.SendMessage(EnterMessage);
                ((System.Windows.Controls.TextBox)_control).Text = "";
            }
        }

        /// <summary>
        /// After an error box interrupts an edit, the text goes back to the stored value.
        /// </summary>
        public override void HandleErrorBoxInterrupt()
        {
            base.HandleErrorBoxInterrupt();
            this.SetToHysysValue();
        }

        /// <summary>
        /// Clearing the changed flag lets the restored value replace the box text.
        /// </summary>
        protected virtual void ProcessEscape()
        {
            _isTextChanged = false;
            this.SetToHysysValue();
        }

        /// <summary>
        /// Keys are handled only after data has loaded. In multi-line boxes Enter inserts a newline
        /// at the caret. Otherwise Enter commits through ProcessEnter with _updateByEnter set, so
        /// Update reselects the text and LostFocus does not send it again.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_loadeddata != null)
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;

                    if (MultiLine != null)
                    {
                        System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
                        int pos = tb.CaretIndex;
                        string str = tb.Text;
                        // For example, text ab with the caret at 1 becomes a, newline, b, and the
                        // caret index becomes 2.
                        tb.Text = str.Substring(0, pos) + Environment.NewLine + str.Substring(pos);
                        tb.CaretIndex = pos + 1;
                    }
                    else
                    {
                        _updateByEnter = true;
                        this.ProcessEnter();
                    }

                    NumericalInput nexp = this as NumericalInput;
                    // Queued so it runs after the key event: raising GotFocus runs
                    // TextBox_GotFocus again, which reselects the text, and the widget is recorded
                    // as last focused.
                    if (MultiLine == null && (nexp == null || !nexp.CallFromLevel))   // Special case for MultiLine edit boxes - let them retain focus
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            _control.RaiseEvent(new RoutedEventArgs(UIElement.GotFocusEvent, this));
                            OdfWidget.lastFocusedWidget = this;
                        }));
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    _updateByEnter = false;
                    this.ProcessEscape();
                }
                else
                {
                    // Any other key ends the Enter state, so Update no longer forces the text to
                    // be replaced.
                    _updateByEnter = false;
                }
            }
        }

        /// <summary>
        /// With SpecAllChars, every key-up except Return sends the text at once; Backspace also
        /// ends the Enter state.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                _updateByEnter = false;
            }

            if (_loadeddata != null && SpecAllChars != null && e.Key != Key.Return)
            {
                SendText();
            }
        }

        /// <summary>
        /// Sends the box text when it differs from the stored data, after removing trailing newline
        /// characters and writing the text into the first grandchild of the cached _lastdata XML.
        /// With SpecAllChars, or for the TextEntry with ID ContactNameTextEntry, unchanged text is
        /// sent as well. _inSend blocks re-entry while SendData runs.
        /// </summary>
        protected virtual void SendText()
        {
            if (_inSend)
            {
                return;
            }

            _inSend = true;

            var textBox = _control as System.Windows.Controls.TextBox;

            int state;
            if (textBox.Text != ExtractData(out state))
            {
                string text = "";
                if(textBox.Text.Contains(Environment.NewLine))
                {
                    string newLine = Environment.NewLine;
                    // TrimEnd removes any run of trailing CR and LF characters, so text ending in
                    // two line breaks loses both; inner line breaks stay.
                    text = textBox.Text.TrimEnd(newLine.ToCharArray());
                }
                else
                {
                    text = textBox.Text;
                }

                // Update local structure otherwise dependent widgets will
                // use the opposite unit.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(_lastdata);
                    doc.FirstChild.FirstChild.InnerText = text;
                    _lastdata = doc.OuterXml;
                }
                catch { }
                SendData(text);
            }
            else if (SpecAllChars != null)
            {
                SendData(textBox.Text);
            }
            else if (this is TextEntry && this.ID == "ContactNameTextEntry")
            {
                SendData(textBox.Text);
            }

            _inSend = false;
        }

        public override XmlNode Export(XmlDocument doc)
        {
            XmlElement root = (XmlElement)base.Export(doc);
            AddAttribute(doc, root, "Text", ((System.Windows.Controls.TextBox)_control).Text);
            return root;
        }

        /// <summary>
        /// Setter/Getter for the Text property value of a standard System.Windows Textbox.
        /// </summary>
        public string InnerText
        {
            get
            {
                System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
                if (tb == null)
                {
                    return null;
                }
                string text = tb.Text;
                return text;
            }
            // Setting the text moves the caret to the end and sends it through SendText, just like
            // a user edit.
            set
            {
                System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
                if (tb == null)
                {
                    return;
                }
                tb.Text = value;
                tb.SelectionStart = tb.Text.Length; //To make sure the TextBox didn't scroll to the top when setting value to very long(>10000) text.
                SendText();
            }
        }

        //Bug#8997419 In some cases, the select all string will be empty, while the singleLine display LinBreak, we have to add a displaytext property, and 
        //set the property not to be wrote to Hysys, but display in GUI.
        private string _displaytext; 
        /// <summary>
        /// Unlike InnerText, setting DisplayText only shows the text and does not send it. The
        /// getter returns the stored value, not the box content.
        /// </summary>
        public string DisplayText
        {
            get
            {
                return _displaytext;
            }
            set
            {
                _displaytext = value;
                System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
                if (tb == null)
                {
                    return;
                }
                tb.Text = value;
                tb.SelectionStart = tb.Text.Length; //To make sure the TextBox didn't scroll to the top when setting value to very long(>10000) text.
            }
        }

        /// <summary>
        /// A disabled box is styled with status 0; an enabled one uses the status from its data.
        /// </summary>
        public void IsEnabledPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_loadeddata != null) // has been loaded once
            {
                int status;
                string data = ExtractData(out status);

                if ((bool)e.NewValue == false)
                {
                    status = 0;
                }
                SetStatusStyle(status);
            }
        }

        #region Copy Paste Operations

        /// <summary>
        /// Copies the the text in the text boxto the clipboard
        /// <param name="doit">True to actually do the copy, false to see if it's allowed</param>
        /// </summary>
        public override CPCBRetVal DataCopy(bool doit)
        {
            // Adds both the text and a variable reference for the target moniker at position 0,0,
            // and always returns CPCB_OK.
            if (doit)
            {
                CHysysClipboardMgrHelper.CBAddText(InnerText, 0, 0);
                CHysysClipboardMgrHelper.CBAddVariable(this.GetViewableHandle(), this.TargetMoniker, 0, 0);
            }

            return CPCBRetVal.CPCB_OK;
        }

        /// <summary>
        /// Pastes the the clipboard contents into the textbox
        /// <param name="doit">True to actually do the paste, false to see if it's allowed</param>
        /// </summary>
        public override CPCBRetVal DataPaste(bool doit)
        {
            CPCBRetVal pasteStatus;

            // If read-only there is nothing we can do...
            System.Windows.Controls.TextBox control = _control as System.Windows.Controls.TextBox;
            if (control != null && !control.IsReadOnly)
            {
                string text = null;
                pasteStatus = CHysysClipboardMgrHelper.CBFindText(ref text);
                // When doit is false the call only probes: CBFindText's status is returned and the
                // box is left unchanged.
                if (pasteStatus == CPCBRetVal.CPCB_OK && doit)
                {
                    // Set before InnerText sends, so the LostFocus that follows does not send a
                    // second time.
                    _updatebypaste = true;
                    string newtext = text;
                    // For a TextEntry that already has text, the clipboard text replaces the
                    // selection or is inserted at the caret; other boxes take the clipboard text
                    // whole. For example, abcd with bc selected and clipboard X gives aXd.
                    if (this is TextEntry)
                    {
                        System.Windows.Controls.TextBox tb = _control as System.Windows.Controls.TextBox;
                        if (tb != null && !string.IsNullOrEmpty(tb.Text))
                        {
                            if (!string.IsNullOrEmpty(tb.SelectedText))
                            {
                                newtext = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text ?? "");
                            }
                            else
                            {
                                newtext = tb.Text.Insert(tb.CaretIndex, text);
                            }
                        }
                    }
                    // Cut to MaxLength when a limit is set; for example, a limit of 5 turns
                    // abcdefg into abcde. Assigning InnerText sends the value.
                    if (this.MaxLength > 0 && !string.IsNullOrEmpty(newtext) && newtext.Length > this.MaxLength)
                    {
                        InnerText = newtext.Substring(0, this.MaxLength);
                    }
                    else
                    {
                        InnerText = newtext;
                    }

                    // Without SpecAllChars, a paste also posts EnterMessage, as Enter does.
                    if (SpecAllChars == null)
                    {
                        SendEnterMsg();
                    }
                }
            }

            else
            {
                pasteStatus = CPCBRetVal.CPCB_NOT_ALLOWED;
            }

            return pasteStatus;
        }

        /// <summary>
        /// Clearing sends an empty string through InnerText.
        /// </summary>
        public override void DataClear()
        {
            InnerText = "";
        }

        /// <summary>
        /// True when the box shows text that differs from the stored data, such as an edit not yet
        /// sent.
        /// </summary>
        protected override bool IsNeedExtraUpdating()
        {
            int status;

            return (((System.Windows.Controls.TextBox)_control).Text != ExtractData(out status));
        }

        #endregion
    }
}
