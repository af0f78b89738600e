/*
 * A DataGrid text column whose display cells show the bound text beside a small browse button;
 * clicking the button hands the cell to the column's OdfMatrix. GenerateElement wraps the base
 * text element in a two-column Grid and rebinds its text with the column's XPath against the row
 * item. It also enables or disables the cell from an isEnable attribute in the row XML. One click
 * handler is shared by all generated buttons, which are kept in _buttons so the finalizer can
 * detach it. BrowseButton depends on the button's parent being that Grid and the Grid's parent
 * being the DataGridCell.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;


namespace Odf2Xaml
{
    public class OdfDataGridTextWithBrowseColumn : DataGridTextColumn
    {
        /// <summary>
        /// Every button GenerateElement has created; entries are only added, and are cleared in the
        /// finalizer.
        /// </summary>
        private List<System.Windows.Controls.Button> _buttons = null;
        private ImageSource _browseButtonIcon = null;
        /// <summary>
        /// Created once so the same delegate instance can later be removed from every button.
        /// </summary>
        private RoutedEventHandler _clickHandler = null;

        /// <summary>
        /// Receives browse requests from BrowseButton; it has to be set before any button is
        /// clicked.
        /// </summary>
        public Matrix OdfMatrix { get; set; }
        public ImageSource BrowseButtonIcon
        {
            get { return this._browseButtonIcon; }
            set { this._browseButtonIcon = value; }
        }
        
        ~OdfDataGridTextWithBrowseColumn()
        {
            if (this._buttons != null)
            {
                foreach (System.Windows.Controls.Button b in this._buttons)
                {
                    b.Click -= this._clickHandler;
                }

                this._buttons.Clear();
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // For a text column this is a TextBlock, which later code relies on when it sets Text.
            FrameworkElement fe = base.GenerateElement(cell, dataItem);

            Grid grid = new Grid();
            ColumnDefinition cd0 = new ColumnDefinition();
            ColumnDefinition cd1 = new ColumnDefinition();

            // The browse button gets a fixed 16-unit column; the first column takes the remaining
            // width.
            cd1.Width = new GridLength(16);

            grid.ColumnDefinitions.Add(cd0);
            grid.ColumnDefinitions.Add(cd1);

            System.Windows.Style style = this.CellStyle;
            // Copies only the XPath and sets the row item as Source, so the text is read from the
            // XML item itself; without a base binding the base element's own text stays.
            Binding textBinding = new Binding();
            Binding baseBinding = (Binding)this.Binding;
            if (baseBinding != null)
            {
                textBinding.XPath = baseBinding.XPath;
                textBinding.Source = dataItem;
                fe.SetBinding(TextBlock.TextProperty, textBinding);
            }

            // check the root content of the cell, it might have new content
            System.Windows.Controls.TextBox textBox = cell.Content as System.Windows.Controls.TextBox;
            // If the cell still holds a TextBox with text from editing, that text replaces the
            // bound text so the typed value stays visible.
            if (textBox != null && textBox.Text.Length > 0)
            {
                (fe as TextBlock).Text = textBox.Text;
            }
            
            System.Windows.Controls.Button button = new System.Windows.Controls.Button();
            button.Name = "BrowseButton";
            // Hidden keeps the button's layout space; nothing in this class makes it visible.
            button.Visibility = Visibility.Hidden;
            if (this.BrowseButtonIcon != null)
            {
                Image img = new Image();
                img.Source = this.BrowseButtonIcon;

                button.Content = img;
            }
            else
            {
                TextBlock tb = new TextBlock();
                // With no icon set, the button shows a horizontal ellipsis character.
                tb.Text = "\u2026";
                tb.FontSize = 12;
                tb.VerticalAlignment = VerticalAlignment.Bottom;
                button.Content = tb;
            }

            button.Width = 15;
            
            if (this._clickHandler == null)
                this._clickHandler = new RoutedEventHandler(this.BrowseButton);
            button.Click += this._clickHandler;

            if (this._buttons == null)
                this._buttons = new List<System.Windows.Controls.Button>();
            this._buttons.Add(button);

            grid.Children.Add(fe);
            grid.Children.Add(button);

            fe.SetValue(Grid.ColumnProperty, 0);
            button.SetValue(Grid.ColumnProperty, 1);

            // The cell stays enabled unless the row is XML, the node at the column's
            // SortMemberPath exists, and its isEnable attribute is present and not "true" in any
            // letter case; isEnable="False" disables it and "TRUE" enables it.
            XmlNode node = cell.DataContext as XmlNode;
            if (node == null)
            {
                cell.IsEnabled = true;
                return grid;
            }

            XmlNode subNode = node.SelectSingleNode(cell.Column.SortMemberPath);
            if (subNode == null || subNode.Attributes["isEnable"] == null)
            {
                cell.IsEnabled = true;
                return grid;
            }

            if (subNode.Attributes["isEnable"].Value.ToLower() == "true")
            {
                cell.IsEnabled = true;
                return grid;
            }

            cell.IsEnabled = false;
            return grid;
        }
        /// <summary>
        /// Walks up from the button to the Grid and then to the DataGridCell; if any step has a
        /// different type, it returns without doing anything.
        /// </summary>
        public void BrowseButton(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
                return;

            FrameworkElement cell = button.Parent as FrameworkElement; // Grid
            if (cell == null)
                return;

            DataGridCell dataGridCell = cell.Parent as DataGridCell; // DataGridCell
            if (dataGridCell == null)
                return;

            OdfMatrix.BrowseButton(dataGridCell);
        }
    }
}
