/*
 * Tree of attachments read from Folder and Level, with optional icon monikers; each item carries
 * its object key or handle text in Tag. Selecting an item passes that Tag to SetChild. The two
 * query methods return either the Tag of the current item or, when selectedItems is set, a
 * space-separated list built from every selected item.
 */
using System;
using System.Windows.Controls;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class AttachmentTree : TreeView
    {
        public override ViewableReqType DataType
        {
            get
            {
                return ViewableReqType.PropertyRead;
            }
        }

        public string Folder { get; set; }
        public string Level { get; set; }
        public string FolderIconMoniker { get; set; }
        public string LevelIconMoniker { get; set; }

        protected override string LoadTree()
        {
            string retVal = null;
            // With no Folder, ConvertString is given null.
            if (Folder != null)
            {
                retVal = _fieldmgr.GetAttachmentTree(Folder, Level, FolderIconMoniker, LevelIconMoniker);
            }

            return ConvertString(retVal);
        }

        protected override void ItemSelected()
        {
            // A selection is passed on only when a TrackSpecMoniker is configured.
            if (_currentitem != null && TrackSpecMoniker != null)
            {
                string key = _currentitem.Tag as string;
                _fieldmgr.SetChild(RootMoniker, TrackSpecMoniker, AttachmentType, key);
            }
        }

        public string GetSelectedAttachedNames()
        {
            // Without a multi-selection the current item's Tag is returned, or "" when there is no
            // current item or its Tag is not a string.
            if (selectedItems == null)
            {
                TreeViewItem item = (TreeViewItem)_currentitem;
                if (item != null && item.Tag is string)
                {
                    return (string)item.Tag;
                }
                return "";
            }
            else
            {
                string result = "";
                bool first = true;
                foreach (TreeViewItem item in selectedItems)
                {
                    if (first)
                        first = false;
                    else
                        result += " ";

                    string monikerStr = "";
                    // Each selected item contributes its full path from GetMoniker, e.g. "A/B A/C"
                    // for two children of an item named A.
                    GetMoniker(item, ref monikerStr);
                    
                    result += monikerStr;
                }
                return result;
            }
        }

        public void GetMoniker(TreeViewItem tvItem, ref string path)
        {
            // Recurses up the Parent chain. A top-level item (whose parent is the TreeView
            // control) starts the path with its own name, and each deeper level appends "/" and
            // its name. A Tag that is not a number gives handle 0.
            TreeViewItem _node = tvItem;

            if (_node.Parent is System.Windows.Controls.TreeView)
            {
                long handle = 0;
                long.TryParse((string)tvItem.Tag, out handle);
                path = _fieldmgr.GetAttachmentTreeObjectName(RootMoniker, handle);
                return;
            }

            Object parent = _node.Parent;
            GetMoniker(parent as TreeViewItem, ref path);

            long handle1 = 0;
            long.TryParse((string)tvItem.Tag, out handle1);
            string name = _fieldmgr.GetAttachmentTreeObjectName(RootMoniker, handle1);
            path = path + '/' + name;
        }

        public string SelectedItem()
        {
            string result = null;
            // Works like GetSelectedAttachedNames but joins the raw Tags with spaces instead of
            // paths; an empty selectedItems gives null rather than "".
            if (selectedItems == null)
            {
                TreeViewItem item = (TreeViewItem)_currentitem;
                if (item != null && item.Tag is string)
                {
                    return (string)item.Tag;
                }
                return "";
            }
            else
            {
                bool first = true;
                foreach (TreeViewItem item in selectedItems)
                {
                    string prop = (string)item.Tag;
                    if (first)
                        first = false;
                    else
                        result += " ";
                    result += prop;
                }
                return result;
            }
        }
    }
}
