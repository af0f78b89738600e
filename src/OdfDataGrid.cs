/*
 * A data grid tied to a MatrixBase that adds clipboard, select-all and "send to" context-menu
 * behaviour. Paste is handled through a class-level command binding that hands clipboard text and
 * the grid's number to the matrix. While a cell is edited with a TextBox, that editor gets its own
 * Copy, Paste and Cut menu. Each time the grid's menu opens, a Send To submenu is rebuilt. It is
 * built from an XML list of existing targets, and its items carry "header$handle[$flag]"
 * parameters. SendToExecuted splits these parameters to create or pick a target and drop the
 * grid's variables into it.
 */
using AspenTech.AspenHysys.Localization;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Odf2Xaml
{
    public class OdfDataGrid : GridWithPopupUnits
    {
        /// <summary>
        /// Bubbling routed event, exposed through the MouseWheelOnDataGrid event wrapper below.
        /// </summary>
        public static readonly RoutedEvent MouseWheelOnDataGridEvent = EventManager.RegisterRoutedEvent("MouseWheelOnDataGrid", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OdfDataGrid));
        
        private MatrixBase _matrix;
        private int _gridno;
        private MenuItem SendTo;

        public event System.Windows.RoutedEventHandler MouseWheelOnDataGrid { add { this.AddHandler(MouseWheelOnDataGridEvent, value); } remove { this.RemoveHandler(MouseWheelOnDataGridEvent, value); } }
        /// <summary>
        /// Maps each localized Send To header to the XPath of the XML node that lists existing
        /// targets of that kind. When a target is created, the position of a key in this map is
        /// passed as the target kind, so inserting or reordering entries changes which kind is
        /// created.
        /// </summary>
        private readonly Dictionary<string, string> sendToMenuMaps = new Dictionary<string, string>() { { ODFWidgetRes.Menu_SendTo_DataTable, "VarsSendTo/DataBooks" }, { ODFWidgetRes.Menu_SendTo_StripCharts, "VarsSendTo/StripCharts" }, { ODFWidgetRes.Menu_SendTo_CaseStudy, "VarsSendTo/CaseStudies" }, { ODFWidgetRes.Menu_SendTo_DataFit, "VarsSendTo/DataFits" }, { ODFWidgetRes.Menu_SendTo_PIM, "VarsSendTo/PIMSUtils" }, {ODFWidgetRes.Menu_SendTo_SpreadSheet, "VarsSendTo/SprdShts" }};

        public OdfDataGrid(MatrixBase matrix, int gridno)
        {

            _matrix = matrix;
            _gridno = gridno;


            // Item1's Tag "SelectAll" is how CheckMenuItemsEnablement finds this item again. Copy
            // and Paste target the grid itself, so they go through the grid's command bindings.
            ContextMenu contextMenu1 = new ContextMenu();
            MenuItem Item1 = new MenuItem { Header = ODFWidgetRes.Menu_SelectAll, Tag = "SelectAll" };
            contextMenu1.Items.Add(Item1);
            Item1.Click += selectAll_Click;
            MenuItem Item3 = new MenuItem();
            Item3.Header = ODFWidgetRes.Menu_Copy;
            Item3.Command = ApplicationCommands.Copy;
            Item3.CommandTarget = this;
            contextMenu1.Items.Add(Item3);
            MenuItem Item4 = new MenuItem();
            Item4.Header = ODFWidgetRes.Menu_Paste;
            Item4.Command = ApplicationCommands.Paste;
            Item4.CommandTarget = this;
            contextMenu1.Items.Add(Item4);
            this.ContextMenu = contextMenu1;

            // Because this is a class binding, the handlers are static and recover the grid by
            // casting sender. The binding is registered again each time the constructor runs.
            CommandBinding pasteBinding = new CommandBinding(ApplicationCommands.Paste, OnExecutedPaste, OnCanExecutePaste);
            CommandManager.RegisterClassCommandBinding(typeof(OdfDataGrid), pasteBinding);

            this.OdfCellEditEnding += OdfDataGrid_OdfCellEditEnding;
            this.OdfPreparingCellForEdit += OdfDataGrid_OdfPreparingCellForEdit;
        }
        /// <summary>
        /// The editing TextBox gets a menu whose commands target the editor, so Copy, Paste and Cut
        /// act on the text being edited rather than on the grid.
        /// </summary>
        void OdfDataGrid_OdfPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            //Does not look like Spread API has proper methods in copy paste edit scenario.
            //Custom code needed to enable context menu with Copy, Paste, Cut which works in both the spread editing and pasting calls.
            if (e.EditingElement is TextBox)
            {
                ContextMenu contextMenu1 = new ContextMenu();
                MenuItem miCopy = new MenuItem() { Style = null, Header = AspenTech.AspenHysys.Localization.HysysShellRes.Copy, CommandTarget = e.EditingElement, Command = ApplicationCommands.Copy};
                contextMenu1.Items.Add(miCopy);
                MenuItem miPaste = new MenuItem() { Style = null, Header = AspenTech.AspenHysys.Localization.HysysShellRes.Paste, CommandTarget = e.EditingElement, Command=ApplicationCommands.Paste };
                contextMenu1.Items.Add(miPaste);
                MenuItem miCut = new MenuItem() { Style = null, Header = AspenTech.AspenHysys.Localization.HysysShellRes.Cut, CommandTarget = e.EditingElement, Command = ApplicationCommands.Cut };
                contextMenu1.Items.Add(miCut);
                e.EditingElement.ContextMenu = contextMenu1;
                e.EditingElement.ContextMenu.Loaded += ContextMenu_Loaded;
            }
        }

        /// <summary>
        /// Keeps only the first three items, the ones added in OdfPreparingCellForEdit. With 5
        /// items, i = 2 and index 3 is removed twice, leaving 3.
        /// </summary>
        void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null && contextMenu.Items.Count > 3)
            {
                for (int i = contextMenu.Items.Count - 3, j = 0; j < i; j++) contextMenu.Items.RemoveAt(3);
            }
        }
        /// <summary>
        /// Detaches the Loaded trimming handler when the edit ends, so the handler does not stay
        /// attached to the editor's menu.
        /// </summary>
        void OdfDataGrid_OdfCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditingElement is TextBox && e.EditingElement.ContextMenu != null)
            {
                    e.EditingElement.ContextMenu.Loaded -= ContextMenu_Loaded;
            }
        }
        private void selectAll_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAll();
        }

        public MatrixBase Matrix
        {
            get { return _matrix; }
        }

        public bool DisableVerticalScrollbar { get; set; }

        public override void OnApplyTemplate()
        {
            if (_matrix != null)
            {
                _matrix.OnDataGridTemplateApplied(this);
            }

            base.OnApplyTemplate();

        }

        /// <summary>
        /// Pasted text goes to the matrix with this grid's number, so the matrix, not the grid,
        /// decides where the values land.
        /// </summary>
        private static void OnExecutedPaste(object sender, ExecutedRoutedEventArgs args)
        {
            if (Clipboard.ContainsText())
            {
                OdfDataGrid grid = (OdfDataGrid)sender;
                grid.Matrix.PasteText(grid._gridno, Clipboard.GetText());

            }
        }

        /// <summary>
        /// Paste is enabled whenever the clipboard holds any text. Its content is not checked here.
        /// </summary>
        private static void OnCanExecutePaste(object sender, CanExecuteRoutedEventArgs args)
        {
 
            args.CanExecute = Clipboard.ContainsText();
            args.Handled = true;
        }


        /// <summary>
        /// Select All is enabled only in Extended selection mode.
        /// </summary>
        private void CheckMenuItemsEnablement()
        {
                var enableSelectAll = this.ContextMenu.Items.OfType<MenuItem>().FirstOrDefault(x => x.Tag == "SelectAll");
                if (enableSelectAll != null)
                {
                    enableSelectAll.IsEnabled = this.SelectionMode == DataGridSelectionMode.Extended ? true : false;
                }
        }

        /// <summary>
        /// The Send To item and its separator are added once, and only when the matrix allows it.
        /// After that, the submenu is rebuilt on every opening so that it lists the current targets
        /// and selection.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            CheckMenuItemsEnablement();
            if (SendTo == null && this.ContextMenu != null && !_matrix.DisableSendTo)
            {
                SendTo = new MenuItem() { Header = ODFWidgetRes.Menu_SendTo };
                this.ContextMenu.Items.Add(new Separator());
                this.ContextMenu.Items.Add(SendTo);
            }

            if (SendTo != null)
                CreateSendToMenu();
        }

        /// <summary>
        /// Returns null and disables Send To when the matrix cannot build a drag-drop package. An
        /// empty package only disables Send To, and the submenu is still filled.
        /// </summary>
        public MenuItem CreateSendToMenu()
        {
            SendTo.Items.Clear();

            DragDropPackage dragDropPackage = this.Matrix.AssembleDragDropPackage(this);
            if (dragDropPackage == null)
            {
                SendTo.IsEnabled = false;
                return null;
            }

            if (dragDropPackage.ViewableHandles.Count() == 0)
            {
                SendTo.IsEnabled = false;
            }
            else
            {
                SendTo.IsEnabled = true;
            }
            
            System.Xml.XmlDocument xdoc = null;
            // Any failure to read or parse the target list leaves xdoc null. Send To then stays
            // with no sub-items.
            try
            {
                string strVarsSendTo = AspenHysysUnmanagedWrapper.CDragDropHelper.GetVarsSendToHysys();
                if (!string.IsNullOrEmpty(strVarsSendTo))
                {
                    xdoc = new System.Xml.XmlDocument();
                    xdoc.LoadXml(strVarsSendTo);
                }
            }
            catch { xdoc = null; }

            if (xdoc != null)
            {
                foreach (var strKey in sendToMenuMaps.Keys)
                {
                    MenuItem mi1 = new MenuItem() { Header = strKey };
                    var xns = xdoc.SelectSingleNode(sendToMenuMaps[strKey]).ChildNodes;
                    // Data Fit and PIM entries appear only when targets of that kind exist and
                    // have no "create new" item. The other kinds always appear with "create new",
                    // whose handle 0 tells SendToExecuted to create a target.
                    if (strKey == ODFWidgetRes.Menu_SendTo_DataFit || strKey == ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        if (xns != null && xns.Count > 0)
                            SendTo.Items.Add(mi1);
                    }
                    else
                    {
                        mi1.Items.Add(new MenuItem()
                        {
                            Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                            CommandParameter = strKey + "$0",
                            Header = ODFWidgetRes.Menu_SendTo_CreateNew,
                            CommandTarget = this
                        });

                        SendTo.Items.Add(mi1);
                    }

                    if (xns == null || xns.Count == 0)
                        continue;

                    if (strKey != ODFWidgetRes.Menu_SendTo_DataFit && strKey != ODFWidgetRes.Menu_SendTo_PIM)
                        mi1.Items.Add(new Separator());

                    // Each existing target becomes an item whose parameter is the header plus the
                    // node's handle attribute, and whose caption is the node's inner text.
                    foreach (System.Xml.XmlNode xn in xns)
                    {

                        MenuItem mi2 = new MenuItem()
                        {
                            Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                            CommandParameter = strKey + "$" + xn.Attributes["handle"].Value,
                            Header = xn.InnerText,
                            CommandTarget = this
                        };

                        // PIM targets get two child items that add a third part to the parameter:
                        // 1 for dependent and 0 for independent.
                        if (strKey == ODFWidgetRes.Menu_SendTo_PIM)
                        {
                            mi2.Items.Add(new MenuItem()
                            {
                                Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                CommandParameter = strKey + "$" + xn.Attributes["handle"].Value + "$1",
                                Header = ODFWidgetRes.Menu_SendTo_Dependent,
                                CommandTarget = this
                            });
                            mi2.Items.Add(new MenuItem()
                            {
                                Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                CommandParameter = strKey + "$" + xn.Attributes["handle"].Value + "$0",
                                Header = ODFWidgetRes.Menu_SendTo_Independent,
                                CommandTarget = this
                            });

                        }

                        mi1.Items.Add(mi2);
                    }
                }
            }

            return SendTo;
        }

        /// <summary>
        /// Parameters take the form "header$handle[$flag]". For example, "PIM$42$0" gives hSend 42
        /// and nIndependent 0.
        /// </summary>
        private void SendToExecuted(object arg)
        {
            string strArg = arg as string;
            if (strArg == null) return;
            string[] args = strArg.Split('$');
            if (args == null)
                if (args.Length != 2 || args.Length != 3) return;

            var dragDropPackage = this.Matrix.AssembleDragDropPackage(this);

            if (dragDropPackage == null)
                return;

            long hSend = -1;
            // If parsing fails, hSend becomes 0 and the call takes the create-new path below.
            long.TryParse(args[1], out hSend);
            
            // Handle 0 creates a new target of the kind at this header's position in
            // sendToMenuMaps. An existing spreadsheet instead goes through the options dialog,
            // which sends only when the dialog returns true.
            if (hSend == 0)
                hSend = AspenHysysUnmanagedWrapper.CDragDropHelper.CreateNewDropObj(sendToMenuMaps.Keys.ToList().IndexOf(args[0]));
            else if (args[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                sendToSprdOpts w = new sendToSprdOpts(hSend, dragDropPackage);
                w.Owner = System.Windows.Application.Current.MainWindow;
                if (w.ShowDialog() == true)
                    w.DoSendTo();
                
                return;
            }

            int nRow = 0, nCol = 0, nTotalRows= 0, nTotalCols =0;
            // A newly created spreadsheet must report its size before the package is dropped,
            // starting at row 0, column 0.
            if (args[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                if (!AspenHysysUnmanagedWrapper.CDragDropHelper.SpreadShtSize(hSend, ref nTotalRows, ref nTotalCols))
                    return;
                SpreadsheetDropHelper.DropPackageToSpreadSheet(hSend, dragDropPackage, nRow, nCol);
                return;
            }

            // Each viewable handle is paired with the description at the same index in VarDescs.
            // Data Table, Strip Chart and Case Study targets all go through DropToCaseStudy.
            for (int i = 0; i < dragDropPackage.ViewableHandles.Count(); ++i)
            {
                long hDrag = dragDropPackage.ViewableHandles.ElementAt(i);
                string strDragText = dragDropPackage.VarDescs.ElementAt(i);
                if (args[0] == ODFWidgetRes.Menu_SendTo_DataFit)
                {
                    AspenHysysUnmanagedWrapper.CDragDropHelper.DropToDataFit(hSend, hDrag, strDragText);
                }
                else if (args[0] == ODFWidgetRes.Menu_SendTo_PIM)
                {
                    // With no third part in the parameter, PIM drops default to dependent.
                    int nIndependent = 1; //dependent
                    if (args.Length == 3)
                        int.TryParse(args[2], out nIndependent);

                    AspenHysysUnmanagedWrapper.CDragDropHelper.DropToUtilityPIMSSprt(hSend, hDrag, strDragText, nIndependent);
                }
                else
                {
                    AspenHysysUnmanagedWrapper.CDragDropHelper.DropToCaseStudy(hSend, hDrag, strDragText);
                }
            }
        }


        /// <summary>
        /// Always enabled. Availability is controlled through SendTo.IsEnabled in CreateSendToMenu.
        /// </summary>
        private bool SendToCanExecute(object arg)
        {
            return true;
        }
    }

    /// <summary>
    /// Routed event arguments that carry the grid height and the wheel offset with the event.
    /// </summary>
    public class MouseWheelOnDataGridEventArgs : RoutedEventArgs
    {
        public MouseWheelOnDataGridEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public double gridHeight { get; set; }
        public int WheelOffset { get; set; }
    }




}
