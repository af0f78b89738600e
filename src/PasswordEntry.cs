/*
 * Exposes PasswordBox under a second name, adding no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Odf2Xaml
{
    public class PasswordEntry : PasswordBox
    {
        public PasswordEntry()
        {
        }
    }
}
