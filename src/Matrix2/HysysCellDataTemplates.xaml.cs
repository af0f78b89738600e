/*
 * Creates one shared instance of this XAML resource dictionary and exposes two of its data
 * templates as static fields: toggle-button cells and their transposed form.
 */
using System.Windows;

namespace Odf2Xaml.Matrix2
{
    public sealed partial class HysysCellDataTemplates
    {
        /// <summary>
        /// This must stay above the template fields, because static initializers run in textual
        /// order and those fields read Default.
        /// </summary>
        private static readonly HysysCellDataTemplates Default = new HysysCellDataTemplates();

        public static readonly DataTemplate ToggleButtonTemplate = Default.FindTemplate("toggleButtonTemplate");
        public static readonly DataTemplate TransposedToggleButtonTemplate = Default.FindTemplate("transposedToggleButtonTemplate");

        private HysysCellDataTemplates()
        {
            InitializeComponent();
        }

        private DataTemplate FindTemplate(string key)
        {
            // The as cast yields null when the resource is not a DataTemplate.
            return this[key] as DataTemplate;
        }
    }
}
