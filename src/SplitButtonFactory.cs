/*
 * Defines SplitButtonItem, a plain data holder for one split-button entry: its text, message,
 * enabling moniker, fly-by description and enabled flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using Microsoft.Practices.Composite.Events;
using System.CodeDom;
using System.Runtime.ExceptionServices;
using System.Security; 
using System.Windows.Threading;

namespace Odf2Xaml
{
    public class SplitButtonItem
    {
        public string Text { get; set; }
        public string Message { get; set; }
        public string EnableMoniker { get; set; }
        public string FlyByDescription { get; set; }
        public bool Enabled { get; set; }
    }
}
