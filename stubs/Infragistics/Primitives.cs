// Stand-in for Infragistics (Infragistics.Controls.Primitives, the third-party WPF controls): UniformGrid, used
// as an items panel; it lays out as the WPF uniform grid does.
namespace Infragistics.Controls.Primitives
{
    public class UniformGrid : System.Windows.Controls.Primitives.UniformGrid
    {
    }
}
