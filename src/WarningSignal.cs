/*
 * Shows a warning icon whose visibility and tooltip come from two monikers read as diagnostic
 * data. The constructor builds the icon, and both the Loaded handler and UpdateView refresh
 * visibility and then the tooltip, so the icon follows the data on load and on each later update.
 * Each refresh parses the fetched value as XML and uses the inner text of the document element's
 * first child.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    /// <summary>
    /// Warning signal.
    /// </summary>
    public class WarningSignal : OdfWidget
    {
        /// <summary>
        /// constructor
        /// </summary>
        public WarningSignal()
            : base()
        {
            // Created in the constructor, so the refreshes have an image to act on.
            _control = CreateInternalControl();

            Loaded += WarningSignal_Loaded;
        }

        /// <summary>
        /// Handles the OdfWidget loaded event.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void WarningSignal_Loaded(object sender, RoutedEventArgs e)
        {
            // The base loading step runs before the two refreshes.
            base.WidgetLoaded();
            UpdateVisibility();
            UpdateDiagnosticMessage();
        }

        /// <summary>
        /// Update fields with latest data.
        /// </summary>
        public override void UpdateView()
        {
            base.UpdateView();
            UpdateVisibility();
            UpdateDiagnosticMessage();
        }

        /// <summary>
        /// Gets or sets the visible moniker.
        /// </summary>
        public string VisibleMoniker
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message moniker.
        /// </summary>
        public string MessageMoniker
        {
            get;
            set;
        }

        /// <summary>
        /// Update visibility.
        /// </summary>
        private void UpdateVisibility()
        {
            string visibleStr = GetMonikerValue(VisibleMoniker);

            // A null or empty value, including the null returned when VisibleMoniker is unset,
            // hides the icon.
            if (!string.IsNullOrEmpty(visibleStr))
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(visibleStr);
                // Only text equal to "true", ignoring case, shows the icon: "<v>TRUE</v>" shows
                // it, while "<v>1</v>" collapses it. LoadXml throws if the value isn't well-formed
                // XML.
                if (string.Equals(xmlDoc.DocumentElement.FirstChild.InnerText, "true", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    _control.Visibility = Visibility.Visible;
                }
                else
                {
                    _control.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _control.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update diagnostic message.
        /// </summary>
        private void UpdateDiagnosticMessage()
        {
            string diagStr = GetMonikerValue(MessageMoniker);

            if (!string.IsNullOrEmpty(diagStr))
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(diagStr);
                this._control.ToolTip = xmlDoc.DocumentElement.FirstChild.InnerText;
            }
            else
            {
                // Removes the tooltip set locally by an earlier refresh, so an old message doesn't
                // linger.
                this._control.ClearValue(System.Windows.Controls.ToolTipService.ToolTipProperty);
            }
        }

        /// <summary>
        /// Get moniker value from given moniker.
        /// </summary>
        /// <param name="moniker">moniker</param>
        /// <returns>value</returns>
        private string GetMonikerValue(string moniker)
        {
            // An unset moniker skips the field manager call, and callers treat the null like an
            // empty result.
            if (string.IsNullOrEmpty(moniker))
            {
                return null;
            }

            // Both the visibility and message monikers are requested as diagnostic data.
            return _fieldmgr.GetData(ViewableReqType.Diagnostic, moniker);
        }

        /// <summary>
        /// Create internal control.
        /// </summary>
        /// <returns>FrameworkElement</returns>
        private FrameworkElement CreateInternalControl()
        {
            StringBuilder sb = new StringBuilder();
            // The pack URI names the assembly that holds OdfWidget, so the icon resource is looked
            // up there.
            sb.Append("pack://application:,,,/");
            sb.Append(typeof(OdfWidget).Assembly.FullName);
            sb.Append(";component/Images/Warning24.ico");

            // Stretch None draws the icon at its own size instead of scaling it.
            return new Image()
            {
                Stretch = System.Windows.Media.Stretch.None,
                
                Source = new BitmapImage(new Uri(sb.ToString(), UriKind.RelativeOrAbsolute))
            };
        }
    }
}
