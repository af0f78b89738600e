/*
 * Shows a list whose attach entries can be relabelled by object type, and sends its selection back
 * to the case. The Formats setter fills formatDictionary. FilterLoadedData runs ApplyFormatting on
 * each loaded document, which finds every attach element's object by handle and rewrites its text
 * from the matching format before base filtering. SelectionChanged writes the selected handle or
 * value to TrackSpecMoniker, ReferencedMoniker turns TargetMoniker into a path for the selected
 * row, and SelectedText returns the selected texts.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Markup;
using AspenTech.AspenHysys.Infrastructure;
using Unity;

namespace Odf2Xaml
{
    /// <summary>
    /// Child elements written inside this control in markup are assigned to Formats.
    /// </summary>
    [ContentProperty("Formats")]
    public class AttachList : ListBox
    {
        /// <summary>
        /// Maps an internal type name (ObjectType) to its display format. It is null until Formats
        /// is first set, and ApplyFormatting does nothing while it is null or empty.
        /// </summary>
        private Dictionary<string, string> formatDictionary;

        /// <summary>
        /// Formats of items for different types
        /// </summary>
        public FormatForType[] Formats
        {
            // Write-only: each assignment replaces the whole map rather than adding to it.
            set
            {
                UpdateDictionary(value);
            }
        }

        private void UpdateDictionary(FormatForType[] formats)
        {
            if (formatDictionary == null)
            {
                formatDictionary = new Dictionary<string, string>();
            }
            else
            {
                formatDictionary.Clear();
            }

            foreach (FormatForType format in formats)
            {
                // Indexer assignment means a later entry with the same ObjectType overwrites an
                // earlier one instead of throwing.
                formatDictionary[format.ObjectType] = format.ObjectFormat;
            }
        }

        public override string ReferencedMoniker
        {
            get 
            {
                // Reading this getter sets _referenced and, when nothing is selected,
                // _emptyreferenced; neither flag is declared in this class.
                _referenced = true;
                string target = null;
                if ((_control as System.Windows.Controls.ListBox).SelectedIndex >= 0)
                {
                    target = TargetMoniker;
                    // Drops the first ':' and, unless it was the first character, puts '/' in its
                    // place: "Feed:Comp[]" becomes "Feed/Comp[]", while ":Comp[]" becomes
                    // "Comp[]".
                    int index = target.IndexOf(':');
                    if (index >= 0)
                    {
                        target = target.Remove(index, 1);
                        if (index > 0)
                        {
                            target = target.Insert(index, "/");
                        }
                    }
                    // The two characters starting at the first '[' are replaced by the text from
                    // SelectedIndex(), so "Feed/Comp[].Name" becomes "Feed/Comp" followed by that
                    // text and then ".Name".
                    index = target.IndexOf('[');
                    if (index >= 0)
                    {
                        target = target.Remove(index, 2);
                        target = target.Insert(index, SelectedIndex());
                    }
                }
                else
                {
                    // With no selected row the getter returns null.
                    _emptyreferenced = true;
                }
                return target;
            }
        }

        /// <summary>
        /// Get the text of the selected item(s) of this list.
        /// If multi-select is on, get all the selected items (items are separated by "\r" in the returned string)
        /// This is only implemented for cases where the items are plain texts inside XmlElements.
        /// This is to populate a group (PlugNumberGroup for example)
        /// with multiple items.
        /// Currently the items in the target group are unique. We may need to provide duplicate items in the target
        /// group in the futrue to handle all cases. But for now we just use an implementation with unique items.
        /// </summary>
        public override string SelectedText
        {
            get
            {
                string selectedItems = string.Empty;
                System.Windows.Controls.ListBox list = this._control as System.Windows.Controls.ListBox;
                if (list.SelectionMode == SelectionMode.Single)
                {
                    if (list.SelectedItem is XmlElement)
                    {
                        selectedItems = (list.SelectedItem as XmlElement).InnerText;
                    }
                    else if (list.SelectedItem is ListBoxItem)
                    {
                        // A ListBoxItem whose content is a Panel gives the text of the panel's
                        // first child, which must be a TextBlock; any other content gives its
                        // ToString().
                        Panel panel = (list.SelectedItem as ListBoxItem).Content as Panel;
                        selectedItems = panel == null
                            ? (list.SelectedItem as ListBoxItem).Content.ToString()
                            : (panel.Children[0] as TextBlock).Text;
                    }
                    // A text containing a space is wrapped in double quotes, e.g. A B becomes "A
                    // B".
                    if (!string.IsNullOrEmpty(selectedItems) && selectedItems.Contains(' '))
                    {
                        selectedItems = "\"" + selectedItems + "\"";
                    }
                    return selectedItems;
                }

                // In multi-select mode the type of SelectedItem (the first selected item) picks
                // the branch, and every selected item is then cast to that type. With no selection
                // an empty string is returned.
                if (list.SelectedItem is XmlElement)
                {
                    foreach(var item in list.SelectedItems)
                    {
                        XmlElement selectedItem = item as XmlElement;
                        // Each text is followed by "\r", and texts with spaces are quoted, so
                        // selections A B and C give "A B" in quotes, a carriage return, then C.
                        if (!string.IsNullOrEmpty(selectedItem.InnerText) && selectedItem.InnerText.Contains(' '))
                        {
                            selectedItems += "\"" + selectedItem.InnerText + "\"\r";
                        }
                        else
                        {
                            selectedItems += selectedItem.InnerText + "\r";
                        }
                    }
                    // TrimEnd removes the trailing "\r", along with any trailing whitespace of the
                    // last text.
                    selectedItems = selectedItems.TrimEnd();
                }
                else if (list.SelectedItem is ListBoxItem)
                {
                    foreach (var item in list.SelectedItems)
                    {
                        ListBoxItem selectedItem = item as ListBoxItem;
                        Panel panel = selectedItem.Content as Panel;
                        // Unlike the XmlElement branch, these texts are not quoted when they
                        // contain spaces.
                        if (panel == null)
                        {
                            selectedItems += selectedItem.Content.ToString() + "\r";
                        }
                        else
                        {
                            selectedItems += (panel.Children[0] as TextBlock).Text + "\r";
                        }
                    }
                    selectedItems = selectedItems.TrimEnd();
                }
                return selectedItems;
            }
        }

        protected override void SelectionChanged()
        {
            // Nothing is written when no TrackSpecMoniker is configured.
            if (string.IsNullOrEmpty(TrackSpecMoniker))
            {
                return;
            }
            System.Windows.Controls.ListBox list = _control as System.Windows.Controls.ListBox;
            if (list.SelectedItem is ListBoxItem)
            {
                var item = list.SelectedItem as ListBoxItem;
                // A Tag on the item is taken as an object handle and sent as PartnerHandle;
                // without one, SelectedValue is sent as PropertyRead.
                if (item.Tag != null)
                {
                    _fieldmgr.SetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.PartnerHandle,
                                      TrackSpecMoniker,
                                      (string) item.Tag,
                                      null, null, null, null);
                }
                else
                {
                    _fieldmgr.SetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.PropertyRead,
                                      TrackSpecMoniker,
                                      (string) list.SelectedValue,
                                      null, null, null, null);
                }
                // ListBoxItem selections stop here. Otherwise the item must be an XmlElement, and
                // any other item type is ignored.
                return;
            }
            XmlElement element = list.SelectedItem as XmlElement;
            if (element == null)
            {
                return;
            }
            // XML items follow the same rule: a "handle" attribute is sent as a partner handle,
            // and otherwise the selected value is sent as a property.
            if (element.Attributes["handle"] != null)
            {
                _fieldmgr.SetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.PartnerHandle,
                                  TrackSpecMoniker,
                                  element.Attributes["handle"].Value,
                                  null, null, null, null);
            }
            else
            {
                _fieldmgr.SetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.PropertyRead,
                                  TrackSpecMoniker,
                                  (string)list.SelectedValue,
                                  null, null, null, null);
            }
        }

        /// <summary>
        /// Apply the formatting to show the element, based on the formatDictionary.
        /// The result will be returned as XmlDocument.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlDocument ApplyFormatting(XmlDocument doc)
        {
            // Converts the document to an XDocument, lets the LINQ to XML overload rewrite it, and
            // returns a new XmlDocument built from the formatted tree.
            XDocument theList = null;
            // Read the tree structure into a XDocument
            using (XmlReader reader = doc.CreateNavigator().ReadSubtree())
            {
                theList = XDocument.Load(reader);
            }
            // Apply the formatting
            ApplyFormatting(theList);
            // Load into xml doc and return
            XmlDocument retVal = new XmlDocument();
            using (XmlReader reader = theList.CreateReader())
            {
                retVal.Load(reader);
            }
            return retVal;
        }

        /// <summary>
        /// Formatting runs before base filtering, so the base sees the relabelled texts.
        /// </summary>
        protected override XmlDocument FilterLoadedData(XmlDocument doc)
        {
            XmlDocument list = ApplyFormatting(doc);
            return base.FilterLoadedData(list);
        }

        /// <summary>
        /// Apply the formatting to the attach elemnent, based on the "Object Type" attribute.
        /// </summary>
        /// <param name="theList"></param>
        public void ApplyFormatting(XDocument theList)
        {
            if (formatDictionary == null ||
                formatDictionary.Count == 0 ||
                theList == null)
            {
                return;
            }

            // The viewable creator is resolved from the Unity container on each call.
            var resolver = _fieldmgr.Hysys.GetContainer().Resolve<IHysysViewableCreator>();
            // Only attach elements with a handle other than "0" are looked up.
            var attrNodes = theList.Descendants("attach").Where(ele => ele.Attribute("handle").Value != "0");
            foreach (XElement node in attrNodes)
            {
                // The handle text is parsed as a 64-bit integer to fetch the object, and that
                // object's ":InternalTypeName" picks the format.
                IHysysViewable item = resolver.GetViewableFromHandle(Convert.ToInt64(node.Attribute("handle").Value));
                string objectType = item.GetTextValue(":InternalTypeName");
                if (formatDictionary.ContainsKey(objectType))
                {
                    string format = formatDictionary[objectType];
                    // A printf-style "%s" becomes "{0}" and is filled with the object's ":Name",
                    // so format "Tray %s" with name "T-100" gives "Tray T-100". A format without
                    // "%s" is used as literal text. Setting Value replaces the element's content
                    // with the result.
                    if (format.Contains("%s"))
                    {
                        format = format.Replace("%s", "{0}");
                        string name = item.GetTextValue(":Name");
                        node.Value = string.Format(format, name);
                    }
                    else
                    {
                        node.Value = format;
                    }
                }
            }
        }
    }
}
