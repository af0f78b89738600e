/*
 * Wraps a WPF combo box so it can show and edit a value held in XML loaded data (_loadeddata), and
 * sends the user's choice or typed text back through SendData. Control_Loaded configures the
 * control once, with different behaviour for AttachmentName and Enumeration instances, and then
 * calls Update. Update asks FillCombo to rebuild an in-memory <Data><item/>…</Data> document and
 * binds the items to it by XPath. Selections reach the engine through OnSendingSelection and
 * SendSelection; typed text goes through SendText on Enter or on focus loss. The fields _editting,
 * _alreadySent, _comboOldText, _selectedindex and _bLoaded are shared across these paths and
 * decide whether a change is sent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using AspenHysysUnmanagedWrapper;
using System.Windows.Media;
using System.Windows.Input;

namespace Odf2Xaml
{
    public class ComboBox : OdfWidget
    {
        /// <summary>
        /// Rebuilt on every FillCombo call; its /Data/item elements are the items source, so every
        /// combo item is an XmlElement from this document.
        /// </summary>
        protected XmlDocument _baseDoc;
        /// <summary>
        /// Index taken from the data or from the last sent selection. OnSendingSelection compares
        /// it with SelectedIndex so only real changes are sent; -1 means nothing is selected.
        /// </summary>
        protected int _selectedindex;
        /// <summary>
        /// Text of the value currently held in the loaded data. SendText compares the typed text
        /// against it to decide whether anything changed.
        /// </summary>
        private string _comboOldText;
        /// <summary>
        /// Set after a send so a second trigger, such as Enter followed by focus loss, does not
        /// send the same text again. Update, IsNeedExtraUpdating and HandleErrorBoxInterrupt clear
        /// it.
        /// </summary>
        private bool _alreadySent = false;
        /// <summary>
        /// True when the list is suppressed (NoList is "true", or DropDownLines is "0");
        /// ComboBox_IsEnabledChanged then uses the status colours instead of blue.
        /// </summary>
        private bool _bnolist = false;
        // Whether editting value or not
        private bool _editting = false;

        //==============================================================================
        public ComboBox()
        {
            // Every handler below casts _control back to this WPF type, so it must stay a
            // System.Windows.Controls.ComboBox.
            _control = new System.Windows.Controls.ComboBox();
            ((System.Windows.Controls.ComboBox)_control).Template = GetTemplate("TemplateForComboBox");

            _selectedindex = -1;
            // The widget's own Loaded event drives one-time configuration, while the inner
            // control's Loaded event (ComboBoxControl_Loaded) applies the colours.
            Loaded += new RoutedEventHandler(Control_Loaded);
            ((System.Windows.Controls.ComboBox)_control).SelectionChanged += new SelectionChangedEventHandler(ComboBox_SelectionChanged);
            ((System.Windows.Controls.ComboBox)_control).KeyDown += new KeyEventHandler(ComboBox_KeyDown);
            ((System.Windows.Controls.ComboBox)_control).PreviewKeyDown += new KeyEventHandler(ComboBox_PreviewKeyDown);
            ((System.Windows.Controls.ComboBox)_control).IsEnabledChanged += new DependencyPropertyChangedEventHandler(ComboBox_IsEnabledChanged);

            ((System.Windows.Controls.ComboBox)_control).Loaded += new RoutedEventHandler(ComboBoxControl_Loaded);
            ((System.Windows.Controls.ComboBox)_control).LostFocus += new RoutedEventHandler(ComboBoxControl_LostFocus);
        }

        /// <summary>
        /// Commits typed text when focus leaves the control, but only if the widget was in edit
        /// mode.
        /// </summary>
        private void ComboBoxControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // When Popup list is opened (user is selecting something), don't leave edit mode.
            var control = (System.Windows.Controls.ComboBox)_control;
            if (control.IsDropDownOpen)
                return;

            if (_editting)
            {
                lastFocusedWidget = this;

                // Need to send text back to engine if lost focus without pressing Enter key before.
                if (!DontSendOnLostFocus)
                    SendText();
                else
                {
                    // With DontSendOnLostFocus set, edit mode is left without sending; the typed
                    // text stays in the box until the next Update.
                    _editting = false;
                    CHysysAppSession.EdittingValue(false);
                }
            }
        }

        /// <summary>
        /// Escape leaves edit mode and rebuilds the control from the loaded data. Marking the key
        /// handled keeps it away from ComboBox_KeyDown.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (_editting)
                {
                    CHysysAppSession.EdittingValue(false); 

                    _editting = false;
                }

                Update(null);
                e.Handled = true;
            }
        }

        #region Fields
        /// <summary>
        /// These option strings are tested for null or for exact values such as "true", "None" or
        /// "0", never parsed as booleans. For example, NoCreate only has to be present to keep an
        /// AttachmentName non-editable.
        /// </summary>
        public string NoCreate
        {
            set;
            get;
        }

        public string NoList
        {
            set;
            get;
        }

        public string BlankText
        {
            set;
            get;
        }

        public string MatchByAbbrev
        {
            set;
            get;
        }

        public string Sort
        {
            set;
            get;
        }

        public string AllowCreate
        {
            set;
            get;
        }

        /// <summary>
        /// True only while SendText is inside its SendData call.
        /// </summary>
        public bool NewTextEntry
        {
            set;
            get;
        }

        public string DropDownLines
        {
            set;
            get;
        }

        public bool DontSendOnLostFocus
        {
            set;
            get;
        }
        
        #endregion Fields

        #region Special handling for type
        /// <summary>
        /// WPF can raise Loaded more than once, so the _bLoaded guard keeps this configuration to a
        /// single run.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // use _bLoaded because no other way to get loaded event in OdfWidget.cs
            if (_bLoaded)
                return;

            WidgetLoaded();

            if (this is AttachmentName)
            {
                System.Windows.Controls.ComboBox com = (System.Windows.Controls.ComboBox)_control;
 
                // With no NoCreate, an AttachmentName accepts typed text; text search stays on
                // only when MatchByAbbrev is given.
                if (NoCreate == null)
                {
                    com.IsEditable = true;
                    if (MatchByAbbrev == null)
                        com.IsTextSearchEnabled = false;

                    com.LostKeyboardFocus += com_LostKeyboardFocus;
                }

                // NoList "true" runs after the NoCreate block and overrides it, so the box ends up
                // non-editable even when NoCreate is absent.
                if (NoList == "true")
                {
                    _bnolist = true;
                    com.IsEditable = false;
                    if (MatchByAbbrev == null)
                        com.IsTextSearchEnabled = false;

                    com.LostKeyboardFocus += com_LostKeyboardFocus;
                }

                // Sorting runs unless Sort is exactly "None" and applies only to AttachmentName,
                // so an Enumeration keeps its fill order, which its value list depends on.
                if (Sort == null || Sort != "None")
                {
                    SortDescription pn_description = new SortDescription();

                    pn_description.Direction = ListSortDirection.Ascending;
                    pn_description.PropertyName = "text()";

                    com.Items.SortDescriptions.Add(pn_description);
                }
            }

            if (this is Enumeration)
            {
                System.Windows.Controls.ComboBox com = (System.Windows.Controls.ComboBox)_control;

                if (AllowCreate == "true")
                {
                    com.IsEditable = true;
                    com.LostKeyboardFocus += com_LostKeyboardFocus;
                }

                // DropDownLines of "0", ignoring surrounding spaces, blocks mouse hits so the list
                // cannot be opened by clicking.
                if (DropDownLines != null && DropDownLines.Trim() == "0")
                {
                    _bnolist = true;
                    com.IsHitTestVisible = false;
                }
            }

            // Update runs before _bLoaded is set, so selection changes raised while the items are
            // first populated are not sent by OnSendingSelection.
            SetStyle("ComboBox");
            _control.Height = 24;
            Update(null);

            _control.ContextMenuOpening +=OnControlContextMenuOpening;

            _bLoaded = true;
        }

        /// <summary>
        /// Apply Background color to all elements belong to ComboBox
        /// </summary>
        private void ComboBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the handler removes itself, so later Loaded events do not apply the
            // colours again.
            ApplyBackgroundColor();

            _control.Loaded -= ComboBoxControl_Loaded;
        }

        /// <summary>
        /// Ignore Foreground when applying BackgroundColor for ComboBox because Foreground always should be black
        /// </summary>
        protected override void ApplyBackgroundColor(Object control = null)
        {
            // Set Background color to ComboBox control itself.
            if (control != null)
                base.ApplyBackgroundColor(control);

            // Nothing is recoloured unless BackgroundColour is set. The editable text box is
            // looked up only when the box is editable, and the ToggleButton's inner "Border" is
            // looked up from the button's own template.
            if (BackgroundColour != null)
            {
                var comboBox = _control as System.Windows.Controls.ComboBox;

                // Set Background color to Editable text box
                if (comboBox.IsEditable)
                {
                    object editableTextBox = comboBox.Template.FindName("PART_EditableTextBox", _control);
                    if (editableTextBox != null)
                        base.ApplyBackgroundColor(editableTextBox);
                }

                // Set Background color to Combobox button
                var comboBoxButton = comboBox.Template.FindName("ToggleButton", _control) as System.Windows.Controls.Primitives.ToggleButton;
                if (comboBoxButton != null)
                {
                    var comboBoxButtonBorder = comboBoxButton.Template.FindName("Border", comboBoxButton);
                    if (comboBoxButtonBorder != null)
                        base.ApplyBackgroundColor(comboBoxButtonBorder);
                }
            }
        }

        /// <summary>
        /// Walks the visual tree from the clicked element up to the combo. The first element found
        /// with its own ContextMenu gets a copy of that menu, opened at that element. If no such
        /// element is found, the template's text-box menu opens instead.
        /// </summary>
        protected override void DoControlContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var combo = _control as System.Windows.Controls.ComboBox;
            var menu = combo.Template.FindName("PART_EditableTextBox_Menu", _control) as ContextMenu;

            var viewMenu = combo.Template.FindName("PART_EditableTextBox_Menu_View", _control) as MenuItem;
            if (viewMenu != null)
            {
                // The View item is rewired on every opening, so it always targets this widget.
                viewMenu.Command = ViewCommand;
                viewMenu.CommandTarget = this;
            }

            // check whether user right clicked some widget which has its own context menu
            for (
                    DependencyObject originalSource = e.OriginalSource as DependencyObject;
                    (originalSource != null && originalSource != this._control);
                    originalSource = VisualTreeHelper.GetParent(originalSource)
                )
            {
                var originalSourceFE = originalSource as FrameworkElement;
                if (originalSourceFE != null && originalSourceFE.ContextMenu != null)
                {
                    ContextMenu contextMenu = new ContextMenu();
                    foreach (Object item in originalSourceFE.ContextMenu.Items)
                    {
                        // Exact type checks: subclasses of Separator or MenuItem, and any other
                        // item types, are left out of the copy.
                        if (item.GetType() == typeof(Separator))
                        {
                            contextMenu.Items.Add(new Separator());
                        }
                        else if (item.GetType() == typeof(MenuItem))
                        {
                            var menuitem = item as MenuItem;
                            contextMenu.Items.Add(new MenuItem
                            {
                                Command = menuitem.Command,
                                CommandTarget = menuitem.CommandTarget,
                                CommandParameter = menuitem.CommandParameter,
                                Header = menuitem.Header
                            });
                        }
                    }
                    contextMenu.PlacementTarget = originalSourceFE;
                    contextMenu.IsOpen = true;
                    e.Handled = true;
                    break;
                }
            }

            // User doesn't right-click on the text box
            if (!e.Handled && (menu != null))
            {
                menu.IsOpen = true;
                e.Handled = true;
            }

            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Returns _viewCommand when it is set; otherwise a new DelegateCommand is built on each
        /// get.
        /// </summary>
        public ICommand ViewCommand
        {
            get
            {
                if (_viewCommand == null)
                    return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(this.ViewCommand_Executed, this.ViewCommand_CanExecute);
                else
                    return _viewCommand;
            }
        }

        private Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object> _viewCommand;

        private void ViewCommand_Executed(object arg)
        {
            // Drops everything up to the first colon. For example, "a:b:c" becomes "b:c", and the
            // message sent is "b:c:View".
            var moniker = TargetMoniker;
            int index = moniker.IndexOf(':');
            if (index >= 0)
                moniker = moniker.Substring(index + 1);

            _fieldmgr.SendMessage(moniker + ":View");
        }

        private bool ViewCommand_CanExecute(object arg)
        {
            // The View command is enabled only for AttachmentName widgets that show non-empty
            // text.
            return this is AttachmentName && !string.IsNullOrEmpty((_control as System.Windows.Controls.ComboBox).Text);
        }

        void com_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }


        /// <summary>
        /// Send to server on PressReturn
        /// </summary>
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Controls.ComboBox combobox = (System.Windows.Controls.ComboBox)_control;

            // Enter sends the text. Any other key pressed in an editable box switches on edit
            // mode, once, until the edit ends.
            if (e.Key == Key.Return)
            {
                lastFocusedWidget = this;

                // only handle newly entered text string, not selection event.
                SendText();
            }
            else if (combobox != null && combobox.IsEditable && (!_editting))
            {
                // Set AppSession to Edit mode
                // For AttachmentName, user enters string, AttachmentName ComboBox is editable, IsDropDownOpen is False
                _editting = true;
                CHysysAppSession.EdittingValue(true);
            }
        }

        /// <summary>
        /// Clears the current text and selection after an error box interrupted the input.
        /// </summary>
        public override void HandleErrorBoxInterrupt()
        {
            System.Windows.Controls.ComboBox combobox = _control as System.Windows.Controls.ComboBox;
            if (combobox == null)
                return;

            // Clearing this lets the next entry be sent even though the interrupted one was marked
            // as sent.
            _alreadySent = false;

            if (combobox.IsEditable)
            {
                combobox.Text = string.Empty;
                _editting = false;
                CHysysAppSession.EdittingValue(false);
            }
            combobox.SelectedIndex = -1;
        }
        #endregion Special handling for type

        /// <summary>
        /// Sends the typed text only when it differs from _comboOldText and nothing has been sent
        /// since the last Update. Empty text is sent only when BlankText is non-null. For example,
        /// if the data held "Feed" and the user typed "Feed2", "Feed2" is sent once.
        /// </summary>
        protected void SendText()
        {
            System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)_control;

            if (!string.Equals(combo.Text, _comboOldText) && !_alreadySent)
            {
                if (!string.IsNullOrEmpty(combo.Text) || BlankText != null)
                {
                    _alreadySent = true;
                    NewTextEntry = true;
                    // Captured before SendData so the AttachmentName check can tell whether
                    // sending changed the shown text; for an Enumeration the view refresh is
                    // always queued.
                    string oldText = combo.Text;

                    SendData(combo.Text);
                    NewTextEntry = false;

                    if (this is Enumeration || (this is AttachmentName && !string.Equals(oldText, combo.Text)))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => UpdateView()));
                    }
                }

                // Runs whenever the text differed, whether or not it was actually sent.
                TextBox txtBox = (_control as System.Windows.Controls.ComboBox).Template.FindName("PART_EditableTextBox", _control) as TextBox;
                if (txtBox != null && txtBox.IsFocused)
                {
                    txtBox.Focusable = false;
                    txtBox.Focusable = true;
                }
            }

            // Edit mode ends whether or not anything was sent.
            if (_editting )
            {
                CHysysAppSession.EdittingValue(false);

                _editting = false;
            }
        }

        /// <summary>
        /// Returns true when the first "attach" element in _lastdata differs from the shown text.
        /// With no _lastdata the document stays empty and the result is false. Every call also
        /// clears _alreadySent.
        /// </summary>
        protected override bool IsNeedExtraUpdating()
        {
            System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)_control;

            XmlDocument doc = new XmlDocument();

            if (_lastdata != null)
                doc.LoadXml(_lastdata);

            var rec = doc.GetElementsByTagName("attach").Count > 0 ? doc.GetElementsByTagName("attach")[0] : null;

            _alreadySent = false;
            if ((rec != null) && (!string.Equals(combo.Text, rec.InnerText)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The lastdata argument is not used; the control is always rebuilt from _loadeddata.
        /// _bLoaded is held false during the rebuild so the selection events it raises are not
        /// sent.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (_loadeddata == null)
                return;

            bool oldLoad = _bLoaded;

            _bLoaded = false;

            string selectStr = "";

            int selected = FillCombo(ref selectStr);

            System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)_control;

            combo.DataContext = _baseDoc;
            
            // Empty when the data holds no attach value.
            _comboOldText = selectStr;

            Binding bin = new Binding();
            bin.XPath = "/Data/item";
            combo.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, bin);

            // When the index is in range, an attach value is selected by value; otherwise the
            // index is used, which with BlankText set and no attach value is 0, the blank item.
            if (selected >= 0 && selected < combo.Items.Count)
            {
                if (selectStr != "")
                {
                    combo.SelectedValue = selectStr;

                    _selectedindex = combo.SelectedIndex;
                }
                else
                {
                    combo.SelectedIndex = selected;

                    _selectedindex = selected;

                    if (combo.SelectedValue != null)
                        _comboOldText = combo.SelectedValue.ToString();
                }
            }
            else
            {
                // Out of range means no item matches. The box shows the data's text unless the
                // user is typing in the focused text box, so a refresh does not overwrite their
                // input.
                _selectedindex = selected;
                TextBox txtBox = (_control as System.Windows.Controls.ComboBox).Template.FindName("PART_EditableTextBox", _control) as TextBox;
                if (txtBox == null || !txtBox.IsFocused)
                {
                    combo.Text = _comboOldText;
                }

                //to remove blank item
                if (this is Enumeration)
                {
                    // For an Enumeration with no match and no selected text, leftover text is
                    // cleared.
                    if ( selected == -1 && selectStr == "" && combo != null && !string.IsNullOrWhiteSpace(combo.Text))
                    {
                        combo.Text = "";
                    }
                }
            }

            _bLoaded = oldLoad;
            _alreadySent = false;
        }

        //fill in combo items
        protected virtual int FillCombo(ref string selecteditem)
        {
            _baseDoc = new XmlDocument();
            _baseDoc.LoadXml("<Data></Data>");
            XmlElement root = _baseDoc.DocumentElement;

            int varStat = 0;
            var varstat = _loadeddata.SelectSingleNode("value/VarStat");
            int varstatOut = 0;
            // A missing or non-numeric VarStat counts as 0.
            if (varstat != null && int.TryParse(varstat.InnerText, out varstatOut))
                varStat = varstatOut;

            string selectNode = "value/attach";
            int ret = -1;

            if (!string.IsNullOrEmpty(BlankText))
            {
                ret = 0;

                AddElement(_baseDoc, root, "item", BlankText.Trim());
            }

            var node = _loadeddata.SelectSingleNode(selectNode);
            if (node != null && node.InnerText != "")
            {
                selecteditem = node.InnerText;
                ++ret;

                AddElement(_baseDoc, root, "item", selecteditem);
            }

            foreach (XmlNode xn in _loadeddata.SelectNodes("value/OptList/Option"))
            {
                // When there is no attach value, selecteditem is "" as passed by Update, so
                // options with empty text are skipped.
                if (selecteditem != xn.InnerText)
                    AddElement(_baseDoc, root, "item", xn.InnerText);
            }

            SetStatusStyle(varStat);

            return ret;
        }

        #region User selected an item
        private void ComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            OnSendingSelection();
        }

        /// <summary>
        /// Sends only after loading, and not during Update, when a real item is chosen that differs
        /// from _selectedindex. _lastdata is cleared on every call made after loading.
        /// </summary>
        protected virtual void OnSendingSelection()
        {
            if (_bLoaded)
            {
                System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)_control;

                if (combo.SelectedIndex >= 0 && (combo.SelectedIndex != _selectedindex))
                {
                    _selectedindex = combo.SelectedIndex;
                    SendSelection();
                    _alreadySent = true;
                }

                // when visibility is set to collapsed, _lastdata is kept as the old restored data.
                _lastdata = null;   
            }
        }

        protected void ComboBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var combo = _control as System.Windows.Controls.ComboBox;

            // An enabled control with a list is shown in blue. Otherwise it is black when VarStat
            // is 0 or missing, and light grey for any other VarStat.
            if (combo.IsEnabled && !_bnolist)
                combo.Foreground = Brushes.Blue;
             else
            {
                int varStat = 0;
                if (_loadeddata != null)
                {
                    var varstat = _loadeddata.SelectSingleNode("value/VarStat");

                    int varstatOut = 0;
                    if (varstat != null && int.TryParse(varstat.InnerText, out varstatOut))
                        varStat = varstatOut;
                }

                if (varStat == 0)
                    combo.Foreground = Brushes.Black;
                else
                    combo.Foreground = Brushes.LightGray;
            }
        }

        protected virtual void SendSelection()
        {
            System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)_control;

            if (combo.SelectedIndex >= 0)
            {
                // Relies on the items being the XmlElements bound from _baseDoc.
                string valuestr = ((XmlElement)combo.Items[combo.SelectedIndex]).InnerText;

                // When BlankText is set, index 0 is the blank item and sends an empty string.
                if (!string.IsNullOrEmpty(BlankText) && combo.SelectedIndex == 0)
                {
                    valuestr = "";
                }
                SendData(valuestr);
            }
        }
        #endregion User selected an item


        protected override void RevertOldValue(String reslut)
        {
            // Update ignores its argument, so the old value is restored from _loadeddata rather
            // than from the given string.
            Update(reslut);
        }

        /// <summary>
        /// The setter strips everything up to the first backslash-n pair, then a leading quote-n
        /// prefix, then turns the remaining quote-n pairs into newlines. For example, the text
        /// Title, backslash-n, Line1, quote-n, Line2 becomes Line1 and Line2 on two lines.
        /// </summary>
        public string FlyByDescription
        {
            set
            {
                string tip = value;
                if (!string.IsNullOrEmpty(tip))
                {
                    if (tip.Contains("\\n"))
                    {
                        tip = tip.Substring(tip.IndexOf("\\n") + "\\n".Length);
                    }

                    //One Line
                    if (tip.StartsWith("\"n"))
                    {
                        tip = tip.Substring(tip.IndexOf("\"n") + "\"n".Length);
                    }

                    if (tip.Contains("\"n"))
                    {
                        tip = tip.Replace("\"n", Environment.NewLine);
                    }

                    _control.ToolTip = tip;
                }
            }
        }
    }
}
