using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;

namespace Odf2Xaml
{
    /// <summary>
    /// Class for Form widget
    /// </summary>
    public class Form : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Form"/> class.
        /// </summary>
        public Form() 
        {
            // The form registers during construction, which runs inside XamlReader.Parse in
            // FormBuilder.LoadField. That method makes Global.formbuilder and the current field
            // manager point at the right builder first.
            this.Loaded += Form_Loaded;
            if (Global.formbuilder != null)
            {
                this._fieldmgr = Global.formbuilder.AddForm(this);
            }
        }

        /// <summary>
        /// Gets or sets OpenMessage.
        /// </summary>
        public string OpenMessage { get; set; }

        /// <summary>
        /// Gets or sets CloseMessage.
        /// </summary>
        public string CloseMessage { get; set; }

        /// <summary>
        /// Gets or sets DoubleClickMessage.
        /// </summary>
        public string DoubleClickMessage { get; set; }

        /// <summary>
        /// Gets or sets EscapeButton.
        /// </summary>
        public string EscapeButton { get; set; }

        /// <summary>
        /// Gets or sets DefaultButton.
        /// </summary>
        public string DefaultButton { get; set; }

        /// <summary>
        /// Gets or sets BackgroundColour.
        /// </summary>
        public string BackgroundColour { get; set; }

        /// <summary>
        /// Forms the loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // This work waits for Loaded so that properties set from XAML are already in place.
            if (OpenMessage != null)
            {
                this._fieldmgr.SendMessage(this.OpenMessage);
            }
            
            if(DoubleClickMessage != null)
            {
                // The handler is attached only when a double-click message exists.
                this.MouseDoubleClick += new MouseButtonEventHandler(Form_MouseDoubleClick);
            }

            if (this.DefaultButton != null)
            {
                // FindWidget returns an OdfWidget; only a Button is treated as the default button.
                Button defaultButton = _fieldmgr.FindWidget(DefaultButton) as Button;
                if (defaultButton != null)
                {
                    //IMPORTANT: If this form is a dialog, don't allow it to become the default button target,
                    //else keyboard focus can leave the parent form whenever the user clicks another widget.
                    Window win = Window.GetWindow(this);
                    // SetAsNotDefault runs only for a window without an owner. An owned window, or
                    // a form not yet in a window, gets the default button.
                    if ((win != null) && (win.Owner == null))
                    {
                        defaultButton.SetAsNotDefault();
                    }
                    else
                    {
                        defaultButton.SetAsDefault(true);
                    }
                }
            }

            // A null or empty colour leaves the background unchanged.
            if (!string.IsNullOrEmpty(BackgroundColour))
            {
                _fieldmgr.ApplyBackgroundColor(BackgroundColour);
            }
        }

        /// <summary>
        /// Forms the MouseDoubleClick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Form_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this._fieldmgr.SendMessage(this.DoubleClickMessage);
        }

        /// <summary>
        /// Befores the closing.
        /// </summary>
        /// <param name="closeView">if set to <c>true</c> [close view].</param>
        public void BeforeClosing(bool closeView)
        {
            // Nothing is sent when closeView is true. An escape button's message is replayed only
            // if the button is enabled and has a message.
            if (EscapeButton != null && closeView == false)
            {
                OdfWidget widget = _fieldmgr.FindWidget(this.EscapeButton);
                Button button = widget as Button;
                if (button != null && button.Message != null && button.IsEnabled())
                {
                    if (widget.Message.Contains(":CloseView"))
                    {
                        //Scenario Alter Value dialog con not closed with shortcut key 'ESC'
                        //The cause of bug here is that the Hysys window was closed first, the dialog cannot send any message
                        //After discussion, I think we have 2 kinds of solution, one is simple, the other one need rework with
                        //a good deal of work.
                        //For the simple one, we do not send message ":CloseView" directly, we send ":CloseViewX", the difference
                        //between ":CloseViewX" with ":CloseView" is that Viewable will judge whether the Hysys Window close is confirmed.
                        //Here are brief explanations. While the message sent to viewable by user, the reverse command will be recorded.
                        //So if user close the Hysys window, viewable will create a thread to run the reverse command
                        //Only closeview use ":CloseView" but other messages close the window don't use this message. Also we
                        //don't use :closeviewx each time the widget click, we just do this in the BeforeClosing method. 
                        //So if user did not close Hysys, closing the view (this thread) is ok.
                        //The reson why I don't use ":CloseView" when user close the Hysys is that user should operate the dialogs,
                        //he probably first modify some value and then press ESC, our intension is revert the change, so hysys
                        //message command which will do the same thing as user operation should be executed, so we use ":CloseViewX".
                        this._fieldmgr.Hysys.SendMessage(widget.Message.Replace(":CloseView", ":CloseViewX"));
                    }
                    else
                    {
                        // Other messages go unchanged straight to the Hysys member, not through
                        // the field manager.
                        this._fieldmgr.Hysys.SendMessage(widget.Message);
                    }
                }
            }
            else if (EscapeButton == null && closeView == false)
            {
                //bug 362311, when Hysys window is closing, send ':CloseViewX' again to make sure
                //the reverse command execute in viewable.
                try
                {
                    // A failure here is ignored so that closing can go on.
                    this._fieldmgr.Hysys.SendMessage(":CloseViewX");
                }
                catch (Exception)
                {
                }
            }
        }

        public void OnClosing()
        {
            // The close message is sent only if one was set.
            if (this.CloseMessage != null)
            {
                this._fieldmgr.SendMessage(this.CloseMessage);
            }
        }

        /// <summary>
        /// This is assigned in the constructor by the builder that parses this form.
        /// </summary>
        FieldMgr _fieldmgr;
    }
}
