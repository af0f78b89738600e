// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.UnmanagedWrapper): the host's rich text editor
// control. A plain stand-in: a WPF RichTextBox inside a UserControl showing the text of the value's element; a change
// of its text by the user sets LastInputTime and raises TextValueChanged.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace AspenTech.AspenHysys.UnmanagedWrapper
{
    public class RtfTextBox : UserControl
    {
        public System.Windows.Controls.RichTextBox mainRTB = new System.Windows.Controls.RichTextBox();
        private bool _loading;

        public RtfTextBox()
        {
            Content = mainRTB;
            TextValueChanged = new HandlerList();
            mainRTB.TextChanged += mainRTB_TextChanged;
        }

        /// <summary>Handlers for "the text changed"; the host passes its own event arguments, so any handler
        /// delegate is taken.</summary>
        public HandlerList TextValueChanged { get; set; }

        public bool AutoScrollToEnd { get; set; }
        public bool NoSpellCheck { get; set; }
        public bool ViewAsText { get; set; }
        public DateTime LastInputTime { get; private set; }

        public FontFamily ContentFontFamily
        {
            set { mainRTB.FontFamily = value; }
        }

        public void HideToolBarMethod() { }

        /// <summary>The typed text, without the line break that ends the document.</summary>
        public string GetViewDatas()
        {
            string text = new TextRange(mainRTB.Document.ContentStart, mainRTB.Document.ContentEnd).Text;
            return text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
        }

        /// <summary>Shows the text of the value's element (of its first array element for an array).</summary>
        public void UpdateViewDatas(XmlDocument data)
        {
            XmlNode node = (data == null) ? null : data.FirstChild;
            if (node != null && node.SelectSingleNode("array/value") != null)
                node = node.SelectSingleNode("array/value");
            _loading = true;
            try
            {
                new TextRange(mainRTB.Document.ContentStart, mainRTB.Document.ContentEnd).Text = (node == null || node.FirstChild == null) ? string.Empty : node.FirstChild.InnerText;
            }
            finally
            {
                _loading = false;
            }
        }

        private void mainRTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_loading)
                return;
            LastInputTime = DateTime.Now;
            TextValueChanged.Raise(this, GetViewDatas());
        }

        public class HandlerList
        {
            private readonly List<Delegate> _handlers = new List<Delegate>();

            public static HandlerList operator +(HandlerList list, Delegate handler)
            {
                list._handlers.Add(handler);
                return list;
            }

            /// <summary>Calls each handler with the event arguments it takes (their type has a constructor taking
            /// the text).</summary>
            public void Raise(object sender, string text)
            {
                foreach (Delegate handler in _handlers)
                    handler.DynamicInvoke(sender, Activator.CreateInstance(handler.Method.GetParameters()[1].ParameterType, text));
            }
        }
    }
}
