/*
 * Combo box for an attachment name. Delete clears a non-editable selection and sends the empty
 * text. Every send is followed by Message, prefixed with the moniker of the object selected in the
 * nearest TargetWidget when there is one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Odf2Xaml
{
    public class AttachmentName : ComboBox
    {
        public AttachmentName()
        {
            (_control as System.Windows.Controls.ComboBox).PreviewKeyDown += 
                new System.Windows.Input.KeyEventHandler(AttachmentName_PreviewKeyDown);
        }

        private void AttachmentName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var ctrl = (sender as System.Windows.Controls.ComboBox);
                // Editable boxes return early and leave Delete to the text box.
                if (ctrl.IsEditable)
                {
                    return;
                }  

                ctrl.SelectedIndex = -1;
                ctrl.Text = string.Empty;
                SendText();
                // Marking the key as handled stops it from reaching the combo box's own key
                // handling.
                e.Handled = true;
            }
        }

        protected override void SendData(string data)
        {
            base.SendData(data);
            if (!string.IsNullOrEmpty(Message))
            {
                SendMessage(Message);
            }
        }

        private void SendMessage(string moniker)
        {
            if (TargetWidget != null)
            {
                OdfWidget widget = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                if (widget != null)
                {
                    string referenced = null;
                    // MatrixBase and ListBox widgets report SelectedObjectMoniker; any other
                    // widget reports ReferencedMoniker.
                    if (widget is MatrixBase)
                    {
                        referenced = (widget as MatrixBase).SelectedObjectMoniker;
                    }
                    else if (widget is ListBox)
                    {
                        referenced = (widget as ListBox).SelectedObjectMoniker;
                    }
                    else
                    {
                        referenced = widget.ReferencedMoniker;
                    }
                    // The message is prefixed only when a non-empty moniker came back; otherwise
                    // it is sent unchanged.
                    if (!string.IsNullOrEmpty(referenced))
                    {
                        moniker = PrefixMoniker(moniker, referenced);
                    }
                }
            }

            _fieldmgr.SendMessage(moniker);
        }
    }
}
