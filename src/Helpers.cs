/*
 * Wraps a native window handle as an IWin32Window, so Windows Forms calls that take an owner
 * window can use it.
 */
using System.Windows.Forms;

namespace Odf2Xaml
{
    public class WinOwnerWindow : IWin32Window
    {
        private nint _handle;

        public WinOwnerWindow(nint handle)
        {
            _handle = handle;
        }

        nint IWin32Window.Handle => _handle;
    }
}
