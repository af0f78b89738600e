/*
 * Tracks the OdfWidgets built for one named field of a form, together with the field's TabControl,
 * Form and host Panel, and forwards data reads, writes and messages to the Hysys interface held by
 * its FormBuilder. Whenever the builder has a root moniker set, most of these calls switch to the
 * "WithRoot" variant. When new XML source arrives, Modified diffs it against the stored source. If
 * the only changes are ID-bearing widgets added to or removed from matching containers, they are
 * removed or loaded in place through XamlReader and Modified returns false; otherwise it returns
 * true so the form is rebuilt. PlyPicker selections live in two parallel lists that SaveState
 * fills and RestoreState re-applies after a tab item is loaded. Update and Reload react to lists
 * of changed view manager names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class FieldMgr
    {
        private FormBuilder _builder;           // the FormBuilder to which this FieldMgr belongs
        private readonly string _fieldname;       // the name of the field
        private readonly ArrayList _widgets;       // the OdfWidgets created from this field
        private ArrayList _viewmgrs;       // the names of all the ViewMgrs used by this field
        private TabControl _tabcontrol;     // the TabControl asociated with this field
        private Form _form;          // the Form in which this field is displayed
        private readonly IHysysViewable _viewable; // so we can interrogate the Hysys Instance
        private FieldMgr _parent;          // used when the field is dependent on another mfield eg PlyPickerPane
        private string _parentcode;        // the code of the parent eg PlyPicker
        /// <summary>
        /// XML text last applied to this field; Modified compares new source against it,
        /// CompareDocs replaces it after an in-place update, and LoadTabItem reparses it to find a
        /// tab's deferred content.
        /// </summary>
        private string _sourcecode;
        private Panel _panel;              // for refreshing Form widget
        /// <summary>
        /// Stays -1 except while XamlReader.Load runs inside AddWidgets or LoadTabItem; during that
        /// window AddWidget stamps each widget it receives with this tab index.
        /// </summary>
        private int _tabindex;
        /// <summary>
        /// Set by CompareNode when the new TabControl carries a ControlledWidget attribute;
        /// CompareDocs then calls ResetControlledWidget once the widget lists have been applied.
        /// </summary>
        private bool _needtabreselect;
        /// <summary>
        /// Once Update sees a watched view change on a non-VF_ field, this stays true and blocks
        /// UpdateWidgets until Reload or Clear resets it.
        /// </summary>
        private bool _tobereloaded;

        /// <summary>
        /// Parallel to selections: entry i is the key "TargetViewable firstWordOfSourceViewMgr" and
        /// selections[i] is the saved choice for it. Clear does not empty either list, so saved
        /// choices outlive a rebuild of the widgets.
        /// </summary>
        private ArrayList pickers = new ArrayList();
        private ArrayList selections = new ArrayList();

        /// <summary>
        /// Requires a non-null builder, because the Hysys viewable is fetched here once and reused
        /// by GetTargetViewableHandle. A _tabindex of -1 means AddWidget leaves TabIndex untouched.
        /// </summary>
        public FieldMgr(string fieldname, FormBuilder builder)
        {
            _fieldname = fieldname;
            _builder = builder;
            _widgets = new ArrayList();
            _tabcontrol = null;
            _form = null;
            _viewable = _builder.Hysys.GetInterface();
            _tabindex = -1;
            _needtabreselect = false;
            _tobereloaded = false;
        }

        public HysysInterface Hysys
        {
            get { return _builder.Hysys; }
        }

        public FormBuilder Builder
        {
            get
            {
                return _builder;
            }
        }

        public string Name
        {
            get
            {
                return _fieldname;
            }
        }

        /// <summary>
        /// Read by another FieldMgr's Parent setter and stored there as _parentcode.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Reload and UpdateWidgets check whether this is a PlyPicker before acting on it.
        /// </summary>
        public OdfWidget Host { get; set; }

        public string Source
        {
            set { _sourcecode = value; }
        }

        public Panel Panel
        {
            set { _panel = value; }
        }

        public FieldMgr Parent
        {
            get { return _parent; }

            // The value must not be null. The setter climbs to the topmost ancestor, so with
            // C.Parent = B and B.Parent = A, assigning C stores A and A's Code. Fields whose name
            // ends in "PlyPickerPane" ignore the assignment and keep a null parent.
            set
            {
                FieldMgr mgr = value;

                while (mgr.Parent != null)
                {
                    mgr = mgr.Parent;
                }

                if (!_fieldname.EndsWith("PlyPickerPane"))
                {
                    _parent = mgr;
                    _parentcode = mgr.Code;
                }
            }
        }

        /// <summary>
        /// Combines the root parent's name and code, e.g. parent "Main" with Code "7" gives
        /// "Main:7"; returns null unless both are known.
        /// </summary>
        public string ParentName
        {
            get
            {
                if (_parent != null && _parentcode != null)
                {
                    return (_parent.Name + ":" + _parentcode);
                }

                return (null);
            }
        }

        /// <summary>
        /// Names of view managers this field depends on; Update and Reload test each changed view
        /// against it with Contains.
        /// </summary>
        public ArrayList ViewMgrs
        {
            set { _viewmgrs = value; }
        }

        /// <summary>
        /// Walks every PlyPicker with a non-empty selection and records its selection under its
        /// key, overwriting an existing entry or appending a new pair. A picker with an empty
        /// selection leaves any earlier saved value in place.
        /// </summary>
        public void SaveState()
        {
            int count = _widgets.Count;

            for (int i = 0; i < count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                if (widget is PlyPicker && pickers != null && selections != null)
                {
                    PlyPicker picker = (PlyPicker)widget;
                    if (picker.CurrentSelection != "")
                    {
                        // Split(' ')[0] keeps the text before the first space, so TargetViewable
                        // "S1" and SourceViewMgr "Plies Main" give the key "S1 Plies".
                        int index = pickers.IndexOf(picker.TargetViewable + " " + picker.SourceViewMgr.Split(' ')[0]);

                        if (index >= 0)
                        {
                            selections[index] = picker.CurrentSelection;
                        }
                        else
                        {
                            pickers.Add(picker.TargetViewable + " " + picker.SourceViewMgr.Split(' ')[0]);
                            selections.Add(picker.CurrentSelection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a saved selection to each PlyPicker whose key was recorded earlier; pickers with
        /// no saved entry keep their current selection. LoadTabItem calls this after building tab
        /// content.
        /// </summary>
        public void RestoreState()
        {
            int count = _widgets.Count;

            for (int i = 0; i < count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                if (widget is PlyPicker && pickers != null && selections != null)
                {
                    PlyPicker picker = (PlyPicker)widget;
                    string key = picker.TargetViewable + " " + picker.SourceViewMgr.Split(' ')[0];
                    int index = pickers.IndexOf(key);

                    if (index >= 0)
                    {
                        picker.CurrentSelection = (string)selections[index];
                    }
                }
            }
        }

        /// <summary>
        /// Only overwrites a key that SaveState already recorded; unknown keys are never added.
        /// Empty arguments, or no widgets, pickers or selections, make this a no-op.
        /// </summary>
        public void UpdateState(string key, string currentSel)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(currentSel) || _widgets == null || _widgets.Count == 0 ||
                selections == null || selections.Count == 0 || pickers == null || pickers.Count == 0)
            {
                return;
            }

            int index = pickers.IndexOf(key);

            if (index >= 0 && selections.Count > index)
            {
                selections[index] = currentSel;
            }
        }

        /// <summary>
        /// Removes from this manager every widget whose ID appears in the other manager's widget
        /// list; DeleteWidgets removes at most one widget per ID.
        /// </summary>
        public void SubtractWidgets(FieldMgr mgr)
        {
            ArrayList deleted = mgr.WidgetList();

            DeleteWidgets(deleted);
        }

        /// <summary>
        /// Collects the IDs of all widgets that have one, in list order; widgets with a null ID are
        /// skipped.
        /// </summary>
        public ArrayList WidgetList()
        {
            ArrayList list = new ArrayList();
            int num = _widgets.Count;

            for (int i = 0; i < num; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];
                if (widget.ID != null)
                {
                    list.Add(widget.ID);
                }
            }

            return (list);
        }

        /// <summary>
        /// Source must already hold parseable XML. Identical text returns false at once. Otherwise
        /// false also means the differences were applied in place, and true means the caller must
        /// rebuild.
        /// </summary>
        public bool Modified(XmlDocument doc)
        {
            if (String.Compare(doc.InnerXml, _sourcecode) == 0)
            {
                return (false);
            }

            XmlDocument olddoc = new XmlDocument();
            olddoc.LoadXml(_sourcecode);
            return (CompareDocs(doc, olddoc));
        }

        /// <summary>
        /// Only the first child of each document element is diffed. The collected lists are applied
        /// only when CompareNode succeeds, so entries gathered before a failing branch are
        /// discarded. Deletions run before additions, and the new text becomes the baseline for the
        /// next comparison.
        /// </summary>
        private bool CompareDocs(XmlDocument newdoc, XmlDocument olddoc)
        {
            ArrayList deleted = new ArrayList();
            ArrayList added = new ArrayList();
            _needtabreselect = false;

            if (CompareNode(olddoc.DocumentElement.FirstChild, newdoc.DocumentElement.FirstChild, deleted, added))
            {
                if (deleted.Count > 0)
                {
                    DeleteWidgets(deleted);
                }

                if (added.Count > 0)
                {
                    AddWidgets(added, newdoc);
                }

                _sourcecode = newdoc.InnerXml;
                if (_needtabreselect)
                {
                    // Re-applies the ControlledWidget value that CompareNode copied from the new
                    // TabControl attribute.
                    _tabcontrol.ResetControlledWidget();
                }

                // The number of available OdfWidget in the new panel may have changed
                // in which case we need to update the layout for the View3D panel.

                UpdateLayout();

                return (false);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Compares the old node root1 with the new node root2 and returns true when every
        /// difference can be handled by adding or deleting widgets, filling deleted and added with
        /// composite IDs. False at any level forces a rebuild. A null side fails, and identical
        /// inner XML succeeds immediately without descending.
        /// </summary>
        private bool CompareNode(XmlNode root1, XmlNode root2, ArrayList deleted, ArrayList added)
        {
            if (root1 == null || root2 == null)
            {
                return (false);
            }

            if (root1.InnerXml == root2.InnerXml)
            {
                return (true);
            }
            else if (root1.Name == "odf:TabControl" && root2.Name == "odf:TabControl")
            {
                if (_tabcontrol != null && root2.Attributes["ControlledWidget"] != null)
                {
                    _tabcontrol.ControlledWidget = root2.Attributes["ControlledWidget"].Value;
                    _needtabreselect = true;
                }
            }
            else if (root1.Name == "odf:TabItem" && root2.Name == "odf:TabItem")
            {
                // Both TabItems must carry an integer Code attribute, or Int32.Parse throws.
                int code1 = Int32.Parse(root1.Attributes["Code"].Value);
                int code2 = Int32.Parse(root2.Attributes["Code"].Value);

                if (_tabcontrol != null)
                {
                    bool found = false;

                    foreach (TabItem item in _tabcontrol.Items)
                    {
                        if (item.Code == code2)
                        {
                            found = true;
                            break;
                        }
                    }

                    // The new XML refers to a tab code that the live TabControl does not have, so
                    // it cannot be patched.
                    if (!found)
                    {
                        return (false);
                    }

                    // When the compared TabItem is not the tab currently shown, it is reset by its
                    // old code and treated as handled without diffing its children.
                    if (code1 != _tabcontrol.CurrentCode)
                    {
                        _tabcontrol.ResetTabItem(code1);
                        return (true);
                    }
                }
            }

            if (HasComparableChildNodes(root1, root2))
            {
                // Differing child counts cannot be paired by position, so CompareNode2 does an
                // unordered, flat diff instead.
                if (root1.ChildNodes.Count != root2.ChildNodes.Count)
                {
                    return (CompareNode2(root1, root2, deleted, added));
                }

                XmlNode node1 = root1.FirstChild;
                XmlNode node2 = root2.FirstChild;

                // node2 cannot run out first, because both roots have the same number of children
                // here.
                while (node1 != null)
                {
                    if (HasComparableChildNodes(node1, node2))
                    {
                        if (CompareNode(node1, node2, deleted, added))
                        {
                        }
                        else
                        {
                            return (false);
                        }
                    }
                    else if (node1.Name == "odf:PlyPicker" && node2.Name == "odf:PlyPicker")
                    {
                        if (node1.InnerXml != node2.InnerXml)
                        {
                            return (false);
                        }
                    }
                    else if (node1.Name == "odf:TabControl" || node2.Name == "odf:TabControl")
                    {
                        return (false);
                    }
                    else if (node1.Name == "odf:ODFPanel" || node2.Name == "odf:ODFPanel")
                    {
                        return (false);
                    }

                    // The relative XPath "*[@ID=...]" searches only root2's direct children, so a
                    // widget moved to another container also counts as deleted here. With a parent
                    // Name of "Pane1" and ID "T1", the entry is "Pane1::T1".
                    if (IsOdfNode(node1))
                    {
                        string ID = node1.Attributes["ID"].Value;
                        string tmpstr = OdfWidget.EscapeXPathValueString(ID);
                        string path = "*[@ID=" + tmpstr + "]";

                        if (root2.SelectSingleNode(path) == null)
                        {
                            deleted.Add(CompositeID(ID, root1));
                        }
                    }

                    if (IsOdfNode(node2))
                    {
                        string ID = node2.Attributes["ID"].Value;
                        string tmpstr = OdfWidget.EscapeXPathValueString(ID);
                        string path = "*[@ID=" + tmpstr + "]";

                        if (root1.SelectSingleNode(path) == null)
                        {
                            // AddWidgets finds the live target panel by this parent Name
                            // attribute.
                            if (root2.Attributes["Name"] == null)
                            {
                                // A widget without a name that isn't in the original XML file is obviously invalid.
                                // We can only support the addition of named widgets in this release.

                                return (false);
                            }

                            added.Add(CompositeID(ID, root2));
                        }
                    }

                    // Both sides advance in lockstep, comparing children position by position.
                    node1 = node1.NextSibling;
                    node2 = node2.NextSibling;
                }
            }
            else
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Handles differing child counts only for flat containers. Any Grid, TabControl or TabItem
        /// child, or a non-empty ODFPanel, on either side forces a rebuild. Otherwise old IDs
        /// missing among the new siblings become deletions, and new IDs missing among the old
        /// siblings become additions. Unlike CompareNode, a new widget's parent needs no Name here;
        /// the ID then stays bare.
        /// </summary>
        private bool CompareNode2(XmlNode root1, XmlNode root2, ArrayList deleted, ArrayList added)
        {
            for (XmlNode node1 = root1.FirstChild; node1 != null; node1 = node1.NextSibling)
            {
                if (node1.Name == "Grid" || node1.Name == "odf:TabControl" || node1.Name == "odf:TabItem")
                {
                    return (false);
                }

                if (node1.Name == "odf:ODFPanel" && node1.InnerXml != "")
                {
                    return (false);
                }

                if (IsOdfNode(node1))
                {
                    string ID = node1.Attributes["ID"].Value;
                    string tmpstr = OdfWidget.EscapeXPathValueString(ID);

                    if (root2.SelectSingleNode("*[@ID=" + tmpstr + "]") == null)
                    {
                        deleted.Add(CompositeID(ID, root1));
                    }
                }
            }

            for (XmlNode node2 = root2.FirstChild; node2 != null; node2 = node2.NextSibling)
            {
                //make sure the node2 name isn't set to Grid, TabControl, or TabItem
                if (node2.Name == "Grid" || node2.Name == "odf:TabControl" || node2.Name == "odf:TabItem")
                {
                    return (false);
                }

                //also make sure there is no odf:ODFPanel node with data inside it
                if (node2.Name == "odf:ODFPanel" && node2.InnerXml != "")
                {
                    return (false);
                }

                if (IsOdfNode(node2))
                {
                    string ID = node2.Attributes["ID"].Value;
                    string tmpstr = OdfWidget.EscapeXPathValueString(ID);

                    if (root1.SelectSingleNode("*[@ID=" + tmpstr + "]") == null)
                    {
                        added.Add(CompositeID(ID, root2));
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// This function checks if two nodes either have the same container name (Grid, TabControl, ODFPanel or TabItem)
        /// or are ViewFrameWidgets with the same ID attribute.
        /// </summary>
        /// <param name="node1">The first between two nodes.</param>
        /// <param name="node2">The second between two nodes.</param>
        private bool HasComparableChildNodes(XmlNode node1, XmlNode node2)
        {
            // && binds tighter than ||, so each condition is a same-name pair.
            if (node1.Name == "Grid" && node2.Name == "Grid" || node1.Name == "odf:TabControl" && node2.Name == "odf:TabControl" ||
                node1.Name == "odf:ODFPanel" && node2.Name == "odf:ODFPanel" || node1.Name == "odf:TabItem" && node2.Name == "odf:TabItem")
            {
                return (true);
            }
            else if (node1.Name == "odf:ViewFrameWidget" && node2.Name == "odf:ViewFrameWidget")
            {
                // Both ViewFrameWidgets must carry an ID attribute; only the same frame on both
                // sides has its children diffed.
                string ID1 = node1.Attributes["ID"].Value;
                string ID2 = node2.Attributes["ID"].Value;

                if (ID1 == ID2)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Only elements with an odf: or odfm2: prefix and an ID attribute count as widgets in the
        /// ID bookkeeping; plain layout elements such as Grid are not tracked.
        /// </summary>
        private bool IsOdfNode(XmlNode node)
        {
            if (node.Name.StartsWith("odf:") || node.Name.StartsWith("odfm2:"))
            {
                if (node.Attributes["ID"] != null)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Prefixes the ID with the container's Name, e.g. "Pane1" and "Btn" give "Pane1::Btn".
        /// Without a Name the bare ID is returned.
        /// </summary>
        private string CompositeID(string ID, XmlNode parent)
        {
            if (parent.Attributes["Name"] != null)
            {
                return (parent.Attributes["Name"].Value + "::" + ID);
            }

            return (ID);
        }

        /// <summary>
        /// Inverse of CompositeID: splits at the first "::", so "Pane1::Btn" sets parent to "Pane1"
        /// and returns "Btn". With no separator, parent is null and the ID is unchanged.
        /// </summary>
        private string DecomposeID(string ID, out string parent)
        {
            int index;

            parent = null;

            if ((index = ID.IndexOf("::")) >= 0)
            {
                parent = ID.Substring(0, index);
                ID = ID.Substring(index + 2);
            }

            return (ID);
        }

        /// <summary>
        /// This function is to delete a specific unique OdfWidget for non-unique widgets SwitchButton and CheckBox.
        /// </summary>
        /// <param name="deleted">This is an ArrayList that contains all deleted OdfWidget names.</param>
        private void DeleteWidgets(ArrayList deleted)
        {
            int num = deleted.Count;

            for (int i = 0; i < num; i++)
            {
                string parentname;
                // For each entry, the first widget with the same ID, and with a matching
                // ParentName when the entry carries a parent, is removed.
                string ID = DecomposeID((string)deleted[i], out parentname);
                int widNum = _widgets.Count;

                for (int j = 0; j < widNum; j++)
                {
                    OdfWidget widget = (OdfWidget)_widgets[j];

                    if (widget.ID == ID)
                    {
                        if (parentname == null || parentname == widget.ParentName)
                        {
                            // Children of a radio group, matrix or view frame are closed and
                            // dropped from _widgets before the container itself; Remove on the
                            // list does nothing for a child it does not hold.
                            if (widget is RadioButtonGroup)
                            {
                                foreach (RadioButton radio in ((RadioButtonGroup)widget).Content)
                                {
                                    radio.Remove();
                                    _widgets.Remove(radio);
                                }
                            }
                            else if (widget is MatrixBase)
                            {
                                foreach (MatrixInfo matrix in ((MatrixBase)widget).Content)
                                {
                                    matrix.Remove();
                                    _widgets.Remove(matrix);
                                }
                            }
                            else if (widget is ViewFrameWidget)
                            {
                                foreach (AddView add in (widget as ViewFrameWidget).Content)
                                {
                                    add.Remove();
                                    _widgets.Remove(add);
                                }
                            }

                            widget.Remove();
                            _widgets.Remove(widget);
                            // Stops after one removal, so the cached widNum is never used on the
                            // shortened list.
                            break;
                        }
                    }
                }
            }
        }

        private void AddWidgets(ArrayList added, XmlDocument doc)
        {
            int num = added.Count;

            for (int i = 0; i < num; i++)
            {
                string parentname = null;
                string ID = DecomposeID((string)added[i], out parentname);
                string path;
                string tmpstr = OdfWidget.EscapeXPathValueString(ID);

                if (parentname == null)
                {
                    path = "//*[@ID=" + tmpstr + "]";
                }
                else
                {
                    path = "//*[@Name=" + OdfWidget.EscapeXPathValueString(parentname) + "]/*[@ID=" + tmpstr + "]";
                }

                XmlNode node = doc.SelectSingleNode(path);

                if (node != null && node.ParentNode.Attributes["Name"] != null)
                {
                    string panelname = node.ParentNode.Attributes["Name"].Value;

                    Panel panel = null;

                    if (_tabcontrol != null)
                    {
                        panel = _tabcontrol.GetPanel(panelname);
                    }

                    if (panel == null)
                    {
                        panel = GetPanel(panelname);
                    }

                    if (panel != null)
                    {
                        // A missing or unparsable Offset leaves 0, since TryParse sets its out
                        // value to 0 on failure. A zero offset never changes the panel.
                        double offset = 0f;
                        if (node.ParentNode.Attributes["Offset"] != null)
                        {
                            double.TryParse(node.ParentNode.Attributes["Offset"].Value, out offset);
                        }

                        if (offset != 0f && panel is ODFPanel)
                        {
                            ODFPanel odfpanel = (ODFPanel)panel;

                            if (odfpanel.Offset != offset)
                            {
                                odfpanel.Offset = offset;
                            }
                        }

                        MemoryStream stream = new MemoryStream();
                        StreamWriter writer = new StreamWriter(stream);
                        try
                        {
                            writer.Write(node.OuterXml);
                            writer.Flush();
                            // Widgets added under a container whose name starts with "TabPane" are
                            // stamped by AddWidget with the tab selected at this moment.
                            if (parentname != null && parentname.StartsWith("TabPane"))
                            {

                                if (_tabcontrol != null)
                                {
                                    _tabindex = _tabcontrol.CurrentSelection;
                                }
                            }

                            stream.Position = 0;
                            // The builder is registered as current before loading, and
                            // Global.formbuilder is cleared afterwards, so the builder is exposed
                            // only while the XAML loads.
                            _builder.CurrentFieldMgr = this;
                            Global.formbuilder = _builder;
                            FrameworkElement widget = XamlReader.Load(stream) as FrameworkElement;
                            panel.Children.Add(widget);
                            _tabindex = -1;
                            Global.formbuilder = null;
                        }

                        finally
                        {
                            writer.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects _panel's first child to be a UserControl whose Content is a Grid, and resolves
        /// the name with FindName in that grid's scope. Returns null when no panel is set or it has
        /// no children.
        /// </summary>
        private Panel GetPanel(string name)
        {
            Panel panel = null;

            if (_panel != null && _panel.Children.Count > 0)
            {
                UserControl user = (UserControl)_panel.Children[0];

                if (user != null)
                {
                    Grid base1 = (Grid)user.Content;

                    if (base1 != null)
                    {
                        panel = (Panel)base1.FindName(name);
                    }
                }
            }

            return (panel);
        }

        /// <summary>
        /// TabIndex is overwritten only while a load has set _tabindex and a tab control exists;
        /// otherwise the widget keeps its own value.
        /// </summary>
        public void AddWidget(OdfWidget widget)
        {
            if (_tabcontrol != null && _tabindex >= 0)
            {
                widget.TabIndex = _tabindex;
            }

            _widgets.Add(widget);
        }

        public void AddTabControl(TabControl tab)
        {
            _tabcontrol = tab;
        }

        public void AddForm(Form form)
        {
            _form = form;
        }

        /// <summary>
        /// Teardown runs in a fixed order: the form is told it is closing (closeView is passed only
        /// here), each widget gets OnClosing, the list is emptied, the form gets OnClosing, and the
        /// host panel's children are cleared. The form and tab control references are then dropped,
        /// while saved picker selections remain.
        /// </summary>
        public void Clear(bool closeView = false)
        {
            if (_form != null)
            {
                _form.BeforeClosing(closeView);
            }

            for (int i = 0; i < _widgets.Count; i++)
            {
                ((OdfWidget)_widgets[i]).OnClosing();
            }

            _widgets.Clear();
            if (_form != null)
            {
                _form.OnClosing();
            }

            if (_panel != null)
            {
                _panel.Children.Clear();
            }

            _form = null;
            _tabcontrol = null;
            _tobereloaded = false;
        }

        /// <summary>
        /// Always clears the pending-reload flag. If any changed view is watched, the manager is
        /// cleared only when the host is a PlyPicker whose own Reload returns true. The loop stops
        /// at the first watched view either way.
        /// </summary>
        public void Reload(ArrayList changedviews)
        {
            _tobereloaded = false;

            if (_viewmgrs != null)
            {
                for (int i = 0; i < changedviews.Count; i++)
                {
                    if (_viewmgrs.Contains(changedviews[i]))
                    {
                        if (Host != null && Host is PlyPicker && ((PlyPicker)Host).Reload())
                        {
                            Clear();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 when a watched view changed or the tab control reports a change, and 0
        /// otherwise. Panel and VF_ fields return 1 straight away on a watched change without
        /// refreshing, and a tab change also returns 1 without refreshing.
        /// </summary>
        public int Update(ArrayList changedviews)
        {
            int viewchanged = 0;

            if (_viewmgrs != null)
            {
                for (int i = 0; i < changedviews.Count; i++)
                {
                    if (_viewmgrs.Contains(changedviews[i]))
                    {
                        viewchanged = 1;
                        break;
                    }
                }

                if (viewchanged > 0)
                {
                    if (_fieldname == "Panel" || _fieldname.StartsWith("VF_"))
                    {
                        return (viewchanged);
                    }
                }
            }

            if (_tabcontrol != null && _tabcontrol.TabChanged())       // if the TabControl has changed, reload it
            {
                return (1);
            }

            // VF_ fields reach here only with no watched change, so they always refresh. Example:
            // field "Main" watching ["A"] and receiving ["A"] sets _tobereloaded and returns 1. A
            // later call with ["B"] returns 0 but still skips UpdateWidgets until Reload or Clear.
            if (_fieldname.StartsWith("VF_"))
            {
                UpdateWidgets();
            }
            else if (viewchanged == 0 && !_tobereloaded)
            {
                UpdateWidgets();
            }
            else
            {
                _tobereloaded = true;
            }

            return (viewchanged);
        }

        /// <summary>
        /// Accepts any string BrushConverter understands, such as "#FF0000" or "Red". Any
        /// exception, including one raised when no TabControl is attached, is swallowed and the
        /// background stays unchanged.
        /// </summary>
        public void ApplyBackgroundColor(string color)
        {
            try
            {
                System.Windows.Media.BrushConverter wrCnvBrush = new System.Windows.Media.BrushConverter();
                System.Windows.Media.SolidColorBrush brush = (System.Windows.Media.SolidColorBrush)wrCnvBrush.ConvertFromString(color);
                _tabcontrol.Background = brush;
            }
            catch
            {
                //nothing
            }
        }

        /// <summary>
        /// A hidden PlyPickerPane host suppresses the refresh entirely.
        /// </summary>
        public void UpdateWidgets()
        {
            if (_fieldname.EndsWith("PlyPickerPane") && Host is PlyPicker && !((PlyPicker)Host).Visible)
            {
                return;
            }

            int tabindex = -1;

            // The tab control refreshes first, and its current selection then filters the widgets.
            if (_tabcontrol != null)
            {
                _tabcontrol.UpdateView();
                tabindex = _tabcontrol.CurrentSelection;
            }

            for (int i = 0; i < _widgets.Count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                // With tab 2 selected, widgets with TabIndex 2 or -1 refresh and those on tab 1
                // are skipped. Without a tab control, every widget refreshes.
                if (tabindex < 0 || widget.TabIndex < 0 || widget.TabIndex == tabindex)
                {
                    if (widget is EOGridWidget)
                    {
                        widget.UpdateView();
                    }
                    else if (widget is MatrixInfo)
                    {
                        // skipping this causes matrixes to be refreshed from tabcontrol.UpdateView() above instead
                    }
                    else
                    {
                        widget.UpdateView();
                    }
                }
            }

            if (_tabcontrol != null)
            {
                _tabcontrol.UpdateTab();
            }
        }

        /// <summary>
        /// Only WebBrowser widgets react; all others ignore the zoom factor.
        /// </summary>
        public void Zoom(double factor)
        {
            for (int i = 0; i < _widgets.Count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                if (widget is WebBrowser)
                {
                    ((widget as WebBrowser)).Zoom(factor);
                }
            }
        }

        /// <summary>
        /// Refreshes only widgets stamped with exactly this tab index; a negative index refreshes
        /// nothing. MatrixInfo widgets are skipped here too.
        /// </summary>
        public void UpdateWidgetsForTabItem(int tabindex)
        {
            for (int i = 0; i < _widgets.Count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                if (tabindex >= 0 && widget.TabIndex >= 0 && widget.TabIndex == tabindex)
                {
                    if (!(widget is MatrixInfo))
                    {
                        widget.UpdateView();
                    }
                }
            }
        }

        /// <summary>
        /// Walks backwards so removing an entry does not shift the ones still to be visited.
        /// Widgets get OnClosing and leave the list. Passing -1 matches every unstamped widget.
        /// </summary>
        public void ClearWidgetsForTabItem(int tabindex)
        {
            for (int index = _widgets.Count - 1; index >= 0; index--)
            {
                OdfWidget widget = (OdfWidget)_widgets[index];
                
                if (widget.TabIndex == tabindex)
                {
                    widget.OnClosing();
                    _widgets.Remove(widget);
                }
            }
        }

        /// <summary>
        /// Returns the first widget with this ID in insertion order, or null.
        /// </summary>
        public OdfWidget FindWidget(string ID)
        {
            for (int i = 0; i < _widgets.Count; i++)
            {
                OdfWidget widget = (OdfWidget)_widgets[i];

                if (widget.ID == ID)
                {
                    return (widget);
                }
            }

            return (null);
        }

        /// <summary>
        /// Searches this manager, then the whole builder, then retries once with the caller's
        /// suffix from its first underscore. For example, ID "Btn" with caller "Grid_2" retries
        /// "Btn_2"; the retry passes a null caller, so it cannot recurse again.
        /// </summary>
        public OdfWidget FindNearestWidget(string ID, string caller)
        {
            OdfWidget widget = FindWidget(ID);

            if (widget != null)
            {
                return (widget);
            }

            widget = _builder.FindWidget(ID);

            if (widget == null && caller != null)
            {
                if (caller.Contains('_'))
                {
                    int index = caller.IndexOf('_');
                    widget = FindNearestWidget(ID + caller.Substring(index), null);
                }
            }

            return (widget);
        }
        /// <summary>
        /// Managers other than "Panel" forward to the builder's "Panel" manager, which must exist.
        /// On that manager the name check stops any further forwarding.
        /// </summary>
        public void UpdateLayout()
        {
            if (_fieldname != "Panel")
            {
                FieldMgr mgr = _builder.FindFieldMgr("Panel");
                mgr.UpdateLayout();
            }
        }

        /// <summary>
        /// Builds a tab item's content on demand from the stored source. The TabItem is found by
        /// Code under a TabControl using the builder's namespace manager, and its first child is
        /// given the WPF presentation namespace so it loads as standalone XAML. If no TabItem
        /// matches, the item stays marked not loaded.
        /// </summary>
        public void LoadTabItem(TabItem item, int tabindex)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_sourcecode);

            string str = OdfWidget.EscapeXPathValueString(item.Code.ToString());
            XmlNode node = doc.SelectSingleNode("//odf:TabControl/odf:TabItem[@Code=" + str + "]", _builder.NSMgr);

            if (node != null)
            {
                item.NotLoaded = false;
                XmlNode child = node.FirstChild;
                XmlAttribute nsattr = doc.CreateAttribute("xmlns");
                nsattr.Value = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
                child.Attributes.Append(nsattr);

                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);

                try
                {
                    writer.Write(child.OuterXml);
                    writer.Flush();
                    stream.Position = 0;

                    // While loading, widgets are stamped with this tab index through AddWidget.
                    // Afterwards the previous Global.formbuilder is restored rather than nulled,
                    // and saved PlyPicker selections are re-applied to the new pickers.
                    _tabindex = tabindex;
                    _builder.CurrentFieldMgr = this;
                    FormBuilder preBuilder = Global.formbuilder;
                    Global.formbuilder = _builder;
                    FrameworkElement content = XamlReader.Load(stream) as FrameworkElement;
                    item.Content = content;
                    _tabindex = -1;
                    Global.formbuilder = preBuilder;
                    RestoreState();
                }

                finally
                {
                    writer.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the root-qualified call when the builder has a root moniker, and the plain call
        /// otherwise; the optional arguments pass through unchanged.
        /// </summary>
        public string GetData(ViewableReqType type, string moniker, string varTypeMon = null, string dataFormat = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null, string strViewOnly = null)
        {

            if (_builder.RootMoniker != null)
            {
                return _builder.Hysys.GetDataWithRoot(_builder.RootMoniker, type, moniker, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, strViewOnly);
            }
            else
            {
                return _builder.Hysys.GetData(type, moniker, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, strViewOnly);
            }
        }

        /// <summary>
        /// Uses the caller's root moniker and ignores the builder's.
        /// </summary>
        public string GetDataWithRoot(string rootmoniker, ViewableReqType type, string moniker, string varTypeMon = null, string dataFormat = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null, string strViewOnly = null)
        {

            return _builder.Hysys.GetDataWithRoot(rootmoniker, type, moniker, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, strViewOnly);
        }

        /// <summary>
        /// Same root-or-plain choice as GetData.
        /// </summary>
        public string GetLabelData(string labelmoniker, string datamoniker, int dimsize)
        {
            if (_builder.RootMoniker != null)
            {
                return _builder.Hysys.GetLabelDataWithRoot(_builder.RootMoniker, labelmoniker, datamoniker, dimsize);
            }
            else
            {
                return _builder.Hysys.GetLabelData(labelmoniker, datamoniker, dimsize);
            }
        }

        /// <summary>
        /// Always makes the plain call, whether or not a root moniker is set.
        /// </summary>
        public string GetLabelFontData(string labelfontmoniker, int dimsize)
        {
            return _builder.Hysys.GetLabelFontData(labelfontmoniker, dimsize);
        }

        /// <summary>
        /// Always takes the WithRoot path, even when the builder's root moniker is null.
        /// </summary>
        public string GetOptListByMoniker(string moniker, string indics, ViewableReqType reqtype)
        {
            return _builder.Hysys.GetOptListByMonikerWithRoot(_builder.RootMoniker, moniker, null, reqtype);
        }

        public void SetData(ViewableReqType type, string moniker, string data, string varTypeMon = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null)
        {

            if (_builder.RootMoniker != null)
            {
                _builder.Hysys.SetDataWithRoot(_builder.RootMoniker, type, moniker, data, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
            }
            else
            {
                _builder.Hysys.SetData(type, moniker, data, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
            }
        }

        public void SetDataWithRoot(string rootmoniker, ViewableReqType type, string moniker, string data, string varTypeMon = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null)
        {

            _builder.Hysys.SetDataWithRoot(rootmoniker, type, moniker, data, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
        }


        /// <summary>
        /// Always passes the builder's root moniker, null or not, along with the bound-check flag.
        /// </summary>
        public void SetDataWithoutBoundCheck(ViewableReqType type, string moniker, string data,
                                               string disableboundcheck, string varTypeMon = null,
                                               string unitTypeMon = null, string fixedUnit = null,
                                               string unitsysMon = null)
        {
            _builder.Hysys.SetDataWithoutBoundCheck(_builder.RootMoniker, type, moniker, data, disableboundcheck, varTypeMon,
                                                    unitTypeMon, fixedUnit, unitsysMon);
        }

        /// <summary>
        /// Root-qualified when the builder has a root moniker, plain otherwise.
        /// </summary>
        public void SendMessage(string source)
        {
            if (_builder.RootMoniker != null)
            {
                _builder.Hysys.SendMessageWithRoot(_builder.RootMoniker, source);
            }
            else
            {
                _builder.Hysys.SendMessage(source);
            }
        }

        public void SendMessageWithRoot(string rootmoniker, string source)
        {
            _builder.Hysys.SendMessageWithRoot(rootmoniker, source);
        }

        /// <summary>
        /// The rootmoniker argument is the object whose children are listed; the builder's root,
        /// when present, is passed in front of it.
        /// </summary>
        public string GetChildren(string rootmoniker, string objecttype)
        {
            if (_builder.RootMoniker != null)
            {
                return _builder.Hysys.GetChildrenWithRoot(_builder.RootMoniker, rootmoniker, objecttype);
            }
            else
            {
                return _builder.Hysys.GetChildren(rootmoniker, objecttype);
            }
        }

        /// <summary>
        /// Same root-or-plain choice; the four monikers pass through in order.
        /// </summary>
        public string GetAttachmentTree(string foldermoniker, string levelmoniker,string folderIconMoniker, string levelIconMoniker)
        {
            if (_builder.RootMoniker != null)
            {
                return _builder.Hysys.GetAttachmentTreeWithRoot(_builder.RootMoniker, foldermoniker, levelmoniker, folderIconMoniker, levelIconMoniker);
            }
            else
            {
                return _builder.Hysys.GetAttachmentTree(foldermoniker, levelmoniker, folderIconMoniker, levelIconMoniker);
            }
        }

        public string GetAttachmentTreeObjectName(string rootMoniker, long handle)
        {
            return _builder.Hysys.GetAttachmentTreeObjectName(rootMoniker, handle);
        }

        /// <summary>
        /// Same pattern as GetChildren, with the factory ID added.
        /// </summary>
        public string GetTypeTree(string rootmoniker, string objecttype, string iFactId)
        {
            if (_builder.RootMoniker != null)
            {
                return _builder.Hysys.GetTypeTreeWithRoot(_builder.RootMoniker, rootmoniker, objecttype, iFactId);
            }
            else
            {
                return _builder.Hysys.GetTypeTree(rootmoniker, objecttype, iFactId);
            }
        }

        /// <summary>
        /// Same pattern: the builder's root, when set, precedes the caller's arguments.
        /// </summary>
        public void SetChild(string rootmoniker, string trackspecmoniker, string attachmenttype, string child)
        {
            if (_builder.RootMoniker != null)
            {
                _builder.Hysys.SetChildWithRoot(_builder.RootMoniker, rootmoniker, trackspecmoniker, attachmenttype, child);
            }
            else
            {
                _builder.Hysys.SetChild(rootmoniker, trackspecmoniker, attachmenttype, child);
            }
        }

        /// <summary>
        /// Returns 0 when the interface fetched at construction was null.
        /// </summary>
        public long GetTargetViewableHandle()
        {
            if (_viewable != null)
            {
                return (_viewable.ViewableHandle());
            }

            return (0L);
        }

        /// <summary>
        /// Null when no builder is attached.
        /// </summary>
        public string GetOwnerObjType()
        {
            if (_builder != null)
            {
                return _builder.OwnerObjType();
            }

            return (null);
        }


        /// <summary>
        /// The format arguments are forwarded as given.
        /// </summary>
        public void SendErrorMsg(string err, params string[] data)
        {
            if (_builder != null)
            {
                _builder.Hysys.SetErrorMsg(err, data);
            }
        }

        /// <summary>
        /// Returns the builder's root moniker as-is, so null stays null.
        /// </summary>
        public string GetRootMoniker()
        {
            if (_builder.RootMoniker != null)
            {
                return _builder.RootMoniker;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Direct pass-through with no root moniker applied.
        /// </summary>
        public int GetEnumState(string moniker, string val)
        {
            int enumValue = _builder.Hysys.GetEnumStateData(moniker, val);
            return enumValue;
        }

        /// <summary>
        /// False when no form is attached, including after Clear.
        /// </summary>
        public bool IsFormVisible()
        {
            return (_form != null && _form.IsVisible);
        }
    }
}
