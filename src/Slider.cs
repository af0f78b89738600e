/*
 * Binds a SetPoint slider control to a numeric value read through the field manager. Update reads
 * the loaded value and optional low and high bounds from their monikers, using 0 to 1 by default,
 * and applies each one that is not NaN. The SetPoint control calls SetSetPoint to write its value
 * to TargetMoniker, and that call is ignored until loading has finished. Slider_Loaded runs once
 * and sets the orientation, the tick snapping and the tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infra = AspenTech.AspenHysys.Infrastructure;
using System.Xml;



namespace Odf2Xaml
{
    public class Slider : OdfWidget
    {
        double _tickFrequency = 1.0;

        public Slider()
        {
            _control = new SetPoint(this);
            Loaded += Slider_Loaded;
        }
        public String Vertical { get; set; }

        public String LowBoundMoniker { get; set; }
        public String HighBoundMoniker { get; set; }
        public String HideToolTip { get; set; }
        /// <summary>
        /// The setter parses with the invariant culture and keeps the previous value (1.0 by
        /// default) when parsing fails. The getter formats with G2, so 123 reads back as "1.2E+02".
        /// </summary>
        public String TickFrequency 
        { 
            get
            {
                return String.Format("{0:G2}", _tickFrequency);
            }
            set
            {
                double parsed;
                if (LocalizationHelper.DoubleTryParseInvariant(value, out parsed))
                {
                    _tickFrequency = parsed;
                }
            }
        }

        public void SetSetPoint(double value)
        {
            if (_bLoaded)
            {
                // The value is formatted with the current culture's ToString.
                _fieldmgr.SetData(Infra.ViewableReqType.VIZ_SETVALUE, TargetMoniker, value.ToString());
            }
        }

        void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded) return;

            WidgetLoaded();
            SetPoint sp = _control as SetPoint;
            if (Vertical != null)
            {
                sp.Orientation = Orientation.Vertical;
            }
            // With snapping on, the value can only land on multiples of TickFrequency counted from
            // Minimum.
            sp.IsSnapToTickEnabled = true;
            sp.TickFrequency = _tickFrequency;
            if (!string.IsNullOrEmpty(HideToolTip))
            {
                sp.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.None;
            }
            Update();

            ApplyBackgroundColor(null);

            _bLoaded = true;
        }

        protected override void Update(String lastdata = null)
        {
            if (_loadeddata != null)
            {
                SetPoint sp = _control as SetPoint;
                // The loaded value is read before the bounds so that it can be applied after
                // Minimum and Maximum have been set.
                double v = ExtractDouble(_loadeddata);

                XmlDocument doc = new System.Xml.XmlDocument();
                // Define the bounds
                double low = 0;
                double high = 1;

                if (!String.IsNullOrEmpty(LowBoundMoniker))
                {
                    doc.LoadXml(_fieldmgr.GetData(Infra.ViewableReqType.VIZ_GETVALUE, LowBoundMoniker));
                    low = ExtractDouble(doc);
                }
                if (!String.IsNullOrEmpty(HighBoundMoniker))
                {
                    doc.LoadXml(_fieldmgr.GetData(Infra.ViewableReqType.VIZ_GETVALUE, HighBoundMoniker));
                    high = ExtractDouble(doc);
                }

                // A NaN bound or value leaves the slider's current setting unchanged.
                if (!double.IsNaN(low)) sp.Minimum = low;
                if (!double.IsNaN(high)) sp.Maximum = high;
                if (!double.IsNaN(v)) sp.Value = v;
            }
        }
    }
}
