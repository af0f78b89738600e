using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using AspenTech.AspenHysys.Infrastructure;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml
{
    public class EnumMatrixInfo : MatrixInfo
    {
        public ArrayList filterlist;
        public ArrayList notSortedlist = new ArrayList();
        public ArrayList enumlist = new ArrayList();
        public ArrayList enumlist2 = new ArrayList();
        public ArrayList valuelist = new ArrayList();
        public ArrayList filterselection = new ArrayList();

        private ColumnHeader _header;

        /// <summary>
        /// Gets or sets the user-defined String shown when enum value is empty.
        /// </summary>
        /// <value>
        /// The empty string that is shown when enum value is empty.
        /// </value>
        public string Empty { get; set; }

        /// <summary>
        /// On the fly mode flag. <see cref="CheckOnTheFlyMode"/> for details.
        /// </summary>
        protected bool _ontheflymode;
        private XmlNode _rootnode;
        private bool _fixedenum;
        private string _lastLoadedDropDownList;

       /// <summary>
        /// Instantiate enum matrix info object.
        /// </summary>
        public EnumMatrixInfo()
        {
            // The popup gets the notSortedlist instance. This class only clears and refills that
            // list, never reassigns it.
            _popup = new PopupComboBox(notSortedlist, this);

            _ontheflymode = false;
            _rootnode = null;

            _fixedenum = false;
        }

        /// <summary>
        /// Gets the data type of the widget.
        /// </summary>
        /// <value>
        /// The data type of the widget, <c>ReqType.REQ_ENUMTEXT</c>.
        /// </value>
        public override ViewableReqType DataType
        {
            get
            {
                // Monikers under ":Enum." carry no option list in the cell data. For this type,
                // FillEnumList fetches the options separately.
                if (Moniker.StartsWith(":Enum."))
                    return ViewableReqType.REQ_ENUMWITHOUTOPTLIST_TEXT;
                else
                    return ViewableReqType.REQ_ENUMTEXT;
            }
        }

        public long Value(int index)
        {
            // The index follows notSortedlist order, not the possibly sorted enumlist. The cast
            // works because FillEnumList stores long values.
            return (long)valuelist[index];
        }

        /// <summary>
        /// Obtains an instance of <c>PopupComboBox</c> customized for this widget.
        /// </summary>
        /// <param name="cellnode">The xml node of the selected cell.</param>
        /// <returns></returns>
        public override PopupComboBox GetPopup(XmlNode cellnode)
        {
            // In on-the-fly mode each cell has its own options, so the shared lists are refilled
            // from that cell's entry before the shared popup is returned. The space-separated "a"
            // attribute holds indices, and which part is read depends on the run direction.
            if (_ontheflymode && _rootnode != null)
            {
                string[] container = cellnode.Attributes["a"].Value.Split(new char[] {' '});
                int value = 0;
                XmlNode target = null;

                if (RunDirection == "Same")
                {
                    if (int.TryParse(container[1], out value))
                        target = _rootnode.ChildNodes[value];
                }
                else if (Matrix is Matrix)
                {
                    if (LocalizationHelper.Int32TryParseInvariant(container[1], out value))
                        target = _rootnode.ChildNodes[value];
                }
                else
                {
                    // The third part picks the array entry. The second part then picks an element
                    // inside it, but only when that entry's first child is itself an array.
                    if (int.TryParse(container[2], out value))
                    {
                        target = _rootnode.ChildNodes[value];
                        if (int.TryParse(container[1], out value) && target.FirstChild.Name == "array")
                            target = target.FirstChild.ChildNodes[value];
                    }
                }

                if (target != null)
                    FillEnumList(target);
            }

            return _popup;
        }

        /// <summary>
        /// Called when the widget is loaded.
        /// Hides the filter column if specified format is available.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();

            if (_fixedenum && _header != null)
            {
                // Filter state is applied before the column is hidden.
                _header.FilterUpdate();
                _header.HideColumn();
            }
        }

        /// <summary>
        /// Sets the column header.
        /// </summary>
        /// <param name="header"></param>
        public void SetHeader(ColumnHeader header)
        {
            _header = header;
        }

        /// <summary>
        /// Gets data from the development API.
        /// </summary>
        /// <returns>The XmlDocument converted from xml data.</returns>
        public override XmlDocument GetData()
        {
            XmlDocument doc = base.GetData();
            if (doc != null)
            {
                // Attach matrices take filter items from value/attach text as-is; plain enums read
                // value/enum and turn numbers into labels.
                bool bAttached = this is AttachMatrixInfo;

                enumlist2.Clear();

                XmlNode rootnode = null;
                XmlNode arraynode = doc.SelectSingleNode("value/array");
                if (arraynode != null)
                {
                    // Check for OnTheFly mode.
                    CheckOnTheFlyMode(arraynode);
                    // On-the-fly lists are built per cell in GetPopup, so no enum or filter list
                    // is rebuilt here.
                    if (_ontheflymode)
                        return doc;

                    rootnode = arraynode.FirstChild;
                }
                else
                {
                    rootnode = doc.DocumentElement;
                }

                if (rootnode != null)
                    FillEnumList(rootnode);

                // Build the list2.
                string strQuery;
                if (bAttached)
                    strQuery = "value/attach";
                else
                    strQuery = "value/enum";

                XmlNodeList enumchildren;
                if (arraynode == null)
                    enumchildren = doc.SelectNodes(strQuery);
                else
                    enumchildren = arraynode.SelectNodes(strQuery);

                foreach (XmlNode child in enumchildren)
                {
                    if (child.InnerText != "")
                    {
                        string value = child.InnerText;
                        if (!bAttached)
                        {
                            long enumValue = -1;
                            if (long.TryParse(value, out enumValue))
                            {
                                if (enumValue < 0 || !valuelist.Contains(enumValue))
                                    continue;
                                // Maps a stored number to its label. valuelist and notSortedlist
                                // are filled side by side in FillEnumList, so one index names one
                                // option; sorting only reorders enumlist. Negative numbers and
                                // numbers with no option are left out of the filter list.
                                value = (string)notSortedlist[valuelist.IndexOf(enumValue)];
                            }
                        }

                        if (!enumlist2.Contains(value))
                        {
                            // Inserting at count places the selection flag at the same index as
                            // the item just added to enumlist2.
                            int count = enumlist2.Count;

                            enumlist2.Add(value);
                            // With a fixed enum the "Added" item starts deselected in the filter;
                            // every other item starts selected.
                            if (_fixedenum && value == "Added")
                                filterselection.Insert(count, 0);
                            else
                                filterselection.Insert(count, 1);
                        }
                    }
                }

                // filterlist and enumlist2 are the same instance, so later changes to enumlist2
                // show through filterlist.
                filterlist = enumlist2;
            }

            return doc;
        }

        /// <summary>
        /// Gets the node text.(To show enumeration title in grid cells,
        /// convert the fetched int value to appropriate string.)
        /// </summary>
        /// <param name="node">The unserlying XmlNode with cell data.</param>
        /// <returns></returns>
        public override string GetCellText(XmlNode node)
        {
            if (!IsReady(node))
                return string.Empty;

            if (string.IsNullOrEmpty(node.FirstChild.InnerText))
                return string.Empty;

            try
            {
                int index = -1;

                long val = -1;

                // When parsing fails, TryParse sets val to 0, so unparsable text is looked up as
                // value 0.
                long.TryParse(node.FirstChild.InnerText, out val);

                if (_ontheflymode)
                {
                    node = LocateLeafValueNode(node);
                    // The value is escaped before it goes into the XPath predicate, so quotes in
                    // it cannot break the expression.
                    string escaped_val = OdfWidget.EscapeXPathValueString(node.FirstChild.InnerText);
                    string xpath = "(OptList / Option | OptList / Empty)[@value=" + escaped_val + "]";
                    XmlNode name = node.SelectSingleNode(xpath);

                    if (name != null)
                        return name.InnerText;
                }

                index = valuelist.IndexOf(val);

                // Hidden text takes priority over both the option label and the Empty text.
                if (HiddenString(node.FirstChild.InnerText) && HiddenText != null)
                    return HiddenText;

                if (index < 0)
                {
                    if (string.IsNullOrEmpty(Empty))
                        return "";

                    return Empty;
                }

                // Clamp to the last entry. With the check below, an empty enumlist yields "".
                if (index >= enumlist.Count)
                    index = enumlist.Count - 1;
                if (index < 0 || enumlist.Count == 0 || index >= enumlist.Count)
                    return "";

                // Read from notSortedlist, not enumlist: the index comes from valuelist, which
                // keeps insertion order, while enumlist may have been sorted.
                return (string)notSortedlist[index];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Updates enum filter items with the values obtained from
        /// the development API.
        /// </summary>
        public void UpdateFilterList()
        {
            // Unit matrices keep no enum filter.
            if (this is UnitMatrixInfo)
                return;

            ArrayList temp = new ArrayList();
            Matrix.EnumColumnData(Index, ColIndex, temp);

            // Remove old items that is not contained in the new value.
            int count = enumlist2.Count;
            // Walk backwards so RemoveAt does not shift entries still to be visited.
            for (int i = count - 1; i >= 0; i--)
            {
                string enumItem = (string)enumlist2[i];
                if (!temp.Contains(enumItem))
                {
                    enumlist2.RemoveAt(i);
                    int count2 = filterselection.Count;
                    // filterselection can be shorter than enumlist2, so its removal is guarded.
                    if (i < count2)
                        filterselection.RemoveAt(i);

                    // The EmptyText item stays in the list but is never added to or removed from
                    // the header's filter menu.
                    if (_header != null && enumItem != EmptyText)
                        _header.UpdateFilterMenu(enumItem, false);
                }
            }

            // Add new items that has not been contained in the list.
            count = temp.Count;
            for (int i = 0; i < count; i++)
            {
                string enumItem = (string)temp[i];
                if (!enumlist2.Contains(enumItem))
                {
                    enumlist2.Add(enumItem);
                    filterselection.Add(1);

                    if (_header != null && enumItem != EmptyText)
                        _header.UpdateFilterMenu(enumItem, true);
                }
            }
        }

        /// <summary>
        /// Fills member enumlist by using the node given as a parameter.
        /// </summary>
        /// <param name="root">The node to extract enum options from.</param>
        public override void UpdateEnumList(XmlNode root)
        {
            if (_ontheflymode)
                return;

            FillEnumList(root);

            if (this is AttachMatrixInfo)
            {
                // For attach matrices, option names are not filter items; the cell text is used
                // instead.
                foreach (string enumname in enumlist)
                {
                    if (enumlist2.Contains(enumname))
                    {
                        int index = enumlist2.IndexOf(enumname);
                        enumlist2.RemoveAt(index);

                        int count2 = filterselection.Count;
                        if (index < count2)
                            filterselection.RemoveAt(index);
                    }
                }

                // The first child's text is the cell's own text. It is added to the filter once,
                // selected.
                string empty = root.FirstChild.InnerText;
                if (!enumlist2.Contains(empty))
                {
                    enumlist2.Add(empty);
                    filterselection.Add(1);
                }
            }
        }

        protected override bool IsNeedExtraUpdating()
        {
            if (DataType == ViewableReqType.REQ_ENUMWITHOUTOPTLIST_TEXT)
            {
                string dropDownList = GetOptListForEnumWithoutOptList(Moniker);
                // A reload is needed only when a list was returned and it differs from the one
                // GetOptList last loaded.
                return _lastLoadedDropDownList != dropDownList && dropDownList != null;
            }
            else
            {
                return base.IsNeedExtraUpdating();
            }
        }

        private XmlNode GetOptList(string moniker)
        {
            string dropDownList = GetOptListForEnumWithoutOptList(moniker);
            // Recorded even when null or empty, so IsNeedExtraUpdating compares against the latest
            // fetch.
            _lastLoadedDropDownList = dropDownList;

            if (string.IsNullOrEmpty(dropDownList))
                return null;

            var document = new XmlDocument();
            document.LoadXml(dropDownList);
            return document.DocumentElement;
        }

        private string GetOptListForEnumWithoutOptList(string moniker)
        {
            // The moniker is resolved against TargetWidgetPrefix and requested as REQ_ENUMTEXT to
            // get the option XML.
            string absoluteEnumMoniker = FormBuilder.ConcatenateMonikers(TargetWidgetPrefix, moniker);
            return _fieldmgr.GetOptListByMoniker(absoluteEnumMoniker, null, ViewableReqType.REQ_ENUMTEXT);
        }

        /// <summary>
        /// The core part of UpdateEnumList().
        /// </summary>
        /// <param name="node">The xml node to fetch the enum list from.</param>
        protected virtual void FillEnumList(XmlNode node)
        {
            XmlNodeList nodes = null;
            XmlNode emptyNode = null;
            // Options come from a separate fetch, while Empty is still read from the given node,
            // even when its text is empty.
            if (DataType == ViewableReqType.REQ_ENUMWITHOUTOPTLIST_TEXT)
            {
                XmlNode complexOptions = GetOptList(Moniker);
                if (complexOptions != null)
                {
                    nodes = complexOptions.SelectNodes("Option");
                    emptyNode = node.SelectSingleNode("Empty");
                    if (emptyNode != null)
                        Empty = emptyNode.InnerText;
                }
            }
            else
            {
                node = LocateLeafValueNode(node);
                nodes = node.SelectNodes("OptList/Option");
                emptyNode = node.SelectSingleNode("OptList/Empty");
                if (emptyNode != null && !string.IsNullOrEmpty(emptyNode.InnerText))
                    Empty = emptyNode.InnerText;
            }

            // With no option list, the lists from the previous fill are kept.
            if (nodes == null)
                return;

            // Check for fixed enum header.
            if (nodes.Count == 2 && Label == "Added ?")
            {
                _fixedenum = true;
            }

            
            enumlist.Clear();
            notSortedlist.Clear();
            valuelist.Clear();
            filterselection.Clear();
            List<string> filterContainerList = new List<string>();

            // Insert the empty element.
            if (emptyNode != null
                && !enumlist.Contains(emptyNode.InnerText)
                && !string.IsNullOrEmpty(emptyNode.InnerText))
            {
                long val = 0;
                // An unparsable value attribute gives 0.
                if (emptyNode.Attributes["value"] != null)
                    long.TryParse(emptyNode.Attributes["value"].Value, out val);
                else
                    val = -32767;

                enumlist.Add(emptyNode.InnerText);
                filterContainerList.Add(emptyNode.InnerText);
                valuelist.Add(val);
                filterselection.Add(1);
            }

            // Insert option list.
            foreach (XmlNode enumnode in nodes)
            {
                // Only the first option with a given text is kept. A later option with the same
                // text and another value is dropped, so that value can be neither shown nor
                // pasted.
                if (!enumlist.Contains(enumnode.InnerText))
                {
                    long val = 0;
                    // A value that does not parse is stored as 0 and can then match a real option
                    // with value 0.
                    long.TryParse(enumnode.Attributes["value"].Value, out val);

                    enumlist.Add(enumnode.InnerText);
                    filterContainerList.Add(enumnode.InnerText);
                    valuelist.Add(val);

                    if (_fixedenum && enumnode.InnerText == "Added")
                        filterselection.Add(0);
                    else
                        filterselection.Add(1);
                }
            }

            // Sort the enum list.
            _popup.Clear();
            int initCount = enumlist.Count;

            // Copy before sorting so notSortedlist keeps the order of valuelist; only enumlist and
            // the popup get the sorted order. If the comparer throws, enumlist stays in insertion
            // order.
            notSortedlist.AddRange(enumlist);
            if (string.Compare(Sort, "Ascending", true) == 0)
            {
                MyStringComparer mc = new MyStringComparer();
                try
                {
                    filterContainerList.Sort(mc);
                    enumlist.Clear();
                    enumlist.AddRange(filterContainerList);
                }
                catch (Exception)
                {
                    // Empty exception to ignore Ascending flag.
                }                
            }

            for (int i = 0; i < initCount; i++)
            {
                string s = (string)enumlist[i];
                _popup.Add(s);
            }
        }

        /// <summary>
        /// Sets on-the-fly mode.
        /// On-the-fly mode is turned on if the value conatins multiple enum options.
        /// </summary>
        /// <param name="root">The xml node that has transient data.</param>
        private void CheckOnTheFlyMode(XmlNode root)
        {
            // Multiple OptList
            XmlNodeList nodelist = root.SelectNodes("//value/OptList");
            
            // The query starts with "//", so it counts OptList nodes under any value element in
            // the whole document, not only under root. If that count differs from the number of
            // array children, some entries carry their own list.
            if (nodelist != null && nodelist.Count > 0 && nodelist.Count != root.ChildNodes.Count)
            {
                _ontheflymode = true;
                _rootnode = root;
                return;
            }
            else if (nodelist.Count > 1)
            {
                // OptList are different from each other.
                string options = null;

                foreach (XmlNode node in nodelist)
                {
                    if (options == null)
                        options = node.InnerXml;
                    else if (node.InnerXml != options)
                    {
                        _ontheflymode = true;
                        _rootnode = root;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies data to Windows Clipboard, when the right click
        /// menu's Copy option is selected.
        /// </summary>
        /// <param name="cell">The node of the selected cell.</param>
        /// <param name="x">The x index of the inderlying matrix's cell to be pasted.</param>
        /// <param name="y">The y index of the inderlying matrix's cell to be pasted.</param>
        /// <param name="targetMoniker">The Moniker of the inderlying matrix's cell to be pasted.</param>
        /// <param name="varTypeMoniker">Not used in Enum widget.</param>
        /// <param name="doit">If <c>false</c>, this method does not copy, but only returns the curernt result.</param>
        /// <returns>The result of the operation.
        /// S_OK if successful, S_FALSE if cell cannot be cut/copied, S_FIEDSTALE otherwise.</returns>
        public override CPCBRetVal DataCopy(XmlNode cell, int x, int y,
            string targetMoniker, string varTypeMoniker, bool doit)
        {
            if (doit)
            {
                // Copies the cell's text as it stands in the node.
                CHysysClipboardMgrHelper.CBAddText(cell.InnerText, x, y);
            }

            // This widget does not use varTypeMoniker, so null is passed on.
            return base.DataCopy(cell, x, y, targetMoniker, null, doit);
        }

        /// <summary>
        /// Pastes data from Windows Clipboard.
        /// </summary>
        /// <param name="cell">The node of the selected cell.</param>
        /// <param name="x">The x index of the inderlying matrix's cell to be pasted.</param>
        /// <param name="y">The y index of the inderlying matrix's cell to be pasted.</param>
        /// <param name="targetMoniker">The Moniker of the inderlying matrix's cell to be pasted.</param>
        /// <param name="doit">If <c>false</c>, this method does not paste, but only returns the curernt result.</param>
        /// <returns>The result of the operation.
        /// S_OK if successful, S_FALSE a cell cannot be pasted, S_PASTEINC otherwise.</returns>
        public override CPCBRetVal DataPaste(XmlNode cell, int x, int y,
            string targetMoniker, bool doit)
        {
            CPCBRetVal val = CPCBRetVal.S_HAS_NO_CHANGES;
            string txt = null;
            val = CHysysClipboardMgrHelper.CBFindText(ref txt, x, y);

            if (val == CPCBRetVal.S_OK)
            {
                // service usage, Can not paste unit system.
                if (this is UnitMatrixInfo)
                {
                    // Unit matrices accept only one of their own labels. Anything else returns the
                    // clipboard result without writing.
                    if (enumlist != null && !enumlist.Contains(txt))
                        return val;
                }

                string text = txt;
                // in case of enum widget
                if (DataType != ViewableReqType.REQ_ENUMISTEXT)
                {
                    if (_ontheflymode && valuelist.Contains(txt))
                    {
                        valuelist.IndexOf(txt);
                    }
                    else if (enumlist.Contains(txt))
                    {
                        int index = notSortedlist.IndexOf(txt);
                        if (index < valuelist.Count)
                            text = ((long)valuelist[index]).ToString();
                    }
                }

                _fieldmgr.SetData(DataType, targetMoniker, text, null, null, null, null);
            }

            return val;
        }

        /// <summary>
        /// Gets whether this widget prohibits a control to be dragged and dropped on it.
        /// </summary>
        /// <value>Always <c>true</c>. Copying from this widget is only allowed.</value>
        public override bool IsControlAllowedDrag
        {
            get { return true; }
        }

    }
}
