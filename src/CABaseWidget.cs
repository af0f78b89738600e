using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays;

namespace Odf2Xaml
{
    /// <summary>
    /// Base of the column analysis diagram widgets (CAGeometry, CASweptBackWeir, CATrayTypeDiagram).
    /// The widget's control holds the diagram; the data is an XML document fetched through the
    /// TrayGeometryData moniker, one child of value/text per diagram property:
    /// &lt;Name state="1"&gt;&lt;Value&gt;1.5&lt;/Value&gt;&lt;Unit&gt;m&lt;/Unit&gt;&lt;/Name&gt; (state 1: default valued,
    /// Value -32767: empty), and a UnitList of Unit children.
    /// </summary>
    public class CABaseWidget : OdfWidget
    {
        /// <summary>
        /// Value and units last read from the data; a property change that leaves the variable
        /// at these is the widget's own refresh, not a user's edit.
        /// </summary>
        protected double? dValue;
        protected string sUnit;

        private CAContextMenuHelper _contextMenuHelper;
        private ContextMenu _diagramContextMenu;
        private object _contextVariable;
        private object _clipboardParameter;

        /// <summary>
        /// Moniker of the geometry data of the diagram.
        /// </summary>
        public string TrayGeometryData { get; set; }

        public CABaseWidget()
        {
            Loaded += new RoutedEventHandler(Control_Loaded);
        }

        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the element re-enters the visual tree; setup runs
            // only once.
            if (_bLoaded)
                return;

            WidgetLoaded();
            // Set before UpdateView, which returns early until the widget is loaded.
            _bLoaded = true;
            UpdateView();
        }

        public override void UpdateView()
        {
            // Updates requested before the first load are dropped; Control_Loaded refreshes once
            // the widget is loaded.
            if (!_bLoaded)
                return;

            RetrieveEnableData();
            Update(_lastdata);
        }

        public override void OnClosing()
        {
            // Drops the helper's references before the base closes the widget.
            if (_contextMenuHelper != null)
            {
                _contextMenuHelper.OnClosing();
                _contextMenuHelper = null;
            }
            base.OnClosing();
        }

        /// <summary>
        /// Puts the diagram into the widget's control and gives it the copy/paste/send-to menu of its input boxes.
        /// </summary>
        protected void EmbedDiagramInControl(FrameworkElement diagram)
        {
            Grid grid = new Grid();
            grid.Children.Add(diagram);
            _control = grid;

            _diagramContextMenu = new ContextMenu();
            _contextMenuHelper = new CAContextMenuHelper(this, _diagramContextMenu);
            diagram.ContextMenu = _diagramContextMenu;
            diagram.ContextMenuOpening += Diagram_ContextMenuOpening;
        }

