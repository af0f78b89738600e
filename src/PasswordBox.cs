/*
 * Wraps a WPF password box as a widget, filling it from loaded data and writing edits back through
 * SendData. The constructor creates the inner control and hooks the Loaded, focus and key events.
 * Control_Loaded configures the control only once, fills the password through Update and adds
 * command bindings that report copy and cut as unavailable. Edits are sent on lost focus, on
 * Enter, and on every key release when SpecAllChars is set. Paste and clear both go through
 * InnerText, which sets the password and sends it at once.
 */
using AspenHysysUnmanagedWrapper;
using System;
using System.Windows;
using System.Windows.Controls;
using Infra = AspenTech.AspenHysys.Infrastructure;
using System.Xml;
using System.Windows.Input;

namespace Odf2Xaml
{
    public class PasswordBox : OdfWidget
    {
        // Attributes
        public String EmptyText { get; set; }
        public String EnterMessage { get; set; }
        public String SpecAllChars { get; set; }
        public String UseMonoSpaceFont { get; set; }
        /// <summary>
        /// Write-only. A non-empty value becomes the tooltip, and a leading quote-n prefix is
        /// stripped first, so "\"nHelp" becomes "Help"; because StartsWith already matched, IndexOf
        /// returns 0 and the substring starts at index 2.
        /// </summary>
        public String FlyByDescription
        {
            set
            {
                String s = value;
                if (!string.IsNullOrEmpty(s))
                {
                    // remove the unwanted text at the start of the description.
                    if (s.StartsWith("\"n"))
                    {
                        s = s.Substring(s.IndexOf("\"n") + "\"n".Length);
                    }
                    _control.ToolTip = s;
                }
            }
        }

        public PasswordBox()
        {
            // The inner control has to exist before the handlers below are attached, because each
            // of them casts _control.
            _control = new System.Windows.Controls.PasswordBox();

            // Set the event handlers.
            Loaded += new RoutedEventHandler(Control_Loaded);
            (_control as System.Windows.Controls.PasswordBox).LostFocus += new RoutedEventHandler(PasswordBox_LostFocus);
            (_control as System.Windows.Controls.PasswordBox).KeyDown += new System.Windows.Input.KeyEventHandler(PasswordBox_KeyDown);
            (_control as System.Windows.Controls.PasswordBox).KeyUp += new System.Windows.Input.KeyEventHandler(PasswordBox_KeyUp);
            _control.GotFocus += new RoutedEventHandler(PasswordBox_GotFocus);
        }

        // Accepted attributes
        public String MultiLine { get; set; }

        // Event handlers
        void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PasswordBox pb = _control as System.Windows.Controls.PasswordBox;
            if (pb != null)
            {
                // SelectAll is queued on the dispatcher, so it runs after the current focus event
                // has finished.
                this.Dispatcher.BeginInvoke(new Action(() => pb.SelectAll()), new object[] { });
            }
        }

        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the element re-enters the visual tree, and this
            // guard keeps the setup from running a second time.
            if (_bLoaded) return;
            WidgetLoaded();

            System.Windows.Controls.PasswordBox pb = _control as System.Windows.Controls.PasswordBox;
            // Set the Attributes
            _control.Height = 24.0;

            pb.PasswordChar = '*';

            // Only the presence of NoBorder is tested, so any non-null value removes the border.
            if (NoBorder != null)
            {
                pb.BorderBrush = null;
            }



            // Set the style
            SetStyle("PasswordBox");

            // The password is filled before the view-only status style is applied.
            Update(null);
            if (ViewOnly != null)
            {
                int style = 0;
                SetStatusStyle(style);
            }

