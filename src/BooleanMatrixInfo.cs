/*
 * Matrix column for integer flags shown as a checkbox with up to three states. GetCellText turns
 * the stored number into "true", "false" or "thirdstate". The static helpers turn those words and
 * icon names into checkbox state and template images. Copy and paste move the value through the
 * clipboard helper as a unitless number plus text.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using AspenTech.AspenHysys.Infrastructure;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml
{
    /// <summary>
    /// MatrixInfo of boolean type of which the value is displayed as a checkbox.
    /// </summary>
    public class BooleanMatrixInfo : MatrixInfo
    {
        public override ViewableReqType DataType
        {
            get
            {
                // DataPaste writes through this type, so pasted values are sent as Int requests.
                return ViewableReqType.Int;
            }
        }

        public string FalseIcon { get; set; }
        public string TrueIcon { get; set; }
        public string ThirdStateIcon { get; set; }

        public static string DefaultFalseIcon = "UnCheckedBox";
        public static string DefaultTrueIcon = "CheckedBox";
        public static string DefaultThirdStateIcon = "ThirdStateBox";

        /// <summary>
        /// Returns true since a checkbox is a button in this context
        /// </summary>
        public override bool IsControlAllowedDrag
        {
            get
            {
                return true;
            }
        }

        public override string GetCellText(XmlNode node)
        {
            if (!IsReady(node))
            {
                return string.Empty;
            }

            string result = null;
            double val = 0;
            try
            {
                int intValue = (int) val;
                // Numbers are parsed as double and truncated: "1" or "1.9" give "true", "0" or
                // "0.5" give "false", "2" gives "thirdstate", and any other number gives null.
                // Text that is not a number is returned unchanged.
                if (Double.TryParse(node.FirstChild.InnerText, out val))
                {
                    intValue = (int) val;
                    if (intValue == 1)
                    {
                        result = "true";
                    }
                    else if (intValue == 0)
                    {
                        result = "false";
                    }
                    else if (intValue == 2)
                    {
                        result = "thirdstate";
                    }
                }
                else
                {
                    result = node.FirstChild.InnerText;
                }
            }
            catch
            {
            }
            return result;
        }

        internal static ImageSource GetIconImage(string icon)
        {
            // A mapped image takes priority. Otherwise the name is loaded as an icon resource and
            // converted to a 16x16 bitmap, and null is returned when neither exists.
            ImageSource image = OdfWidget.GetMappedImage(icon);
            if (image != null)
            {
                return image;
            }
            IntPtr handle = CControlsHelper.IconHandleFromResource(icon);
            if (handle != IntPtr.Zero)
            {
                using (System.Drawing.Icon drawingIcon = System.Drawing.Icon.FromHandle(handle))
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        drawingIcon.Handle,
                        new Int32Rect(0, 0, 16, 16),
                        BitmapSizeOptions.FromWidthAndHeight(16, 16));
                }
            }
            return null;
        }

        internal static FrameworkElementFactory GetIconElementFactory(string icon, string converterParameter)
        {
            FrameworkElementFactory img = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            img.SetValue(FrameworkElement.NameProperty, icon);
            img.SetValue(System.Windows.Controls.Image.SourceProperty, GetIconImage(icon));
            img.SetValue(System.Windows.Controls.Image.StretchProperty, System.Windows.Media.Stretch.None);

            // The image's visibility follows the templated checkbox's IsChecked through
            // CheckBoxImageVisibilityConverter with converterParameter, so one image per state can
            // sit in the same template.
            img.SetBinding(UIElement.VisibilityProperty, new Binding()
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Path = new PropertyPath("IsChecked"),
                Converter = CheckBoxImageVisibilityConverter.Converter,
                ConverterParameter = converterParameter
            });
            return img;
        }

        internal static void SetCheckedFromValue(string value, System.Windows.Controls.CheckBox checkBox)
        {
            // Only "true" and "false" map to checked and unchecked; "thirdstate", null and any
            // other text leave the checkbox indeterminate.
            if (value == "true")
            {
                checkBox.IsChecked = true;
            }
            else if (value == "false")
            {
                checkBox.IsChecked = false;
            }
            else
            {
                checkBox.IsChecked = null;
            }
        }

        /// <summary>
        /// Cache the text value of this cell in the cell board for pasting
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="doit"></param>
        public override CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            CPCBRetVal result = CPCBRetVal.Unknown;
            // When doit is false, nothing is copied and Unknown is returned.
            if (doit)
            {
                int numbers = 1;
                // An empty cell counts as a successful copy of nothing.
                if (cell.FirstChild == null) return CPCBRetVal.Success;
                string chkstr = GetCellText(cell);

                // Only "true" is copied as 1; "false", "thirdstate" and any other text copy as 0.
                // The cell text is copied alongside it at the same x,y.
                if (chkstr != "true") numbers = 0;
                CHysysClipboardMgrHelper.CBAddNumber((double)numbers, Unitless, string.Empty, x, y);
                CHysysClipboardMgrHelper.CBAddText(GetCellText(cell), x, y);
                result = base.DataCopy(cell, x, y, targetMoniker, null, doit);
            }
            return result;
        }

        /// <summary>
        /// Pasting is allowed if the clipboard has integer type data
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="doit"></param>
        public override CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            CPCBRetVal result = CPCBRetVal.Unknown;
            // Any non-null ViewOnly setting, even an empty one, blocks pasting.
            if (ViewOnly != null)  //ViewOnly cannot paste
            {
                result = CPCBRetVal.ViewOnly;
            }
            else
            {
                if (doit)
                {
                    double val = Double.NaN;
                    // A value is written only when a unitless number is found on the clipboard at
                    // x,y; otherwise the helper's result is returned and nothing changes.
                    result = CHysysClipboardMgrHelper.CBFindNumber(ref val, Unitless, x, y);  //Get unitless integers
                    if (result == CPCBRetVal.Success)
                    {
                        _fieldmgr.SetData(DataType, targetMoniker, val.ToString(), null, null, null, null);
                    }
                }
            }
            return result;
        }
    }
}
