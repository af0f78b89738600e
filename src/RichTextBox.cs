/*
 * Hosts an RtfTextBox as an OdfWidget and keeps its text in step with the data target. Text
 * changes are sent right away when they differ from the last text sent. A timer also resends the
 * current text, but only after input has paused for UpdateInterval seconds. Incoming data replaces
 * the content only when the editor is unfocused or read-only, and each load records the loaded
 * text so it is not echoed back.
 */
using System;
using System.Windows;
using AspenTech.AspenHysys.UnmanagedWrapper;
using System.Windows.Threading;

namespace Odf2Xaml
{
    public class RichTextBox : OdfWidget
    {
        /// <summary>
        /// Last text sent or loaded; comparing against it suppresses duplicate sends.
        /// </summary>
        string _lastsendText = null;
        DispatcherTimer timer = new DispatcherTimer();

        public RichTextBox()
        {
            // Default pause, in seconds, used both as the timer period and as the quiet time
            // needed after the last input.
            UpdateInterval = 3.0;
            _control = new RtfTextBox();
            Loaded += new RoutedEventHandler(Control_Loaded);
            // The timer stops when the widget leaves the tree; Control_Loaded starts it again on
            // later loads.
            Unloaded += (s, e) => timer.Stop();
            (_control as RtfTextBox).TextValueChanged += RichTextBox_TextValueChanged;
        }

        public double UpdateInterval { get; set; }

        public bool NoSpellCheck { get; set; }

        void timer_Tick(object sender, EventArgs e)
        {
            var widget = _control as RtfTextBox;

            if (widget == null)
            {
                return;
            }

            if (!widget.IsLoaded)
            {
                return;
            }

            lock (widget)
            {
                // No input has been recorded yet, so there is nothing to send.
                if (DateTime.Equals(widget.LastInputTime, DateTime.MinValue))
                {
                    return;
                }

                // With a three-second interval, input two seconds ago skips this tick, and input
                // four seconds ago allows a send.
                if (DateTime.Now - widget.LastInputTime < TimeSpan.FromSeconds(UpdateInterval))
                {
                    // Prevent frequency refresh with long text (text the takes about 3 seconds for editing)
                    return;
                }
            }

            var text = widget.GetViewDatas();
            try
            {
                // The editor is read-only only while the send runs; finally restores editing even
                // when the catch returns.
                widget.mainRTB.IsReadOnly = true;
                if (_lastsendText != text)
                {
                    SendData(text);
                    _lastsendText = text;
                }
            }
            // Eat any and all exceptions.
            // Due to the delayed update for a largeer text,
            // the current widget object has been destroyed and cause this exception.
            // This exception can not be processed according to the current design.
            catch (System.Exception)
            {
                return;
            }
            finally {
                widget.mainRTB.IsReadOnly = false;
            }

        }

        void RichTextBox_TextValueChanged(object sender, TextValueRoutedEventArgs e)
        {
            if (_lastsendText != e.strText)
            {
                SendData(e.strText);
                // Sending over an empty previous text also clears _lastdata.
                if (string.IsNullOrEmpty(_lastsendText))
                {
                    _lastdata = null;
                }
                _lastsendText = e.strText;
            }
        }
        public string HideToolbar { get; set; }
        public string AutoScrollToEnd { get; set; }
        /// <summary>
        /// The Tick handler is attached only on the first load; later loads only restart the timer
        /// unless ViewOnly is exactly "true".
        /// </summary>
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
            {
                if (!(this.ViewOnly != null && this.ViewOnly.Equals("true", StringComparison.CurrentCulture)))
                {
                    timer.Start();
                }
                return;
            }

            RtfTextBox rtf = (RtfTextBox)_control;
            rtf.NoSpellCheck = this.NoSpellCheck;
            if (this.NoSpellCheck){ 
                rtf.mainRTB.SpellCheck.IsEnabled = false; 
            }
            if (HideToolbar == "true") rtf.HideToolBarMethod();
            if (AutoScrollToEnd != null && AutoScrollToEnd.Equals("true", StringComparison.CurrentCulture))
            {
                rtf.AutoScrollToEnd = true;
            }
            else
            {
                rtf.AutoScrollToEnd = false;
            }
            WidgetLoaded();
            UpdateRtfDatas();
            ApplyBackgroundColor();

            _bLoaded = true;

            if (this.ViewOnly != null && this.ViewOnly.Equals("true", StringComparison.CurrentCulture))
            {
                rtf.mainRTB.IsReadOnly = true;
            }
            else
            {
                timer.Interval = TimeSpan.FromSeconds(this.UpdateInterval);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
        }

        /// <summary>
        /// Skipping while the user edits keeps incoming data from overwriting text being typed.
        /// </summary>
        protected override void Update(string lastdata)
        {
            RtfTextBox rtf = (RtfTextBox)_control;
            if (!rtf.mainRTB.IsFocused || rtf.mainRTB.IsReadOnly)
            {
                base.Update(lastdata);
                UpdateRtfDatas();
            }
        }

        // a bit slow with large text.
        void UpdateRtfDatas()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                var rtfw = _control as RtfTextBox;
                if (rtfw != null)
                {
                    rtfw.UpdateViewDatas(this._loadeddata);
                    // Storing the loaded text as sent stops the timer and change handler from
                    // sending it straight back.
                    _lastsendText = rtfw.GetViewDatas();
                }
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
 

        /// <summary>
        /// Assigning it switches the box into text view with the Lucida Console font.
        /// </summary>
        public bool ViewAsText
        {
             set 
             {
                 var rtfw = _control as RtfTextBox;
                 if (rtfw != null)
                 {
                     rtfw.ViewAsText = true;
                     System.Windows.Media.FontFamily fontName = new System.Windows.Media.FontFamily("Lucida Console");
                     rtfw.ContentFontFamily = fontName;
                 }
             }
        }
    }
}
