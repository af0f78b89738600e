/*
 * Formats a list box selection of XmlElement items as text. A single selection returns the item's
 * text, quoted when it contains a space. Several selections are each quoted, with inner quotes
 * escaped by a backslash, and separated by carriage returns.
 */
using System.Xml;
using System.Windows.Controls;
using System.Linq;

namespace Odf2Xaml
{
    public class TextList : ListBox
    {
        public override string SelectedText
        {
            get
            {
                string result = string.Empty;

                System.Windows.Controls.ListBox listbox = _control as System.Windows.Controls.ListBox;
                if (listbox.SelectionMode == SelectionMode.Single)
                {
                    if (listbox.SelectedItem != null)
                    {
                        result = (listbox.SelectedItem as XmlElement).InnerText;
                    }
                    if (!string.IsNullOrEmpty(result) && result.Contains(' '))
                    {
                        result = "\"" + result + "\"";
                    }
                }
                else
                {
                    foreach (XmlElement xmlele in listbox.SelectedItems)
                    {
                        result += "\"" + xmlele.InnerText.Replace("\"", "\\\"") + "\"\r";
                    }
                    // Removes the final carriage return; an empty selection yields an empty
                    // string.
                    result = result.TrimEnd();
                }
                return result;
            }
        }
    }
}
