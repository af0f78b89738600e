/*
 * Describes a grid matrix's button column: whether its buttons show an image or a label, where the
 * image comes from, and how the clicked row enters outgoing messages. The image path and the style
 * are computed on first read and cached. Setting ButtonString or ButtonImage clears only the
 * cached path. SetLastClickedZIndex has to be called before AdjustMessage, which uses the stored
 * index once.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AspenTech.AspenHysys.Infrastructure;
using System.Xml;
using AspenTech.Engineering.GridControls;


namespace Odf2Xaml
{
    public class ButtonInGridMatrixInfo : MatrixInfo
    {
        private string _buttonString;
        private string _buttonImage;
        private string _imagePath;
        private string _buttonStyle;
        /// <summary>
        /// Row index of the last clicked button. It is null when no click is pending, and every
        /// AdjustMessage call clears it.
        /// </summary>
        private int? _lastClickedZIndex;

        public string ButtonString
        {
            get { return _buttonString; }
            set
            {
                _buttonString = value;
                // Clearing the cache makes ImagePath rebuild from the new value on its next read.
                _imagePath = null;
            }
        }

        public string ButtonImage
        {
            get { return _buttonImage; }
            set
            {
                _buttonImage = value;
                _imagePath = null;
            }
        }

        public string ImageFileName
        {
            get
            {
                // The value "ImageDelete" maps to the built-in delete.ico. Any other value falls
                // back to ButtonImage, and a null ButtonImage gives an empty name.
                if (!string.IsNullOrEmpty(ButtonString) && ButtonString == "ImageDelete")
                {
                    return "delete.ico";
                }
                else
                {
                    return ButtonImage ?? string.Empty;
                }
            }
        }

        public string ImagePath
        {
            get
            {
                // An empty result is cached too, so a missing file name is not looked at again
                // until a setter clears the cache.
                if (_imagePath == null)
                {
                    string imageFileName = ImageFileName;
                    if (!string.IsNullOrEmpty(imageFileName))
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append("pack://application:,,,/");
                        builder.Append(typeof(OdfWidget).Assembly.FullName);
                        builder.Append(";component/Images/");
                        builder.Append(imageFileName);

                        _imagePath = builder.ToString();
                    }
                    else
                    {
                        _imagePath = string.Empty;
                    }
                }
                return _imagePath;
            }
        }

        public string ButtonStyle
        {
            get
            {
                // Computed on first read and kept until the setter replaces it. A ButtonString
                // that starts with "Image", in any letter case, gives "Image"; anything else,
                // including null or empty, gives "Label".
                if (_buttonStyle == null)
                {
                    if (!string.IsNullOrEmpty(ButtonString))
                    {
                        if (ButtonString.StartsWith("Image", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _buttonStyle = "Image";
                        }
                        else
                        {
                            _buttonStyle = "Label";
                        }
                    }
                    else
                    {
                        _buttonStyle = "Label";
                    }
                }
                return _buttonStyle;
            }
            set
            {
                _buttonStyle = value;
            }
        }

        /// <summary>
        /// Remembers the row index of the clicked button, so that the next adjusted
        /// message replaces %z with it.
        /// </summary>
        public void SetLastClickedZIndex(int? z)
        {
            _lastClickedZIndex = z;
        }
        
        /// <summary>
        /// Returns DATA_CLEAR whatever the cell, coordinates, monikers or doit flag.
        /// </summary>
        override public CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            return CPCBRetVal.DATA_CLEAR;
        }

        /// <summary>
        /// Returns DATA_STORE for every input.
        /// </summary>
        override public CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            return CPCBRetVal.DATA_STORE;
        }

        override public string AdjustMessage(string message)
        {
            var msgToProcess = base.AdjustMessage(message);

            // The base adjustment runs first, then %z is replaced with the stored row. For
            // example, "Row(%z).Delete" with index 3 becomes "Row(3).Delete". With no stored
            // index, %z stays in the text.
            if (msgToProcess.Contains("%z") && _lastClickedZIndex.HasValue)
            {
                msgToProcess = msgToProcess.Replace("%z", _lastClickedZIndex.ToString());
            }           
            // Cleared on every call, so a click's row index affects at most the next adjusted
            // message.
            _lastClickedZIndex = null;
            return msgToProcess;
        }
    }
}
