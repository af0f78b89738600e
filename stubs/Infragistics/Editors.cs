// Stand-in for Infragistics (Infragistics.Controls.Editors, the third-party WPF controls): the members the
// resource widget uses. The colour picker holds its selected colour and reports its changes; it draws nothing.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Editors
{
    public class ColorPalette
    {
        private readonly List<Color> _colors = new List<Color>();

        public IList<Color> Colors { get { return _colors; } }
    }

    public class SelectedColorChangedEventArgs : EventArgs
    {
    }

    public class XamColorPicker : Control
    {
        private Color? _selectedColor;

        public event EventHandler<SelectedColorChangedEventArgs> SelectedColorChanged;

        public ColorPalette CurrentPalette { get; set; }

        public int DerivedPalettesCount { get; set; }

        public Color? SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor == value)
                    return;
                _selectedColor = value;
                EventHandler<SelectedColorChangedEventArgs> handler = SelectedColorChanged;
                if (handler != null)
                    handler(this, new SelectedColorChangedEventArgs());
            }
        }
    }
}
