/*
 * Rewrites numeric axis labels to match a format string such as "3.2 fixed", "4 sig fig" or "3 dig
 * E", and hides labels whose text repeats. AxisLabelCallback parses the format and passes the
 * value to a signed wrapper, which formats the magnitude and adds a sign. It then looks the result
 * up in a dictionary of texts already emitted. A repeat marks the label invalid; otherwise the
 * label is moved to the value its text parses to, and the text is recorded. Only
 * AxisLabelRangeCallback empties the dictionary, so duplicate detection covers every label handled
 * between two range callbacks.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Odf2Xaml
{
    class AxisLableCustom : IAxisLabelCallback
    {
        public string numericalformatType
        {
            get;
            set;
        }

        public bool IsDspZeroSign
        {
            get;
            set;
        }

        public PlotAxisDataType datatype
        {
            get;
            set;
        }

        /// <summary>
        /// Label texts produced since the last range callback; only the keys matter, and every
        /// stored value is 0.
        /// </summary>
        Dictionary<string, int> CustomResultDictionary = new Dictionary<string, int>();

        private bool IsHasSameLabelText(string LabelText)
        {
            int val = 0;
            if (CustomResultDictionary.TryGetValue(LabelText, out val))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the label to the number its rounded text shows, parsed with the current culture,
        /// so a label reading "1.50" sits at 1.5 instead of the raw tick value. Exponential text
        /// such as "1.2345e+003" parses too; text that does not parse falls back to unboxing
        /// position as a double.
        /// </summary>
        private double GetLabelPosition(string labelText,object position)
        {
            double real = 0;
            if (double.TryParse(labelText, out real))
            {
                return real;
            }
            return (double)position;
        }

        /// <summary>
        /// Only double axes with a format string and non-empty incoming text are rewritten; a
        /// format matching none of the three suffixes leaves text, position and valid untouched.
        /// </summary>
        public void AxisLabelCallback(IGraphAxis axis, object labelValue, ref string labelText, ref object position, ref bool valid)
        {
            if (datatype != PlotAxisDataType.AxisDouble)
                return;

            if (numericalformatType!= null)
            {
                string formStyle = numericalformatType.Clone() as string;
                double Value = (double)labelValue;
                if (labelText == "")
                {
                    return;
                }
                if (formStyle.EndsWith("fixed"))
                {
                    // Trimming the suffix letters and spaces from both ends, then splitting on the
                    // dot, turns "3.2 fixed" into whole 3 and dec 2; both parts must be present
                    // and integer.
                    formStyle = formStyle.Trim(' ', 'f', 'i', 'x', 'e', 'd');
                    string[] part = formStyle.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries); 
                    int whole = Convert.ToInt32(part[0]);
                    int dec = Convert.ToInt32(part[1]);
                    FixDecelFormat2(Value, whole, dec, ref labelText);
                    // A text already emitted since the last range callback is hidden rather than
                    // drawn twice, as happens when rounding collapses neighbouring ticks to the
                    // same string.
                    if (IsHasSameLabelText(labelText))
                    {
                        valid = false;
                        return;
                    }
                    position = GetLabelPosition(labelText, position);
                    CustomResultDictionary.Add(labelText,0);
                    return;
                }
                if (formStyle.EndsWith("sig fig"))
                {
                    // Trimming the listed characters from both ends turns "4 sig fig" into "4".
                    formStyle = formStyle.Trim(' ', 's', 'i', 'g',' ', 'f', 'i', 'g');
                    int sigfig = Convert.ToInt32(formStyle);
                    SignFigtureFormat2(Value, sigfig,ref labelText);
                    if (IsHasSameLabelText(labelText))
                    {
                        valid = false;
                        return;
                    }
                    position = GetLabelPosition(labelText, position);
                    CustomResultDictionary.Add(labelText, 0);
                    return;
                } 
                if (formStyle.EndsWith("dig E"))
                {
                    // "3 dig E" trims to "3", meaning three significant digits in exponential
                    // form.
                    formStyle = formStyle.Trim(' ', 'd', 'i', 'g',' ', 'E');
                    int sigfig = Convert.ToInt32(formStyle);
                    ExpFormat2(Value, sigfig, ref labelText);
                    if (IsHasSameLabelText(labelText))
                    {
                        valid = false;
                        return;
                    }
                    position = GetLabelPosition(labelText, position);
                    CustomResultDictionary.Add(labelText, 0);
                    return;
                }
            }
        }

        /// <summary>
        /// Resets duplicate tracking; the range arguments are left as they are.
        /// </summary>
        public void AxisLabelRangeCallback(IGraphAxis axis, ref object minView, ref object maxView, ref object minExtent, ref object maxExtent, ref int gridLineSteps)
        {
            CustomResultDictionary.Clear();
        }

        /// <summary>
        /// Formats a non-negative value with dec decimals while it is below 10^whole, otherwise
        /// switches to exponential with whole + dec - 1 decimals. With whole 3 and dec 2, 999.5
        /// gives "999.50" and 1234.5 gives "1.2345e+003".
        /// </summary>
        private void FixDecelFormat(double data, int whole, int dec, ref string labelText)
        {
            if (whole <= 0)
            {
                labelText = data.ToString("f" + dec.ToString(), CultureInfo.CurrentCulture);
                return;
            }
            int maxForWholeFormat = 1;
            int whoelNum = whole;
            while (whoelNum-- > 0)
            {
                maxForWholeFormat *= 10;
            }
            if(data < maxForWholeFormat)
            {
                labelText = data.ToString("f" + dec.ToString(), CultureInfo.CurrentCulture);
                return;
            }
            int digTotal = whole + dec  - 1;
            labelText = data.ToString("e"+ digTotal.ToString(), CultureInfo.CurrentCulture);

            return;
        }

        /// <summary>
        /// Negatives format their magnitude and then prepend "-". Zero skips the magnitude path and
        /// prints dec decimals, with a leading "+" only when IsDspZeroSign is set.
        /// </summary>
        private void FixDecelFormat2(double data, int whole, int dec, ref string labelText)
        {
            if (data < 0)
            {
                double temp = data * -1;
                FixDecelFormat(temp, whole, dec, ref labelText);
                labelText = String.Format("-{0}", labelText);
                return;
            }
            else if (data > 0)
            {
                FixDecelFormat(data, whole, dec, ref labelText);
            }
            else
            {
                labelText = data.ToString("f" + dec.ToString());
                if (this.IsDspZeroSign)
                {
                    labelText = String.Format("+{0}", labelText);
                }
            }
        }

        /// <summary>
        /// Formats a positive value to sigfig significant digits: below 0.1, or with more integer
        /// digits than sigfig, it uses exponential with sigfig - 1 decimals, otherwise fixed. Zero
        /// and negative input leave labelText unchanged.
        /// </summary>
        private void SignFigtureFormat(double data, double sigfig, ref string labelText)
        {
            if (data > 0)
            {
                if (data < 0.1 && data > 0)
                {
                    if (sigfig > 0)
                    {
                        labelText = data.ToString("e" + (sigfig - 1));
                    }
                    else
                    {
                        labelText = data.ToString("e0");
                    }
                }
                else
                {
                    // Truncating log10 + 1 counts integer digits and gives 0 for values in [0.1,
                    // 1). With sigfig 4, 12.3456 has 2 digits and prints "12.35", 0.5 prints
                    // "0.5000", and 56789 has 5 digits and prints "5.679e+004".
                    int intBits = (int)(Math.Log10(data) + 1);
                    if (intBits > sigfig)
                    {
                        if (sigfig > 0)
                        {
                            labelText = data.ToString("e" + (sigfig - 1));
                        }
                        else
                        {
                            labelText = data.ToString("e0");
                        }
                    }
                    else
                    {
                        labelText = data.ToString("f" + (sigfig - intBits));
                    }
                }
            }
        }

        private void SignFigtureFormat2(double data, double sigfig, ref string labelText)
        {
            if (data < 0)
            {
                double temp = data * -1;
                SignFigtureFormat(temp, sigfig, ref labelText);
                labelText = String.Format("-{0}", labelText);
                return;
            }
            else if (data > 0)
            {
                SignFigtureFormat(data, sigfig, ref labelText);
            }
            else
            {
                // Zero has no magnitude to measure, so sigfig of 1 or less prints a general format
                // such as "0", and larger sigfig prints sigfig - 1 decimals; 4 gives "0.000".
                if (1 >= sigfig)
                {
                    labelText = data.ToString("g" + sigfig);
                }
                else
                {
                    labelText = data.ToString("f" + (sigfig - 1));
                }
            }
        }

        /// <summary>
        /// Both branches are the same: every positive value becomes exponential with sigfig - 1
        /// decimals, so 1234 with sigfig 3 gives "1.23e+003". Non-positive input leaves labelText
        /// unchanged.
        /// </summary>
        private void ExpFormat(double data, double sigfig, ref string labelText)
        {
            if (data > 0)
            {
                if (data < 1 && data > 0)
                {
                    if (sigfig > 0)
                    {
                        labelText = data.ToString("e" + (sigfig- 1));
                    }
                    else
                    {
                        labelText = data.ToString("e0");
                    }
                }
                else
                {
                    if (sigfig > 0)
                    {
                        labelText = data.ToString("e" + (sigfig - 1));
                    }
                    else
                    {
                        labelText = data.ToString("e0");
                    }
                }
            }
        }

        /// <summary>
        /// Zero takes the exponential format directly, giving "0.00e+000" for sigfig 3.
        /// </summary>
        private void ExpFormat2(double data, double sigfig, ref string labelText)
        {
            if (data < 0)
            {
                double temp = data * -1;
                ExpFormat(temp, sigfig, ref labelText);
                labelText = String.Format("-{0}", labelText);
                return;
            }
            else if (data > 0)
            {
                ExpFormat(data, sigfig, ref labelText);
            }
            else
            {
                if (sigfig > 0)
                {
                    labelText = data.ToString("e" + (sigfig - 1));
                }
                else
                {
                    labelText = data.ToString("e0");
                }
            }
        }
    }
}
