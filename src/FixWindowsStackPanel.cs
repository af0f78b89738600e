using System.Windows;
using System.Windows.Controls;

namespace Odf2Xaml
{
}
