// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.UnmanagedWrapper): the host's rich text editor
// control. A plain stand-in: a WPF RichTextBox inside a UserControl.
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

        public RtfTextBox()
        {
            Content = mainRTB;
            TextValueChanged = new HandlerList();
        }

        /// <summary>Handlers for "the text changed"; the host passes its own event arguments, so any handler
        /// delegate is taken. This stand-in never raises it.</summary>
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

        public string GetViewDatas()
        {
            return new TextRange(mainRTB.Document.ContentStart, mainRTB.Document.ContentEnd).Text;
        }

        public void UpdateViewDatas(XmlDocument data)
        {
            new TextRange(mainRTB.Document.ContentStart, mainRTB.Document.ContentEnd).Text = (data == null) ? string.Empty : data.InnerText;
        }

        public class HandlerList
        {
            private readonly List<Delegate> _handlers = new List<Delegate>();

            public static HandlerList operator +(HandlerList list, Delegate handler)
            {
                list._handlers.Add(handler);
                return list;
            }
        }
    }
}
