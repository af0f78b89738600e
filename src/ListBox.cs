/*
 * Wraps a WPF list box as a form widget whose items come from an XML document held in _loadeddata,
 * and keeps its selection in step with a tracked moniker through the field manager. Update turns
 * the XML into the control's data context and an XPath ItemsSource binding, optionally splitting
 * tab-separated text into grid columns and adding a sort key. UpdateSelection then picks an item
 * from the tracked value, the document's enum node or a first-item default, and may write the
 * choice back. User selection changes flow out through SelectionChanged, SendData or SetData. The
 * flags _duringUpdate and _referencedupdate stop these paths from re-entering one another.
 */
using AspenTech.AspenHysys.Infrastructure;
using Microsoft.Practices.Composite.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using Microsoft.Practices.Composite.Logging;
using System.Windows.Markup;
using System.Windows.Data;
using System.Xml.Linq;
using System.IO;

namespace Odf2Xaml
{
    [ContentProperty("Content")]
    public class ListBox : OdfWidget
    {
        /// <summary>
        /// XAML presentation and XAML language namespace URIs.
        /// </summary>
        private const string ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string nsx = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Creates the inner WPF list box and hooks load, selection, size and double-click events,
        /// so every other member can cast _control to a WPF ListBox.
        /// </summary>
        public ListBox(): base()
        {
            _control = new System.Windows.Controls.ListBox();
            this.Loaded += new RoutedEventHandler(Control_Loaded);
            this._control.Loaded += new RoutedEventHandler(wpfControl_Loaded);
            ((System.Windows.Controls.ListBox)_control).SelectionChanged +=new SelectionChangedEventHandler(ListBox_SelectionChanged);
            ((System.Windows.Controls.ListBox)this._control).SizeChanged += new SizeChangedEventHandler(ListBox_SizeChanged);
            ((System.Windows.Controls.ListBox)_control).MouseDoubleClick += new MouseButtonEventHandler(ListBox_MouseDoubleClick);
        }

        /// <summary>
        /// Any non-null value, even "false", switches the list to extended selection when it loads.
        /// </summary>
        public string MultiSelectable { get; set; }
        public string TrackSpecMoniker { get; set; }
        public string Sort { get; set; }
        /// <summary>
        /// Besides a "true"/"false" switch, this also holds the last tracked value or default text,
        /// which UpdateSelection reads as a fallback selection.
        /// </summary>
        public string NoInitialSelection { get; set; }
        public string TabStop { get; set; }
        /// <summary>
        /// Null or "false" tracks the selected text as a Setting; any other value tracks the
        /// selected position as CurIndex.
        /// </summary>
        public string TrackSelectionByIndex { get; set; }
        /// <summary>
        /// When set, every user selection change triggers UpdateReference so that dependent widgets
        /// refresh.
        /// </summary>
        protected bool _referenced = false;
        protected bool _emptyreferenced = false;
        /// <summary>
        /// True only while UpdateReference runs the builder's view refresh, so this list's own
        /// Update and UpdateView return at once and keep their selection.
        /// </summary>
        private bool _referencedupdate = false;
        public string SelectedObjectMoniker
        {
            get
            {
                return ReferencedMoniker;
            }
        }

        public int SelectedCount
        {
            get
            {
                return ((System.Windows.Controls.ListBox)this._control).SelectedItems.Count;
            }
        }

