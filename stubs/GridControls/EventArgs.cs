// Stand-in for AspenTech.Engineering.GridControls.EventArgs (the AspenTech grid control library): the event
// arguments that GridControl hands to its virtual hooks, carrying what the handlers read.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AspenTech.Engineering.GridControls.EventArgs
{
    public class DefaultContextMenuEventArgs : System.EventArgs
    {
        internal DefaultContextMenuEventArgs(ContextMenu defaultContextMenu, DependencyObject sourceCell)
        {
            DefaultContextMenu = defaultContextMenu;
            SourceCell = sourceCell;
        }

        public ContextMenu DefaultContextMenu { get; private set; }

        /// <summary>The cell control the menu was opened on, or null.</summary>
        public DependencyObject SourceCell { get; private set; }

        public bool IsOpenFromGridCell { get { return SourceCell != null; } }
    }

    public class GridControlCellPopupEventArgs : System.EventArgs
    {
        internal GridControlCellPopupEventArgs(GridControlCell gridControlCell)
        {
            GridControlCell = gridControlCell;
        }

        public GridControlCell GridControlCell { get; private set; }
    }

    public class GridControlCopyEventArgs : System.EventArgs
    {
        internal GridControlCopyEventArgs(IDictionary<string, object> clipboardContents)
        {
            ClipboardContents = clipboardContents;
        }

        /// <summary>Data format name to data; what is left here after the hook goes to the clipboard.</summary>
        public IDictionary<string, object> ClipboardContents { get; private set; }
    }

    public class GridControlPastingEventArgs : CancelEventArgs
    {
        internal GridControlPastingEventArgs(IList<string[]> pastingData)
        {
            PastingData = pastingData;
        }

        /// <summary>The pasted rows, each split into cell texts.</summary>
        public IList<string[]> PastingData { get; private set; }

        /// <summary>Set by a handler that first changes the table: the paste is then done again afterwards.</summary>
        public bool ShouldDelayPasting { get; set; }
    }
}
