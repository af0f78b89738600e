/*
 * Extends the WPF tab control so the selected tab follows an integer code held behind a moniker,
 * and so each tab's widgets are built only when that tab is first shown. The constructor registers
 * with the global form builder, which returns the FieldMgr that almost every method uses. On
 * Loaded the control reads the target code, selects the matching TabItem through Update, and then
 * loads or refreshes that tab's widgets. After that, each selection change writes the chosen
 * item's Code back to the moniker and updates the help metadata. UpdateView, UpdateTab and
 * TabChanged re-read tab headers, help text and wizard gating from the data.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Xml;

namespace Odf2Xaml
{
    /// <summary>
    /// Each data access goes through _fieldmgr, which stays null when Global.formbuilder was null
    /// at construction. Loaded and SelectionChanged test it; the other members reach it directly,
    /// so they need a form builder to have existed when the control was built.
    /// </summary>
    public class TabControl : System.Windows.Controls.TabControl
    {
        /// <summary>
        /// Field manager handling of the widgets withing this form
        /// </summary>
        private FieldMgr _fieldmgr = null;

        /// <summary>
        /// Holds the index last handled by Loaded or SelectionChanged. It starts at -1, so the
        /// first real selection counts as a change, including index 0.
        /// </summary>
        private int _curselection;

        public TabControl()
        {
            _curselection = -1;

            // SelectionChanged ignores events until IsLoaded is true, so selections made while
            // XAML fills Items do not load any widgets.
            Loaded += new RoutedEventHandler(TabControl_Loaded);
            this.SelectionChanged += new SelectionChangedEventHandler(TabControl_SelectionChanged);

            if (Global.formbuilder != null)
            {
                // Registration hands back the field manager that owns this form's widgets.
                _fieldmgr = Global.formbuilder.AddTabControl(this);
            }
        }

        /// <summary>
        /// Restyles the control, gates wizard tabs, then selects the tab for the current code and
        /// loads its widgets here. Setting _curselection to the selected index means a later
        /// SelectionChanged for the same index is ignored, so the tab is not loaded twice.
        /// </summary>
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (SourceViewMgr != null)
            {
                // Setting SourceViewMgr requires that registration produced a field manager.
                _fieldmgr.Builder.SetViewHost(SourceViewMgr, this, _fieldmgr);
            }

            // A new Style based on the application's default TabControl style replaces any earlier
            // style. FindResource throws if no such resource exists.
            Style tabctl_style = new Style();
            tabctl_style.TargetType = typeof(System.Windows.Controls.TabControl);
            tabctl_style.BasedOn = (Style)FindResource(typeof(System.Windows.Controls.TabControl));
            this.Style = tabctl_style;

            if (WizardStyle != null)
            {
                // In wizard mode, tabs after the first one the target refuses are disabled before
                // the first selection is made.
                DisableTabItems();
            }

            if (_fieldmgr != null && HasItems)
            {
                int code;
                // The code comes from the target moniker when one is set, otherwise from the
                // builder's view code. For example, a target value of 3 selects the TabItem whose
                // Code is 3, and a code no item has falls back to the first tab.
                code = TargetMoniker != null ? this.GetHysysData(this.TargetMoniker) : (int)_fieldmgr.Builder.ViewCode(SourceViewMgr, _fieldmgr);
                this.Update(code);
                // When Items is non-empty, Update leaves an item selected. The cast needs every
                // item to be this namespace's TabItem.
                TabItem ti = (TabItem)this.SelectedItem;
                _curselection = this.SelectedIndex;
                if (_fieldmgr != null)
                {
                    // The first visit builds the tab's widgets; later visits only refresh them.
                    if (ti.NotLoaded)
                    {
                        _fieldmgr.LoadTabItem(ti, _curselection);
                    }
                    else
                    {
                        _fieldmgr.UpdateWidgetsForTabItem(_curselection);
                    }
                }
            }
        }

        public String ID { get; set; }
        public string SourceViewMgr { get; set; }
        public string TargetMoniker { get; set; }
        public string WizardStyle { get; set; }
        public string ControlledWidget { get; set; }
        public string PageMoniker { get; set; }
        public string PageHelpMoniker { get; set; }

        /// <summary>
        /// Selects and enables the first item whose Code equals code; if no item matches, the first
        /// item is selected and enabled instead. Items[0] throws on an empty collection, which is
        /// why the Loaded caller checks HasItems first.
        /// </summary>
        public void Update(long code)
        {
            bool found = false;

            foreach (TabItem item in this.Items)
            {
                if (item.Code == code)
                {
                    this.SelectedItem = item;
                    item.IsEnabled = true;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                TabItem fti = this.Items[0] as TabItem;
                if (fti != null)
                {
                    this.SelectedItem = fti;
                    fti.IsEnabled = true;

                    // Selecting fti will invoke TabControl_SelectionChanged also.
                }
            }
        }

        /// <summary>
        /// Returns true when the number of page names behind PageMoniker differs from the number of
        /// Dynamic items. For example, three Dynamic tabs and four text nodes return true. Without
        /// a PageMoniker it returns false.
        /// </summary>
        public bool TabChanged()
        {
            if (PageMoniker != null)
            {
                int enabledCount = 0;
                foreach (TabItem item in Items)
                {
                    if (item.Dynamic)
                    {
                        enabledCount++;
                    }
                }

                XmlDocument doc = GetHysysDoc(PageMoniker);
                XmlNodeList nodes = doc.SelectNodes("/value/array/value/text");
                if (nodes.Count != enabledCount)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateView()
        {
            if (TargetMoniker != null && this.SelectedItem != null)
            {
                int code;
                code = this.GetHysysData(this.TargetMoniker);

                //Change MTF, will not call TabControl_SelectionChanged, so will not
                //use LoadXml and UpdateWidgetsForTabItem. Check the SelectItem is
                //matched, if not, set as matched
                if(code != ((TabItem)SelectedItem).Code)
                {
                    // If no item has the new code, the current selection stays as it is.
                    foreach (TabItem item in Items)
                    {
                        if (item.Code == code)
                        {
                            SelectedItem = item;
                            break;
                        }
                    }
                }
                
            }
            if (PageMoniker != null)
            {
                XmlDocument doc = GetHysysDoc(PageMoniker);
                XmlNodeList nodes = doc.SelectNodes("/value/array/value/text");
                XmlNodeList helpinfonodes = null;
                if (PageHelpMoniker != null)
                {
                    XmlDocument helpdoc = GetHysysDoc(PageHelpMoniker);
                    helpinfonodes = helpdoc.SelectNodes("/value/array/value/text");
                }

                if (nodes != null) // update visible tabs
                {
                    // idx advances only on Dynamic items, so the nth Dynamic tab takes the nth
                    // text node; static tabs are skipped and surplus nodes are ignored. For
                    // example, with tabs [static, dynamic, dynamic] and nodes [A, B], the second
                    // tab becomes A and the third becomes B.
                    int idx = 0;
                    foreach (TabItem item in Items)
                    {
                        if (item.Dynamic && idx < nodes.Count)
                        {
                            XmlNode node = nodes[idx++];
                            // The cast assumes Header holds a string or null.
                            if (node.InnerText != (string)item.Header)
                            {
                                item.Header = node.InnerText;
                            }
                            // idx has already been incremented, so idx - 1 is the node just used.
                            // An empty help entry sets HelpPanel to null, and SelectionChanged
                            // then leaves the help manager's Tab unchanged.
                            if (helpinfonodes != null && (idx - 1) < helpinfonodes.Count)
                            {
                                XmlNode nodehelpinfo = helpinfonodes[idx - 1];
                                if (!string.IsNullOrEmpty(nodehelpinfo.InnerText))
                                {
                                    item.HelpPanel = nodehelpinfo.InnerText;
                                }
                                else
                                {
                                    item.HelpPanel = null;
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Enables the item after the selection only when the WizardStyle moniker reads 1; any
        /// other value disables it, including -1 when no data comes back. The last tab has no
        /// following item, so nothing changes there.
        /// </summary>
        public void UpdateTab()
        {
            if (WizardStyle == null)
            {
                return;
            }

            int status = GetHysysData(WizardStyle);

            if (this.SelectedIndex < this.Items.Count - 1)
            {
                (this.Items[this.SelectedIndex + 1] as TabItem).IsEnabled = status == 1;
            }
        }

        /// <summary>
        /// Throws when nothing is selected, because the as-cast yields null.
        /// </summary>
        public long CurrentCode
        {
            get
            {
                return (this.SelectedItem as TabItem).Code;
            }
        }

        public int CurrentSelection
        {
            get
            {
                return _curselection;
            }
        }

        /// <summary>
        /// Marks the first loaded item with this code as unloaded and clears its widgets by
        /// position, so LoadTabItem rebuilds them the next time it is selected. Items already
        /// unloaded are passed over and the search continues.
        /// </summary>
        public void ResetTabItem(int code)
        {
            int idx = 0;
            foreach (TabItem item in this.Items)
            {
                if (item.Code == code && item.NotLoaded == false)
                {
                    item.NotLoaded = true;
                    _fieldmgr.ClearWidgetsForTabItem(idx);
                    break;
                }

                idx++;
            }
        }

        /// <summary>
        /// Looks up a named Panel in the selected tab's content. FindName returns null when the
        /// name is absent, and the explicit cast throws if the name resolves to something that is
        /// not a Panel.
        /// </summary>
        public Panel GetPanel(string name)
        {
            FrameworkElement element = (FrameworkElement) (this.SelectedItem as TabItem).Content;
            if (element == null)
            {
                return null;
            }

            return (Panel)element.FindName(name);
        }

        /// <summary>
        /// Finds the matrix widget registered under ControlledWidget plus an underscore plus the
        /// selected code, for example Results_2 for ControlledWidget Results and code 2. It then
        /// reloads that matrix for the code.
        /// </summary>
        public void ResetControlledWidget()
        {
            if (!string.IsNullOrEmpty(ControlledWidget))
            {
                TabItem ti = (TabItem)this.SelectedItem;
                OdfWidget widget = _fieldmgr.Builder.FindWidget(ControlledWidget + "_" + ti.Code.ToString());
                if (widget != null && widget is MatrixBase)
                {
                    ((MatrixBase)widget).LoadDynamicMatrix(this, ti.Code);
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Acts only once the control is loaded and only when the index differs from _curselection,
        /// which filters out repeated events and selections made during loading. Widgets are loaded
        /// before SelectTabItem writes the new code. The builder view is refreshed last, after the
        /// controlled matrix and help metadata are updated, and only if SetViewState reported a
        /// change.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded && this.SelectedIndex != _curselection)
            {
                _curselection = this.SelectedIndex;
                TabItem ti = (TabItem)this.SelectedItem;

                if (_fieldmgr != null)
                {
                    if (ti.NotLoaded)
                    {
                        _fieldmgr.LoadTabItem(ti, _curselection);
                    }
                    else
                    {
                        _fieldmgr.UpdateWidgetsForTabItem(_curselection);
                    }
                }

                SelectTabItem(ti);
                // changed is false when there is no SourceViewMgr; otherwise SetViewState decides.
                bool changed = !string.IsNullOrEmpty(SourceViewMgr) && _fieldmgr.Builder.SetViewState(SourceViewMgr, ti.Code, _fieldmgr);

                ResetControlledWidget();

                //Help metadata update with the selection changed
                if (Global.helpManager != null)
                {
                    Global.helpManager.TabName = (ti.Header as string);
                    if (ti.HelpPanel != null)
                    {
                        Global.helpManager.Tab = ti.HelpPanel;
                    }
                }

                if (changed)
                {
                    _fieldmgr.Builder.UpdateView();
                }
            }
        }

        /// <summary>
        /// Walks the items after the selected one, writing each code to the target moniker and
        /// reading it back. The first item read back as a different non-negative value is disabled,
        /// and so is every item after it. The original selection's code is written back at the end.
        /// Without TargetMoniker nothing is disabled.
        /// </summary>
        private void DisableTabItems()
        {
            TabItem currentTI = ((TabItem)this.SelectedItem);
            int idx = 0;

            bool bDisableNextItems = false;
            foreach (TabItem item in Items)
            {
                if (idx > SelectedIndex)
                {
                    if (bDisableNextItems)
                    {
                        item.IsEnabled = false;
                        continue;
                    }
                    else
                    {
                        SelectTabItem(item);
                    }
                    
                    if (TargetMoniker != null)
                    {
                        int code;
                        code = this.GetHysysData(TargetMoniker);
                        // A negative read, such as -1 when no data comes back, counts as accepted.
                        if (code >= 0 && code != item.Code)
                        {
                            item.IsEnabled = false;
                            bDisableNextItems = true;
                        }
                    }
                }
                idx++;
            }
            
             SelectTabItem(currentTI);
        }

        /// <summary>
        /// Writes the item's Code as a real value to the target moniker joined to the builder's
        /// root moniker; without TargetMoniker it does nothing.
        /// </summary>
        private void SelectTabItem(TabItem item)
        {
            if (TargetMoniker != null)
            {
                string mk = FormBuilder.ConcatenateMonikers(_fieldmgr.Builder.RootMoniker, TargetMoniker);
                _fieldmgr.Hysys.GetInterface().SetRealValue(mk, item.Code);
            }
        }

        /// <summary>
        /// Reads a moniker's value view, relative to the root moniker when there is one, and parses
        /// the text of the document element's first child. It returns -1 when no XML comes back, 0
        /// when the text does not parse or the element has no child, and otherwise the parsed
        /// number. Malformed XML throws from LoadXml, which sits outside the try.
        /// </summary>
        private int GetHysysData(string moniker)
        {
            int status = -1;
            string xml;
            if (_fieldmgr.Builder.RootMoniker != null)
            {
                xml = _fieldmgr.Hysys.GetDataWithRoot(_fieldmgr.Builder.RootMoniker, AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_VALUE, moniker);
            }
            else
            {
                xml = _fieldmgr.Hysys.GetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_VALUE, moniker, null, null, null, null, null, null);
            }

            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                try
                {
                    status = 0;
                    int.TryParse(doc.DocumentElement.FirstChild.InnerText, out status);
                }
                catch { }
            }

            return status;
        }

        /// <summary>
        /// Does the same lookup as GetHysysData for the text view. An empty reply yields an empty
        /// XmlDocument, on which SelectNodes finds no nodes.
        /// </summary>
        private XmlDocument GetHysysDoc(string moniker)
        {
            string xml;
            if (_fieldmgr.Builder.RootMoniker != null)
            {
                xml = _fieldmgr.Hysys.GetDataWithRoot(_fieldmgr.Builder.RootMoniker, AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_TEXT, moniker);
            }
            else
            {
                xml = _fieldmgr.Hysys.GetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_TEXT, moniker, null, null, null, null, null, null);
            }
            XmlDocument xmldoc = new XmlDocument();
            if (!string.IsNullOrEmpty(xml))
            {
                xmldoc.LoadXml(xml);
            }
            return xmldoc;
        }

        #endregion
    }

    /// <summary>
    /// Tab page whose Code is the value mapped to the target moniker. NotLoaded asks for the tab's
    /// widgets to be built on first selection, Dynamic makes the header come from the page-name
    /// array, and HelpPanel is passed to the help manager.
    /// </summary>
    public class TabItem : System.Windows.Controls.TabItem
    {
        public long Code { get; set; }
        public string Radios { get; set; }
        public string HelpPanel { get; set; }
        public bool NotLoaded { get; set; }
        public bool Dynamic { get; set; }

        public TabItem()
            : base()
        {
            Loaded += new RoutedEventHandler(TabItem_Loaded);
        }

        /// <summary>
        /// Restyles the item the same way TabControl_Loaded restyles the control, based on the
        /// default TabItem style.
        /// </summary>
        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
            Style tabitem_style = new Style();
            tabitem_style.TargetType = typeof(System.Windows.Controls.TabItem);
            tabitem_style.BasedOn = (Style)FindResource(typeof(System.Windows.Controls.TabItem));
            this.Style = tabitem_style;
        }
    }
}
