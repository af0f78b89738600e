/*
 * Builds three-state check-box cells for a grid column whose rows are XML nodes. GenerateElement
 * reads the cell's value node at the column's SortMemberPath. When that node has an isEnable
 * attribute, 'false' disables the box, and empty text shows the indeterminate state, disables the
 * box and hooks checkbox_Unchecked. ViewOnly "True" disables every cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace Odf2Xaml
{
    public class OdfDataGridCheckBoxColumn : DataGridCheckBoxColumn
    {
        MatrixBase _matrix;

        public OdfDataGridCheckBoxColumn(MatrixBase matrix, string viewonly)
        {
            _matrix = matrix;
            ViewOnly = viewonly;

            // IsChecked can hold null only in three-state mode, and the cells with empty values
            // below rely on that.
            IsThreeState = true; 
        }

        public String ViewOnly { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            CheckBox checkbox = (CheckBox)base.GenerateElement(cell, dataItem);

            XmlNode rowNode = (XmlNode)cell.DataContext;
            if (null != rowNode)
            {
                XmlNode checkboxValueNode = rowNode.SelectSingleNode(cell.Column.SortMemberPath);
                if (null != checkboxValueNode && null != checkboxValueNode.Attributes["isEnable"])
                {
                    if (checkboxValueNode.Attributes["isEnable"].Value == "false")
                    {
                        checkbox.IsEnabled = false;
                    }

                    if (string.IsNullOrEmpty(checkboxValueNode.InnerText))
                    {
                        checkbox.IsChecked = null;
                        checkbox.Tag = "thirdState";
                        checkbox.Unchecked += new RoutedEventHandler(checkbox_Unchecked);
                        checkbox.IsEnabled = false;
                    }
                }
            }

            if (ViewOnly == "True")
            {
                checkbox.IsEnabled = false;
            }

            return checkbox;
        }

        //The effect of this method is Only the IsThreeState is set to true, this can work
        void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (null == checkbox || null == checkbox.Tag) return;

            if (checkbox.Tag.ToString() == "thirdState")
            {
                checkbox.Tag = null;
                checkbox.IsChecked = null;
                e.Handled = true;
                checkbox.Unchecked -= new RoutedEventHandler(checkbox_Unchecked);
            }
        }
    }
}