        /// <summary>
        /// Returns the selection as a string: enumeration lists give the "value" attribute of each
        /// selected option, and other lists give indices from SelectedIndex. Returns null when
        /// nothing is selected.
        /// </summary>
        public string SelectedItem()
        {
            string data = null;
            System.Windows.Controls.ListBox lb =(System.Windows.Controls.ListBox)this._control;
            if (lb.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (lb.SelectedItem != null)
                {
                    if (this is EnumerationList)
                    {
                        // for enumeration list, need translate from value instead of default index
                        data = ((XmlElement)lb.SelectedItem).Attributes["value"].Value;
                    }
                    else
                    {
                        data = this.SelectedIndex();
                    }
                }
            }
            else
            {
                if (this.SelectedCount > 0)
                {
                    if (this is EnumerationList)
                    {
                        // data starts as null, and C# treats null + string as the string, so two
                        // selected options with values 1 and 3 give "1 3 ", which is trimmed to "1
                        // 3".
                        foreach(XmlElement val in lb.SelectedItems)
                        {
                            data += val.Attributes["value"].Value + " ";
                        }
                        data = data.TrimEnd(new char[] { ' ' });
                    }
                    else
                    {
                        data = this.SelectedIndex();
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns the ith selected entry: the Tag of a ListBoxItem or TextBlock, or else its
        /// position in Items. An ith beyond the selection count gives null.
        /// </summary>
        public string SelectedItem(int ith)
        {
            string data = null;

            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
            if(ith < lb.SelectedItems.Count)
            {
                if (lb.SelectedItems[ith] is System.Windows.Controls.ListBoxItem)
                    data = (string)((System.Windows.Controls.ListBoxItem)lb.SelectedItems[ith]).Tag;
                else if (lb.SelectedItems[ith] is System.Windows.Controls.TextBlock)
                    data = (string)((System.Windows.Controls.TextBlock)lb.SelectedItems[ith]).Tag;
                else
                    data = lb.Items.IndexOf(lb.SelectedItems[ith]).ToString();
            }

            return data;
        }

        /// <summary>
        /// Gives the selected positions as a space-separated string. For sorted XML-backed lists,
        /// the positions are in the source array, not in the sorted view.
        /// </summary>
        public string SelectedIndex()
        {
            string data = null;

            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
            if (lb.SelectionMode == SelectionMode.Single)
            {
                // Sorting reorders only the view, so the selected text is looked up in the
                // unsorted XML to recover its source index. For example, with source values b, a,
                // c shown as a, b, c, selecting "a" at view index 0 returns "1".
                if (this.Sort != null && this.Sort != "None" && !(this is EnumerationList) && lb.DataContext is XmlDocument)
                {
                    //get the data context
                    if (lb.SelectedIndex >= 0)
                    {
                        //get the text
                    XmlDocument dc = (XmlDocument)lb.DataContext;
                    string path ;
                    if (this is AttachList)
                        path = "/value/array/value/attach";
                    else
                        path = "/value/array/value/text";
                    string escapeSelectedValue = EscapeXPathValueString(lb.SelectedValue.ToString());
                    // The escaped text becomes an XPath predicate on the text or attach element,
                    // and ".." moves up to its value element, whose position among its parent's
                    // children is the answer.
                    path = path + "[text()=" + escapeSelectedValue + "]/..";
                    XmlNode node = dc.SelectSingleNode(path);
                    if (node != null)
                    {
                        XmlNode parent = node.ParentNode;
                        for (int n = 0; n < parent.ChildNodes.Count; n++)
                        {
                            if (parent.ChildNodes[n] == node)
                            {
                                data = n.ToString();
                                break;
                            }
                        }
                    }
                }
                }
                else
                {
                    if (lb.SelectedIndex >= 0)
                        data = lb.SelectedIndex.ToString();
                }
            }
            else
            {
                // Counts the indices already written so that a space goes only between entries,
                // for example "0 2 5".
                int nItem = 0;
                foreach (object val in lb.SelectedItems)
                {
                    if (this.Sort != null && this.Sort != "None" && !(this is EnumerationList) &&
                            lb.DataContext is XmlDocument)
                    {
                        //get the data context
                        XmlDocument dc = (XmlDocument)lb.DataContext;
                        string path;
                        if (this is AttachList)
                            path = "/value/array/value/attach";
                        else
                            path = "/value/array/value/text";
                        string selectedVal = "";
                        // Items are either bound XmlElements or ListBoxItems, so the text to match
                        // comes from InnerText or Content. Any other type leaves an empty match
                        // string.
                        if (val is XmlElement)
                        {
                            selectedVal = (val as XmlElement).InnerText;
                        }
                        else if (val is ListBoxItem)
                        {
                            selectedVal = (val as ListBoxItem).Content == null ? "" : (val as ListBoxItem).Content.ToString();
                        }
                        string escapeSelectedValue = EscapeXPathValueString(selectedVal);
                        path = path + "[text()=" + escapeSelectedValue + "]/..";
                        //get the text
                        XmlNode node = null;
                        try
                        {
                            node = dc.SelectSingleNode(path);
                        }
                        catch (Exception ex)
                        {
                        }
                        if (node != null)
                        {
                            XmlNode parent = node.ParentNode;
                            for (int n = 0; n < parent.ChildNodes.Count; n++)
                            {
                                if (parent.ChildNodes[n] == node)
                                {
                                    // Post-increment: the first index written sees 0 and gets no
                                    // leading space.
                                    if (nItem++ > 0)
                                        data += " ";
                                    data += n.ToString();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (nItem++ > 0)
                            data += " ";
                        // Unsorted lists use the item's position in Items directly.
                        data += lb.Items.IndexOf(val).ToString();
                    }
                }
            }
            return data;

        }

        public virtual string SelectedText
        {
            get
            {
                return this.SelectedItem();
            }
        }
        #region events

        /// <summary>
        /// Grows or shrinks the owning group box to fit the list. For example, a top margin of 10
        /// and an actual height of 90 give a height of 100.
        /// </summary>
        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.GroupBox == null) return;

            GroupBox gb = (GroupBox)_fieldmgr.FindWidget(this.GroupBox);
            if (gb == null) return;

            double openGBHeight = (this._control.Margin.Top + this._control.ActualHeight);
            double openGBWidth = (this._control.Margin.Left + this._control.ActualWidth);
            gb.Resize(openGBWidth, openGBHeight);
        }

        protected bool _duringUpdate = false;
        /// <summary>
        /// Skipped while UpdateView is changing the selection, and before the first load, so only
        /// user-driven changes propagate outward.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_duringUpdate)
                return;

            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
            if (_bLoaded && lb.SelectedIndex >= 0)
            {
                if (this is EnumerationList)
                {
                    this.SelectionChanged();
                }
                else if (this is AttachList)
                {
                    this.SelectionChanged();
                }
                else if (this is TextList)
                {
                    // Tracked text lists write the new choice back at once, as the selected string
                    // or as its index, depending on TrackSelectionByIndex.
                    if (!string.IsNullOrEmpty(this.TrackSpecMoniker))
                    {
                        if (TrackSelectionByIndex == null || TrackSelectionByIndex == "false")
                        {
                            _fieldmgr.SetData(ViewableReqType.Setting, this.TrackSpecMoniker, (string)lb.SelectedValue, null, null, null, null);
                        }
                        else
                            _fieldmgr.SetData(ViewableReqType.CurIndex, this.TrackSpecMoniker, lb.SelectedIndex.ToString(), null, null, null, null);
                    }
                    else if (!string.IsNullOrEmpty(MultiSelectable))
                    { 
                        // for now, we do not do background set until blur in matrix
                    }
                }
                else if (lb.SelectedValue is string && !(this is AttachList))
                {
                    //need update here, othewise the focus may leave and never load, then this move will meet npe at aspam
                    SendData((string)lb.SelectedValue);
                }

                // Widgets whose enabled state depends on this list re-check it after every
                // accepted selection change.
                if (this._sourcedwidgets != null)
                {
                    for (int i = 0; i < this._sourcedwidgets.Count; i++)
                    {
                        ((OdfWidget)this._sourcedwidgets[i]).UpdateEnable();
                    }
                }

                if (_referenced)
                {
                    this.UpdateReference();
                }
            }
            
        }

        /// <summary>
        /// Refreshes the whole view so that widgets referencing this list see the new selection.
        /// _referencedupdate is raised around the call so this list's own Update and UpdateView
        /// return early instead of rebuilding the list mid-change.
        /// </summary>
        void UpdateReference()
        {
            this._emptyreferenced = false;
            this._referencedupdate = true;
            this._fieldmgr.Builder.UpdateView();
            this._referencedupdate = false;
        }
        /// <summary>
        /// Hook for subclasses; the base does nothing.
        /// </summary>
        protected virtual void SelectionChanged()
        {
        }

        string _prefix = null;
        /// <summary>
        /// Reads the display string for prefix + TargetMoniker, parses it as XML and rebuilds the
        /// list. The prefix is kept for double-click messages. Empty results leave the current data
        /// in place, and malformed XML throws from LoadXml.
        /// </summary>
        public void Reload(string prefix)
        {
            this._prefix = prefix;
            string moniker = prefix + this.TargetMoniker;
            string result = this._fieldmgr.GetData(ViewableReqType.CurDisplayStr, moniker, null, null, null, null, null, null);
            if (!string.IsNullOrEmpty(result))
            {
                _loadeddata = new XmlDocument();
                _loadeddata.LoadXml(result);
                this.Update(null);
            }
        }
        
        /// <summary>
        /// Runs the one-time setup on the first Loaded event; later Loaded events return at the
        /// first line.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded) return;

            this.SetStyle("ListBox");
            this.WidgetLoaded();
            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;

            if (this.MultiSelectable != null)
                lb.SelectionMode = SelectionMode.Extended;

            // Registers this list with the nearest target matrix widget, using whichever of the
            // two matrix APIs the target offers.
            if (this.TargetWidget != null)
            {
                OdfWidget target = this._fieldmgr.FindNearestWidget(this.TargetWidget, this.ID);
                if (target != null)
                {
                    if (target is MatrixBase)
                        ((MatrixBase)target).ListBoxTarget(this);
                    else if (target is Matrix2.MatrixWidget)
                        ((Matrix2.MatrixWidget)target).TargetListBox = this;
                }
            }
            if (this.TrackSpecMoniker != null)
            {
                string result = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.Setting);
                // The tracked setting is kept as the fallback selection text unless
                // NoInitialSelection was explicitly "true".
                if (!string.IsNullOrEmpty(result)&&this.NoInitialSelection != "true")
                {
                    this.NoInitialSelection = result;
                }
            }

            if (_loadeddata != null)
            {
                // _bLoaded is set before Update so that the selection chosen during the build goes
                // through the SelectionChanged handler.
                _bLoaded = true;
                this.Update(null);
            }

            // A disabled list never shows a selection.
            if (!lb.IsEnabled)
                lb.SelectedItem = null;

            if (lb.SelectedItem != null)
                lb.ScrollIntoView(lb.SelectedItem);

            if (MaxHeight != Double.NaN)
                _control.MaxHeight = MaxHeight;

            ApplyBackgroundColor(null);

            _bLoaded = true;

        }

        /// <summary>
        /// Splits each node's text at tab characters into child elements Text1, Text2 and so on. If
        /// any tab was found, it builds a DataTemplate with a grid column per part. For example,
        /// "A\tB\tC" gives Text1=A, Text2=B, Text3=C, and "A\t\tB" gives an empty Text2.
        /// </summary>
        void TabbedListBox(System.Windows.Controls.ListBox lb, XmlDocument doc, string path, string elemname)
        {
            bool bTab = false;
            foreach (XmlNode node in doc.SelectNodes(path))
            {
                string text;
                // With elemname the text is read from a child element (text or attach), but the
                // Text parts are still appended to the node itself, which is why the template then
                // binds with ../.
                if (elemname == null)
                    text = node.InnerText;
                else
                    text = node.SelectSingleNode(elemname).InnerText;
                    
                string delimString = "";
                int ith = 0;
                if (!string.IsNullOrEmpty(text))
                {
                foreach (char c in text)
                {
                    if (c == '\t')
                    {
                        bTab = true;
                            InsertTextNode(node, delimString, ++ith);
                        //reset
                        delimString = "";
                    }
                    else 
                        delimString += c.ToString();
                    
                }
                }
                
                // The part after the last tab is not followed by a tab, so it is added here.
                if (delimString != "")
                    InsertTextNode(node, delimString, ++ith);
            }

            // Without tabs, the list keeps its existing item template.
            if (!bTab)
                return;

            //support tab stop
            string[] tabStops = TabStop.Split(new char[]{' '});
            int tabStopCount = tabStops.Length;

            XmlDocument docT = new XmlDocument();
            // The template is built as XAML text and loaded with XamlReader, because a
            // DataTemplate's visual tree cannot be assembled directly from controls.
            docT.LoadXml("<DataTemplate " + "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" >" + "<Grid>" + "</Grid>" + "</DataTemplate>");
            XmlElement grid = docT.DocumentElement.FirstChild as XmlElement;


            XmlElement gridDef = docT.CreateElement("Grid.ColumnDefinitions", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            // Each tab stop gives a star-width column whose MinWidth is the scaled gap from the
            // previous stop. For example, TabStop "50 120" with scale 1 gives minimum widths 50
            // and 70. An unparsable stop reuses the previous position, so its MinWidth is 0.
            for (int i = 0; i < tabStopCount; i++)
            {
                int prev = 0;
                if (i > 0)
                    int.TryParse(tabStops[i - 1], out prev);
                int cur;
                if (!int.TryParse(tabStops[i], out cur))
                    cur = prev;

                int minWidth = (int)((cur - prev) * this._fieldmgr.Builder.ScaleFactor);

                XmlElement colDef = docT.CreateElement("ColumnDefinition", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                XmlAttribute widthAttr = docT.CreateAttribute("Width", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                widthAttr.InnerText = "*";
                colDef.Attributes.Append(widthAttr);
                XmlAttribute minWidthAtt = docT.CreateAttribute("MinWidth", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                minWidthAtt.InnerText = minWidth.ToString();
                colDef.Attributes.Append(minWidthAtt);
                gridDef.AppendChild(colDef);
            }
            // An extra column with no minimum holds the text after the last tab stop, so there is
            // one more column than stops.
            XmlElement lastColDef = docT.CreateElement("ColumnDefinition", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            XmlAttribute widthlAttr = docT.CreateAttribute("Width", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            widthlAttr.InnerText = "*";
            lastColDef.Attributes.Append(widthlAttr);
            gridDef.AppendChild(lastColDef);
            grid.AppendChild(gridDef);

            // Column col shows part col+1, so column 0 binds Text1. Items that are child elements
            // bind through the parent because the parts were stored there.
            for (int col = 0; col <= tabStopCount; col++)
            {
                XmlElement tb = docT.CreateElement("TextBlock", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

                XmlAttribute textAtt = docT.CreateAttribute("Text", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                if (elemname == null)
                    textAtt.InnerText = "{Binding XPath=Text" + (col + 1).ToString() + "/text()}";
                else
                    textAtt.InnerText = "{Binding XPath=../Text" + (col + 1).ToString() + "/text()}";
                tb.Attributes.Append(textAtt);

                XmlAttribute colAtt = docT.CreateAttribute("Grid.Column", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                colAtt.InnerText = col.ToString();
                tb.Attributes.Append(colAtt);

                XmlAttribute paddingAtt = docT.CreateAttribute("Padding", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                paddingAtt.InnerText = "0,0,10,0";
                tb.Attributes.Append(paddingAtt);

                grid.AppendChild(tb);
            }

            MemoryStream ms = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(ms))
            {
                sw.Write(docT.OuterXml);
                sw.Flush();
                ms.Position = 0;
                lb.ItemTemplate = XamlReader.Load(ms) as DataTemplate;
            }
            
        }

        /// <summary>
        /// Appends the ith text part as a new Text{ith} element under parent in the parent's own
        /// document, so the binding XPath can reach it.
        /// </summary>
        void InsertTextNode(XmlNode parent, string text, int ith)
        { 
            XmlElement delimTextElem = parent.OwnerDocument.CreateElement("Text"+ith.ToString());
            delimTextElem.InnerText = text;
            parent.AppendChild(delimTextElem);
        }

        /// <summary>
        /// Rebuilds the list from _loadeddata, then selects an item. lastdata is the previous raw
        /// data and may be null, which forces a full rebuild.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (_referencedupdate)
                return;

            if (_loadeddata != null)
            {
                System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
                if (!string.IsNullOrEmpty(lastdata)
                    && !string.IsNullOrEmpty(_loadeddata.OuterXml)
                    && this is EnumerationList)
                {
                    // For enumeration lists, the XML from the closing enum tag onward is the
                    // option list. If it matches the old data case-insensitively, only the
                    // selection value changed, so the items are kept and just re-selected.
                    int idx_old = lastdata.IndexOf("</enum>");
                    int idx_new = _loadeddata.OuterXml.IndexOf("</enum>");
                    if (idx_old != -1 && idx_new != -1)
                    {
                        string sub_old = lastdata.Substring(idx_old);
                        string sub_new = _loadeddata.OuterXml.Substring(idx_new);
                        if (String.Compare(sub_old, sub_new, true) == 0)
                        {                            
                            this.UpdateSelection();
                            return;
                        }
                    }
                }

                if (this.TrackSpecMoniker != null)
                {
                    // The current tracked display string becomes the fallback selection text for
                    // UpdateSelection.
                    string result =this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurDisplayStr);
                    if (!string.IsNullOrEmpty(result))
                    {
                        this.NoInitialSelection = result;
                    }
                }

                // WPF refuses an ItemsSource while Items holds directly added entries, so those
                // are cleared first. A list already bound to XML needs no clearing.
                if (!(lb.DataContext is XmlDocument))
                {
                    lb.Items.Clear();
                }

                // FilterLoadedData returns a filtered copy, and the bindings and tab splitting
                // work on that copy, not on _loadeddata.
                lb.DataContext = this.FilterLoadedData(this._loadeddata);
                Binding b = new Binding();
                if (this is EnumerationList)
                {
                    if (this.TabStop != null)
                    {
                        TabbedListBox(lb, (XmlDocument)lb.DataContext, "//OptList/Option", null);
                    }

                    // Enumeration data binds each Option element under OptList, anywhere in the
                    // document.
                    b.XPath = "//OptList/Option";
                    lb.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, b);
                }
                else
                {
                    string TextNodeName;
                    if (this is AttachList)
                        TextNodeName = "attach";
                    else
                        TextNodeName = "text";
                    if (this.TabStop != null)
                    {
                        TabbedListBox(lb, lb.DataContext as XmlDocument, "/value/array/value", TextNodeName);
                    }

                    // Other lists bind the text or attach element of each array value.
                    b.XPath = "/value/array/value/" + TextNodeName;
                    lb.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, b);
                }
                

                if (this.Sort != null && this.Sort != "None")
                {
                    //add a sort text attribute for sorting
                    foreach (XmlElement node in lb.Items)
                    {
                        // Integers get 10000000 added, so "9" and "10" become "10000009" and
                        // "10000010", and sorting the text attribute keeps their numeric order.
                        // This holds for values from 0 to 89999999.
                        string sortValue = node.InnerText;
                        int iV = 0;
                        if (int.TryParse(sortValue,out iV))
                        {
                            sortValue = (iV + 10000000).ToString();
                        }
                        XmlAttribute sortAtt = node.OwnerDocument.CreateAttribute("sorttext");
                        sortAtt.Value = sortValue;
                        node.Attributes.Append(sortAtt);
                    }

                    lb.Items.SortDescriptions.Clear();
                    SortDescription sd = new SortDescription();
                    if (this.Sort == "Ascending")
                        sd.Direction = ListSortDirection.Ascending;
                    else
                        sd.Direction = ListSortDirection.Descending;
                    // "@sorttext" sorts the XmlElement items by the attribute added above. Any
                    // Sort value other than "Ascending" sorts descending.
                    sd.PropertyName = "@sorttext";
                    lb.Items.SortDescriptions.Add(sd);
                }

                this.UpdateSelection();
            }


        }

        /// <summary>
        /// Chooses the selected item. It tries the tracked value first (by position, then by
        /// matching text), then the enum node's default, then the first item. For tracked
        /// non-enumeration lists, it then writes the result back.
        /// </summary>
        protected virtual void UpdateSelection()
        {            
            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
            if (lb == null)
                return;
            if (lb.Items.Count > 0)
            {
                string SelectedIndexResult = null;
                int DefaultSelectedIndex = -1;
                XmlElement itemToSelect = null;
                if (!string.IsNullOrEmpty(this.TrackSpecMoniker))
                {
                    if (this is EnumerationList)
                        SelectedIndexResult = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurIndexDisplayStr);
                    else if (this is AttachList)
                        SelectedIndexResult = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurDisplayStr);
                    else if (TrackSelectionByIndex == null || TrackSelectionByIndex == "false")
                        SelectedIndexResult = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.Setting);
                    else
                    {
                        // In index mode, the tracked value is parsed and used as a position in
                        // Items. A number past the end makes ElementAt throw, which leaves
                        // itemToSelect null.
                        SelectedIndexResult = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurIndex);
                        if (!string.IsNullOrEmpty(SelectedIndexResult))
                        {
                            if (!Int32.TryParse(SelectedIndexResult, out DefaultSelectedIndex))
                            {
                                SystemEnvironment.Logger.Log("Failed to parse value from TrackSpecMoniker when selection tracked by index", Category.Warn, Priority.High);
                            }
                            else if (DefaultSelectedIndex >= 0)
                            {
                                try
                                {
                                    itemToSelect = (from item in lb.Items.OfType<XmlElement>() select item).ElementAt(DefaultSelectedIndex);
                                }
                                catch (Exception ex)
                                {
                                    itemToSelect = null;
                                }
                            }
                        }
                    }
                }

                // If no item was found by position, the tracked string is matched against item
                // text or enumeration values. First throws when nothing matches, which is caught
                // and leaves no choice.
                if (!string.IsNullOrEmpty(SelectedIndexResult) && itemToSelect == null)
                {
                    try
                    {
                        itemToSelect = (from item in lb.Items.OfType<XmlElement>() where isElementSelected(item, SelectedIndexResult) select item).First();
                    }
                    catch (Exception ex)
                    {
                        itemToSelect = null;
                    }
                }
                // Tracked non-enumeration lists take the result even when it is null, which clears
                // the selection. The default rules below apply only to untracked lists,
                // enumeration lists, or when no match was found.
                if (itemToSelect != null||!string.IsNullOrEmpty(this.TrackSpecMoniker)&&!(this is EnumerationList))
                {
                    lb.SelectedItem = itemToSelect;
                }
                else
                {
                    try
                    {
                    XmlNode node = this._loadeddata.SelectSingleNode("//enum");
                    if (node != null && !string.IsNullOrEmpty(node.InnerText))
                    {
                        long idx;
                        string defaultData = node.InnerText;
                        // An empty enum default falls back to NoInitialSelection when that holds
                        // real text.
                        if (this.EmptyString(defaultData) && !string.IsNullOrEmpty(this.NoInitialSelection) && !this.EmptyString(this.NoInitialSelection))
                            defaultData = this.NoInitialSelection;

                        bool bEmptyDefaultData = this.EmptyString(defaultData);
                            // For this picker list on the sub-view manager moniker, an empty
                            // default selects the builder's view code as an index, but only when
                            // that code is positive.
                            if (this is PlyPickerList && bEmptyDefaultData && 
                                TargetMoniker == ":SubViewMgr.0" && 
                                TargetViewable != null)
                            {
                                int subViewType = (int)_fieldmgr.Builder.ViewCode(TargetViewable, _fieldmgr);
                                if (subViewType > 0)
                                {
                                    lb.SelectedIndex = subViewType;
                                }
                            }
                            else if (bEmptyDefaultData)
                            {
                                lb.SelectedIndex = 0;
                            }
                            else if (long.TryParse(node.InnerText, out idx))
                        {
                            // Enumeration defaults are matched against each option's "value"
                            // attribute, not used as a position.
                            if (this is EnumerationList)
                            {
                                foreach (XmlElement val in lb.Items)
                                {
                                    if (val.Attributes["value"].Value == defaultData)
                                    {
                                        lb.SelectedItem = val;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                lb.SelectedIndex = (int)idx;
                            }
                        }
                    }
                    else if (this.NoInitialSelection == null || String.Compare(this.NoInitialSelection, "false", true) == 0)
                        {
                            if(lb.SelectedIndex < 0)
                            {
                                // select first if not looked for in other
                                // may never be changed
                                lb.SelectedIndex = 0;
                            }
                            if (_emptyreferenced)
                                this.UpdateReference();
                    }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Tracked lists other than enumeration lists echo the final selection back to the
                // tracked moniker: attach lists through SelectionChanged, text mode as a Setting,
                // index mode as CurIndex.
                if (!string.IsNullOrEmpty(this.TrackSpecMoniker) && lb.SelectedItems.Count > 0 && !(this is EnumerationList))
                {
                    if (this is AttachList)
                    {
                        this.SelectionChanged();
                    }
                    else if (TrackSelectionByIndex == null || TrackSelectionByIndex == "false")
                    {
                        if (lb.SelectedValue is ListBoxItem)
                        {
                            ListBoxItem lbi = (ListBoxItem)lb.SelectedValue;
                            _fieldmgr.SetData(ViewableReqType.Setting, this.TrackSpecMoniker, lbi.Content.ToString(), null, null, null, null);
                        }
                        else if ((string)lb.SelectedValue != preSelectedText)
                        {
                            _fieldmgr.SetData(ViewableReqType.Setting, this.TrackSpecMoniker, (string)lb.SelectedValue, null, null, null, null);
                        }
                    }
                    else
                        _fieldmgr.SetData(ViewableReqType.CurIndex, this.TrackSpecMoniker, lb.SelectedIndex.ToString(), null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Compares trimmed text case-insensitively, so " Feed " matches "feed". Enumeration
        /// options with a value attribute compare that attribute instead of their text.
        /// </summary>
        private bool isElementSelected(XmlElement item, string textName)
        {
            bool bSelected = false;
            if (this is EnumerationList && item.Attributes != null && item.Attributes["value"] != null)
            {
                //for enumeration list, value stored in attribute "value"
                string s = item.Attributes["value"].Value;
                bSelected = String.Compare(textName.Trim(), s.Trim(), true) == 0;
            }
            else
            {
                bSelected = String.Compare(textName.Trim(), item.InnerText.Trim(), true) == 0;
            }
            return bSelected;
        }

        /// <summary>
        /// Returns a new document without array values whose attach element has handle "0", and
        /// with the control's tooltip added as a last flyby element. The input document is not
        /// changed.
        /// </summary>
        protected virtual XmlDocument FilterLoadedData(XmlDocument doc)
        {
            XDocument result = null;
            using (XmlReader reader = doc.CreateNavigator().ReadSubtree())
            {
                result = XDocument.Load(reader);
            }

            //filter out handle 0
            IEnumerable<XElement> toRemove = (from ele in result.Root.Descendants("attach")
                                              where ele.Attribute("handle").Value == "0"
                                              select ele);
            // toRemove is a lazy query that is re-evaluated on each ElementAt call, so after each
            // removal the next match is again at position 0. The count is taken once beforehand.
            int length = toRemove.Count();
            for (int i = 0; i < length; i++)
            {
                // Removes the parent value element, so the whole entry disappears from the array.
                toRemove.ElementAt(0).Parent.Remove();
            }

            XmlDocument xdoc = new XmlDocument();
            using (XmlReader reader = result.CreateReader())
            {
                xdoc.Load(reader);
            }

            //flyby in xml
            if (!string.IsNullOrEmpty(this._control.ToolTip as string))
            {
                XmlElement xmlFlyby = xdoc.CreateElement("flyby");
                xmlFlyby.InnerText = this._control.ToolTip as string;
                // Appended last, because the XmlElmentToString converter looks only at the
                // document element's last child.
                xdoc.DocumentElement.AppendChild(xmlFlyby);
            }

            return xdoc;
        }

        /// <summary>
        /// Sends each ';'-separated entry of Message when an item is double-clicked. Clicks that
        /// originate on ScrollChrome or a Rectangle are ignored.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string typeName = e.OriginalSource.GetType().Name;
            if (typeName == "ScrollChrome" || typeName == "Rectangle")
                return;
            if (string.IsNullOrEmpty(this.Message))
                return;
            string[] myMessages = this.Message.Split(new char[] { ';' });
            for (int i = 0; i < myMessages.Length; i++)
            {
                // An entry with a %-token has its first two-character token replaced by
                // SelectedItem(). For example, "Open %d" with index 2 selected sends "Open 2". The
                // entry is skipped when nothing is selected.
                if (myMessages[i].Contains("%d") || myMessages[i].Contains("%f") ||
                    myMessages[i].Contains("%s") || myMessages[i].Contains("%x") ||
                    myMessages[i].Contains("%y") || myMessages[i].Contains("%p"))
                {
                    string idx = this.SelectedItem();
                    if (idx != null)
                    {
                        string myMessage;
                        string repl = "";
                        int index = myMessages[i].IndexOf("%");
                        repl = myMessages[i].Substring(index, 2);
                        myMessage = myMessages[i].Replace(repl, idx);
                        this._fieldmgr.SendMessage(myMessage);
                    }
                }
                else if (this.TargetWidget != null)
                {
                    // Without a stored prefix, the target attach list's tracked moniker is used as
                    // the root for the message.
                    if (this._prefix == null)
                    {
                        OdfWidget widget = this._fieldmgr.FindNearestWidget(this.TargetWidget, this.ID);
                        if (widget != null && widget is AttachList)
                        {
                            this._prefix = ((AttachList)widget).TrackSpecMoniker;
                        }
                    }
                    //send to target widget with prefix
                    if (this._prefix != null && this.ReferencedMoniker != null)
                    {
                        this._fieldmgr.SendMessageWithRoot(this._prefix, this.ReferencedMoniker + myMessages[i]);
                    }
                    else
                    {
                        this._fieldmgr.SendMessage(myMessages[i]);
                    }                    
                }
                //send to root viewable
                else if (this.ReferencedMoniker != null && myMessages[i].StartsWith(":"))
                {
                    this._fieldmgr.SendMessage(this.ReferencedMoniker + myMessages[i]);
                }
                //send to self
                else
                {
                    this._fieldmgr.SendMessage(myMessages[i]);
                }
            }
        }

        /// <summary>
        /// Re-reads the tracked value after the base refresh and re-selects only when it differs
        /// from the current selection. _duringUpdate is raised meanwhile, so these programmatic
        /// changes do not echo back through the SelectionChanged handler.
        /// </summary>
        public override void UpdateView()
        {
            if (_referencedupdate)
                return;
            _duringUpdate = true;

            System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
            base.UpdateView();
            if (this.TrackSpecMoniker != null)
            {
                string result = null;
                // sel stays -1 unless index tracking parses a number, so the check below compares
                // text when sel is below 0 and compares positions otherwise.
                int sel = -1;
                if (this is EnumerationList)
                {
                    result = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurIndexDisplayStr);
                }
                else if (this is AttachList)
                {
                    result = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurDisplayStr);
                }
                else if (TrackSelectionByIndex == null || TrackSelectionByIndex == "false")
                    result = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.Setting);
                else
                {
                    result = this.GetTextData(this.TrackSpecMoniker, ViewableReqType.CurIndex);
                    if (!string.IsNullOrEmpty(result) && !Int32.TryParse(result, out sel))
                    {
                        SystemEnvironment.Logger.Log("Failed to parse value from TrackSpecMoniker when selection tracked by index", Category.Warn, Priority.High);
                    }
                }

                if (!string.IsNullOrEmpty(result))
                {
                    if (((sel < 0) && (string)lb.SelectedValue != result) ||
                        ((sel >= 0) && lb.SelectedIndex != sel))
                    {
                        this.NoInitialSelection = result;
                        this.UpdateSelection();
                    }
                }
            }

            // A disabled list never shows a selection.
            if (!lb.IsEnabled)
                lb.SelectedItem = null;

            _duringUpdate = false;
        }

        /// <summary>
        /// Returns false in every path. When the tracked value is empty, apart from one excluded
        /// moniker, and an item is selected, it pushes the current selection out through
        /// UpdateSelection and records the selected text in preSelectedText.
        /// </summary>
        protected override bool IsNeedExtraUpdating()
        {
            if (this.TrackSpecMoniker != null)
            {
                ViewableReqType type = ViewableReqType.Setting;
                if (this is AttachList)
                    type = ViewableReqType.CurDisplayStr;
                else if (this is EnumerationList)
                    type = ViewableReqType.CurIndexDisplayStr;
                else if(this is TextList && !string.IsNullOrEmpty(this.TrackSpecMoniker))
                {
                    if (TrackSelectionByIndex == null || TrackSelectionByIndex == "false")
                        type = ViewableReqType.Setting;
                    else
                        type = ViewableReqType.CurIndex;
                }

                string result = this.GetTextData(this.TrackSpecMoniker, type);

                if (string.IsNullOrEmpty(result) && this.TrackSpecMoniker != ":PossibleSets.200.1000")
                {
                    System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)this._control;
                    if (lb.SelectedIndex >= 0)
                    {
                        this.UpdateSelection();
                        preSelectedText = (string)lb.SelectedValue;
                    }
                }
            }
            return false;
        }

        String preSelectedText = String.Empty;

        /// <summary>
        /// Write-only. It drops everything up to and including the first literal backslash-n,
        /// strips a leading quote-n, turns each remaining quote-n into a newline, and stores the
        /// result as the tooltip. For example, Head\nA"nB becomes A, a newline, then B.
        /// </summary>
        public String FlyByDescription
        {
            set
            {
                string nl = value;

                if (!string.IsNullOrEmpty(nl))
                {
                    if (nl.Contains(@"\n"))
                    {
                        nl = nl.Substring(nl.IndexOf(@"\n") + ("\\n").Length);
                    }
                    if (nl.StartsWith("\"n"))
                    {
                        nl = nl.Substring(nl.IndexOf("\"n") + ("\"n").Length);
                    }

                    if (nl.Contains(@"""n"))
                    {
                        nl = nl.Replace(@"""n", Environment.NewLine);
                    }

                    _control.ToolTip = nl;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Converter for bound items. XML items show their text, with a "Variable Name:" line and the
    /// flyby text when FilterLoadedData added a flyby. TextBlocks give their Text, and other values
    /// pass through unchanged.
    /// </summary>
    public class XmlElmentToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            XmlElement xmlElement = value as XmlElement;
            if (xmlElement != null)
            {
                XmlDocument xmlDoc = xmlElement.OwnerDocument;
                // Relies on flyby being the document element's last child. For example, item
                // "Feed" with flyby "Mass flow" gives "Variable Name: Feed" followed by a newline
                // and "Mass flow".
                if (xmlDoc.DocumentElement.LastChild.Name == "flyby")
                {
                    string flyby = xmlDoc.DocumentElement.LastChild.InnerText;
                    if (!string.IsNullOrEmpty(flyby))
                    {
                        return "Variable Name: " + xmlElement.InnerText + Environment.NewLine + flyby;
                    }
                }
                return xmlElement.InnerText;
            }
            else
            {
                TextBlock tb = value as TextBlock;
                if (tb != null)
                    return tb.Text;
            }
            return value;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
