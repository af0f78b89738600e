/*
 * Shows a WPF dialog with one checkbox per string in the first list, each set from the integer at
 * the same position in the second list. After the dialog closes, the caller checks GetOK to tell
 * Unfilter apart from OK, and GetResult writes 1 or 0 back into the selection list, matched by
 * position. Select and Unselect change only enabled boxes.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Odf2Xaml
{
    /// <summary>
    /// Interaction logic for FilterDialog.xaml
    /// </summary>
    public partial class FilterDialog : Window
    {
        /// <summary>
        /// Starts true and only Unfilter_Click clears it, because both closing buttons set
        /// DialogResult to true.
        /// </summary>
        bool _OK;

        public FilterDialog(ArrayList enumlist, ArrayList filterselection)
        {
            InitializeComponent();
            
            _OK = true;
            
            // filterselection must hold a boxed int at every index of enumlist, or the cast or the
            // indexing throws.
            for (int i = enumlist.Count, j = 0; j < i; j++)
            {
                string str = (string)enumlist[j];
                int val = (int)filterselection[j];
                AddItem(str, val);
            }
        }

        public bool GetOK()
        {
            return _OK;
        }

        public void GetResult(ArrayList filterselection)
        {
            int i = 0;
            foreach (ListViewItem item in list.Items)
            {
                CheckBox check = (CheckBox)item.Content;
                // Disabled boxes are written as well, so an entry that came in as -1 goes back as
                // 1.
                filterselection[i] = check.IsChecked.Value ? 1 : 0;

                i = i + 1;
            }
        }

        private void AddItem(string entry, int value)
        {
            CheckBox check = new CheckBox();
            if (Global.resourcedictionary != null)
            {
                check.Template = Global.resourcedictionary["TemplateForCheckBox"] as ControlTemplate;
                check.Style = Global.resourcedictionary["CheckBox"] as Style;
            }
            check.Content = entry;
            // The "Label" entry is hidden but still takes up a row, so positions stay aligned with
            // filterselection.
            if (entry.Equals("Label"))
            {
                check.Visibility = Visibility.Hidden; 
            }
            // For example, 2 gives checked, 0 gives unchecked, and -1 gives checked and disabled.
            check.IsChecked = (value != 0);
            if (value < 0)
            {
                check.IsEnabled = false;
            }
                 
            ListViewItem item = new ListViewItem();
            item.Content = check;
            list.Items.Add(item);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Unfilter_Click(object sender, RoutedEventArgs e)
        {
            _OK = false;
            this.DialogResult = true;
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListViewItem item in list.Items)
            {
                CheckBox check = (CheckBox)item.Content;
                // Disabled boxes are skipped, so entries that came in with a negative value stay
                // checked.
                if (check.IsEnabled)
                {
                   check.IsChecked = true;   
                }
            }
        }

        private void Unselect_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListViewItem item in list.Items)
            {
                CheckBox check = (CheckBox)item.Content;
                if (check.IsEnabled)
                {
                    check.IsChecked = false;
                }
            }
        }
    }
}
