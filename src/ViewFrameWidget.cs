/*
 * Widget that lays out its child views side by side in a grid, one column per view, with a narrow
 * splitter between neighbours. The layout runs only on the first Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Odf2Xaml
{
	[ContentProperty("Content")]
	public class ViewFrameWidget : OdfWidget
	{
        public ViewFrameWidget()
        {
			_control = new Grid();
			_control.ContextMenu = new ContextMenu();
			Loaded += new RoutedEventHandler(ViewFrameWidget_Loaded);
        }

		void ViewFrameWidget_Loaded(object sender, RoutedEventArgs e)
		{
			if (_bLoaded)
				return;

			SetStyle("ViewFrameWidget");	

			Grid currentGrid = (Grid)_control;

			// With a single view no columns are added, and it fills the grid's one implicit
			// column.
			if (Content != null && Content.Length > 1)
			{
				for (int i = 0; i < Content.Length; i++)
				{
					ColumnDefinition col = new ColumnDefinition();
					col.Width = GridLength.Auto;
					currentGrid.ColumnDefinitions.Add(col);
				}
			}
			WidgetLoaded();

			if (_content != null)
			{
				if (_control.Visibility == Visibility.Visible)
				{
					int n = 0;
					foreach (AddView addView in _content)
					{
						if (n > 0)
						{
					 	    // A splitter goes into the previous view's column; for example, the
					 	    // second view (n=1) puts it in column 0.
					 	    GridSplitter sp = new GridSplitter();
						    sp.Width = 2;
							currentGrid.Children.Add(sp);
							Grid.SetColumn(sp, n-1);
						}
						addView.Load(currentGrid, n++);
					}
				}
			}
			ApplyBackgroundColor(null);
			_bLoaded = true;
		}

        private AddView[] _content;
        public AddView[] Content { get { return this._content; } set { _content = value; } }
	}
}
