using System;
namespace Odf2Xaml
{
    class SCContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// the Action that do work after context menu is close if the menu item's work has no dialog or 
        /// the dialog work in new style
        /// </summary>
        public System.Action DoClosedAction { get; set; }
        protected override void OnClosed(System.Windows.RoutedEventArgs e)
        {
            // The base close handling runs first, so the menu is already closed when
            // DoClosedAction starts.
            base.OnClosed(e);
            if(DoClosedAction != null)
            {
                DoClosedAction.Invoke();
            }
        }
    }
}
