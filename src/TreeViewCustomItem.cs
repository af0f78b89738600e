/*
 * Changes how tree items react to clicks and focus, so that items with children can take focus but
 * do not stay selected. A click on such an item is marked handled. A focused item with children is
 * deselected while the parent tree's selection-change flag is temporarily set. On the keyboard
 * path, focus then moves to the deepest last descendant of a previous sibling, expanding the way
 * down, searching upward through ancestors when no previous sibling exists.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Odf2Xaml;

namespace System.Windows.Controls
{
    public class TreeViewCustomItem : TreeViewItem
    {
        protected TreeView ParentTreeView
        {
            get
            {
                // Climbs from the logical parent through each owning ItemsControl until a TreeView
                // is found, and returns null for an item outside any tree.
                for (ItemsControl parent = this.Parent as ItemsControl;
                    parent != null;
                    parent = ItemsControl.ItemsControlFromItemContainer(parent))
                {
                    TreeView parentTV = parent as TreeView;
                    if (parentTV != null) return parentTV;
                }
                
                return null;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && IsEnabled)
            {
                bool wasFocused = this.IsFocused;
                // Marking the event handled stops the base handler at the end from focusing or
                // selecting an item that has children.
                if (Items.Count > 0)
                {
                    e.Handled = true;// if there're subitems, don't let base class change focus after this point
                }
                else if (Focus())  // if we couldn't change focus, don't try to change selection.
                {
                    if (wasFocused) // if it was already focused, the base class won't fire the event, but we need it to
                    {
                        RoutedPropertyChangedEventArgs<object> args =
                            new RoutedPropertyChangedEventArgs<object>(null, this, TreeView.SelectedItemChangedEvent);
                        this.RaiseEvent(args);
                        e.Handled = true;
                    }
                    else if (!IsSelected)//the base class won't set a selected item to selected.
                        e.Handled = true;
                }
            }
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // The base call runs first; an item with children that is selected afterwards is
            // deselected again.
            if (IsSelected && Items.Count > 0)
            {
                DeSelectWithoutFiringEvent();
            }
        }

        protected void DeSelectWithoutFiringEvent()
        {
            // While the mouse is captured within the item, only the selection is cleared;
            // otherwise focus is also moved away.
            if (!IsMouseCaptureWithin)
                KeyboardDeSelectWithoutFiringEvent();
            else
                MouseDeSelectWithoutFiringEvent();
        }

        protected void MouseDeSelectWithoutFiringEvent()
        {
            TreeView pTV = ParentTreeView;
            if (pTV != null)
            {
                
                // Saves the flag, sets it true around the IsSelected change and then restores the
                // saved value; nothing happens outside a tree.
                object oldValue = Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.GetValue(pTV, null);
                Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.SetValue(pTV, true, null);
                IsSelected = false;
                Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.SetValue(ParentTreeView, oldValue, null);
            }
        }

        protected void KeyboardDeSelectWithoutFiringEvent()
        {
            TreeView pTV = ParentTreeView;
            if (pTV != null)
            {
                
                object oldValue = Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.GetValue(pTV, null);
                Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.SetValue(pTV, true, null);
                IsSelected = false;
                Odf2Xaml.TreeView.IsSelectionChangeActiveProperty.SetValue(ParentTreeView, oldValue, null);

                // A top-level item searches among the tree's items. A nested item starts from its
                // parent, which must be a TreeViewItem for the cast to hold.
                if(this.Parent == pTV)
                {
                    keepFocusMainTree(this);
                    return;
                }
                keepFocusTreeParent((TreeViewItem)this.Parent);
            }
        }

        protected void keepFocusTreeParent(TreeViewItem subItemTree)
        {
            TreeViewItem currItem = null;
            FrameworkElement child = this;
            // Walks up from this item to the ancestor that is a direct child of subItemTree; on
            // the first call, that ancestor is this item itself.
            while (child.Parent != subItemTree)
                child = (FrameworkElement)child.Parent;
            int indexOfSubIt = subItemTree.Items.IndexOf(child);

            //there is brother item before current subItemTree
            if (indexOfSubIt > 0)
            {
                // Descends through the last child at each level, expanding as it goes. If previous
                // sibling A has children A1 and A2, and A2 has A2a, focus lands on A2a. Items are
                // cast directly, so they must be TreeViewItem containers.
                currItem = (TreeViewItem)subItemTree.Items.GetItemAt(indexOfSubIt - 1);
                if (currItem.HasItems)
                {
                    do
                    {
                        currItem.ExpandSubtree();
                        int count = currItem.Items.Count;
                        currItem = (TreeViewItem)currItem.Items.GetItemAt(count - 1);
                    } while (currItem.HasItems);

                }
                currItem.Focus();
                ParentTreeView.Focus();
                return;
            }

            //the parent include subItemTree is TreeView, can't set focus before TreeView
            if (subItemTree.Parent is TreeView)
            {
                // With no previous sibling and a top-level subItemTree, the search continues among
                // the tree's own items; otherwise the next step repeats it from subItemTree's
                // parent item.
                keepFocusMainTree(subItemTree);
                return;
            }

            keepFocusTreeParent((TreeViewItem)subItemTree.Parent);
        }

        protected void keepFocusMainTree(TreeViewItem subItemTree)
        {
            TreeView pTree = (TreeView)subItemTree.Parent;
            // An index of 0 or -1 means there is no previous top-level item, so focus stays where
            // it is.
            int indexOfSubIt = pTree.Items.IndexOf(subItemTree);

            //there is brother item before current sub
            if (indexOfSubIt > 0)
            {
                TreeViewItem currItem = null;                
                currItem = (TreeViewItem)pTree.Items.GetItemAt(indexOfSubIt - 1);
                if (currItem.HasItems)
                {
                    do
                    {
                        currItem.ExpandSubtree();
                        int count = currItem.Items.Count;
                        currItem = (TreeViewItem)currItem.Items.GetItemAt(count - 1);
                    } while (currItem.HasItems);
                }


                currItem.Focus();
                pTree.Focus();
            }
        }
    }
}
