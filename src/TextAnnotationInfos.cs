namespace Odf2Xaml
{
    using System.Collections.Generic;

    /// <summary>
    /// Text Annotation informations
    /// </summary>
    public class TextAnnotationInfos
    {
        /// <summary>
        /// This list stays null until assigned, because no constructor creates it.
        /// </summary>
        public List<TextAnnotationSetting> AnnotationItems { get; set; }
    }
}
