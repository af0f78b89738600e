/*
 * Scrolls a tree view item into view and focuses it, using the first virtualizing stack panel
 * found below the item's parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;

namespace Odf2Xaml
{
	public static class TreeViewHelper
	{
		public static void BringIntoView(TreeViewItem item)
		{
			if (item == null)
				return;

			// If the parent is not an ItemsControl or has no such panel, nothing happens, and the
			// item is not focused either.
			var visualParent = item.Parent as ItemsControl;
			if (visualParent != null)
			{
				var panel = FindVisualChild<VirtualizingStackPanel>(visualParent);
				if (panel != null)
				{
					panel.BringIndexIntoViewPublic(visualParent.Items.IndexOf(item));
					item.Focus();
				}
			}
		}

		/// <summary>
		/// Depth-first search that tests each child before descending into it; returns null when
		/// nothing matches.
		/// </summary>
		private static T FindVisualChild<T>(Visual visual) where T : Visual
		{
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
			{
				var child = (Visual)VisualTreeHelper.GetChild(visual, i);
				if (child != null)
				{
					T vchild = child as T;
					if (vchild != null)
						return vchild;
					T grandchild = FindVisualChild<T>(child);
					if (grandchild != null)
						return grandchild;
				}
			}

			return null;
		}

	}
}
