// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure): the WPF control of the host
// that the widget library uses; a plain stand-in.
using System.Windows.Controls;

namespace AspenTech.AspenHysys.Infrastructure
{
    /// <summary>The host's screen that a form sits in.</summary>
    public class HysysScreenControl : UserControl
    {
    }
}
