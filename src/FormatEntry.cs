using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml
{
    /// <summary>
    /// Class for Format Entry widget
    /// </summary>
    public class FormatEntry : OdfWidget
    {
        private System.Windows.Controls.Button _button;
        private System.Windows.Controls.TextBox _text;
        private StackPanel _panel;
        private string _lasttext;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatEntry"/> class.
        /// </summary>
        public FormatEntry()
        {
            this._control = new Canvas();
            this._text = new System.Windows.Controls.TextBox();
            this._button = new System.Windows.Controls.Button();
            this.Loaded += FormatEntry_Loaded;
            _lasttext = null;
        }

        /// <summary>
        /// Gets or sets DefaultFormatMoniker.
        /// </summary>
        public string DefaultFormatMoniker { get; set; }

        /// <summary>
        /// Handles the Loaded event of the FormatEntry control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void FormatEntry_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the control re-enters the visual tree. This guard
            // stops the panel from being added twice and the Click handler from being subscribed
            // twice.
            if (_bLoaded == true)
            {
                return;
            }

            Canvas content_ = (Canvas)this._control;
            this._panel = new StackPanel();
            this._panel.Orientation = Orientation.Horizontal;
            this._panel.Children.Add(this._text); // asci edit box
            this._panel.Children.Add(this._button); // 3 dots button

            // The text box takes the width the 20-wide button leaves, so a Width of 120 gives a
            // 100-wide text box.
            this._text.Width = this.Width - 20;
            this._text.IsReadOnly = true;
            this._button.Width = 20;
            this._button.Content = "...";
            this._button.MinHeight = 24.0;
            this._button.Click += new RoutedEventHandler(_button_Click);
            content_.Children.Add(this._panel);
            WidgetLoaded();
            // This fills the text box from data already loaded, so the first display is not empty.
            Update(null);
            ApplyBackgroundColor(_text);
            _bLoaded = true;
        } // end of FormatEntry_Loaded

        /// <summary>
        /// Updates the specified lastdata.
        /// </summary>
        /// <param name="lastdata">The lastdata.</param>
        protected override void Update(string lastdata)
        {
            if (this._loadeddata != null)
            {
                int index;
                string result = ExtractData(out index);
                // The raw extracted value is kept before it is converted for display, because the
                // button passes this raw value, not the shown text, to GetUserPFormat.
                _lasttext = result;

                // Only values beginning with "%" are converted to display text; any other value is
                // shown as extracted. The empty check comes first so Substring(0, 1) cannot throw.
                if (string.IsNullOrEmpty(result) == false && result.Substring(0, 1) == "%")
                {
                    result = PFormatUtils.GetDisplayText(result);
                }

                this._text.Text = result;
            }
        }

        /// <summary>
        /// Handles the Click event of the _button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void _button_Click(object sender, RoutedEventArgs e)
        {
            // Until Update has extracted data, the button does nothing.
            if (_lasttext == null)
            {
                return;
            }
            
            string temp = PFormatUtils.GetUserPFormat(_lasttext);
            SendData(temp);
        }
        
        /// <summary>
        /// Assigns the automation ids.
        /// </summary>
        override protected void AssignAutomationIDs()
        {
            // Without an ID, no automation ids are set, including those the base class would
            // assign.
            if (ID == null || _control == null)
            {
                return;
            }

            base.AssignAutomationIDs();
            if (_text != null)
            {
                AutomationProperties.SetAutomationId(_text, "txt_" + ID);
            }

            if (_button != null)
            {
                AutomationProperties.SetAutomationId(_button, "btn_" + ID);
            }
        }
    }
}
