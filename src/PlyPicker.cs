/*
 * Implements a ply selector widget that pairs a ListBox or PlyPickerTree inside a DockPanel with a
 * Grid field, which is rebuilt for whichever ply is chosen. On load it finds those children, hooks
 * the selection and size events, and may apply an initial ply from enum data; the first size
 * change then applies a default or remembered selection. Each selection writes the chosen value
 * back through the field manager, rebuilds and attaches the field, records state and publishes
 * PlyPickerSelectionChangedEvent. Reload refreshes the field while its tab is selected and
 * otherwise tears down the tab's widgets, while UpdateView brings the listbox items in line with
 * changed enum options.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace Odf2Xaml
{
    /// <summary>
    /// Maps a ply key to a help panel name. The key is compared with the selected tag, and the
    /// panel name is handed to the help manager.
    /// </summary>
    public class PlyPickerHelpPanel
    {
        public string Key { get; set; }
        public string Panel { get; set; }
    }

    /// <summary>
    /// XAML content goes to Child, which stores the root Grid as the widget's control; on load that
    /// Grid is searched for its DockPanel and field Grid.
    /// </summary>
    [ContentProperty("Child")]
    public class PlyPicker : OdfWidget
    {
        public bool DynamicPly { get; set; }

        /// <summary>
        /// Grid whose contents the builder rebuilds for the selected ply; it is found as a Grid
        /// child of the control on load.
        /// </summary>
        private Grid _field = null;
        public object Child { set { _control = (Grid)value; } }

        public Collection<PlyPickerHelpPanel> HelpPanels { get; set; }
        private System.Windows.Controls.ListBox listbox = null;
        private PlyPickerTree tree = null;
        /// <summary>
        /// Tag of the last applied selection. An empty string means none, and incoming selections
        /// that equal it are skipped rather than reapplied.
        /// </summary>
        private string _curselection = "";
        /// <summary>
        /// Set on load when a target moniker exists, so the first size change applies a default
        /// selection; it is cleared afterwards.
        /// </summary>
        private bool _loaddefault = false;
        private bool _initiallyresized = false;
        /// <summary>
        /// Enum data from the last read, compared in UpdateView to detect changes.
        /// </summary>
        private string _lastenumdata = null;

        public PlyPicker()
        {
            HelpPanels = new Collection<PlyPickerHelpPanel>();
            Loaded += new RoutedEventHandler(Control_Loaded);
        }

        public string CurrentSelection
        {
            get { return _curselection; }
            set { _curselection = value; }
        }

        /// <summary>
        /// True when the picker is not inside a TabItem, or when its TabItem is the selected tab;
        /// expects the control's parent to be a Grid.
        /// </summary>
        public bool Visible
        {
            get
            {
                Grid _tabitemcontent = (Grid)_control.Parent;
                if (_tabitemcontent.Parent is TabItem) {
                    TabItem _tabitem = (TabItem)_tabitemcontent.Parent;
                    return ((TabControl)_tabitem.Parent).SelectedItem == _tabitem;
                }
                return true;
            }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when an element is re-added to the visual tree, so setup runs
            // only once.
            if (_bLoaded) return;
            WidgetLoaded();

            Grid _grid = (Grid)_control;
            _grid.SizeChanged += new SizeChangedEventHandler(grid_SizeChanged);
            DockPanel _panel = null;
            // If there are several DockPanel or Grid children, the last of each kind is kept.
            foreach (UIElement element in _grid.Children) {
                if (element is DockPanel) {
                    _panel = element as DockPanel;
                } else if (element is Grid) {
                    _field = element as Grid;
                }
            }

            // Expects a DockPanel child to have been found above.
            foreach (UIElement element in _panel.Children) {
                if (element is System.Windows.Controls.ListBox) {
                    listbox = (System.Windows.Controls.ListBox)element;
                    listbox.SelectionChanged += PlyPicker_SelectionChanged;
                    if (Global.resourcedictionary != null) {
                        if (Global.resourcedictionary["ListBox"] is Style _style) {
                            listbox.Style = _style;
                        }
                        // Items are cast to TextBlock; a single item with empty text gets the
                        // empty-entry style.
                        if (listbox.Items.Count == 1 
                            && string.IsNullOrEmpty(((TextBlock)listbox.Items[0]).Text)) {
                            var _emptyitemstyle = Global.resourcedictionary["EmptyListBoxItem"] as Style;
                            listbox.ItemContainerStyle = _emptyitemstyle;
                        }
                    }
                    // Name and Tag let other code reach this picker from its selector element.
                    listbox.Name = "plypicker_listbox";
                    listbox.Tag = this;
                    // The listbox defers to a default only when no selection is remembered, while
                    // the tree always does when a target exists.
                    if (TargetMoniker != null && string.IsNullOrEmpty(_curselection)) {
                        _loaddefault = true;
                    }

                } else if ((element is PlyPickerTree)) {
                    tree = (PlyPickerTree)element;
                    tree.ParentPicker = this;
                    tree.Name = "plypicker_listbox";
                    tree.Tag = this;
                    if (TargetMoniker != null) {
                        _loaddefault = true;
                    }

                }
            }
            // A hidden picker collapses its selector panel so that it takes no layout space.
            if (this.Visibility == Visibility.Hidden) {
                _panel.Visibility = Visibility.Collapsed;
            }

            // The initial ply code comes from the enum node. If that is missing, unparseable or
            // not in the list, the remembered selection is tried next; if neither matches, index
            // stays 0 and the first item is applied.
            if (EnumMoniker != null) {
                _lastenumdata = _fieldmgr.GetData(ViewableReqType.DATATYPE, EnumMoniker, null, null, null, null, null, null);
                if (!string.IsNullOrEmpty(_lastenumdata)) {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(_lastenumdata);
                    XmlNode node = xmldoc.SelectSingleNode("//enum");
                    int code = -1;
                    if (listbox != null && listbox.Items.Count > 0) {
                        int index = 0;
                        bool incodelist = false;
                        if ((node != null) && (node.InnerText != "")) {
                            if (int.TryParse(node.InnerText, out code)) {
                                incodelist = IsCodeValidInListBox(code, ref index);
                            }
                        }
                        if (!incodelist && !string.IsNullOrEmpty(_curselection)) {
                            if (int.TryParse(_curselection, out code)) {
                                incodelist = IsCodeValidInListBox(code, ref index);
                            }
                        }
                        // index is either 0 or a position found in the list, so both are in range
                        // here.
                        if (index < listbox.Items.Count) {
                            var lb = listbox.Items[index] as TextBlock;
                            SelectionChanged(lb.Tag as string, lb.Text);
                        }
                    }
                }
            }

            ApplyBackgroundColor();
            _bLoaded = true;
        }

        /// <summary>
        /// Selects the item whose tag equals the remembered selection, or the first item if none
        /// matches. _curselection is cleared before SelectedIndex is set so that the
        /// SelectionChanged handler, which ignores a tag equal to _curselection, goes on to reapply
        /// the ply and rebuild the field.
        /// </summary>
        void ResetSelectedIndex()
        {
            if (listbox != null) {
                int count = listbox.Items.Count;
                bool found = false;
                for (int i = 0; i < count; i++) {
                    TextBlock item = listbox.Items[i] as TextBlock;
                    if (item != null && (item.Tag as string) == _curselection) {
                        _curselection = "";
                        found = true;
                        listbox.SelectedIndex = i;
                        break;
                    }
                }
                if (!found) {
                    listbox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Selection waits for the first size change, when layout exists. A pending default
        /// re-selects a remembered selection, takes the first entry for a ":SubViewMgr.0" target,
        /// or else reads the target's enum code. Later resizes only re-select a remembered
        /// selection.
        /// </summary>
        void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_loaddefault) {
                if (_curselection != "") {
                    ResetSelectedIndex();

                } else if (TargetMoniker == ":SubViewMgr.0") {
                    if (tree != null) tree.SelectedIndex = 0;
                    if (listbox != null) listbox.SelectedIndex = 0;

                } else {
                    // For example, an enum code of 2 sets tree row 2 directly, but selects the
                    // listbox item whose tag parses to 2.
                    string xmldoc = _fieldmgr.GetData(ViewableReqType.DATATYPE, TargetMoniker, null, null, null, null, null, null);
                    if (xmldoc != null) {
                        XmlDocument dataxml = new XmlDocument();
                        dataxml.LoadXml(xmldoc);
                        XmlNode enumnode = dataxml.SelectSingleNode("//enum");
                        if (enumnode != null && enumnode.InnerText != "") {
                            int nIndex = -1;
                            if (tree != null && int.TryParse(enumnode.InnerText, out nIndex)) {
                                tree.SelectedIndex = nIndex;
                            }
                            if (listbox != null && int.TryParse(enumnode.InnerText, out nIndex)) {
                                SelectListBoxIndex(nIndex);
                            }
                        }
                    }
                }
                // Cleared so that the default is applied only once.
                _loaddefault = false;

            } else if (_curselection != "") {
                ResetSelectedIndex();

            } else if (!_initiallyresized) {
                if (tree != null) tree.SelectedIndex = 0;
                if (listbox != null) listbox.SelectedIndex = 0;
            }
            _initiallyresized = true;
        }

        /// <summary>
        /// Linear search for the first TextBlock whose tag parses to iCode. On a match iIndex gets
        /// its position; otherwise iIndex is left unchanged.
        /// </summary>
        bool IsCodeValidInListBox(int iCode, ref int iIndex)
        {
            if (listbox == null) return false;

            int count = listbox.Items.Count;
            for (int i = 0; i < count; ++i) {
                int item;
                TextBlock lb_item = listbox.Items[i] as TextBlock;
                if ((lb_item != null) && (int.TryParse(lb_item.Tag as string, out item)) && (item == iCode)) {
                    iIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expects a non-null listbox. When no tag matches, it falls back to the first item; an
        /// empty list selects nothing, but for a dynamic ply it pushes "0" as both value and text.
        /// </summary>
        void SelectListBoxIndex(int nIndex)
        {
            int count = listbox.Items.Count;
            for (int i = 0; i < count; i++) {
                TextBlock item = listbox.Items[i] as TextBlock;
                int lb_item;
                if (item != null && (int.TryParse(item.Tag as string, out lb_item)) && lb_item == nIndex) {
                    listbox.SelectedIndex = i;
                    return;
                }
            }
            if (count > 0) {
                listbox.SelectedIndex = 0;
            } else {
                // Dynamic Ply Calculated - result does not belog to fixed category.
                if (DynamicPly) SelectionChanged("0", "0");
            }
        }

        /// <summary>
        /// Runs for user and programmatic selections alike and assumes the selected item is a
        /// TextBlock. Reselecting the current tag does nothing, so the field is not rebuilt for the
        /// same ply.
        /// </summary>
        void PlyPicker_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBlock item = (TextBlock)((System.Windows.Controls.ListBox)sender).SelectedItem;
            string plyindex = (string)item.Tag;
            if (plyindex == _curselection)
                return;

            SelectionChanged(plyindex, item.Text);
        }

        /// <summary>
        /// Writes the selection to the target and enum monikers. Values that parse as numbers go to
        /// SetRealValue on the combined moniker; anything else is sent as a string.
        /// </summary>
        public void SelectionChanged(string selected, string text)
        {
            if ((TargetMoniker != null) && (TargetMoniker != ":SubViewMgr.0")) {
                string moniker = FormBuilder.ConcatenateMonikers(_fieldmgr.Builder.RootMoniker, TargetMoniker);
                double data;
                if (double.TryParse(selected, out data)) {
                    _fieldmgr.Hysys.GetInterface().SetRealValue(moniker, data);
                }
                else {
                    SendData(selected);
                }
            }

            if (EnumMoniker != null) {
                string moniker = FormBuilder.ConcatenateMonikers(_fieldmgr.Builder.RootMoniker, EnumMoniker);
                double data;
                if (double.TryParse(selected, out data)) {
                    _fieldmgr.Hysys.GetInterface().SetRealValue(moniker, data);
                }
                else {
                    _fieldmgr.SetData(ViewableReqType.VALUES, EnumMoniker, selected);
                }
            }

            // Width in unscaled units, truncated: Left 100 and Width 300 with ScaleFactor 1.25
            // give 320.
            int width = (int)((Left + Width) / _fieldmgr.Builder.ScaleFactor);
            _fieldmgr.Builder.BuildField(_field, TargetViewable, selected, SourceViewMgr, TargetViewable + ";" + text, (this.Visibility != Visibility.Hidden), width, this);
            _fieldmgr.Builder.AttachField(_field, selected, this);
            // NaN lets the control size itself to the rebuilt content.
            _control.Width = double.NaN;
            // Recorded after the field is built; later handler calls with this tag are then
            // ignored.
            _curselection = selected;

            // The state key is the target viewable plus the first space-separated token of
            // SourceViewMgr; for example, "Tray" with "Col 2" gives "Tray Col".
            _fieldmgr.UpdateState(TargetViewable + " " + SourceViewMgr.Split(' ')[0], _curselection);

            if (Global.helpManager != null) {
                Global.helpManager.PlyName = text;
                if (HelpPanels != null) {
                    // The help panel is looked up by the selected tag; without a match, the
                    // previous panel stays.
                    PlyPickerHelpPanel helpPanel = HelpPanels.FirstOrDefault(select => select.Key == selected);
                    if (helpPanel != null)
                        Global.helpManager.Ply = (helpPanel.Panel);
                }
            }

            // Publishing needs Hysys's Unity container; with none, no event is raised.
            var _unitycontainer = Hysys?.GetContainer();
            if (_unitycontainer != null) {
                var _eventagg = _unitycontainer.Resolve<IEventAggregator>();
                var _ply = _eventagg.GetEvent<PlyPickerSelectionChangedEvent>();
                ((CompositePresentationEvent<PlyPickerSelectionChangedEventArgs>)_ply).Publish(new PlyPickerSelectionChangedEventArgs(this, _control));
            }
        }

        /// <summary>
        /// Returns true only when the picker's tab is not the selected one. In that case state is
        /// saved, the tab's widgets are cleared unless already marked NotLoaded, the handler is
        /// detached and the tab is marked NotLoaded. For the selected tab the field is updated in
        /// place using the displayed text; a picker not hosted in a Grid inside a TabItem does
        /// nothing and returns false.
        /// </summary>
        public bool Reload()
        {
            bool tabitemexpired = false;

            if (_control.Parent is Grid) {
                Grid _tabitemcontent = (Grid)_control.Parent;
                if (_tabitemcontent.Parent is TabItem) {
                    TabItem _tabitem = (TabItem)_tabitemcontent.Parent;
                    TabControl _tabGrid = (TabControl)_tabitem.Parent;
                    if (_tabGrid.SelectedItem == _tabitem) {
                        string selection = "";
                        if (listbox != null && listbox.Items.Count > 0){
                            var _tbitem = (TextBlock)listbox.SelectedItem;
                            selection = _tbitem.Text;
                            // With no remembered selection, the selected item's tag becomes the
                            // selection used for the update.
                            if (_curselection == "") {
                                _curselection = (string)_tbitem.Tag;
                            }
                        } else if (tree != null) {
                            selection = tree.SelectedText;
                        }
                        if (selection != "") {
                            int width = (int)((Left + Width) / _fieldmgr.Builder.ScaleFactor);
                            _fieldmgr.Builder.UpdateField(_field, TargetViewable, _curselection, SourceViewMgr, TargetViewable + ";" + selection, (Visibility != Visibility.Hidden), width, this);

                        } else if (( tree != null) && !string.IsNullOrEmpty(_curselection)) {
                            int width = (int)((Left + Width) / _fieldmgr.Builder.ScaleFactor);
                            _fieldmgr.Builder.UpdateField(_field, TargetViewable, _curselection, SourceViewMgr, TargetViewable + ";", (Visibility != Visibility.Hidden), width, this);

                        }
                    }
                    else {
                        _fieldmgr.SaveState();
                        if (!_tabitem.NotLoaded) {
                            int _tabindex = _tabGrid.Items.IndexOf(_tabitem);
                            _fieldmgr.ClearWidgetsForTabItem(_tabindex);
                        }
                        if (listbox != null) {
                            // Detached so that listbox selection changes no longer reach this
                            // picker.
                            listbox.SelectionChanged -= PlyPicker_SelectionChanged;
                        }

                        _tabitem.NotLoaded = true;
                        tabitemexpired = true;
                    }
                }
            }

            return tabitemexpired;
        }

        /// <summary>
        /// Rebuilds the listbox from the enum option list when the enum data differs from the
        /// cached copy. The cache is updated before parsing, and exceptions are swallowed, so a
        /// failed parse is not retried until the data changes again.
        /// </summary>
        public override void UpdateView()
        {
            if (EnumMoniker != null) {
                string xmldoc = _fieldmgr.GetData(ViewableReqType.DATATYPE, EnumMoniker, null, null, null, null, null, null);
                if (xmldoc != _lastenumdata) {
                    string prevenumdata = _lastenumdata;
                    _lastenumdata = xmldoc;

                    try {
                        if (listbox != null) {
                            XmlDocument dataxml = new XmlDocument();
                            dataxml.LoadXml(xmldoc);
                            XmlNodeList nodes = dataxml.SelectNodes("//OptList/Option");
                            int lbindex = 0;
                            int nodeindex = 0;
                            // When the current selection lies beyond the new option count, the
                            // view state decides what happens; this needs SourceViewMgr to hold at
                            // least two space-separated tokens. For example, attr 6 and ply 3 give
                            // 6 & 3 = 2 and 2 ^ 2 = 0, so the update is abandoned and the old
                            // cache restored; other results reset the selection to the first item.
                            if (listbox.SelectedIndex >= nodes.Count) {
                                // Test if Ply Combo is hiding invalid ply entry
                                string[] monikers = SourceViewMgr.Split(' ');
                                long attr = _fieldmgr.Builder.ViewState(monikers[0], _fieldmgr);
                                int plyval = -1;
                                int.TryParse(monikers[1], out plyval);
                                if ((plyval >= 0) && (0x2 ^ (attr & plyval)) > 0) {
                                    listbox.SelectedIndex = 0;
                                } else {
                                    _lastenumdata = prevenumdata;
                                    return;
                                }
                            }

                            while (listbox.Items.Count > nodes.Count) listbox.Items.RemoveAt(listbox.Items.Count - 1);

                            // Both indexes advance together: existing items take the option's
                            // value and text, and options beyond the list are appended. For
                            // example, 3 items and 5 options overwrite items 0 to 2 and insert
                            // items 3 and 4.
                            while ((lbindex >= 0) && (nodeindex >= 0)) {
                                if (nodeindex == nodes.Count) break;
                                XmlNode node = nodes[nodeindex];
                                if (nodeindex >= listbox.Items.Count) {
                                    AddItem(node, ref lbindex);

                                } else {
                                    TextBlock lb_item = (TextBlock)listbox.Items[lbindex];
                                    lb_item.Tag = node.Attributes["value"].Value;
                                    lb_item.Text = node.InnerText;
                                    lbindex++;
                                }
                                nodeindex++;
                            }

                            // Selects the item whose tag matches the enum code, unless the code is
                            // -32767, in which case the selection is left as it is.
                            XmlNode node_enum = dataxml.SelectSingleNode("//enum");
                            if (node_enum != null && node_enum.InnerText != "") {
                                int nIndex = -1;
                                if (listbox != null && int.TryParse(node_enum.InnerText, out nIndex)) {
                                    if (nIndex != -32767) SelectListBoxIndex(nIndex);
                                }
                            }
                        }
                    } catch { }
                }
            }
        }

        /// <summary>
        /// Inserts a TextBlock at lbindex with the option's value attribute as its tag and the
        /// option text as its label, then advances lbindex; an option without a value attribute
        /// throws.
        /// </summary>
        private void AddItem(XmlNode node, ref int lbindex)
        {
            string val = node.Attributes["value"].Value;
            TextBlock elem = new TextBlock();
            elem.Text = node.InnerText;
            elem.Tag = val;
            listbox.Items.Insert(lbindex, elem);
            lbindex++;
        }
    }
}
