/*
 * A read-only DataGrid template column whose cells show one button per line of text in an XML node
 * found by the column binding's XPath. The cell template is an ItemsControl in a one-column
 * UniformGrid, and each item is a button, or a label and button in a rounded border for the
 * "LabelImage" style. The ItemsControl's Loaded and DataContextChanged events rebuild the labels
 * from the row's XmlNode through ParseLabels. Each button's Loaded sets its enabled state, tooltip
 * and visibility from the same node. A click selects the cell and sends the node's "a" attribute
 * through the matrix, recording the button's index only for that call.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Xml;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Odf2Xaml
{
    public class OdfDataGridButtonColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// Matrix that clears selections and receives the command string on a button click.
        /// </summary>
        private MatrixBase _matrix;
        private ButtonInGridMatrixInfo _info;
        /// <summary>
        /// Starts null in each new instance, so every column builds its own template once in the
        /// constructor.
        /// </summary>
        private DataTemplate _template;

        public OdfDataGridButtonColumn(MatrixBase matrix, ButtonInGridMatrixInfo info, Binding columnbinding)
        {
            _matrix = matrix;
            _info = info;

            this.IsReadOnly = true;
            this.CanUserSort = false;
            // The binding XPath is stored as SortMemberPath and used as the node path relative to
            // each row, though sorting is turned off.
            this.SortMemberPath = columnbinding.XPath;
            if(_template == null)
            {
                _template = BuildOdfDataGridButtonDataTemplate(_info);
            }
            this.CellTemplate = _template;
        }

        private DataTemplate BuildOdfDataGridButtonDataTemplate(ButtonInGridMatrixInfo info)
        {
            DataTemplate template = new DataTemplate(typeof(DataGridCell));

            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ItemsControl));
            factory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(ctrl_Loaded));
            // Set on the ItemsControl so tooltips can still be shown while elements are disabled.
            factory.SetValue(ToolTipService.ShowOnDisabledProperty, true);
            FrameworkElementFactory factoryItemsPanel = new FrameworkElementFactory(typeof(Infragistics.Controls.Primitives.UniformGrid));
            factoryItemsPanel.SetValue(Infragistics.Controls.Primitives.UniformGrid.ColumnsProperty, 1);
            factoryItemsPanel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            // One column stacks the buttons vertically, one row per label.
            factory.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(factoryItemsPanel));

            //do not use direct item template as setter in the above factory, it will lose all the other setting like itempanel, the item container is other dot net class
            DataTemplate itemTemplate = new DataTemplate();
            
            FrameworkElementFactory factoryGrid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory btnElementFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
            btnElementFactory.SetValue(System.Windows.Controls.Button.MarginProperty, new Thickness(0, 1, 0, 1));
            btnElementFactory.SetValue(System.Windows.Controls.Button.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            btnElementFactory.AddHandler(System.Windows.Controls.Button.ClickEvent, new RoutedEventHandler(btn_Click));
            btnElementFactory.AddHandler(System.Windows.Controls.Button.LoadedEvent, new RoutedEventHandler(btn_Loaded));

            // "LabelImage" maps to CircularGraphicButton, "Image" to GraphicButton, and anything
            // else to Button. A missing resource or one that is not a Style leaves the default
            // style.
            if (Global.resourcedictionary != null)
            {
                String styleKey = "Button";

                if (info != null)
                {
                    if(info.ButtonStyle == "LabelImage")
                    {
                        styleKey = "CircularGraphicButton";
                    }
                    else if(info.ButtonStyle == "Image")
                    {
                        styleKey = "GraphicButton";
                    }
                }

                Style style = Global.resourcedictionary[styleKey] as Style;
                if (style != null)
                {
                    btnElementFactory.SetValue(FrameworkElement.StyleProperty, style);
                }
            }
            if (info != null)
            {
                // Any style containing "Image" shows an image from ImagePath instead of text.
                // ButtonStyle must be non-null whenever info is non-null, because Contains throws
                // on null.
                if(info.ButtonStyle.Contains("Image"))
                {
                    String path = info.ImagePath;
                    if (!String.IsNullOrEmpty(path))
                    {
                        FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                        image.SetValue(Image.SourceProperty, new ImageSourceConverter().ConvertFromString(path));
                        btnElementFactory.AppendChild(image);
                    }
                }
                else
                {
                    // An empty Binding binds the content to the item itself, which is the label
                    // string from ParseLabels.
                    btnElementFactory.SetValue(System.Windows.Controls.Button.ContentProperty, new Binding());
                }
            }
            else
            {
                btnElementFactory.SetValue(System.Windows.Controls.Button.ContentProperty, new Binding());
            }

            // For "LabelImage" the text is shown by a TextBlock beside the image button, and the
            // button margin is changed to 2.
            if(info !=null && info.ButtonStyle == "LabelImage")
            {
                FrameworkElementFactory borderElementFactory = new FrameworkElementFactory(typeof(Border));
                borderElementFactory.SetValue(Border.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                borderElementFactory.SetValue(Border.VerticalAlignmentProperty, VerticalAlignment.Center);
                borderElementFactory.SetValue(Border.BorderBrushProperty, Brushes.DarkGray);
                borderElementFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1));
                borderElementFactory.SetValue(Border.BackgroundProperty, Brushes.AliceBlue);
                borderElementFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
                borderElementFactory.SetValue(Border.MarginProperty, new Thickness(1));

                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
                stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                stackPanel.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Stretch);

                FrameworkElementFactory label = new FrameworkElementFactory(typeof(TextBlock));
                label.SetValue(TextBlock.TextProperty, new Binding());
                label.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
                label.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                label.SetValue(TextBlock.MarginProperty, new Thickness(4,0,2,0));

                btnElementFactory.SetValue(System.Windows.Controls.Button.MarginProperty, new Thickness(2));
                
                stackPanel.AppendChild(label);
                stackPanel.AppendChild(btnElementFactory);

                borderElementFactory.AppendChild(stackPanel);

                factoryGrid.AppendChild(borderElementFactory);
            }
            else
            {
                factoryGrid.AppendChild(btnElementFactory);
            }
            
            // Following the comment above, the item template is set as its own property instead of
            // through the factory.
            itemTemplate.VisualTree = factoryGrid;
            factory.SetValue(ItemsControl.ItemTemplateProperty, itemTemplate);


            template.VisualTree = factory;
            return template;  
        }

        /// <summary>
        /// Loaded fills the items for the first row, and the DataContextChanged subscription
        /// refills them whenever the row's data context changes.
        /// </summary>
        private void ctrl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ItemsControl).DataContextChanged+= ctrl_DataContextChanged;
            ItemsControl itemscontrol = sender as ItemsControl;
            XmlNode explicitnode = null;
            XmlNode node = itemscontrol.DataContext as XmlNode;
            if (node != null)
            {
                explicitnode = node.SelectSingleNode(SortMemberPath);
            }
            
            itemscontrol.ItemsSource = ParseLabels(explicitnode);
        }

        private void ctrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl itemscontrol = sender as ItemsControl;
            XmlNode explicitnode = null;
            XmlNode node = itemscontrol.DataContext as XmlNode;
            if (node != null)
            {
                explicitnode = node.SelectSingleNode(SortMemberPath);
            }

            itemscontrol.ItemsSource = ParseLabels(explicitnode);
        }

        /// <summary>
        /// A null node gives no buttons. Empty text gives no buttons when info is null, or when
        /// ButtonString is empty and the style contains "Label"; otherwise it gives one button
        /// labeled ButtonString or "". Non-empty text splits on CR and LF with empty parts dropped,
        /// so "Run\r\nStop" becomes ["Run","Stop"].
        /// </summary>
        private ObservableCollection<String> ParseLabels(XmlNode node)
        {
            if (node == null)
            {
                return new ObservableCollection<String>();
            }
            if (String.IsNullOrEmpty(node.InnerText))
            {
                if(_info == null)
                {
                    return new ObservableCollection<String>(); 
                }
                else 
                {
                    if(String.IsNullOrEmpty(_info.ButtonString) && _info.ButtonStyle.Contains("Label"))
                    {
                        return new ObservableCollection<String>();
                    }
                    else
                    {
                        return new ObservableCollection<string>(new String[]{_info.ButtonString??String.Empty});
                    }
                }
            }
            return new ObservableCollection<string>(node.InnerText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private void btn_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            // The row node comes from the enclosing ItemsControl, found through
            // OdfWidget.FindAncestor, because the button's own DataContext is only its label
            // string.
            ItemsControl itemscontrol = OdfWidget.FindAncestor<ItemsControl>(btn);
            XmlNode node = itemscontrol?.DataContext as XmlNode;
            if (node != null)
            {
                XmlNode explicitnode = node.SelectSingleNode(SortMemberPath);
                if (explicitnode != null)
                {
                    // A button is enabled unless isEnable is exactly "false". A missing node hides
                    // the button but keeps its space, since Hidden is used rather than Collapsed.
                    if (explicitnode.Attributes["isEnable"] != null && explicitnode.Attributes["isEnable"].Value == "false")
                    {
                        btn.IsEnabled = false;
                    }
                    else
                    {
                        btn.IsEnabled = true;
                    }
                    // set flyby annotation
                    if(_info != null && !String.IsNullOrEmpty(_info.FlyByDescription))
                    {
                        btn.SetValue(ToolTipService.ToolTipProperty, _info.FlyByDescription);
                    }
                    btn.Visibility = Visibility.Visible;
                }
                else
                {
                    btn.IsEnabled = false;
                    btn.Visibility = Visibility.Hidden;
                }
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            DataGridCell dataCell = OdfWidget.FindAncestor<DataGridCell>(btn);
            if (dataCell != null) // the dataCell is null if click a button which is in tooltip
            {
                _matrix.ClearSelections();
                dataCell.IsSelected = true;
            }
            ItemsControl itemscontrol = OdfWidget.FindAncestor<ItemsControl>(btn);
            XmlNode dataNode = itemscontrol?.DataContext as XmlNode;
            if (dataNode != null)
            {
                XmlNode explicitnode = dataNode.SelectSingleNode(SortMemberPath);
                if (explicitnode != null)
                {
                    // The node must carry an "a" attribute; its value is the message passed to
                    // SendMessage.
                    var command = explicitnode.Attributes["a"].Value;
                    if (itemscontrol != null && btn != null && _info != null)
                    {
                        // The index comes from the button's label within ItemsSource, so the
                        // second button gives 1. With duplicate labels, IndexOf returns the first
                        // match.
                        var index = itemscontrol.ItemsSource.Cast<object>().ToList().IndexOf(btn.DataContext);
                        if(index != -1)
                            _info.SetLastClickedZIndex(index);
                    }
                    _matrix.SendMessage(command);
                    // The index is reset to null after the send, so it applies only while
                    // SendMessage runs.
                    if (_info != null)
                        _info.SetLastClickedZIndex(null);
                }                
            }
        }
    }
}
