// Stand-in for Infragistics (Infragistics.Controls.Editors, the third-party WPF controls): the members the
// resource widget uses. The colour picker shows its palette's colours as buttons on a frame in the selected colour;
// a click selects that colour and reports the change.
using System;
using System.Collections.Generic;
using System.Windows;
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

    public class XamColorPicker : ContentControl
    {
        private Color? _selectedColor;
        private ColorPalette _palette;
        private readonly Border _frame = new Border { Padding = new Thickness(2) };

        public event EventHandler<SelectedColorChangedEventArgs> SelectedColorChanged;

        public ColorPalette CurrentPalette
        {
            get { return _palette; }
            set
            {
                _palette = value;
                WrapPanel swatches = new WrapPanel();
                foreach (Color colour in value.Colors)
                {
                    Button swatch = new Button { Width = 16, Height = 16, Margin = new Thickness(1), Background = new SolidColorBrush(colour) };
                    swatch.Click += (sender, e) => SelectedColor = colour;
                    swatches.Children.Add(swatch);
                }
                _frame.Child = swatches;
                Content = _frame;
            }
        }

        /// <summary>
        /// Only stored here: this stub never reads it and draws no derived palettes, unlike the
        /// Infragistics picker, where the value sets how many derived palettes are shown.
        /// </summary>
        public int DerivedPalettesCount { get; set; }

        public Color? SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor == value)
                    return;
                _selectedColor = value;
                _frame.Background = value.HasValue ? new SolidColorBrush(value.Value) : null;
                EventHandler<SelectedColorChangedEventArgs> handler = SelectedColorChanged;
                if (handler != null)
                    handler(this, new SelectedColorChangedEventArgs());
            }
        }
    }
}
