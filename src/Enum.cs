/*
 * Specializes the combo box for integer-coded choices. FillCombo builds the item texts together
 * with a list of option codes kept in the same order. It reads each node from value/... or, when
 * that is missing, from value/array/value/... SendSelection sends the code at the selected
 * position, or -32767 when nothing is selected. Selections are sent only when the drop-down
 * closes: OnSendingSelection is overridden to do nothing, and the close handler calls the base
 * version.
 */
using System;
using System.Xml;
using AspenHysysUnmanagedWrapper;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Odf2Xaml
{
    public class Enumeration : ComboBox
    {
        protected string _emptytext;
        /// <summary>
        /// Filled in item order, so position i holds the code sent for item i.
        /// </summary>
        private System.Collections.ArrayList valuelist;

        public Enumeration()
        {
            _emptytext = null;

            ((System.Windows.Controls.ComboBox)_control).DropDownClosed += new EventHandler(Enumeration_DropDownClosed);
            ((System.Windows.Controls.ComboBox)_control).DropDownOpened += new EventHandler(Enumeration_DropDownOpened);
            ((System.Windows.Controls.ComboBox)_control).PreviewKeyDown += Enumeration_PreviewKeyDown;
        }

        /// <summary>
        /// Set AppSession to Edit mode
        /// </summary>
        private void Enumeration_DropDownOpened(object sender, EventArgs e)
        {
            var combobox = _control as System.Windows.Controls.ComboBox;
            // Opening the list puts the app session in edit mode; closing it in
            // Enumeration_DropDownClosed ends edit mode.
            if ((combobox != null) && combobox.IsDropDownOpen)
                CHysysAppSession.EdittingValue(true);
        }
        
        /// <summary>
        /// Reset AppSession to normal mode. Send the selection changes to server
        /// </summary>
        private void Enumeration_DropDownClosed(object sender, EventArgs e)
        {
            // Send selection if it's changed.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued on the dispatcher, so the comparison runs after the current event
                    // handling finishes. The base method repeats the index check and also requires
                    // _bLoaded.
                    if (((System.Windows.Controls.ComboBox)_control).SelectedIndex != _selectedindex)
                        base.OnSendingSelection();
                }));

            // Set AppSession back normal mode
            CHysysAppSession.EdittingValue(false);
        }

        protected override void OnSendingSelection()
        {
            // dropdownclosed and selectedchanged may occur both, should be avoid duplicate response
        }

        private void Enumeration_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var combobox = (System.Windows.Controls.ComboBox)_control;
            // This runs in addition to the base PreviewKeyDown handler; Up and Down open the list
            // rather than only moving the selection.
            if ((e.Key == Key.Down) || (e.Key == Key.Up))
            {
                combobox.IsDropDownOpen = true;
            }
        }

        //fill in combo items
        protected override int FillCombo(ref string selecteditem)
        {
            valuelist = new System.Collections.ArrayList();

            _baseDoc = new XmlDocument();
            _baseDoc.LoadXml("<Data></Data>");
            XmlElement root = _baseDoc.DocumentElement;

            int varStat = 0;
            var varstat =
                _loadeddata.SelectSingleNode("value/VarStat") ??
                _loadeddata.SelectSingleNode("value/array/value/VarStat");
            int  varstatOut = -1;
            if (varstat != null && int.TryParse(varstat.InnerText, out varstatOut))
                varStat = varstatOut;

            string selectNode = "value/enum";
            // A missing or non-numeric enum value leaves the current code at 0.
            long ret = 0;

            var node =
                _loadeddata.SelectSingleNode(selectNode) ??
                _loadeddata.SelectSingleNode("value/array/value/enum");
            long nodeOut;
            if (node != null && node.InnerText != "" && long.TryParse(node.InnerText, out nodeOut))
                ret = nodeOut;

            XmlNode empty =
                _loadeddata.SelectSingleNode("value/OptList/Empty") ??
                _loadeddata.SelectSingleNode("value/array/value/OptList/Empty");
            if (empty != null)
            {
                _emptytext = empty.InnerText;
                AddElement(_baseDoc, root, "item", _emptytext);

                long emptyValue = 0;
                if (empty.Attributes.Count > 0 &&
                    empty.Attributes["value"] != null &&
                    long.TryParse(empty.Attributes["value"].Value, out emptyValue)
                   )
                {
                    valuelist.Add(emptyValue);
                }
                else
                {
                    // An Empty item without a numeric value attribute gets the code -1, and a
                    // current code of -32767 is mapped to -1 so the empty item is selected. For
                    // example, enum -32767 gives index 0.
                    valuelist.Add(-1L);

                    if (ret == -32767L)
                        ret = -1L;
                }
            }

            var optList = _loadeddata.SelectSingleNode("value/OptList") ??
                          _loadeddata.SelectSingleNode("value/array/value/OptList");
            var list = optList != null ? optList.SelectNodes("Option") : null;  //Needed for defaulted networks where option lists absent
            if (list != null)
            {
                foreach (XmlNode xn in list)
                {
                    // Update passes selecteditem as "", so in practice every option is added.
                    if (string.IsNullOrEmpty(xn.InnerText) || (selecteditem != xn.InnerText))
                    {
                        AddElement(_baseDoc, root, "item", xn.InnerText);

                        long optionValue = 0;
                        // Each Option is expected to carry a value attribute.
                        if (long.TryParse(xn.Attributes["value"].Value, out optionValue))
                            valuelist.Add(optionValue);
                    }
                }
            }

            // The codes are stored as longs and ret is a long, so IndexOf matches by value; with
            // no match it returns -1, which Update treats as no selection.
            var index = valuelist.IndexOf(ret);

            SetStatusStyle(varStat);
            RetrieveEnableData();

            return index;
        }

        protected override void SendSelection()
        {
            var index = ((System.Windows.Controls.ComboBox)_control).SelectedIndex;
            if (index < 0)
            {
                SendData("-32767");
                return;
            }

            // A cast is enough here, since every entry was added as a long.
            var value = (long)valuelist[index];
            SendData(value.ToString());
        }

        /// <summary>
        /// With no _lastdata an update is always needed. Otherwise it finds the Option whose value
        /// attribute equals the enum text as strings, so "5" and "05" do not match, and reports a
        /// change when the shown text differs from that option's text.
        /// </summary>
        protected override bool IsNeedExtraUpdating()
        {
            var combo = (System.Windows.Controls.ComboBox)_control;

            if (string.IsNullOrEmpty(_lastdata))
                return true;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_lastdata);

            var rec = doc.GetElementsByTagName("enum").Count > 0 ? doc.GetElementsByTagName("enum")[0] : null;

            var options = doc.GetElementsByTagName("Option");
            XmlNode option = null;
            foreach (XmlNode out_pair in options)
            {
                if (rec != null && out_pair.Attributes["value"].Value == rec.InnerText)
                {
                    option = out_pair;
                    break;
                }
            }

            if ((option != null) && (!string.Equals(combo.Text, option.InnerText)))
                return true;

            return false;
        }
    }
}
