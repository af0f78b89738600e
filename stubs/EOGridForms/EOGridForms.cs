// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.EOGridForms): the equation-oriented variable
// forms that the EO grid widget embeds. A plain stand-in: empty WPF user controls.
using System.Windows.Controls;

namespace AspenTech.AspenHysys.EOGridForms
{
    public class EOVariableForm : UserControl
    {
        public void OnClosed() { }
    }

    public class EOEmbedVariableGrid : UserControl
    {
        public void OnClosed() { }
    }

    public class EOSensitiveForm : UserControl
    {
        public void OnClosed() { }
    }
}
