/*
 * Wraps a WPF Button as an ODF widget. On load it sets its style and height, registers with its
 * source and target widgets, and disables itself if the target moniker is restricted. On click it
 * takes Message (or TargetMoniker for a graphic button) and fills placeholders with the selection
 * of a linked list box, matrix, text box or attachment tree. It then sends one or several messages
 * through the field manager and disables itself until a 3-second timer tick or the next
 * RetrieveEnableData call restores the state it saved. WidgetSized measures the label to decide
 * whether the tooltip must repeat the full label in front of the fly-by description.
 */
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;
using Odf2Xaml.Matrix2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace Odf2Xaml
{    
    public class Button : OdfWidget
    {
        #region ctor
        public Button()
        {
            // The inner control has to exist before handlers are attached; every other member
            // casts _control back to a WPF Button.
            _control = new System.Windows.Controls.Button();
            Loaded += Button2_Loaded;
            ((System.Windows.Controls.Button)_control).Click += _button_Click;
        }
        #endregion

        #region properties
        private FormattedText _formattedLabel;

        public string Content
        {
            set
            {
                // Only a changed text is applied. The "..." label gets font size 10, and the
                // cached FormattedLabel is dropped so the next sizing measures the new text.
                if (((System.Windows.Controls.Button)_control).Content == null ||
                    ((System.Windows.Controls.Button)_control).Content.ToString() != value)
                {
                    ((System.Windows.Controls.Button)_control).Content = value;
                    if (value.Equals("..."))
                    {
                        ((System.Windows.Controls.Button)_control).FontSize = 10;
                    }
                    _formattedLabel = null; // invalidate previous label
                }
            }
        }

        public string DisplayLabel
        {
            get
            {
                if (_control is System.Windows.Controls.Button button && button.Content != null)
                {
                    // Only the first underscore is removed. For example, "_Apply" gives "Apply"
                    // and "A_B_C" gives "AB_C".
                    var strBtId = button.Content.ToString();
                    // '_' is the access key character, remove it for sizing decisions
                    var _index = strBtId.IndexOf('_');
                    if (_index >= 0)
                    {
                        strBtId = strBtId.Remove(_index, 1);
                    }
                    return strBtId;
                }
                return null;
            }
        }

        protected FormattedText FormattedLabel
        {
            get
            {
                // Measured in bold with the button's font family, style, stretch and size, at one
                // pixel per DIP. The result is cached until Content changes and stays null while
                // the label is empty.
                if (_formattedLabel == null && !String.IsNullOrEmpty(DisplayLabel))
                {
                    if (this._control is System.Windows.Controls.Button button)
                    {
                        Typeface typeface = new Typeface(button.FontFamily, button.FontStyle, FontWeights.Bold, button.FontStretch);
                        var uiCulture = CultureInfo.CurrentUICulture;
                        _formattedLabel = new FormattedText(DisplayLabel, uiCulture, uiCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, typeface, button.FontSize, Brushes.Black, new NumberSubstitution(), 1);
                    }
                }
                return _formattedLabel;
            }
        }

        private bool _isLabelTruncated;

        protected bool IsLabelTruncated
        {
            get { return _isLabelTruncated; }
            set
            {
                // Returns early when the value is unchanged, so the tooltip is rewritten only when
                // truncation starts or ends.
                if (_isLabelTruncated == value)
                {
                    return;
                }
                _isLabelTruncated = value;
                // A truncated label is shown in full in the tooltip, with any fly-by description
                // on the next line. Otherwise the tooltip is the description alone.
                if (IsLabelTruncated)
                {
                    if (string.IsNullOrEmpty(FlyByDescription))
                    {
                        _control.ToolTip = DisplayLabel;
                    }
                    else
                    {
                        _control.ToolTip = DisplayLabel + "\n" + FlyByDescription;
                    }
                }
                else
                {
                    _control.ToolTip = FlyByDescription;
                }
            }
        }

        public string SourceWidget { get; set; }
        #endregion properties

        #region methods

        public void SetAsDefault(bool bDefault)
        {
            if (_control != null)
            {
                var button = (System.Windows.Controls.Button)_control;                
                // True marks the button as IsDefault, which Enter activates. False does not clear
                // that flag; it sets IsCancel, which Escape activates.
                if (bDefault)
                {
                    button.IsDefault = bDefault;
                }
                else
                {
                    button.IsCancel = true;
                }
            }
        }
        public void SetAsNotDefault()
        {
            // Clears both roles, so neither Enter nor Escape activates this button.
            System.Windows.Controls.Button bt = (System.Windows.Controls.Button)_control;
            bt.IsDefault = false;
            bt.IsCancel = false;
        }

        #endregion methods
        #region eventhandlers
        void Button2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the element re-enters the visual tree. This guard
            // runs the setup only once.
            if (_bLoaded)
                return;

            if (!(this is GraphicButton))
            {
                SetStyle("Button");
            }
            else
            {
                SetStyle("GraphicButton");
                // A graphic button with neither a message nor a target moniker only displays
                // state, so it leaves the tab order.
                if (string.IsNullOrEmpty(Message) && string.IsNullOrEmpty(TargetMoniker))
                {
                    KeyboardNavigation.SetIsTabStop(_control, false);   // just a display, no need to tap
                }
            }

            // Runs the shared widget setup before the height clamp and the widget lookups below.
            WidgetLoaded();

            // Some buttons have unintended sizes, this cures that
            if (_control.Height > 24)
            {
                _control.MinHeight = 24;
                _control.Height = 24;
            }

            // The button registers with its source widget and its target widget, so it can be
            // registered with both.
            if (SourceWidget != null)
            {
                OdfWidget w = (OdfWidget)_fieldmgr.FindNearestWidget(SourceWidget, ID);
                if (w != null)
                {
                    w.AddSourcedWidget(this);
                }
            }
            if (TargetWidget != null)
            {
                OdfWidget w = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                if (w != null)
                {
                    w.AddSourcedWidget(this);
                }
            }

            if (!string.IsNullOrEmpty(TargetMoniker))
            {
                if (TargetWidget != null)
                {
                    // The target moniker is prefixed with the target widget's referenced moniker,
                    // when it has one, before the restriction check. If the target widget is not
                    // found, no check is made.
                    OdfWidget targetWidget = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                    string refMoniker = "";
                    if (targetWidget != null)
                    {
                        refMoniker = targetWidget.ReferencedMoniker;
                        string message;
                        if (refMoniker != null)
                        {
                            message = PrefixMoniker(TargetMoniker, refMoniker);
                        }
                        else
                        {
                            message = TargetMoniker;
                        }
                        if (Hysys.GetIsRestricted(message))
                        {
                            this._control.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    if (Hysys.GetIsRestricted(TargetMoniker))
                    {
                        this._control.IsEnabled = false;
                    }
                }
            }

            // because its a button, initial color follows parent background color
            ApplyBackgroundColor(null);

            // Set last so that a later Loaded event returns at the guard.
            _bLoaded = true;
        }

        /// <summary>
        /// One timer is created on the first click and reused afterwards.
        /// </summary>
        private DispatcherTimer freshTimer = null;
        /// <summary>
        /// False from a click until the state is restored. Both the timer tick and
        /// RetrieveEnableData check it, so only the first of them restores the state.
        /// </summary>
        protected bool bUpdateAfterClick = true;
        /// <summary>
        /// The enabled state saved just before a click forces the control off.
        /// </summary>
        protected bool bStoredState = false;

        void _button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string localMessage = string.Empty;
            if (this is GraphicButton)
            {
                if (string.IsNullOrEmpty(Message))
                {
                    // A graphic button with no Message sends its target moniker, which SendMessage
                    // treats as a toggle.
                    localMessage = TargetMoniker;
                }
                else
                {
                    localMessage = Message;
                }
            }
            else
            {
                localMessage = Message;
            }

            if (localMessage == null)
            {
                // A null message sends nothing and skips the forced disable and the timer.
                return;
            }
            //Guard for message strings with no params
            bool bFormatMessage = false;
            // Selection is looked up only when a placeholder is present. If no branch below sends
            // anything, bFormatMessage stays false and the raw text is sent at the end.
            if (localMessage.Contains("%d") || localMessage.Contains("%f") || localMessage.Contains("%f...") ||
                localMessage.Contains("%y") || localMessage.Contains("%x") || localMessage.Contains("%s") ||
                localMessage.Contains("%p"))
            {
                OdfWidget widgetRef = null;
                if (SourceWidget != null)
                {
                    // SourceWidget takes precedence; TargetWidget is used only when no source is
                    // named.
                    widgetRef = (OdfWidget)_fieldmgr.FindNearestWidget(SourceWidget, ID);
                }
                else if (TargetWidget != null)
                {
                    widgetRef = (OdfWidget)_fieldmgr.FindNearestWidget(TargetWidget, ID);
                }

                if (widgetRef != null)
                {
                    if (widgetRef is ListBox)
                    {
                        var listboxRef = (ListBox)widgetRef;
                        if (localMessage.Contains("%p"))
                        {
                            // %p is treated as %d for list boxes.
                            localMessage = localMessage.Replace("%p", "%d");
                        }
                        if (localMessage.Contains("%d"))
                        {
                            string specifier = "%d";
                            // "%d..." sends one message with the whole selected-item text in
                            // place. Plain "%d" splits that text on spaces and sends one message
                            // per numeric index.
                            if (localMessage.Contains("%d..."))
                            {
                                specifier = "%d...";
                            }

                            var tmpItem_d = listboxRef.SelectedItem();
                            if (tmpItem_d != null)
                            {
                                if (specifier == "%d...")
                                {
                                    bFormatMessage = SendMessage(localMessage.Replace("%d...", tmpItem_d));
                                }
                                else
                                {
                                    bFormatMessage = SendMultiMessages(localMessage, specifier, tmpItem_d, ' ');
                                }
                            }
                        }
                        else if (localMessage.Contains("%f..."))
                        {
                            // The else-if chain handles only the first specifier found in this
                            // order: %d, %f..., %f, %y..., %y, %s..., %s. Other placeholders stay
                            // in the text.
                            var tmpIndex_f = listboxRef.SelectedIndex();
                            if (tmpIndex_f != null)
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%f...", tmpIndex_f));
                            }
                        }
                        else if (localMessage.Contains("%f"))
                        {
                            var tmpItem_f = listboxRef.SelectedItem();
                            if (tmpItem_f != null)
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%f", tmpItem_f, ' ');
                            }
                        }
                        else if (localMessage.Contains("%y..."))
                        {
                            var tmpIndex_y = listboxRef.SelectedIndex();
                            if (tmpIndex_y != null)
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%y...", tmpIndex_y));
                            }
                        }
                        else if (localMessage.Contains("%y"))
                        {
                            var tmpIndex_y = listboxRef.SelectedIndex();
                            if (tmpIndex_y != null)
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%y", tmpIndex_y, ' ');
                            }
                        }
                        else if (localMessage.Contains("%s..."))
                        {
                            var tmpText_s = listboxRef.SelectedText;
                            if (tmpText_s != null)
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%s...", tmpText_s));
                            }
                        }
                        else if (localMessage.Contains("%s"))
                        {
                            var tmpText_s = listboxRef.SelectedText;
                            if (tmpText_s != null)
                            {
                                // Selected texts are split on carriage returns, because a single
                                // text can contain spaces.
                                bFormatMessage = SendMultiMessages(localMessage, "%s", tmpText_s, '\r');
                            }
                        }
                    }
                    else if (widgetRef is MatrixBase)
                    {
                        var matrixRef = (MatrixBase)widgetRef;
                        // With both %x and %y, each selected x/y pair yields one message.
                        // SelectedIndex(false) supplies x, and SelectedIndex(true) supplies y.
                        if (localMessage.Contains("%x") && localMessage.Contains("%y"))
                        {
                            var tmpSI_cx = matrixRef.SelectedIndex(false);
                            var tmpSI_cy = matrixRef.SelectedIndex(true);
                            bFormatMessage = Send2DMultiMessages(localMessage, "%x", tmpSI_cx, "%y", tmpSI_cy);
                        }
                        else if (localMessage.Contains("%y"))
                        {
                            // With no selection, index "0" is used, so a message is still sent.
                            var tmpSI_c = matrixRef.SelectedIndex(true) ?? "0";
                            if (localMessage.Contains("%y..."))
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%y...", tmpSI_c));
                            }
                            else if (localMessage.Contains("%y"))
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%y", tmpSI_c, ' ');
                            }
                        }
                        else if (localMessage.Contains("%x"))
                        {
                            var tmpSI_c = matrixRef.SelectedIndex(false) ?? "0";
                            if (localMessage.Contains("%x..."))
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%x...", tmpSI_c));
                            }
                            else if (localMessage.Contains("%x"))
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%x", tmpSI_c, ' ');
                            }
                        }
                        else if (localMessage.Contains("%s"))
                        {
                            // For matrices, %s is only removed. bFormatMessage stays false, so the
                            // message goes out unformatted below.
                            localMessage = localMessage.Replace("%s", "");
                        }
                    }
                    else if (widgetRef is Odf2Xaml.Matrix2.MatrixWidget)
                    {
                        var matrixRef = (Odf2Xaml.Matrix2.MatrixWidget)widgetRef;
                        if (localMessage.Contains("%x") && localMessage.Contains("%y"))
                        {
                            // GetSelectedDataIndexes1 supplies %x and GetSelectedDataIndexes2
                            // supplies %y, in the same way as the MatrixBase branch above.
                            var tmpSI_cx = ((Odf2Xaml.Matrix2.MatrixWidget)matrixRef).GetSelectedDataIndexes1();
                            var tmpSI_cy = ((Odf2Xaml.Matrix2.MatrixWidget)matrixRef).GetSelectedDataIndexes2();
                            bFormatMessage = Send2DMultiMessages(localMessage, "%x", tmpSI_cx, "%y", tmpSI_cy);
                        }
                        else if (localMessage.Contains("%y"))
                        {
                            var tmpSI_c = ((Odf2Xaml.Matrix2.MatrixWidget)matrixRef).GetSelectedDataIndexes2() ?? "0";
                            if (localMessage.Contains("%y..."))
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%y...", tmpSI_c));
                            }
                            else if (localMessage.Contains("%y"))
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%y", tmpSI_c, ' ');
                            }
                        }
                        else if (localMessage.Contains("%x"))
                        {
                            var tmpSI_c = ((Odf2Xaml.Matrix2.MatrixWidget)matrixRef).GetSelectedDataIndexes1() ?? "0";
                            if (localMessage.Contains("%x..."))
                            {
                                bFormatMessage = SendMessage(localMessage.Replace("%x...", tmpSI_c));
                            }
                            else if (localMessage.Contains("%x"))
                            {
                                bFormatMessage = SendMultiMessages(localMessage, "%x", tmpSI_c, ' ');
                            }
                        }
                        else if (localMessage.Contains("%s"))
                        {
                            localMessage = localMessage.Replace("%s", "");
                        }
                    }
                    else if (widgetRef is TextBox)
                    {
                        var textBoxRef = widgetRef as TextBox;
                        if (localMessage.Contains("%s"))
                        {
                            // An empty or missing text replaces %s with nothing, and the message
                            // is still sent.
                            var validatedText = textBoxRef.InnerText ?? string.Empty;
                            bFormatMessage = SendMessage(localMessage.Replace("%s", validatedText));
                        }
                    }
                    else if(widgetRef is AttachmentTree)
                    {
                        var tree = widgetRef as AttachmentTree;
                        if (localMessage.Contains("%s"))
                        {
                            var selectedText = tree.GetSelectedAttachedNames();
                            // The selected attachment names are split on spaces, and one message
                            // is sent per name.
                            bFormatMessage = SendMultiMessages(localMessage, "%s", selectedText, ' ');
                        }
                    }
                }
            }

            if (!bFormatMessage)
            {
                SendMessage(localMessage);
            }

            // The button is forced off after sending. Its prior state is kept in bStoredState for
            // the timer or RetrieveEnableData to restore.
            bUpdateAfterClick = false;
            bStoredState = this._control.IsEnabled;
            _control.IsEnabled = false; // disable forcefully

            if (this.freshTimer == null)
            {
                this.freshTimer = new DispatcherTimer();
                this.freshTimer.Interval = new TimeSpan(0, 0, 0, 0, 3000); //3s
                // Restores the saved state only if RetrieveEnableData has not already done so. The
                // timer then stops, so it fires once per start.
                this.freshTimer.Tick += delegate (object o, EventArgs x)
                {
                    if (bUpdateAfterClick == false)
                    {
                        bUpdateAfterClick = true;
                        _control.IsEnabled = bStoredState;
                    }
                    this.freshTimer.Stop();
                };
            }

            // The timer starts only when it is not already running, so it is never restarted while
            // a count is in progress. For example, a click at 0 s restores the button at 3 s at
            // the latest.
            if (!this.freshTimer.IsEnabled)
            {
                this.freshTimer.Start();
            }
        }

        /// <summary>
        /// Concatenate formats and its indexes (example: x:1; y:1 - x=1,y=1) separating by token and then sending that message.
        /// Example: "F1:MF(%x, %y).Demand;F1:MF(%x, %y).Flow" (send two messages: "F1:MF(1, 1).Demand" and "F1:MF(1, 1).Flow".)
        /// </summary>
        private bool Send2DMultiMessages(string moniker, string xformat, string xreplacement, string yformat, string yreplacement)
        {
            // Both index lists must be non-empty. Otherwise nothing is sent, and the caller falls
            // back to sending the raw message.
            if (string.IsNullOrEmpty(xreplacement) || string.IsNullOrEmpty(yreplacement))
            {
                return false;
            }

            List<string> xlist = xreplacement.Split(' ').ToList();
            List<string> ylist = yreplacement.Split(' ').ToList();

            List<int> iindex = new List<int>();
            //Removing those that are not valid numbers.
            for (int i = ylist.Count - 1; i >= 0; i--)
            {
                int index = -1;
                if (int.TryParse(ylist[i], out index))
                {
                    bool bAdded = false;
                    foreach (int oindex in iindex)
                    {
                        // Each y value is inserted before the first equal-or-larger entry, so
                        // iindex is ascending and keeps duplicates. For example, y "3 1" gives [1,
                        // 3].
                        if (index <= oindex)
                        {
                            iindex.Insert(iindex.IndexOf(oindex), index);
                            bAdded = true;
                            break;
                        }
                    }
                    if (!bAdded)
                    {
                        iindex.Add(index);
                    }
                }
                else
                {
                    xlist.RemoveAt(i);
                    ylist.RemoveAt(i);
                }
            }
            //Sending messages
            for (int i = iindex.Count - 1; i >= 0; i--)
            {
                int index = ylist.IndexOf(iindex[i].ToString());
                //For xlist and ylist have the same size we need to check if 'index' is in the range of xlist.
                if ((index != -1) && (index < xlist.Count))
                {
                    SendMessage(moniker.Replace(xformat, xlist[index]).Replace(yformat, ylist[index]));
                    xlist.RemoveAt(index);
                    ylist.RemoveAt(index);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the integer tokens of replacement in ascending order, with duplicates kept and
        /// non-numbers dropped. For example, "4 x 1 4" gives [1, 4, 4]. A null replacement gives an
        /// empty list.
        /// </summary>
        private List<long> SortSelectedIndics(string replacement, char delimiter)
        {
            List<long> lstIndex = new List<long>();
            if (replacement != null)
            {
                List<string> lst = replacement.Split(delimiter).ToList();
                if (lst != null && lst.Count > 0)
                {
                    //Removing those that are not valid numbers.
                    for (int i = lst.Count - 1; i >= 0; i--)
                    {
                        long idx = -1;
                        if (long.TryParse(lst[i], out idx))
                        {
                            bool bAdded = false;
                            foreach (long oidx in lstIndex)
                            {
                                //lst is ordered by decreasing index number
                                //lstIndex should also keep the numbers in decreasing order. Therefore,
                                //insert the number in the proper index (do not add the number at the end of the list).
                                if (idx <= oidx)
                                {
                                    lstIndex.Insert(lstIndex.IndexOf(oidx), idx);
                                    bAdded = true;
                                    break;
                                }
                            }
                            if (!bAdded)
                            {
                                lstIndex.Add(idx);
                            }
                        }
                    }
                }
            }
            return lstIndex;
        }

        private bool SendMultiMessages(string moniker, string format, string replacement, char delimiter)
        {
            if (format == "%s")
            {
                //Breaking the list without considering quotes.
                //Using a parser to split the string correctly using quotes and then
                //sending the right message would be more PRECISE solution.
                if ((delimiter != '\r') && replacement.IndexOf("\"") == -1)
                {
                    delimiter = ' ';
                }
                string[] sreplacement = replacement.Split(delimiter);
                for (int i = 0; i < sreplacement.Length; i++)
                {
                    SendMessage(moniker.Replace(format, sreplacement[i]));
                }
            }
            else
            {
                //Do not keep repeated indexes neither invalid numbers, and keep the format as decreasing index number.
                List<long> lstIndex = SortSelectedIndics(replacement, delimiter);
                //The format can be "%p", "%f", or "%y" replacing by index number.
                for (int i = lstIndex.Count - 1; i >= 0; i--)
                {
                    SendMessage(moniker.Replace(format, lstIndex[i].ToString()));
                }
            }
            // Always returns true, even when nothing was sent. The click handler then does not
            // send the raw message.
            return true;
        }

        private bool SendMessage(string moniker)
        {
            WebBrowser webBrowserRef = null;
            if (TargetWidget != null)
            {
                // The target widget is looked up again for every message. A matrix or list box's
                // selected object moniker, or a tree view's referenced moniker, is prefixed to the
                // outgoing moniker.
                OdfWidget widgetRef = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                if (widgetRef != null)
                {
                    if (widgetRef is WebBrowser)
                    {
                        webBrowserRef = (WebBrowser)widgetRef;
                    }
                    else if (widgetRef is MatrixBase)
                    {
                        //get moniker
                        string tmpMoniker = ((MatrixBase)widgetRef).SelectedObjectMoniker;
                        if (tmpMoniker != null)
                        {
                            moniker = PrefixMoniker(moniker, tmpMoniker);
                        }
                    }
                    else if (widgetRef is ListBox)
                    {
                        //get moniker
                        string tmpMoniker = ((ListBox)widgetRef).SelectedObjectMoniker;
                        if (tmpMoniker != null)
                        {
                            moniker = PrefixMoniker(moniker, tmpMoniker);
                        }
                    }
                    else if (widgetRef is TreeView)
                    {
                        //get moniker
                        string tmpMoniker = (widgetRef as TreeView).ReferencedMoniker;
                        if (tmpMoniker != null)
                        {
                            moniker = PrefixMoniker(moniker, tmpMoniker);
                        }
                    }
                }
            }

            // No message?  it must be a toggle graphic button
            if ((this is GraphicButton) && (string.IsNullOrEmpty(Message)))
            {
                // Toggle: the variable's current integer value is compared with ReleasedValue,
                // truncated to an int. If they are equal, StuckValue is written; otherwise
                // ReleasedValue is written. For example, with ReleasedValue "0", a current value
                // of 0 becomes StuckValue, and any other value is set back to "0". A null reply
                // counts as 0.
                string reply = _fieldmgr.GetData(ViewableReqType.Variable, moniker, null, null, null, null, null, null);
                GraphicButton thisButton = (GraphicButton)this;

                int value = 0;
                if (reply != null)
                {
                    value = ExtractInt(reply);
                }

                int svalue = 0;
                double d = 0.0;

                if (Double.TryParse(thisButton.ReleasedValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                {
                    svalue = (int)d;
                }

                if (value == svalue)
                {
                    _fieldmgr.SetData(ViewableReqType.Variable, moniker, thisButton.StuckValue, null, null, null, null);
                }
                else
                {
                    _fieldmgr.SetData(ViewableReqType.Variable, moniker, thisButton.ReleasedValue, null, null, null, null);
                }
            }
            else
            {
                _fieldmgr.SendMessage(moniker);
            }

            // Browser navigation follows the exact Message text and happens after the message
            // itself has been sent.
            if (webBrowserRef != null && Message == ":CUSTOM_Home")
            {
                webBrowserRef.GoHome();
            }
            else if (webBrowserRef != null && Message == ":CUSTOM_Back")
            {
                webBrowserRef.GoBack();
            }
            else if (webBrowserRef != null && Message == ":CUSTOM_Forward")
            {
                webBrowserRef.GoForward();
            }
            return true;
        }

        protected override void RetrieveEnableData()
        {
            // Returns the button to its saved state first. After that, the timer tick finds
            // bUpdateAfterClick true and leaves the state alone.
            if (bUpdateAfterClick == false)
            {
                bUpdateAfterClick = true;
                this._control.IsEnabled = bStoredState;
            }

            // Without linked widgets, enabling comes entirely from the base moniker logic.
            if (SourceWidget == null &&
                TargetWidget == null)
            {
                base.RetrieveEnableData();
            }
            else
            {
                bool status = false;
                if (SourceWidget != null)
                {
                    // The source widget takes precedence over the target widget. The button is
                    // enabled only while the linked widget has a selection or text. For any other
                    // widget type, Enable is not called and status stays false.
                    var widgetRef = _fieldmgr.FindNearestWidget(SourceWidget, ID);
                    if (widgetRef != null)
                    {
                        if (widgetRef is ListBox)
                        {
                            var listboxRef = (ListBox)widgetRef;
                            status = listboxRef.SelectedIndex() != null ? true : false;
                            Enable(status);
                        }
                        else if (widgetRef is MatrixBase)
                        {
                            //in matrices, selected index is always called with true, because true refers to the row number
                            var matrixRef = (MatrixBase)widgetRef;
                            status = matrixRef.SelectedIndex(true) != null ? true : false;
                            Enable(status);
                        }
                        else if (widgetRef is Odf2Xaml.Matrix2.MatrixWidget)
                        {
                            var matrixRef = (Odf2Xaml.Matrix2.MatrixWidget)widgetRef;
                            // A Matrix2 widget counts as selected when its grid control exists and
                            // has at least one selected cell.
                            status = matrixRef.GridControl != null && matrixRef.GridControl.TotalOrderedSelectedCells.Count() > 0;
                            Enable(status);
                        }
                        else if (widgetRef is TextEntry)
                        {
                            var textEntryRef = (TextEntry)widgetRef;
                            // The TextEntry branch calls Enable but leaves status false, so the
                            // EnableMoniker check below does not run for it.
                            if (string.IsNullOrEmpty(textEntryRef.InnerText))
                            {
                                Enable(false);
                            }
                            else
                            {
                                Enable(true);
                            }
                        }
                        else if(widgetRef is AttachmentTree)
                        {
                            var attachmentTreeRef = (AttachmentTree)widgetRef;
                            if (string.IsNullOrEmpty(attachmentTreeRef.SelectedItem()))
                            {
                                status = false;
                                Enable(status);
                            }
                            else
                            {
                                status = true;
                                Enable(status);
                            }
                        }
                    }
                }
                else if (TargetWidget != null)
                {
                    var widgetRef = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                    if (widgetRef != null)
                    {
                        if (widgetRef is ListBox)
                        {
                            var listboxRef = (ListBox)widgetRef;
                            status = listboxRef.SelectedIndex() != null ? true : false;
                            Enable(status);
                        }
                        else if (widgetRef is MatrixBase)
                        {
                            //in matrices, selected index is always called with true, because true refers to the row number
                            var matrixRef = (MatrixBase)widgetRef;
                            status = matrixRef.SelectedIndex(true) != null ? true : false;
                            Enable(status);
                        }
                        else if (widgetRef is AttachTree)
                        {
                            // An AttachTree target always counts as selected and enables the
                            // button.
                            var attachedTree = (AttachTree)widgetRef;
                            //Assuming that the target widget has always a selected value because of the logic
                            //defining its initial state.
                            status = true;
                            Enable(status);
                        }
                    }
                }
                // do not apply enable data to the button if one is not given on the ODF, the button shall be always enabled when a list box is specified as SourceWidget.
                if (EnableMoniker != null && status == true)
                {
                    base.RetrieveEnableData();
                }
            }
        }

        public override XmlNode Export(XmlDocument doc)
        {
            XmlElement control = (XmlElement)base.Export(doc);
            // Writes the button text as a Content attribute on the element the base export
            // returns.
            AddAttribute(doc, control, "Content", (string)((System.Windows.Controls.Button)_control).Content);
            return control;
        }

        /// <summary>
        /// Size the widget, and decide whether the label fits inside the button
        /// </summary>
        public override void WidgetSized(Size size)
        {
            System.Windows.Controls.Button button = _control as System.Windows.Controls.Button;
            if (button != null)
            {
                if (FormattedLabel != null)
                {
                    // Border and padding are subtracted only when both dimensions exceed them.
                    // Otherwise the full size is compared as it is.
                    if (size.Width > button.BorderThickness.Left + button.BorderThickness.Right + button.Padding.Left + button.Padding.Right)
                    {
                        if (size.Height > button.BorderThickness.Top + button.BorderThickness.Bottom + button.Padding.Top + button.Padding.Bottom)
                        {
                            size.Width = size.Width - (button.BorderThickness.Left + button.BorderThickness.Right + button.Padding.Left + button.Padding.Right);
                            size.Height = size.Height - (button.BorderThickness.Top + button.BorderThickness.Bottom + button.Padding.Top + button.Padding.Bottom);
                        }
                    }
                    // Rounding both sides to 5 decimals keeps tiny floating-point differences from
                    // counting as truncation. For example, an 80x24 button with a 1-pixel border,
                    // 5-pixel horizontal padding and 2-pixel vertical padding leaves 68x18, so a
                    // 70-wide label counts as truncated.
                    IsLabelTruncated = (Math.Round(FormattedLabel.Width, 5) > Math.Round(size.Width, 5) || Math.Round(FormattedLabel.Height, 5) > Math.Round(size.Height, 5));
                }
                else
                {
                    IsLabelTruncated = false;
                }
            }
            else
            {
                IsLabelTruncated = false;
            }

            // The base receives the inner size whenever border and padding were subtracted above.
            base.WidgetSized(size);
        }

        private string _flyByDescription;
        public string FlyByDescription
        {
            get
            {
                return _flyByDescription;
            }
            set
            {
                var s = value;
                // A null or empty value leaves the previous description and tooltip unchanged.
                if (!string.IsNullOrEmpty(s))
                {
                    // Everything up to and including the first literal backslash-n is dropped. For
                    // example, "Title\nDetails", written with a real backslash, becomes "Details".
                    if (s.Contains("\\n"))
                    {
                        int found = s.IndexOf("\\n");
                        s = s.Substring(found + "\\n".Length);
                    }

                    if (s.StartsWith("\"n"))
                    {
                        int found = s.IndexOf("\"n");
                        s = s.Substring(found + "\"n".Length);
                    }

                    if (s.StartsWith("\n"))
                    {
                        int found = s.IndexOf("\n");
                        s = s.Substring(found + "\n".Length);
                    }

                    // Splits at the first quote-n pair and compares the trimmed halves. Equal
                    // halves keep only the first; for example, "Open"nOpen" becomes "Open".
                    // Otherwise every quote-n becomes Environment.NewLine.
                    if (s.Contains("\"n"))
                    {
                        string s1 = s.Substring(0, s.IndexOf("\"n"));
                        s1 = s1.TrimStart();
                        s1 = s1.TrimEnd();
                        string s2 = s.Substring(s.IndexOf("\"n"));
                        s2 = s2.Substring(s2.IndexOf("\"n") + "\"n".Length);
                        s2 = s2.TrimStart();
                        s2 = s2.TrimEnd();
                        if (s1 == s2)
                        {
                            s = s1;
                        }
                        else
                        {
                            s = s.Replace("\"n", Environment.NewLine);
                        }
                    }

                    _flyByDescription = s;

                    // The tooltip is rebuilt at once, matching the format that the
                    // IsLabelTruncated setter uses.
                    if (IsLabelTruncated)
                    {
                        _control.ToolTip = DisplayLabel + "\n" + _flyByDescription;
                    }
                    else
                    {
                        _control.ToolTip = _flyByDescription;
                    }
                }
            }
        }

        public bool IsEnabled()
        {
            // This reports false during the period after a click while the control is forced off.
            return this._control.IsEnabled;
        }
        #endregion eventhandlers
    }
}
