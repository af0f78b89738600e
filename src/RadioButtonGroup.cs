/*
 * Holds a set of RadioButton widgets in a grid and links them to one data target. On load it
 * attaches each button, gives it the group's background and name, then selects a button from the
 * current data. There are two ways to choose it: a view-manager target uses the viewer's stored
 * view state as an index, and any other target uses the loaded value as a code or object type.
 * When a button reports a selection, the group writes the data to its target moniker and may
 * switch the target viewable's view state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Globalization;
using AspenTech.AspenHysys.Infrastructure;
using Microsoft.Practices.Composite.Events;

namespace Odf2Xaml
{
    [ContentProperty("Content")]
    public class RadioButtonGroup : OdfWidget
    {
        /// <summary>
        /// Set through the XAML content property; the code assumes it holds at least one button.
        /// </summary>
        RadioButton[] _content;
        /// <summary>
        /// Shared by all group instances so that every instance gets its own numeric suffix.
        /// </summary>
        static int _groupCounter;

        int? _grpID;
        string _grpName = null;

        public RadioButtonGroup()
        {
            _control = new Grid();
            Loaded += new RoutedEventHandler(Control_Loaded);
        }

        public RadioButton[] Content { get { return _content; } set { _content = value; } }
        public string RadioName { get; set; }
        public string GroupName {
            get { return this._grpName; }
            // The suffix is fixed on the first assignment: the first group named "Mode" becomes
            // "Mode_0", the next becomes "Mode_1", and renaming an instance keeps its number. This
            // stops WPF from merging buttons of separate groups that share a name.
            set {
                if(!this._grpID.HasValue)
                {
                    this._grpID = _groupCounter++;
                }
                this._grpName = string.Format("{0}_{1}", value, this._grpID.Value); 
            } 
        }
        public string ObjectTypeGroup { get; set; }
        public string Offset { get; set; }

        /// <summary>
        /// Ignored until the group has loaded, so selections made by Update during loading are not
        /// sent back. For default requests the data is parsed as a view code; the view is refreshed
        /// only when SetViewState returns true.
        /// </summary>
        public void ButtonSelected(AspenTech.AspenHysys.Infrastructure.ViewableReqType type, string data)
        {
            if (_bLoaded)
            {
                if (!String.IsNullOrEmpty(TargetMoniker))
                {
                    _fieldmgr.SetData(type, TargetMoniker, data);
                }
                if (TargetViewable != null && type == ViewableReqType.DefaultViewable)
                {
                    long code;
                    if (long.TryParse(data, out code))
                    {
                        if (_fieldmgr.Builder.SetViewState(TargetViewable, (long)code, _fieldmgr))
                            _fieldmgr.Builder.UpdateView();
                    }
                }
                _lastdata = null;
            }
        }

        /// <summary>
        /// Returns the 1-based position of the first button with that object type, e.g. a match on
        /// the third button gives 3; no match gives 0.
        /// </summary>
        public int ObjectToCode(string objecttype)
        {
            int nResult = 0;
            for (int i = 0; i < _content.Length; ++i)
            {
                if (objecttype == _content[i].ObjectType)
                {
                    nResult = i + 1;
                    break;
                }
            }
            return nResult;
        }

        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
                return;

            Grid panel = (Grid)_control;
            foreach (RadioButton button in _content)
            {
                button.SetGroup(this);
                panel.Children.Add(button);
                button.BackgroundColour = this.BackgroundColour;
            }
            WidgetLoaded();
            // Update runs before _bLoaded is set, so the buttons it checks do not send their
            // values back through ButtonSelected.
            Update(null);

            _bLoaded = true;
        }

        /// <summary>
        /// A ":SubViewMgr.0" target (case-insensitive) reads the view state as an index, and
        /// out-of-range values pick the first button, e.g. state 7 with five buttons selects button
        /// 0.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (!String.IsNullOrEmpty(TargetMoniker)
                && String.Compare(TargetMoniker, ":SubViewMgr.0", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (TargetViewable != null)
                {
                    long code = _fieldmgr.Builder.ViewState(TargetViewable, _fieldmgr);
                    if (code < 0 || code >= _content.Length)
                    {
                        code = 0;
                    }
                    _content[(int)code].Button.IsChecked = true;
                }
                else
                {
                    _content[0].Button.IsChecked = true;
                }
            }
            else if (_loadeddata != null)
            {
                int offset;
                string strcode = ExtractData(out offset);
                if (!EmptyString(strcode))
                {
                    long code = 0;
                    double doubleval = 0;

                    string val = strcode;
                    if (!String.IsNullOrEmpty(val))
                    {
                        // Commas become dots and the number is parsed with the invariant culture,
                        // then truncated: "2,0" gives 2, and text that does not parse leaves code
                        // at 0.
                        val = strcode.Replace(',', '.');
                    }
                    if (Double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleval))
                    {
                        code = (long)doubleval;
                    }

                    if (this.ObjectTypeGroup != null)
                    {
                        string objecttype;
                        // A non-zero code is mapped to a type name and buttons with that
                        // ObjectType are checked; zero checks the button whose ObjectType is
                        // "NullObject".
                        if (code != 0)
                        {
                            objecttype = Hysys.GetTypeName(code.ToString());
                            foreach (RadioButton button in _content)
                            {
                                if (button.ObjectType == objecttype && button.Button.IsChecked == false)
                                {
                                    button.Button.IsChecked = true;
                                }
                            }
                        }
                        else
                        {
                            foreach (RadioButton button in _content)
                            {
                                if (button.ObjectType == "NullObject" && button.Button.IsChecked == false)
                                {
                                    button.Button.IsChecked = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For this single group configuration, a value of 2 selects the button
                        // with code 1.
                        if (this.ID == "RadioButtons1" && this.TargetMoniker == ":Index.303"
                            && this.EnableMoniker == ":Boolean.304.0" && code == 2)
                        { 
                            code = 1;
                        } 
                        // The matching button is checked and every other button is unchecked
                        // explicitly, so several buttons sharing a code are all checked.
                        foreach (RadioButton button in _content)
                        {
                            if (button.Code == code)
                            {
                                if (button.Button.IsChecked == false)
                                {
                                    button.Button.IsChecked = true;
                                }
                            }
                            else
                            {
                                if (button.Button.IsChecked == true)
                                {
                                    button.Button.IsChecked = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
