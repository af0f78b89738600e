/*
 * Two small WPF helpers. Dummy is a widget that asks its field manager to redo layout once it
 * loads. EmptyHeader is a transparent grid placed as DataGrid column header content; it links the
 * header to its MatrixBase for hiding the column and for the filter menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Odf2Xaml
{
    public class Dummy : OdfWidget
    {
        public Dummy()
        {
            Loaded += new RoutedEventHandler(Dummy_Loaded);
        }

        void Dummy_Loaded(object sender, RoutedEventArgs e)
        {
            // No layout request is made when no field manager is attached.
            if (_fieldmgr != null)
                _fieldmgr.UpdateLayout();
        }
    }


    public class EmptyHeader : Grid
    {
        protected MatrixBase _matrix;
        protected string _text;

        /// <summary>
        /// A subclass can override ContentWidth, which is read on Loaded to set the header's width.
        /// </summary>
        public EmptyHeader(MatrixBase matrix, string text)
        {
            _matrix = matrix;
            _text = text;

            Background = System.Windows.Media.Brushes.Transparent;

            this.Loaded += new RoutedEventHandler(EmptyHeader_Loaded);
        }

        public string Header
        {
            get
            {
                return _text;
            }
        }

        public virtual double ContentWidth
        {
            get { return 0; }
        }

        public double SavedWidth
        {
            get;
            set;
        }

        public void HideColumn()
        {
            // Hiding is done by the matrix, which is given this header to identify the column.
            _matrix.HideColumn(this);
        }

        private void EmptyHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid must sit directly inside a DataGridColumnHeader; any other parent makes
            // this cast throw.
            DataGridColumnHeader header = (DataGridColumnHeader)this.Parent;

            // The matrix's filter menu is attached only when the matrix is not stacked.
            if (!_matrix.Stacked && header != null)
                header.ContextMenu = _matrix.FilterMenu;

            Width = ContentWidth;

            // Apart from ColumnHeader, headers are squashed to 4 units high.
            if (!(this is ColumnHeader))
            {
                Height = 4;
            }
        }
    }
}
