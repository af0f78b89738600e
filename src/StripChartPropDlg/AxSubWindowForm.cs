/*
 * Wraps a raw window handle as an IWin32Window so that Windows Forms calls can take it as an
 * owner.
 */
using System;
using System.Windows.Forms;

namespace StripChartPropDlg
{
    public class WinOwnerWindow : IWin32Window
    {
        IntPtr _handle;

        public WinOwnerWindow(IntPtr handle)
        {
            _handle = handle;
        }

        IntPtr IWin32Window.Handle
        {
            get { return _handle; }
        }
    }

}
