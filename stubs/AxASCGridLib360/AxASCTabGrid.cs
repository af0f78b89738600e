// Stand-in for AxASCGridLib360 (the ActiveX wrapper of the ASC tab grid, a COM control): a plain stand-in.
// The class id is made up, so creating the control fails here as it does wherever the grid is not installed.
using System;

namespace AxASCGridLib360
{
    public class _DASCTabGridEvents_ValueChangedEvent
    {
    }

    public class _DASCTabGridEvents_CopyVarLiveLinkEvent
    {
        public string variable;

        public _DASCTabGridEvents_CopyVarLiveLinkEvent(string variable)
        {
            this.variable = variable;
        }
    }

    public delegate void _DASCTabGridEvents_ValueChangedEventHandler(object sender, _DASCTabGridEvents_ValueChangedEvent e);

    public delegate void _DASCTabGridEvents_CopyVarLiveLinkEventHandler(object sender, _DASCTabGridEvents_CopyVarLiveLinkEvent e);

    public class AxASCTabGrid : System.Windows.Forms.AxHost
    {
        public AxASCTabGrid() : base("6f1c2a5e-3b7d-4e29-9a41-0d8e5c7b2f13")
        {
        }

        public event _DASCTabGridEvents_ValueChangedEventHandler ValueChanged;

        public event _DASCTabGridEvents_CopyVarLiveLinkEventHandler CopyVarLiveLink;
    }
}
