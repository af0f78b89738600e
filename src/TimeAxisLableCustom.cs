/*
 * Formats time-axis labels for double axes whose values are seconds, chosen by TimeUnit.
 * "Seconds", "Minutes" and "Hours" divide by 1, 60 or 3600 and print four significant digits,
 * while "Formatted" prints hours:minutes:seconds.hundredths. Any other unit leaves the incoming
 * text, and position and validity are never changed.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;

namespace Odf2Xaml
{
    class TimeAxisLableCustom : IAxisLabelCallback
    {


        public string TimeUnit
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
        /// Same significant-digit rule as on the numeric axis: positive values only, exponential
        /// below 0.1 or when integer digits exceed sigfig, otherwise fixed.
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

        /// <summary>
        /// Gives four significant digits with the sign handled outside: negatives format their
        /// magnitude behind "-", and zero prints "0.0000".
        /// </summary>
        private void Sign4(double data, ref string labelText)
        {
            int sigfig = 4;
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
                labelText = data.ToString("f4");
            } 
            
        }

        public void AxisLabelCallback(IGraphAxis axis, object labelValue, ref string labelText, ref object position, ref bool valid)
        {
            if (datatype != PlotAxisDataType.AxisDouble)
                return;
            if (TimeUnit == "Seconds")
            {
                double value = (double)labelValue;
                Sign4(value, ref labelText);
                return;
            }
            if (TimeUnit == "Minutes")
            {
                double value = (double)labelValue/60;
                Sign4(value, ref labelText);
                return;
            }
            if (TimeUnit == "Hours")
            {
                double value = (double)labelValue / 3600;
                Sign4(value, ref labelText);
                return;
            }
            if (TimeUnit == "Formatted")
            {
                double value = (double)labelValue;
                // Rounds to hundredths of a second before converting at 10,000,000 ticks per
                // second, so 3723.5 becomes 37,235,000,000 ticks.
                value = ((int)(value * 100 + 0.5)) / 100.0;
                long conversion2Tick = 10000000;
                long t = (long)(value * conversion2Tick);
                // Uses the magnitude so negatives share the positive layout. Hours come from total
                // ticks and do not wrap at 24, while minutes, seconds and hundredths come from the
                // time of day: 3723.5 prints "001:02:03.50" and 90000 prints "025:00:00.00".
                DateTime time = new DateTime(Math.Abs(t));
                labelText = string.Format("{0}:{1}:{2}.{3}",((long)new TimeSpan(time.Ticks).TotalHours).ToString("000"), time.Minute.ToString("00"), time.Second.ToString("00"), (time.Millisecond / 10).ToString("00"));
                if (value < 0)
                {
                    labelText = String.Format("-{0}", labelText);
                }
                return;
            }
        }

        /// <summary>
        /// Left empty because this callback keeps no state between labels.
        /// </summary>
        public void AxisLabelRangeCallback(IGraphAxis axis, ref object minView, ref object maxView, ref object minExtent, ref object maxExtent, ref int gridLineSteps)
        {
            
        }
    }
}
