/*
 * A tree picker that selects nodes by matching their numeric Tag and reports the tag of the chosen
 * node. When TargetMoniker is ":SubViewMgr.0", selection is tied to the builder's view state: the
 * view code selects the matching node on default selection and on each view update, and picking a
 * node sets the view state and refreshes the view. Otherwise the choice goes to ParentPicker if
 * one is set, or is written to TargetMoniker as an enum value. Nodes that have both children and a
 * header are treated as groups unless AllowRootNodeSelection is set: picking one expands it or
 * moves the selection into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Odf2Xaml;
using Infrastructure = AspenTech.AspenHysys.Infrastructure;


namespace Odf2Xaml
{
    public class PlyPickerTree : EnumerationTree
    {
        /// <summary>
        /// The last tag sent; a selection whose tag equals it is not sent again.
        /// </summary>
        string _lastSentOut;
        public PlyPicker ParentPicker { get; set; }
        public String AllowRootNodeSelection { get; set; }

        /// <summary>
        /// Write-only. The value is matched against each node's Tag through a recursive search, not
        /// against its position in the tree.
        /// </summary>
        public int SelectedIndex
        {
            set
            {
                System.Windows.Controls.TreeView tv = _control as System.Windows.Controls.TreeView;
                SelectItem(tv.Items, value);
            }
        }

        public String SelectedText
        {
            // Returns an empty string when no node is selected.
            get { return _currentitem != null ? (String)_currentitem.Tag : ""; }
        }

        override protected void DefaultSelection()
        {
            bool bFound = false;
            if (TargetMoniker == ":SubViewMgr.0")
            {
                long nValue = _fieldmgr.Builder.ViewCode(TargetViewable, _fieldmgr);

                // A view code of zero or less falls back to the base default selection.
                if (nValue > 0)
                {
                    ItemsControl ic = _control as ItemsControl;
                    SelectItem(ic.Items, nValue);
                    ExpandInheritNodes();
                    bFound = true;
                }
            }

            if (!bFound)
            {
                base.DefaultSelection();
            }
        }

        public override void UpdateView()
        {
            base.UpdateView();
            // The view-state selection is skipped until the control has finished loading.
            if (!_bLoaded)
            {
                return;
            }

            if (TargetMoniker == ":SubViewMgr.0")
            {
                long nValue = _fieldmgr.Builder.ViewCode(TargetViewable, _fieldmgr);

                if (nValue > 0)
                {
                    ItemsControl ic = _control as ItemsControl;
                    SelectItem(ic.Items, nValue);
                    ExpandInheritNodes();
                }
            }
        }

        /// <summary>
        /// Depth-first search. Each Tag is parsed as a 64-bit integer, so Tag "12" matches the
        /// value 12, and a non-numeric Tag reads as 0.
        /// </summary>
        private void SelectItem(ItemCollection items, long value)
        {
            foreach (TreeViewItem item in items)
            {
                long nValue = 0;
                Int64.TryParse((String)item.Tag, out nValue);
                if (nValue == value)
                {
                    item.IsSelected = true;
                    _currentitem = item;
                    break;
                }
                else
                {
                    if (item.HasItems)
                    {
                        SelectItem(item.Items, value);
                    }
                }
            }
        }

        override protected void ItemSelected()
        {
            if (_currentitem != null)
            {
                // A node with children and a header, when root selection is not allowed, is
                // treated as a group rather than as a value.
                if (_currentitem.HasItems && _currentitem.HasHeader && String.IsNullOrEmpty(AllowRootNodeSelection))
                {
                    // The previous selection was not one of this group's children. If the group is
                    // already open, the header itself was clicked, so selection moves to the first
                    // child; if not, the group is expanded.
                    if (_currentitem.Items.IndexOf(oldSelectedItem) == -1)
                    {
                        if (_currentitem.IsExpanded)
                        {
                            TreeViewItem first = (TreeViewItem)_currentitem.Items[0];

                            // already expanded, user just clicked the header, not the expand/collapse button
                            if (!ID.Equals("StrmCorrelationSetPlyPicker"))
                            {
                                first.IsSelected = true;
                            }
                        }
                        else
                        {
                            _currentitem.IsExpanded = true;
                        }
                    }
                    else if (_currentitem.IsExpanded && oldSelectedItem != null)
                    {
                        if (!ID.Equals("StrmCorrelationSetPlyPicker"))
                        {
                            oldSelectedItem.IsSelected = true;
                        }
                    }
                }
                else
                {
                    if (ID.Equals("StrmCorrelationSetPlyPicker"))
                    {
                        // For this ID, picking a leaf also marks its parent node as selected, and
                        // the parent is assumed to be a TreeViewItem.
                        TreeViewItem parent = (TreeViewItem)_currentitem.Parent;
                        parent.IsSelected = true;
                    }
                    // New value to send
                    string sResult = (String)_currentitem.Tag;

                    // we have a parent, let it know
                    if (ParentPicker != null)
                    {
                        ParentPicker.SelectionChanged(sResult, (String)_currentitem.Header);
                    }
                    else if (TargetMoniker == ":SubViewMgr.0")
                    {
                        if (_lastSentOut != sResult)
                        {
                            Int32 nRet = 0;
                            // A non-numeric tag becomes 0. The view is refreshed only when
                            // SetViewState returns true.
                            Int32.TryParse(sResult, out nRet);
                            _lastSentOut = sResult;
                            if (_fieldmgr.Builder.SetViewState(TargetViewable, nRet, _fieldmgr))
                                _fieldmgr.Builder.UpdateView();
                        }
                    }
                    else
                    {
                        // Check for no change. HYSYS does NOT do this check
                        if (_lastSentOut != sResult)
                        {
                            // The enum value is written only when it differs from the last value
                            // sent.
                            _fieldmgr.SetData(Infrastructure.ViewableReqType.VIZ_SETENUM, TargetMoniker, sResult);
                            _lastSentOut = sResult;
                        }
                    }
                }
            }
        }
    }
}