        /// <summary>
        /// The menu acts on the variable of the input box it was opened on (the box's DataContext).
        /// </summary>
        void Diagram_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            // Only length and string boxes get a variable. Anywhere else the parameter is null,
            // which disables Copy, Paste and Cut.
            _contextVariable = source != null && (source.DataContext is LengthVariable || source.DataContext is StringVariable) ? source.DataContext : null;
            // Every MenuItem, SendTo included, carries the variable. The routed commands get it as
            // e.Parameter, and the send-to code reads it from SendTo.
            foreach (object item in _diagramContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                    menuItem.CommandParameter = _contextVariable;
            }
        }

        /// <summary>
        /// Reads a length property node into the diagram's variable.
        /// </summary>
        protected void ParseGeometryData(XmlNode node, LengthVariable geom)
        {
            // A missing node or variable leaves the variable, dValue and sUnit unchanged.
            if (node == null || geom == null)
                return;

            double? value = null;
            string text;
            double number;
            // A value starting with -32767 marks an empty property and gives null. Text that is
            // not an invariant-culture number also gives null, so "-32767" and "abc" both empty
            // the box.
            if (GetPropertyValue(node, out text) && !text.StartsWith("-32767") && LocalizationHelper.DoubleTryParseInvariant(text, out number))
                value = number;
            XmlNode unit = node.SelectSingleNode("Unit");

            // Recorded before the variable is set, so the change raised by geom.Value matches
            // dValue and is taken as a refresh, not an edit.
            dValue = value;
            // Without a Unit child the variable keeps its current units.
            sUnit = unit != null ? unit.InnerText : geom.Units;
            geom.Value = dValue;
            geom.Units = sUnit;
            // Without a state attribute, IsDefaultValued keeps its previous setting.
            if (node.Attributes != null && node.Attributes["state"] != null)
                geom.IsDefaultValued = node.Attributes["state"].Value == "1";
        }

        protected IList<string> ParseUnitList(XmlNode node)
        {
            // Returns null when there is no list node, and an empty list when the node has no
            // children.
            if (node == null)
                return null;

            List<string> units = new List<string>();
            foreach (XmlNode unit in node.ChildNodes)
                units.Add(unit.InnerText);
            return units;
        }

        /// <summary>
        /// Name of the data node of a diagram property.
        /// </summary>
        protected virtual string ParseNodeName(string propName)
        {
            return propName;
        }

        protected virtual bool GetPropertyValue(XmlNode propNode, out string retVal)
        {
            retVal = string.Empty;
            XmlNode valueNode = propNode.SelectSingleNode("Value");
            if (valueNode == null)
                return false;

            retVal = valueNode.InnerText;
            return true;
        }

        protected virtual bool GetPropertyDisplayValue(XmlNode propNode, out string retVal)
        {
            if (!GetPropertyValue(propNode, out retVal))
                return false;

            // An empty marker shows as empty text but still counts as found.
            if (retVal.StartsWith("-32767"))
                retVal = string.Empty;
            return true;
        }

        public bool GetPropertyValue(string name, out string retVal)
        {
            retVal = null;
            XmlNode node = FindPropertyNode(name);
            return node != null && GetPropertyValue(node, out retVal);
        }

        private XmlNode FindPropertyNode(string name)
        {
            // Returns null when no data is loaded or the name gives no node name. Lookups go
            // through value/text/<node name>.
            string nodeName = name != null ? ParseNodeName(name) : null;
            if (_loadeddata == null || string.IsNullOrEmpty(nodeName))
                return null;

            return _loadeddata.SelectSingleNode("value/text/" + nodeName);
        }

        private static string VariableName(object variable)
        {
            // Other types give null, so no property node is found for them.
            if (variable is LengthVariable)
                return (variable as LengthVariable).Name;
            if (variable is StringVariable)
                return (variable as StringVariable).Name;
            return null;
        }

        public void updateClipboardSource()
        {
            // The widget is clipboard source and target only while one command runs; the menu
            // helper clears both afterwards.
            ClipboardSource = this;
            ClipboardDist = this;
        }

        public void clearClipboardSource()
        {
            ClipboardSource = null;
            ClipboardDist = null;
        }

        public void setClipboardParameter(object parameter)
        {
            _clipboardParameter = parameter;
        }

        public void clearClipboardParameter()
        {
            _clipboardParameter = null;
        }

        public void updateClipboardContent()
        {
            CHysysClipboardMgrHelper.PeekOSClipBoard(ref _OSClipboardContent);
        }

        /// <summary>
        /// Copies the property the menu was opened on: its display text and the variable behind it.
        /// </summary>
        public override CPCBRetVal DataCopy(bool doit)
        {
            // Fails when the parameter is not a variable or its node has no Value. The variable is
            // added as TrayGeometryData with the name in brackets, e.g. "Geom" and "Height" give
            // "Geom(Height)".
            string name = VariableName(_clipboardParameter);
            XmlNode node = FindPropertyNode(name);
            string text;
            if (node == null || !GetPropertyDisplayValue(node, out text))
                return CPCBRetVal.CPCBRetVal_OtherReason;

            if (doit)
            {
                CHysysClipboardMgrHelper.CBAddText(text, 0, 0);
                CHysysClipboardMgrHelper.CBAddVariable(GetViewableHandle(), TrayGeometryData + "(" + name + ")", 0, 0);
            }
            return CPCBRetVal.CPCB_RetVal_OK;
        }

        /// <summary>
        /// Pastes a number into the length the menu was opened on; the diagram's change handler sends it.
        /// </summary>
        public override CPCBRetVal DataPaste(bool doit)
        {
            // Only editable lengths take a paste; string variables report read-only.
            LengthVariable length = _clipboardParameter as LengthVariable;
            if (length == null || length.IsReadOnly)
                return CPCBRetVal.CPCB_ReadOnly;

            string text = null;
            CPCBRetVal result = CHysysClipboardMgrHelper.CBFindText(ref text);
            double value;
            // The value changes only on the real pass and only for invariant text such as "1.5".
            // Text that does not parse still returns the clipboard's result and leaves the length
            // as it was.
            if (result == CPCBRetVal.CPCB_RetVal_OK && doit && LocalizationHelper.DoubleTryParseInvariant(text, out value))
                length.Value = value;
            return result;
        }

        /// <summary>
        /// Empties the named length (after a cut); the diagram's change handler sends it.
        /// </summary>
        public void DataClear(string name)
        {
            // Acts on the variable under the last opened menu, and only when its name matches.
            LengthVariable length = _contextVariable as LengthVariable;
            if (length != null && length.Name == name)
                length.Value = null;
        }
    }
}
