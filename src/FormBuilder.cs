using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    /// <summary>
    /// Builds the views of a form file into host Grids. It owns the FieldMgrs of the form, its view managers,
    /// the HysysInterface the widgets talk through and the root moniker of the object the form shows.
    ///
    /// Form file:
    ///   &lt;Root ObjType="..."&gt;
    ///     &lt;View name="..."&gt;
    ///       &lt;SubViewMgr ID="..."&gt; [&lt;TargetMoniker v1="moniker"/&gt;] [&lt;SourceViewMgr v1="name" v2="mask"/&gt;]
    ///                                &lt;State v1="name" v2="lowcode" v3="highcode"/&gt;... &lt;/SubViewMgr&gt;
    ///       &lt;Field Name="Panel" [ViewMgrs="svm svm"]&gt; one XAML element (an odf:Form holding a Grid) &lt;/Field&gt;
    ///       &lt;Field Name="{TargetViewable}PlyPickerPane" Ply="{code}"&gt; XAML of that ply's pane &lt;/Field&gt;
    ///     &lt;/View&gt;
    ///     &lt;Enum ID="..."&gt;&lt;Item v1="value" v2="label"/&gt;...&lt;/Enum&gt;
    ///     &lt;GenObj ID="..."&gt;&lt;Entry v1="unique tag"/&gt;&lt;/GenObj&gt;
    ///   &lt;/Root&gt;
    /// The XAML uses the prefixes odf (OdfNamespace) and odfm2 (Matrix2Namespace). The content of a
    /// TabItem with NotLoaded="True" is loaded when the tab is first selected. A widget with
    /// viewvisibility="{view manager} {mask}" is left out unless bit n of mask is set, n being the view manager's state.
    /// View managers are looked up in the view that the field asking belongs to.
    /// </summary>
    public class FormBuilder
    {
        /// <summary>
        /// These must match the clr-namespace of the widget classes. XamlReader resolves the odf
        /// and odfm2 prefixes through them, and NSMgr uses them in XPath queries such as the
        /// NotLoaded TabItem lookup.
        /// </summary>
        public const string OdfNamespace = "clr-namespace:Odf2Xaml;assembly=Odf2Xaml";
        public const string Matrix2Namespace = "clr-namespace:Odf2Xaml.Matrix2;assembly=Odf2Xaml";

        /// <summary>
        /// Node's parent is the View element, which SetView uses to choose the view for lookups.
        /// </summary>
        private class Field
        {
            public FieldMgr Mgr;
            public Panel Panel;
            public XmlNode Node;
        }

        private readonly HysysInterface _hysys;
        private readonly XmlNamespaceManager _nsmgr;
        private readonly ViewMgr _viewmgr = new ViewMgr();
        /// <summary>
        /// FindWidget searches fields in this order and returns the first match.
        /// </summary>
        private readonly ArrayList _fields = new ArrayList();        // Field entries, one per FieldMgr
        private readonly Hashtable _builders = new Hashtable();      // child builders of nested form files, by host name
        private XmlDocument _doc;
        private string _odffile = "";
        private string _rootmoniker;
        /// <summary>
        /// Widgets created during XamlReader.Parse register with this field manager, so LoadField
        /// sets it before parsing.
        /// </summary>
        private FieldMgr _currentfieldmgr;

        public FormBuilder(HysysInterface hysys)
        {
            _hysys = hysys;
            _nsmgr = new XmlNamespaceManager(new NameTable());
            _nsmgr.AddNamespace("odf", OdfNamespace);
            _nsmgr.AddNamespace("odfm2", Matrix2Namespace);
        }

        public HysysInterface Hysys
        {
            get { return _hysys; }
        }

        public string RootMoniker
        {
            get { return _rootmoniker; }
        }

        public FieldMgr CurrentFieldMgr
        {
            set { _currentfieldmgr = value; }
        }

        public XmlNamespaceManager NSMgr
        {
            get { return _nsmgr; }
        }

        public string ODFFile
        {
            get { return _odffile; }
        }

        /// <summary>
        /// Form file units are WPF pixels.
        /// </summary>
        public double ScaleFactor
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Joins a root moniker and a moniker relative to it; either may be null or empty.
        /// </summary>
        public static string ConcatenateMonikers(string root, string moniker)
        {
            // Runs of colons at the join collapse to one. For example, ("Obj:", ":Sub") and
            // ("Obj", "Sub") both give "Obj:Sub".
            if (string.IsNullOrEmpty(root))
                return moniker;
            if (string.IsNullOrEmpty(moniker))
                return root;
            return root.TrimEnd(':') + ":" + moniker.TrimStart(':');
        }

        public FieldMgr AddToWidgetList(OdfWidget widget)
        {
            _currentfieldmgr.AddWidget(widget);
            return _currentfieldmgr;
        }

        public FieldMgr AddForm(Form form)
        {
            _currentfieldmgr.AddForm(form);
            return _currentfieldmgr;
        }

        public FieldMgr AddTabControl(TabControl tab)
        {
            _currentfieldmgr.AddTabControl(tab);
            return _currentfieldmgr;
        }

        /// <summary>
        /// Reads the form file and builds its view viewName into host. moniker is the object the view shows, relative
        /// to this builder's root (null or ":" for the same object). A builder that already holds a form builds the
        /// file with a child builder kept under host.Name.
        /// </summary>
        public void BuildOdfView(Grid host, string odfFile, string viewName, string moniker)
        {
            // A builder holds only one document, so a second form file goes to a child that
            // inherits the root moniker. DeleteBuilder clears a child's field managers and removes
            // it.
            if (_doc != null)
            {
                FormBuilder child = new FormBuilder(_hysys);
                child._rootmoniker = _rootmoniker;
                _builders[host.Name] = child;
                child.BuildOdfView(host, odfFile, viewName, moniker);
                return;
            }

            // Empty and ":" both mean the same object, so the root moniker stays unchanged.
            if (!string.IsNullOrEmpty(moniker) && moniker != ":")
                _rootmoniker = ConcatenateMonikers(_rootmoniker, moniker);
            _odffile = odfFile;
            _doc = new XmlDocument();
            _doc.Load(odfFile);
            // View managers load before the panel is built, because FieldSource reads their
            // states.
            _viewmgr.Load(_doc, odfFile, false, _hysys);
            BuildPanel(host, viewName, "Panel");
        }

        /// <summary>
        /// Builds another view of the form already loaded into host, as field host.Name.
        /// Returns false when the form has no such view.
        /// </summary>
        public bool BuildView(Grid host, string viewName, string moniker)
        {
            // The field name becomes host.Name. UpdateView rebuilds only fields named "Panel" or
            // starting with "VF_".
            return BuildPanel(host, viewName, host.Name);
        }

        public void DeleteBuilder(string name)
        {
            FormBuilder child = (FormBuilder)_builders[name];
            if (child != null)
            {
                foreach (Field field in child._fields)
                    field.Mgr.Clear(true);
                _builders.Remove(name);
            }
        }

        private bool BuildPanel(Grid host, string viewName, string fieldname)
        {
            // The name is escaped so that quotes in a view name can't break the XPath.
            XmlNode view = _doc.SelectSingleNode("/Root/View[@name=" + OdfWidget.EscapeXPathValueString(viewName) + "]");
            if (view == null)
                return false;

            _viewmgr.View = viewName;
            // Only view managers with a TargetMoniker get a target and retrieve it relative to the
            // root moniker.
            foreach (XmlNode node in view.SelectNodes("SubViewMgr[TargetMoniker]"))
            {
                SubViewMgr mgr = _viewmgr.FindMgr(node.Attributes["ID"].Value, true, false);
                mgr.TargetMoniker = node["TargetMoniker"].Attributes["v1"].Value;
                mgr.Retrieve(_rootmoniker);
            }

            // Every view needs a Field named Panel; NewField reads the node's attributes and fails
            // on null.
            Field field = NewField(fieldname, view.SelectSingleNode("Field[@Name='Panel']"), host);
            LoadField(field);
            return true;
        }

        private Field NewField(string name, XmlNode node, Panel panel)
        {
            Field field = new Field();
            field.Mgr = new FieldMgr(name, this);
            field.Node = node;
            field.Panel = panel;
            field.Mgr.Panel = panel;
            if (node.Attributes["ViewMgrs"] != null)
                field.Mgr.ViewMgrs = new ArrayList(node.Attributes["ViewMgrs"].Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            _fields.Add(field);
            return field;
        }

        /// <summary>
        /// Loads the XAML of a field into its panel, with this builder current so that the widgets register with it.
        /// </summary>
        private void LoadField(Field field)
        {
            XmlDocument source = FieldSource(field);
            // Source is taken before the next step strips NotLoaded tab contents, so it keeps
            // them.
            field.Mgr.Source = source.InnerXml;

            foreach (XmlNode item in source.SelectNodes("//odf:TabItem[@NotLoaded='True']", _nsmgr))
            {
                // Stripping these children means their widgets are neither created nor registered
                // now.
                while (item.HasChildNodes)
                    item.RemoveChild(item.FirstChild);
            }

            _currentfieldmgr = field.Mgr;
            // Constructors run during Parse register through Global.formbuilder. The previous
            // value is restored afterwards so that an enclosing builder continues unaffected.
            FormBuilder prebuilder = Global.formbuilder;
            Global.formbuilder = this;
            UIElement element = (UIElement)XamlReader.Parse(source.OuterXml);
            Global.formbuilder = prebuilder;
            field.Panel.Children.Add(element);
        }

        /// <summary>
        /// The XAML of a field without the widgets whose viewvisibility the state of their view manager doesn't match.
        /// </summary>
        private XmlDocument FieldSource(Field field)
        {
            XmlDocument source = new XmlDocument();
            source.LoadXml(field.Node.FirstChild.OuterXml);
            // Matches are collected before any removal, so the XmlNodeList isn't walked while the
            // tree changes.
            ArrayList elements = new ArrayList();
            foreach (XmlNode node in source.SelectNodes("//*[@viewvisibility]"))
                elements.Add(node);
            // The view must be set before MatchState, so that view manager names resolve in this
            // field's view.
            SetView(field);
            foreach (XmlElement element in elements)
            {
                // The format is "manager mask", and both parts must be present with an integer
                // mask. For example, "svm 5" keeps the element in states 0 and 2.
                string[] parts = element.GetAttribute("viewvisibility").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (!_viewmgr.MatchState(parts[0], long.Parse(parts[1]), false))
                    element.ParentNode.RemoveChild(element);
            }
            return source;
        }

        private Field FindField(string name)
        {
            foreach (Field field in _fields)
            {
                if (field.Mgr.Name == name)
                    return field;
            }
            return null;
        }

        public FieldMgr FindFieldMgr(string name)
        {
            Field field = FindField(name);
            return field == null ? null : field.Mgr;
        }

        public OdfWidget FindWidget(string id)
        {
            foreach (Field field in _fields)
            {
                OdfWidget widget = field.Mgr.FindWidget(id);
                if (widget != null)
                    return widget;
            }
            return null;
        }

        public string OwnerObjType()
        {
            return _doc.DocumentElement.GetAttribute("ObjType");
        }

        public XmlNode GetEnumRoot(string enumMoniker, ViewableReqType type)
        {
            return _doc.SelectSingleNode("/Root/Enum[@ID=" + OdfWidget.EscapeXPathValueString(enumMoniker) + "]");
        }

        public XmlNode FindGenObjInList(string objInspectEntries)
        {
            return _doc.SelectSingleNode("/Root/GenObj[@ID=" + OdfWidget.EscapeXPathValueString(objInspectEntries) + "]");
        }

        /// <summary>
        /// Makes the view managers' lookups those of the view that the field belongs to.
        /// </summary>
        private void SetView(Field field)
        {
            _viewmgr.View = ((XmlElement)field.Node.ParentNode).GetAttribute("name");
        }

        /// <summary>
        /// The view manager of that name in the view of the field fieldmgr.
        /// </summary>
        private SubViewMgr FindMgr(string viewMgr, FieldMgr fieldmgr)
        {
            // If fieldmgr isn't found, the previously set view stays in place.
            foreach (Field field in _fields)
            {
                if (field.Mgr == fieldmgr)
                    SetView(field);
            }
            return _viewmgr.FindMgr(viewMgr, true, false);
        }

        public void SetViewHost(string sourceViewMgr, TabControl tab, FieldMgr field)
        {
            SubViewMgr mgr = FindMgr(sourceViewMgr, field);
            if (mgr != null)
                mgr.HostWidget = tab;
        }

        /// <summary>
        /// Puts the view manager in the state of the given code. Returns true when its code changed: the caller then
        /// calls UpdateView, which rebuilds the fields that use it.
        /// </summary>
        public bool SetViewState(string viewMgr, long state, FieldMgr field)
        {
            SubViewMgr mgr = FindMgr(viewMgr, field);
            if (mgr == null)
                return false;
            // Codes are compared before and after, so Modified is set only on a real change.
            long code = mgr.CurrentCode;
            mgr.SetStateFromCode(state, _rootmoniker);
            if (mgr.CurrentCode == code)
                return false;
            mgr.Modified = true;
            return true;
        }

        public long ViewState(string viewMgr, FieldMgr field)
        {
            SubViewMgr mgr = FindMgr(viewMgr, field);
            return mgr == null ? -1 : mgr.Value;
        }

        public long ViewCode(string viewMgr, FieldMgr field)
        {
            SubViewMgr mgr = FindMgr(viewMgr, field);
            return mgr == null ? -1 : mgr.CurrentCode;
        }

        /// <summary>
        /// Runs the view managers, rebuilds the view fields whose view managers changed, reloads the ply panes
        /// whose view managers changed and updates the widgets of the others; then the same for the child builders.
        /// </summary>
        public void UpdateView()
        {
            ArrayList changed = new ArrayList();
            _viewmgr.UpdateView(changed, _rootmoniker);

            // The loop walks a copy, so fields added or removed while reloading don't break the
            // enumeration.
            foreach (Field field in new ArrayList(_fields))
            {
                if (field.Mgr.Update(changed) > 0)
                {
                    if (field.Mgr.Name == "Panel" || field.Mgr.Name.StartsWith("VF_"))
                    {
                        // State is saved before Clear and restored only once the reloaded widgets
                        // exist.
                        field.Mgr.SaveState();
                        field.Mgr.Clear(true);
                        LoadField(field);
                        field.Mgr.RestoreState();
                    }
                    else
                    {
                        field.Mgr.Reload(changed);
                    }
                }
            }

            // Child builders update after this builder's own fields.
            foreach (FormBuilder child in _builders.Values)
                child.UpdateView();
        }

        /// <summary>
        /// Builds the pane of the selected ply (the field {TargetViewable}PlyPickerPane with Ply="selected") into the picker's Grid.
        /// </summary>
        public void BuildField(Grid field, string targetViewable, string selected, string sourceViewMgr, string fieldName, bool visible, int width, PlyPicker picker)
        {
            string name = targetViewable + "PlyPickerPane";
            Field pane = FindField(name);
            // Only one pane per targetViewable exists; the old one is cleared and removed before
            // the new ply is built.
            if (pane != null)
            {
                pane.Mgr.Clear(true);
                _fields.Remove(pane);
            }
            field.Children.Clear();
            // Hidden keeps the grid's layout space, unlike Collapsed.
            field.Visibility = visible ? Visibility.Visible : Visibility.Hidden;

            // All views are searched and the first match is used. With no match, the grid stays
            // empty.
            XmlNode node = _doc.SelectSingleNode("/Root/View/Field[@Name=" + OdfWidget.EscapeXPathValueString(name) +
                " and @Ply=" + OdfWidget.EscapeXPathValueString(selected) + "]");
            if (node != null)
                LoadField(NewField(name, node, field));
        }

        /// <summary>
        /// Ties the pane built for the selected ply to its picker.
        /// </summary>
        public void AttachField(Grid field, string selected, PlyPicker picker)
        {
            FieldMgr mgr = FindFieldMgr(picker.TargetViewable + "PlyPickerPane");
            // Nothing happens when no pane was built for this picker.
            if (mgr != null)
            {
                mgr.Host = picker;
                mgr.Code = selected;
            }
        }

        public void UpdateField(Grid field, string targetViewable, string selected, string sourceViewMgr, string fieldName, bool visible, int width, PlyPicker picker)
        {
            // Building comes first, because AttachField looks up the pane that BuildField creates.
            BuildField(field, targetViewable, selected, sourceViewMgr, fieldName, visible, width, picker);
            AttachField(field, selected, picker);
        }
    }
}
