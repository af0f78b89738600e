using AxASCGridLib360;
using System.Windows.Forms;

namespace Odf2Xaml
{
    /// WORKAROUND: In our architecture, ActiveX controls are presented to users as Windows Forms control.  Although this works, presently WPF and Winforms TAB navivation is broken.  
    /// Microsoft's recommended solution for this problem is that any winforms control will need to be responsible for processing Tab usage, from within the winforms control itself.
    /// For ASC Grid's specifically, we have need to override the basic IsInputKey method in ASC Grid in order to handle passing focus from the WPF frameworkelement to the winforms control
    /// in the ActiveXForm, and from the winforms control (when the last child has processed tab) back to the WPF framwork element.

    public class AxCustomASCTabGrid : AxASCTabGrid
    {
        /// <summary>
        /// Tab and the four arrow keys always count as input keys, so they reach this control
        /// instead of being used for dialog navigation. Every other key is left to the grid's own
        /// rule.
        /// </summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            // wpf handle tab itself. This should go before base.IsInput to avoid ASC Grid take over this Tab Key
            if (keyData == Keys.Tab || keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
                return true;

            return base.IsInputKey(keyData);
        }
    }
}
