using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    /// <summary>
    /// Base of the tree widgets. A derived tree returns its items from LoadTree as
    /// &lt;root&gt;&lt;item value="..." name="..."&gt;...nested items...&lt;/item&gt;&lt;/root&gt; (or fills the tree itself and returns null);
    /// each item shows its name and carries its value in Tag. Selecting an item calls ItemSelected, which sends the
    /// item's value to TargetMoniker (SendData) unless the derived tree overrides it.
    /// </summary>
    public class TreeView : OdfWidget
    {
        /// <summary>
        /// WPF's internal TreeView.IsSelectionChangeActive, set around a change of selection that must not raise SelectedItemChanged.
        /// </summary>
        public static PropertyInfo IsSelectionChangeActiveProperty =
            typeof(System.Windows.Controls.TreeView).GetProperty("IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Set both by a selection change and by UpdateStates, so it can name an item before
        /// SelectedItemChanged has reported it.
        /// </summary>
        protected TreeViewItem _currentitem;
        protected TreeViewItem oldSelectedItem;
        protected IEnumerable selectedItems;     // the selected items of a multi-selection tree; null for a single selection

        public TreeView()
        {
            _control = new System.Windows.Controls.TreeView();
            ((System.Windows.Controls.TreeView)_control).SelectedItemChanged += TreeView_SelectedItemChanged;
            // Loaded can fire more than once; the _bLoaded check in the handler builds the tree
            // only the first time.
            Loaded += new RoutedEventHandler(TreeView_Loaded);
        }

        public string RootMoniker { get; set; }
        public string TrackSpecMoniker { get; set; }
        public string AttachmentType { get; set; }

        public virtual ViewableReqType DataType
        {
            get { return ViewableReqType.GET_VALUE; }
        }

        protected virtual string LoadTree()
        {
            return null;
        }

        protected virtual void ItemSelected()
        {
            if (_currentitem != null)
                SendData((string)_currentitem.Tag);
        }

        /// <summary>
        /// Selects the item whose value the TargetMoniker holds and shows it.
        /// </summary>
        protected virtual void DefaultSelection()
        {
            UpdateStates();
            ExpandInheritNodes();
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
                return;

            WidgetLoaded();
            // A null result means the derived tree filled Items itself, so no XML is parsed.
            string tree = LoadTree();
            if (tree != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(tree);
                AddItems(((System.Windows.Controls.TreeView)_control).Items, doc.DocumentElement);
            }
            // This runs while _bLoaded is still false, so the selection it makes only records
            // _currentitem and sends nothing back to TargetMoniker.
            DefaultSelection();
            ApplyBackgroundColor(null);
            _bLoaded = true;
        }

        private void AddItems(ItemCollection items, XmlNode parent)
        {
            foreach (XmlNode node in parent.SelectNodes("item"))
            {
                TreeViewItem item = new TreeViewCustomItem();
                // An item without a name or value attribute throws here, since Attributes returns
                // null for a missing attribute.
                item.Header = node.Attributes["name"].Value;
                item.Tag = node.Attributes["value"].Value;
                items.Add(item);
                AddItems(item.Items, node);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Keeps the previous item for derived trees that compare old and new selections.
            oldSelectedItem = _currentitem;
            _currentitem = e.NewValue as TreeViewItem;
            // Before loading ends, selection changes are only tracked, never passed to
            // ItemSelected.
            if (_bLoaded)
                ItemSelected();
        }

        /// <summary>
        /// Selects the item whose value is the one at TargetMoniker.
        /// </summary>
        protected void UpdateStates()
        {
            // With no target, or the ":SubViewMgr.0" target, nothing is selected.
            if (TargetMoniker == null || TargetMoniker == ":SubViewMgr.0")
                return;

            string value = GetTextData(TargetMoniker, ViewableReqType.GET_VALUE);
            TreeViewItem item = FindItem(((System.Windows.Controls.TreeView)_control).Items, value);
            // Skipping the current item avoids setting IsSelected again; setting it raises
            // SelectedItemChanged, which calls ItemSelected once loaded.
            if (item != null && item != _currentitem)
            {
                _currentitem = item;
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Depth-first, parents before children; when several items share a value, the first one in
        /// that order wins, and null is returned when none matches.
        /// </summary>
        private TreeViewItem FindItem(ItemCollection items, string value)
        {
            foreach (TreeViewItem item in items)
            {
                if ((item.Tag as string) == value)
                    return item;
                TreeViewItem found = FindItem(item.Items, value);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Turns a reply of the host (&lt;OptList&gt;&lt;Option value="..."&gt;text&lt;/Option&gt;...) into the tree document
        /// LoadTree returns, one item per option, named by its text or else its value (null when the host has nothing).
        /// </summary>
        protected string ConvertString(string reply)
        {
            if (string.IsNullOrEmpty(reply))
                return null;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reply);
            XmlDocument tree = new XmlDocument();
            tree.LoadXml("<root/>");
            // The "//" path finds OptList/Option at any depth of the reply, in document order.
            foreach (XmlNode option in doc.SelectNodes("//OptList/Option"))
            {
                string value = option.Attributes["value"].Value;
                XmlElement item = tree.CreateElement("item");
                item.SetAttribute("value", value);
                // An option with empty text is named by its value, so <Option value="A"/> gives an
                // item named "A".
                item.SetAttribute("name", option.InnerText != "" ? option.InnerText : value);
                tree.DocumentElement.AppendChild(item);
            }
            return tree.OuterXml;
        }

        /// <summary>
        /// Expands the ancestors of the current item so that it shows.
        /// </summary>
        protected void ExpandInheritNodes()
        {
            if (_currentitem == null)
                return;
            // A top-level item's Parent is the TreeView control, not a TreeViewItem, so the loop
            // stops there.
            TreeViewItem parent = _currentitem.Parent as TreeViewItem;
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.Parent as TreeViewItem;
            }
        }
    }
}
