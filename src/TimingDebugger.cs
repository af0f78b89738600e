/*
 * Records a flat list of tagged begin and end timestamps, and when Ctrl+F8 is pressed in a
 * registered element, shows them as an indented, nested report in a read-only text box in a new
 * owned window. Begin and end calls must pair like brackets, because each end matches the most
 * recent unmatched begin. While IsTurnedOn returns false, every public method returns before
 * touching the list or attaching handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Odf2Xaml
{
    public static class TimingDebugger 
    {
        private static List<TimingItem> _timings;

        /// <summary>
        /// Creates the list on first access.
        /// </summary>
        private static List<TimingItem> Timings 
        {
            get 
            {
                if (_timings == null) _timings = new List<TimingItem>();
                return _timings;
            }
        }

        /// <summary>
        /// Every public method checks this first.
        /// </summary>
        private static bool IsTurnedOn { get { return false; } }

        public static void BeingTimingBlock(string tag) 
        {
            if (!IsTurnedOn) return;

            Timings.Add(new TimingItem(tag, false));
        }

        /// <summary>
        /// Records an end marker with no tag; the report pairs it with the latest open begin, not
        /// by tag.
        /// </summary>
        public static void EndTimingBlock() 
        {
            if (!IsTurnedOn) return;

            Timings.Add(new TimingItem(null, true));
        }

        public static void Reset() 
        {
            if (!IsTurnedOn) return;

            Timings.Clear();
        }

        /// <summary>
        /// Attaches the key handler so the report can be opened while this element has focus.
        /// </summary>
        public static void RegisterTimingReportKey(FrameworkElement element) 
        {
            if (!IsTurnedOn) return;

            if (element != null) 
            {
                element.PreviewKeyDown += element_PreviewKeyDown;
                element.Unloaded += element_Unloaded;
            }
        }

        private static void element_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private static void element_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+F8 does nothing.
            if (e.Key == Key.F8 && Keyboard.Modifiers == ModifierKeys.Control) 
            {
                var sb = new StringBuilder();

                // The stack holds the begins that are still open, and its depth sets the tab
                // indentation. For begin A, begin B, end, end, A is at depth 0, B at 1, B's end at
                // 1 and A's end at 0.
                var stack = new Stack<TimingItem>();

                foreach (var timing in _timings) 
                {
                    if (!timing.IsEnd) 
                    {
                        for (int i = 0; i < stack.Count; i++) sb.Append('\t');

                        sb.Append("BEGIN ")
                            .Append(timing.Tag)
                            .Append(" @ ")
                            .Append(timing.Time.ToString("hh:mm:ss fff"));
                        stack.Push(timing);
                    }
                    else 
                    {
                        // An end with no open begin writes only an empty line.
                        if (stack.Count > 0) 
                        {
                            var parent = stack.Pop();

                            for (int i = 0; i < stack.Count; i++) sb.Append('\t');

                            // The total is the end time minus its matched begin time, so a begin
                            // at 10:00:00 100 and an end at 10:00:00 350 give 250.
                            sb.Append("End ")
                                .Append(timing.Tag)
                                .Append(" @ ")
                                .Append(timing.Time.ToString("hh:mm:ss fff"))
                                .Append(", Total ms: ")
                                .Append((timing.Time - parent.Time).TotalMilliseconds);
                        }
                    }

                    sb.AppendLine();
                }

                var tb = new System.Windows.Controls.TextBox() 
                { Text = sb.ToString(), AcceptsReturn = true, 
                    VerticalScrollBarVisibility= ScrollBarVisibility.Auto, 
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    IsReadOnly = true
                };

                // The owner is the window that contains the element that received the key.
                var window = new Window() { Content= tb, Owner = Window.GetWindow(sender as UIElement) };
                window.Show();
            }
        }

        private class TimingItem
        {
            public string Tag { get; private set; }

            public DateTime Time { get; private set; }

            public bool IsEnd { get; private set; }

            public TimingItem(string tag, bool isEnd)
            {
                this.Tag = tag;
                this.IsEnd = isEnd;

                // The time is stamped at construction, so it is the moment of the begin or end
                // call.
                this.Time = DateTime.Now;
            }
        }
    }
}
