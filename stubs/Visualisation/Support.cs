// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Support):
// a plain stand-in, not the real library. The context-menu actions a control offers and the arguments of their events.
using System;
using System.Collections.Generic;

namespace AspenTech.Visualisation.Controls.Support
{
    /// <summary>A context-menu action; made with no arguments it is a separator.</summary>
    public class ActionMenu<T>
    {
        public ActionMenu()
        {
            Subitems = new List<ActionMenu<T>>();
        }

        public ActionMenu(string header, string id, EventHandler<DoActionEventArgs<T>> handler)
            : this(header, id, handler, true)
        {
        }

        public ActionMenu(string header, string id, EventHandler<DoActionEventArgs<T>> handler, bool enabled)
            : this()
        {
            Header = header;
            Id = id;
            Handler = handler;
            Enabled = enabled;
        }

        internal string Header { get; private set; }

        public string Id { get; private set; }

        public EventHandler<DoActionEventArgs<T>> Handler { get; private set; }

        public bool Enabled { get; private set; }

        public bool IsChecked { get; set; }

        public IList<ActionMenu<T>> Subitems { get; private set; }
    }

    /// <summary>Arguments of the event asking for a control's context-menu actions; handlers edit the list.</summary>
    public class GetActionsEventArgs<T> : EventArgs
    {
        public GetActionsEventArgs(IList<ActionMenu<T>> actions)
        {
            Actions = actions;
        }

        public IList<ActionMenu<T>> Actions { get; private set; }
    }

    /// <summary>Arguments of an action's handler: the action chosen.</summary>
    public class DoActionEventArgs<T> : EventArgs
    {
        public DoActionEventArgs(ActionMenu<T> menu)
        {
            Menu = menu;
        }

        public ActionMenu<T> Menu { get; private set; }
    }
}
