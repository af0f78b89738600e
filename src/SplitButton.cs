/*
 * Split button drawn as a combo box with a slightly narrower button laid over it, so the right end
 * of the combo box stays uncovered. Options come from the Content items, each with its own message
 * and enable moniker, and from the OptList in the loaded data, whose value attributes go into the
 * item Tags. A button click sends DefaultMessage, opens the list, sends the first item's message
 * or sends Message, in that order of preference. Choosing an option sends that option's message,
 * and opening the list clears the selection so the same option can be chosen again.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Odf2Xaml
{
    [ContentProperty("Content")]
    public class SplitButton : OdfWidget
    {
        private SplitButtonItem[] _content;
        private System.Windows.Controls.Button _button;
        private System.Windows.Controls.ComboBox _option;
        private bool _clickToExpandList;

        public string FlyByDescription
        {
            set
            {
                string desc = value;
                // A null or empty description leaves the existing tooltip as it is.
                if (!string.IsNullOrEmpty(desc))
                {
                    // The text is cleaned in order: everything up to and including the first
                    // backslash-n pair is dropped, then a leading double-quote-n pair, then a
                    // leading newline.
                    if (desc.Contains("\\n"))
                    {
                        desc = desc.Substring(desc.IndexOf("\\n") + "\\n".Length);
                    }
                    if (desc.StartsWith("\"n"))
                    {
                        desc = desc.Substring(desc.IndexOf("\"n") + "\"n".Length);
                    }
                    if (desc.StartsWith("\n"))
                    {
                        desc = desc.Substring("\n".Length);
                    }
                    // A remaining double-quote-n pair separates lines. If the trimmed first line
                    // equals the trimmed rest, only the first line is kept; otherwise every pair
                    // becomes a newline. For example, Title, backslash-n, Add stream,
                    // double-quote-n, Add stream ends as the single line Add stream.
                    if (desc.Contains("\"n"))
                    {
                        // Avoid repeating the first line when the rest of the description is the same text.
                        string firstLine = desc.Substring(0, desc.IndexOf("\"n"));
                        // remove any leading and trailing white space from firstLine
                        firstLine = firstLine.TrimStart();
                        firstLine = firstLine.TrimEnd();
                        // get all lines but the first one
                        string restLines = desc.Substring(desc.IndexOf("\"n"));
                        restLines = restLines.Substring(restLines.IndexOf("\"n") + "\"n".Length);
                        // remove any leading and trailing white space from restLines
                        restLines = restLines.TrimStart();
                        restLines = restLines.TrimEnd();

                        if (firstLine == restLines)
                        {
                            desc = firstLine;
                        }
                        else
                        {
                            desc = desc.Replace("\"n", Environment.NewLine);
                        }
                    }
                    _control.ToolTip = desc;
                }
            }
        }

        /// <summary>
        /// Set from markup; when no DefaultMessage is set, it makes a button click open the list.
        /// </summary>
        public bool ClickToExpandList
        {
            get { return _clickToExpandList; }
            set { _clickToExpandList = value; }
        }

        /// <summary>
        /// When this is set, a button click always sends it and ignores the list.
        /// </summary>
        public string DefaultMessage { get; set; }

        public SplitButton()
        {
            _control = new Canvas();
            _button = new System.Windows.Controls.Button();
            _option = new System.Windows.Controls.ComboBox();
            _option.Template = GetTemplate("TemplateForComboBox");

            Loaded += Control_Loaded;

            _button.Click += new RoutedEventHandler(_button_Click);
            _option.SelectionChanged += new SelectionChangedEventHandler(_option_SelectionChanged);
            _option.DropDownOpened += new EventHandler(_option_DropDownOpened);
        }
        
        private void _option_DropDownOpened(object sender, EventArgs e)
        {
            //No selection exists, then don't need to do anything
            if (_option.SelectedIndex == -1)
            {
                return;
            }

            //Remove selection handler to avoid selection changed
            _option.SelectionChanged -= new SelectionChangedEventHandler(_option_SelectionChanged);
            // The selection is reset while the handler is detached, so clearing it sends nothing
            // and picking the same option again still raises SelectionChanged.
            _option.SelectedIndex = -1;
            //Register selection handler again.
            _option.SelectionChanged += new SelectionChangedEventHandler(_option_SelectionChanged);
        }

        private void _option_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = _option.SelectedIndex;
            if (index < 0)
            {
                return;
            }

            // Without a Label the button shows the text of the chosen option.
            if (Label == null)
            {
                _button.Content = ((ComboBoxItem)_option.SelectedItem).Content;
            }

            // Nothing is sent before loading finishes. This covers the initial SelectedIndex = 0
            // in Control_Loaded, which runs before _bLoaded is set.
            if (_bLoaded)
            {
                if (_content != null)
                {
                    _button.Focus();
                    // The index matches _content because Content items are added to the list first
                    // and in order; a disabled item sends nothing.
                    if (_content[index].Enabled)
                    {
                        _fieldmgr.SendMessage(_content[index].Message);
                    }
                }
                else if (Message != null)
                {
                    SendMessage();
                }
            }
        }

        public SplitButtonItem[] Content
        {
            get { return _content; }
            set { _content = value; }
        }

        public string Label { get; set; }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
            {
                return;
            }

            Canvas c = _control as Canvas;
            // The button is added after the combo box, so it is drawn on top of it.
            c.Children.Add(_option);
            c.Children.Add(_button);

            _option.Width = Width;
            // The button is 15 units narrower than the combo box, which leaves the combo box's
            // right edge uncovered.
            _button.Width = Width - 15;
            if (Label != null)
            {
                _button.Content = Label;
            }
            _button.MinHeight = 24;

            if (_content != null)
            {
                foreach (SplitButtonItem item in _content)
                {
                    ComboBoxItem temp = new ComboBoxItem();
                    temp.Content = item.Text;
                    if (!string.IsNullOrEmpty(item.FlyByDescription))
                    {
                        temp.ToolTip = item.FlyByDescription;
                    }
                    _option.Items.Add(temp);

                    item.Enabled = true;
                    // An item is disabled only when its EnableMoniker reads exactly "0"; no
                    // moniker or any other result keeps it enabled. The check runs once, at load.
                    if (!string.IsNullOrEmpty(item.EnableMoniker))
                    {
                        string result = GetTextData(item.EnableMoniker, AspenTech.AspenHysys.Infrastructure.ViewableReqType.Int);
                        if (result == "0")
                        {
                            item.Enabled = false;
                            temp.IsEnabled = false;
                        }
                    }
                }
            }

            if (Global.resourcedictionary != null)
            {
                // Styles come from the shared resource dictionary when one is set.
                _button.Style = Global.resourcedictionary["Button"] as Style;
                _option.Style = Global.resourcedictionary["ComboBox"] as Style;
            }

            WidgetLoaded();

            if (_loadeddata != null)
            {
                // Fill the options from the OptList and select the first one.
                foreach (XmlNode node in _loadeddata.SelectNodes("value/OptList/Option"))
                {
                    ComboBoxItem temp = new ComboBoxItem();
                    temp.Content = node.InnerText;
                    // Each Option's "value" attribute becomes the Tag that SendMessage substitutes
                    // for %d.
                    temp.Tag = node.Attributes["value"].Value;
                    _option.Items.Add(temp);
                }
                _option.SelectedIndex = 0;
            }

            SetStyle("SplitButton");
            _bLoaded = true;
        }

        private void _button_Click(object sender, RoutedEventArgs e)
        {
            // DefaultMessage comes first, then ClickToExpandList, then the first Content item,
            // then Message with the current option.
            if (!string.IsNullOrEmpty(DefaultMessage))
            {
                _fieldmgr.SendMessage(DefaultMessage);
            }
            else if (_clickToExpandList)
            {
                _option.IsDropDownOpen = true;
            }
            else if (_content != null)
            {
                if (_content[0].Enabled)
                {
                    _fieldmgr.SendMessage(_content[0].Message);
                }
            }
            else if (Message != null)
            {
                SendMessage();
            }
        }

        private void SendMessage()
        {
            string msg = Message;
            // "%p" is treated as "%d", and each is replaced by the selected option's Tag, so
            // Message "Delete %d" with Tag "3" sends "Delete 3". Without a selected ComboBoxItem
            // no message is sent.
            if (msg.Contains("%p"))
            {
                msg = msg.Replace("%p", "%d");
            }
            if (msg.Contains("%d"))
            {
                ComboBoxItem selected = _option.SelectedItem as ComboBoxItem;
                if (selected == null)
                {
                    return;
                }
                string key = selected.Tag as string;
                msg = msg.Replace("%d", key);
            }

            _fieldmgr.SendMessage(msg);
        }

        protected override void AssignAutomationIDs()
        {
            // Automation IDs need both an ID and a control. The parts get "cbo_" and "btn_"
            // prefixes, so ID Add gives "cbo_Add" and "btn_Add".
            if (ID == null)
            {
                return;
            }
            if (_control == null)
            {
                return;
            }
            base.AssignAutomationIDs();
            if (_option != null)
            {
                AutomationProperties.SetAutomationId(_option, "cbo_" + ID);
            }
            if (_button != null)
            {
                AutomationProperties.SetAutomationId(_button, "btn_" + ID);
            }
        }
    }
}
