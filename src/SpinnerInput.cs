/*
 * A numeric spinner made of a NumericalInput text box and a column of up and down buttons, laid
 * out in stack panels on a Canvas. Each click moves the value by InterVal and drops any step that
 * would go past MinimumValue or MaximumValue. GetHysysData reads TargetMoniker, or Moniker when it
 * is absent, and may prefix it with the moniker of the nearest TargetWidget. Updates are passed on
 * to the text box. The button column is attached only once the text box has loaded, and automation
 * IDs are set for all three parts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Infrastructure = AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class SpinnerInput : OdfWidget
    {
        //Commonly used controls.
        private System.Windows.Controls.Button _upbutton;
        private System.Windows.Controls.Button _downbutton;
        private NumericalInput _text;
        private StackPanel _panel;
        private StackPanel _panel2;

        /// <summary>
        /// The step size. It is replaced in Loaded by InterVal when that value parses.
        /// </summary>
        private double _interval = 1.0;
        public SpinnerInput()
        {
            _control = new Canvas();
            _text = new NumericalInput();
            _upbutton = new System.Windows.Controls.Button();
            _downbutton = new System.Windows.Controls.Button();

            Loaded += SpinnerInput_Loaded;
        }

        // Attributes
        public String MaximumValue { get; set; }
        /// <summary>
        /// A missing or unparsable MaximumValue gives double.MaxValue, which leaves no upper limit.
        /// </summary>
        private double MaximumAllowable
        {
            get
            {
                double maximum;
                if (LocalizationHelper.DoubleTryParseInvariant(MaximumValue, out maximum))
                    return maximum;

                return double.MaxValue;
            }
        }
        public String MinimumValue { get; set; }
        /// <summary>
        /// A missing or unparsable MinimumValue gives double.MinValue, the most negative double,
        /// which leaves no lower limit.
        /// </summary>
        private double MinimumAllowable
        {
            get
            {
                double minimum;
                if (LocalizationHelper.DoubleTryParseInvariant(MinimumValue, out minimum))
                    return minimum;

                return double.MinValue;
            }
        }
        public String InterVal { get; set; }
        public String Format { get; set; }

        // Event handlers
        void SpinnerInput_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded) return;

            if (InterVal != null)
            {
                double interval;
                if (LocalizationHelper.DoubleTryParseInvariant(InterVal, out interval))
                    _interval = interval;
            }
             Canvas canvas = _control as Canvas;

            //StackPanel as an Row
            _panel = new StackPanel();
            _panel.Orientation = Orientation.Horizontal;
            _panel2 = new StackPanel();
            _panel2.Orientation = Orientation.Vertical;

            _text.Height = Height;
            // The text box leaves 15 pixels for the button column, and each button takes half of
            // the widget's height.
            _text.Width = Width - 15.0;
            _text.Format = Format;
            _text.Loaded += _text_Loaded;       
            // The text box is given the same limits that the buttons check.
            _text.setClampingValues(MinimumAllowable, MaximumAllowable);

            _upbutton.Height = Height / 2.0;
            _upbutton.Width = 15.0;
            _upbutton.Tag = "up";

            Polygon spinUpIcon = new Polygon();
            // Both arrows are 8 by 5 triangles: this one points up, and the one below points down.
            spinUpIcon.Points.Add(new Point(4, 0));
            spinUpIcon.Points.Add(new Point(8, 5));
            spinUpIcon.Points.Add(new Point(0, 5));
            spinUpIcon.Fill = System.Windows.Media.Brushes.Black;
            _upbutton.Content = spinUpIcon;

            _downbutton.Height = Height / 2.0;
            _downbutton.Width = 15.0;
            _downbutton.Tag = "down";
            Polygon spinDownIcon = new Polygon();
            spinDownIcon.Points.Add(new Point(0, 0));
            spinDownIcon.Points.Add(new Point(8, 0));
            spinDownIcon.Points.Add(new Point(4, 5));
            spinDownIcon.Fill = System.Windows.Media.Brushes.Black;
            _downbutton.Content = spinDownIcon;

            // Button Click events.
            _upbutton.Click += _updownbutton_Click;
            _downbutton.Click += _updownbutton_Click;

            // Add all the components.
            _panel2.Children.Add(_upbutton);
            _panel2.Children.Add(_downbutton);
            _panel.Children.Add(_text);
            // Only the text box goes into the row at this point; _text_Loaded adds the button
            // column.
            canvas.Children.Add(_panel);

            // Called after the parts are added so that the base widget setup finds them in place.
            WidgetLoaded();

            ApplyBackgroundColor(_text);

            _bLoaded = true;
        }

        protected override void Update(String lastdata = null)
        {
            DelegateUpdate(_text);
        }

        void _text_Loaded(object sender, RoutedEventArgs e)
        {
            _text.ID = "textboxInSpinnerInput";
            // The Contains check keeps the button column from being added twice when the text
            // box's Loaded event is raised again.
            if (!_panel.Children.Contains(_panel2))
                _panel.Children.Add(_panel2);
            DelegateUpdate(_text);           
        }

        void _updownbutton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button but = (System.Windows.Controls.Button)sender;
            double nval;

            //Handle updown button clicks.
            if (LocalizationHelper.DoubleTryParseInvariant(_text.InnerText, out nval))
            {
                if ((string)but.Tag == "up")
                {
                    nval += _interval;
                    if (nval > MaximumAllowable)
                        return;
                }
                else
                {
                    nval -= _interval;
                    if (nval < MinimumAllowable)
                        return;
                }

                 _text.InnerText = nval.ToString(System.Globalization.CultureInfo.InvariantCulture);
                 // The value is written with the invariant culture, and _lastdata is cleared after
                 // the new text has been set.
                 _lastdata = "";
            }
        }

        protected override String GetHysysData()
        {
            string sResult = null;
           
            //If we are reverencing the Moniker or have a simple Moniker
            if (TargetMoniker != null || Moniker != null)
            {                    
                if (_fieldmgr != null)
                {
                    //Defaults.
                    bool attachList = false;
                    string rootString = null;
                    // TargetMoniker takes precedence over Moniker.
                    String target = TargetMoniker ?? Moniker;

                    if (TargetWidget != null)
                    {
                        OdfWidget witness = _fieldmgr.FindNearestWidget(TargetWidget, ID);

                        //Root is missing but we have a witness.
                        if (witness != null)
                        {
                            rootString = witness.ReferencedMoniker;
                            // For an AttachList, the root is passed separately instead of being
                            // joined onto the target.
                            if(witness is AttachList)
                            {                             
                                attachList = true;
                            }
                            else if(rootString != null)
                            {
                                // Joining rule: with root "A", target "B" becomes "A:B", target
                                // "B:C" becomes "A/B:C", and target ":X" becomes "A:X".
                                if (!target.StartsWith(":"))
                                {
                                    if(target.Contains(":"))
                                    {
                                        rootString += "/";
                                    }
                                    else
                                    {
                                        rootString += ":";
                                    }
                                }

                                target = rootString + target;
                            }
                        }
                    }

                    // An AttachList with no root falls back to GetData with the target left
                    // unprefixed.
                    if (attachList && rootString != null)
                    {
                        //Moniker is absolute path with valid root.
                        sResult = _fieldmgr.GetDataWithRoot(rootString, Infrastructure.ViewableReqType.VIZ_GETVALUE, target, null, Format, null, null, null, ViewOnly);
                    }
                    else
                    {
                        sResult = _fieldmgr.GetData(Infrastructure.ViewableReqType.VIZ_GETVALUE, target, null, Format, null, null, null, ViewOnly);
                    }
                }
            }
            return sResult;
        }

        protected override void AssignAutomationIDs()
        {
            // IDs are set only when both ID and the inner control exist.
            if (ID != null && _control != null)
            {
                //Base ID's
                base.AssignAutomationIDs();

                //0 - Text Box.
                if (_text != null && _text.myControl != null)
                {
                    AutomationProperties.SetAutomationId(_text.myControl, "txt_" + ID);
                }

                //1 - Up Button.
                if (_upbutton != null)
                {
                    // The prefix is joined straight onto the ID with no separator, so ID "S1"
                    // gives "btn_UpS1".
                    AutomationProperties.SetAutomationId(_upbutton, "btn_Up" + ID);
                }

                //2 - Down Button.
                if (_downbutton != null)
                {
                    AutomationProperties.SetAutomationId(_downbutton, "btn_Down" + ID);
                }
            }
            return;
        }
    }
}