            // CanExecuteCopy and CanExecuteCut always set CanExecute to false, so copy and cut
            // stay disabled while paste keeps its own handlers.
            pb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, CanExecuteCopy));
            pb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste, CanPaste));
            pb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut, CanExecuteCut));

            // To show localized background color
            ApplyBackgroundColor(null);

            _bLoaded = true;
        }

        /// <summary>
        /// Does nothing until data has been loaded. ExtractData returns the stored value, and the
        /// enable flag it also returns is not used here.
        /// </summary>
        protected override void Update(String lastdata = null)
        {
            if (_loadeddata != null)
            {
                int enable;
                String val = ExtractData(out enable);

                (_control as System.Windows.Controls.PasswordBox).Password = val;
            }
        }

        void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_loadeddata != null)
            {
                int enable;
                ExtractData(out enable);
                // The enable flag is read again on every focus loss, so a field that is disabled
                // or view-only never sends.
                if (enable == 0 || ViewOnly != null)
                {   // disabled - don't do anything. Already set in the ExtractData call
                    return;
                }

                SendText();
            }
        }

        /// <summary>
        /// The text is sent only when the field is enabled and not view-only. When EnterMessage is
        /// set, that message is sent and the box is cleared even if the text itself was not sent.
        /// </summary>
        protected virtual void ProcessEnter()
        {
            int enable;
            ExtractData(out enable);
            if (enable != 0 && ViewOnly == null)
            {   // Enabled - Send the guy in.
                SendText();
            }

            if (EnterMessage != null)
            {
                _fieldmgr.SendMessage(EnterMessage);
                (_control as System.Windows.Controls.PasswordBox).Password = "";
            }
        }

        protected virtual void ProcessEscape()
        {
            //// Put the last hysys value back
            SetToHysysValue();
        }

        void PasswordBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_loadeddata != null)
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    ProcessEnter();

                    // GotFocus is raised again after the current key event so that the focus
                    // handler selects all of the text once more.
                    this.Dispatcher.BeginInvoke(new Action(() => _control.RaiseEvent(new RoutedEventArgs(GotFocusEvent, this))), new object[] { });
                }
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    ProcessEscape();
                    this.Dispatcher.BeginInvoke(new Action(() => _control.RaiseEvent(new RoutedEventArgs(GotFocusEvent, this))), new object[] { });
                }
            }
        }

        void PasswordBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_loadeddata != null)
            {
                // The presence of SpecAllChars turns on sending after every key release.
                if (SpecAllChars != null)
                {       // catch it on every key press, or key release
                    SendText();
                }
            }
        }

        protected virtual void SendText()
        {
            System.Windows.Controls.PasswordBox pb = _control as System.Windows.Controls.PasswordBox;
            int enable;
            String val = ExtractData(out enable);
            // The text is sent only when the password differs from the stored value, or on every
            // call when SpecAllChars is set. For example, with "abc" stored and "abd" typed,
            // _lastdata is rewritten and "abd" is sent.
            if (pb.Password != val)
            {
                try
                {
                    XmlDocument doc = new System.Xml.XmlDocument();
                    // _lastdata is expected to be XML whose first child's first child holds the
                    // text. A parse error or a different shape is swallowed, and SendData still
                    // runs.
                    doc.LoadXml(_lastdata);

                    doc.FirstChild.FirstChild.InnerText = pb.Password;

                    _lastdata = doc.OuterXml;
                }
                catch
                {
                }
                SendData(pb.Password);
            }
            else
            {
                if (SpecAllChars != null)
                {
                    SendData(pb.Password);
                }
            }
        }

        // virtual methods

        public override XmlNode Export(XmlDocument doc)
        {
            XmlElement widget = (XmlElement)base.Export(doc);

            // Add our specific attributes
            AddAttribute(doc, widget, "Text", (_control as System.Windows.Controls.PasswordBox).Password);

            return widget;
        }

        public string InnerText
        {
            get { return (_control as System.Windows.Controls.PasswordBox)?.Password; }
            // Does nothing when the inner control is absent; otherwise it sets the password and
            // sends it at once, which is how paste and clear reach the data.
            set
            {
                System.Windows.Controls.PasswordBox entryControl = _control as System.Windows.Controls.PasswordBox;
                if (entryControl == null)
                    return;

                entryControl.Password = value;
                SendText();
            }
        }

        protected void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }

        protected void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }

        /// <summary>
        /// A view-only field returns the read-only result without reading the clipboard. Otherwise
        /// the clipboard result is returned, and the text is applied only when the result is OK and
        /// doit is true, so a call with doit false only checks whether a paste could happen.
        /// </summary>
        public override Infra.CPCBRetVal DataPaste(bool doit)
        {
            Infra.CPCBRetVal retVal;
            if (ViewOnly != null)
            {
                retVal = Infra.CPCBRetVal.RV_PropertyReadOnly;
            }
            else
            {
                string payloadText = null;
                retVal = CHysysClipboardMgrHelper.CBFindText(ref payloadText, 0, 0);

                if (retVal == Infra.CPCBRetVal.RV_OK)
                {
                    if (doit)
                    {
                        InnerText = payloadText;
                    }
                }
            }
            return retVal;
        }

        public override void DataClear()
        {
            // Goes through InnerText, so the empty value is sent as well.
            InnerText = string.Empty;
        }
    }
}
