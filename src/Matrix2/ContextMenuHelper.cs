/*
 * Builds the extra items that a matrix grid puts at the top of its default context menu, and runs
 * the commands behind them. BuildUpContextMenu asks GenerateContextMenuItems for Select All, Copy
 * and Paste, plus items that depend on the clicked cell, and inserts them ahead of the grid's own
 * items. Depending on the widget, the cell items are a Send To submenu built from XML, spreadsheet
 * cell commands, or worksheet object commands. Each item carries a command parameter, either a
 * message string or a "key$handle[$flag]" string, that the matching handler below parses and
 * forwards to the widget, its field manager or the drag-and-drop helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AspenTech.AspenHysys.Localization;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;
using AspenTech.Engineering.GridControls.EventArgs;
using AspenHysysUnmanagedWrapper;
using System.Xml;

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// Contains logic required to populate the context menu of a Grid.
    /// </summary>
    internal class ContextMenuHelper
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards; Widget reads OwnerWidget on every
        /// access, so it always reflects the grid's current owner.
        /// </summary>
        readonly MatrixGridControl _gridControl = null;
        MatrixWidget Widget
        {
            get { return _gridControl.OwnerWidget; }
        }

        /// <summary>
        /// Command parameter for worksheet menu items, carrying the message text and the target
        /// moniker that WorksheetMessageCommand sends.
        /// </summary>
        class MenuItemContext
        {
            public string Enable { get; set; }
            public double Low { get; set; }
            public double High { get; set; }
            public string Message { get; set; }
            public bool NegateEnable { get; set; }
            public string Moniker { get; set; }
        }

        /// <summary>
        /// Created on first access and then reused, so every worksheet item shares one command
        /// instance and one CanExecute rule.
        /// </summary>
        DelegateCommand<MenuItemContext> _worksheetMessageCommand;
        DelegateCommand<MenuItemContext> WorksheetMessageCommand
        {
            get
            {
                if (_worksheetMessageCommand == null)
                {
                    _worksheetMessageCommand = new DelegateCommand<MenuItemContext>(WorksheetMessageCommand_Executed, WorksheetMessageCommand_CanExecute);
                }

                return _worksheetMessageCommand;
            }
        }

        /// <summary>
        /// Removes a single leading colon and sends the rest to the item's moniker through the
        /// widget's host interface, so ":Delete" is sent as "Delete". The moniker is null for the
        /// "SortObjects" and "HideObject" items. Any exception from the send is swallowed, so a
        /// failed action just leaves the menu closed.
        /// </summary>
        void WorksheetMessageCommand_Executed(MenuItemContext context)
        {
            string message = context.Message;
            if (message.FirstOrDefault() == ':')
            {
                message = message.Substring(1);
            }

            try
            {
                Widget.Hysys.GetInterface().SendMessage(context.Moniker, message);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disables the item for a missing context, an empty message, or a bare ":", because
        /// stripping the colon from ":" would leave nothing to send.
        /// </summary>
        bool WorksheetMessageCommand_CanExecute(MenuItemContext context)
        {
            if (context == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(context.Message))
            {
                return false;
            }

            if (string.Equals(context.Message, ":", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Created lazily with no CanExecute predicate, so spreadsheet items are enabled only
        /// through the IsEnabled value set in CreateSpreadsheetMessageMenuItem.
        /// </summary>
        DelegateCommand<string> _spreadsheetMessageCommand;
        DelegateCommand<string> SpreadsheetMessageCommand
        {
            get
            {
                if (_spreadsheetMessageCommand == null)
                {
                    _spreadsheetMessageCommand = new DelegateCommand<string>(SpreadsheetMessageCommand_Executed);
                }

                return _spreadsheetMessageCommand;
            }
        }

        /// <summary>
        /// "View" sends the current cell's data to the widget. ":DetachCells" gets the selected
        /// cell indexes appended before it is sent. Any other message goes to the field manager
        /// unchanged.
        /// </summary>
        void SpreadsheetMessageCommand_Executed(string parameter)
        {
            if (string.Equals(parameter, "View", StringComparison.InvariantCultureIgnoreCase))
            {
                Widget.SendMessage(_gridControl.CurrentCell.Data);
                return;
            }

            if (string.Equals(parameter, ":DetachCells", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both selections are space-separated index lists, and zipping them pairs entries
                // by position. For example, rows "1 2" and columns "3 4" produce ":DetachCells 1 3
                // 2 4".
                IEnumerable<string> rowIndexes = Widget.GetSelectedDataIndexes1().Split(new char[] { ' ' });
                IEnumerable<string> colIndexes = Widget.GetSelectedDataIndexes2().Split(new char[] { ' ' });

                // When the two lists differ in length, nothing is sent at all.
                if (rowIndexes.Count() == colIndexes.Count())
                {
                    var indexes = rowIndexes.Zip(colIndexes, (xi, yi) => xi + " " + yi);

                    foreach (string index in indexes)
                    {
                        parameter += " " + index;
                    }

                    Widget.FieldManager.SendMessage(parameter);
                }
            }
            else
            {
                Widget.FieldManager.SendMessage(parameter);
            }
        }
                

        /// <summary>
        /// Keys are the localized submenu headers, and values are XPath paths into the XML returned
        /// by GetVarsSendToHysys. CreateSendToMenu walks the keys in order, and SendToExecuted
        /// passes a key's position in Keys to CreateNewDropObj. For example, the data-fit key sits
        /// at position 3.
        /// </summary>
        private readonly Dictionary<string, string> sendToMenuMaps = new Dictionary<string, string>()
        {
            { ODFWidgetRes.Menu_SendTo_DataTable , @"VarsSendTo/DataBooks"  },
            { ODFWidgetRes.Menu_SendTo_StripCharts,  @"VarsSendTo/StripCharts"},
            { ODFWidgetRes.Menu_SendTo_CaseStudy,  @"VarsSendTo/CaseStudies"},
            { ODFWidgetRes.Menu_SendTo_DataFit , @"VarsSendTo/DataFits" },
            { ODFWidgetRes.Menu_SendTo_PIM, @"VarsSendTo/PIMSUtils" },
            { ODFWidgetRes.Menu_SendTo_SpreadSheet, @"VarsSendTo/SprdShts"}
        };

        /// <summary>
        /// Initialize new instance of the helper class
        /// </summary>
        /// <param name="gridControl">This helper's owner MatrixGridControl.</param>
        /// <exception cref="ArgumentNullException">
        /// If gridControl is null.
        /// </exception>
        public ContextMenuHelper(MatrixGridControl gridControl)
        {
            // Every other member dereferences _gridControl, so construction fails early instead.
            if (gridControl == null)
            {
                throw new ArgumentNullException("gridControl");
            }
            _gridControl = gridControl;
        }

        /// <summary>
        /// Used to insert common MenuItems at the top of the context menu
        /// </summary>
        /// <param name="e">EventArgs for the DefaultContextMenu Event</param>
        public void BuildUpContextMenu(DefaultContextMenuEventArgs e)
        {
            // Nothing is inserted when the generated list is null or its first entry is null.
            IEnumerable<object> additionalItems = GenerateContextMenuItems(e);
            if (additionalItems == null)
            {
                return;
            }

            if (additionalItems.FirstOrDefault() == null)
            {
                return;
            }

            // Captured before inserting, because the inserts themselves would make HasItems true.
            // The closing separator is added only when the default menu already had items, so an
            // empty menu never ends with a separator. For example, with three new items inserted
            // at indexes 0 to 2, the separator goes at index 3, just above the original items.
            bool originalHaveItems = e.DefaultContextMenu.HasItems;
            int insertIndex = 0;

            // Insert the main menu items ahead of the copy/paste/Edit Units menu items
            foreach (object sepator in additionalItems)
            {
                e.DefaultContextMenu.Items.Insert(insertIndex, sepator);
                insertIndex++;
            }

            if (originalHaveItems)
            {
                e.DefaultContextMenu.Items.Insert(insertIndex, new Separator());
            }
        }

        /// <summary>
        /// Generate the additional context menu items according to the specifications given by Product
        /// </summary>    
        /// <returns>A collection of MenuItems and Separators, which will be inserted into the default context menu.</returns>
        private IEnumerable<Object> GenerateContextMenuItems(DefaultContextMenuEventArgs e)
        {
            // Select All, Copy and Paste are always added. The remaining items appear only when
            // the menu was opened from a grid cell: Send To when it is not disabled and the
            // problem is in simulation mode, then either the spreadsheet commands or the worksheet
            // commands.
            List<object> additionalItems = new List<object>();

            MenuItem selectAll = new MenuItem() { Header = ODFWidgetRes.Menu_SelectAll };
            selectAll.Click += selectAll_Click;

            additionalItems.Add(selectAll);

            // Copy and Paste use the built-in application commands aimed at the grid, so the
            // grid's own command bindings decide whether they are enabled and what they do.
            additionalItems.Add(new MenuItem() { Command = ApplicationCommands.Copy, CommandTarget = _gridControl });
            additionalItems.Add(new MenuItem() { Command = ApplicationCommands.Paste, CommandTarget = _gridControl });            

            if (e.IsOpenFromGridCell)
            {
                if (!Widget.DisableSendTo && IsProblemInSimulationMode())
                {
                    additionalItems.Add(new Separator());
                    additionalItems.Add(CreateSendToMenu());
                }

                // When any field is a spreadsheet field, the worksheet branch below is skipped
                // entirely.
                if (Widget.Fields.FirstOrDefault(f => f is MatrixWidgetSpreadSheetField) != null)
                {
                    // Each flag starts false and is filled for the clicked cell by
                    // GetMenuItemsEnablement, then becomes the IsEnabled value of exactly one
                    // item.
                    Boolean viewEnable = false;
                    Boolean importEnable = false;
                    Boolean exportEnable = false;
                    Boolean disconnectEnable = false;
                    Boolean editImportEnable = false;

                    (Widget.Fields.FirstOrDefault(f => f is MatrixWidgetSpreadSheetField) as MatrixWidgetSpreadSheetField).GetMenuItemsEnablement((e.SourceCell as GridControlCell).Cell, out viewEnable, out importEnable, out exportEnable, out disconnectEnable, out editImportEnable);

                    additionalItems.Add(new Separator());
                    // SpreadsheetMessageCommand_Executed handles "View" itself and forwards the
                    // colon-prefixed messages to the field manager.
                    additionalItems.Add(CreateSpreadsheetMessageMenuItem(ODFWidgetRes.Menu_View_Associated_Object, "View", viewEnable));
                    additionalItems.Add(CreateSpreadsheetMessageMenuItem(ODFWidgetRes.Menu_Add_Import_Variable, ":ImportTrackedCell", importEnable));
                    additionalItems.Add(CreateSpreadsheetMessageMenuItem(ODFWidgetRes.Menu_Edit_Import_Variable, ":EditImportTrackedCell", editImportEnable));
                    additionalItems.Add(CreateSpreadsheetMessageMenuItem(ODFWidgetRes.Menu_Export_Formula_Result, ":ExportTrackedCell", exportEnable));

                    string header = ODFWidgetRes.Menu_Disconnect;

                    additionalItems.Add(CreateSpreadsheetMessageMenuItem(header, ":DetachCells", disconnectEnable));

                }
                else if (IsValidClickingOnWorksheet(e))
                {
                    additionalItems.Add(new Separator());
                    additionalItems.Add(CreateWorksheetMessageMenuItem(ODFWidgetRes.Menu_Order_Hide_Reveal, "SortObjects", null));

                    // IsValidClickingOnWorksheet has already checked that this cell is not null.
                    IDataCell cell = (e.SourceCell as GridControlCell).Cell;

                    // Cells in a label column get only the Order/Hide/Reveal item.
                    if (!(cell.Column is MatrixLabelDataColumn))
                    {
                        // When the cell has a second data index, it is filled into the first
                        // field's moniker to build the object's moniker. The leading colon is
                        // removed so that suffixes such as ":Name" can be appended to it.
                        int? index2 = new DataCellInfo(cell.Row, cell.Column).GetDataIndex2();

                        if (index2.HasValue)
                        {
                            string moniker = Widget.Fields.FirstOrDefault().Moniker.FillMoniker(index2.Value);
                            if (moniker.FirstOrDefault() == ':')
                            {
                                moniker = moniker.Substring(1);
                            }

                            // The name is built into the "HideObject <name>" message, while the
                            // other items carry the moniker itself.
                            string objectName = Widget.Hysys.GetInterface().GetTextValue(moniker + ":Name");

                            additionalItems.Add(new Separator());

                            additionalItems.Add(CreateWorksheetMessageMenuItem(
                                AspenTech.AspenHysys.Localization.Properties.Resources.HideObject, "HideObject "+ objectName, null));

                            additionalItems.Add(CreateWorksheetMessageMenuItem(
                                AspenTech.AspenHysys.Localization.Properties.Resources.View, "View", moniker));

                            additionalItems.Add(CreateWorksheetMessageMenuItem(
                                AspenTech.AspenHysys.Localization.Properties.Resources.Print, "PrintDatasheet", moniker));

                            // Find in PFD is offered only when this real value is exactly 1, and
                            // Connections below follows the same rule.
                            if (Widget.Hysys.GetInterface().GetRealValue(moniker + ":Boolean.408") == 1)
                            {
                                additionalItems.Add(CreateWorksheetMessageMenuItem(
                                    AspenTech.AspenHysys.Localization.Properties.Resources.FindInPFD, "FindObjInPFD", moniker));
                            }

                            if (Widget.Hysys.GetInterface().GetRealValue(moniker + ":Boolean.558") == 1)
                            {
                                additionalItems.Add(CreateWorksheetMessageMenuItem(
                                    AspenTech.AspenHysys.Localization.Properties.Resources.Connections, "View LogicalConnectionsView", moniker));
                            }

                            additionalItems.Add(CreateWorksheetMessageMenuItem(
                                AspenTech.AspenHysys.Localization.Properties.Resources.Delete, "Delete", moniker));
                        }
                    }
                }
            }

            return additionalItems;
        }

        void selectAll_Click(object sender, RoutedEventArgs e)
        {
            _gridControl.SelectAll();
        }

        /// <summary>
        /// Returns false whenever the widget, host, container, application or active document is
        /// missing, so in those cases Send To is hidden instead of failing.
        /// </summary>
        bool IsProblemInSimulationMode()
        {
            if (Widget != null && Widget.Hysys != null)
            {
                IUnityContainer container = Widget.Hysys.GetContainer();
                if (container != null)
                {
                    IHysysApplication hApp = container.Resolve<IHysysApplication>();
                    if (hApp != null && hApp.ActiveDocument != null)
                    {
                        return hApp.ActiveDocument.ActiveMode == ProblemModes.SimulationMode;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a transposed worksheet whose first field is a MatrixWidgetWSAttachField
        /// and whose clicked cell holds a data cell.
        /// </summary>
        bool IsValidClickingOnWorksheet(DefaultContextMenuEventArgs e)
        {
            if (Widget.IsTransposed && Widget.IsWorksheet && Widget.Fields.FirstOrDefault() is MatrixWidgetWSAttachField && (e.SourceCell as GridControlCell).Cell != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enablement comes from WorksheetMessageCommand_CanExecute, which checks only the message
        /// and not the moniker.
        /// </summary>
        MenuItem CreateWorksheetMessageMenuItem(string header, string message, string moniker)
        {
            return new MenuItem()
            {
                Header = header,
                CommandTarget = _gridControl,
                CommandParameter = new MenuItemContext { Message = message, Moniker = moniker },
                Command = WorksheetMessageCommand
            };
        }

        MenuItem CreateSpreadsheetMessageMenuItem(string header, string message, bool isEnabled)
        {
            return new MenuItem()
            {
                Header = header,
                CommandTarget = _gridControl,
                CommandParameter = message,
                Command = SpreadsheetMessageCommand,
                IsEnabled = isEnabled
            };
        }

        /// <summary>
        /// If fetching or parsing the XML fails, or the string is empty, the method returns a
        /// header-only Send To menu. Data-fit and PIM submenus are added only when existing targets
        /// are found. Every other submenu is always added, with a "Create new" item whose parameter
        /// is "key$0", followed by a separator and then any existing targets.
        /// </summary>
        public MenuItem CreateSendToMenu()
        {
            MenuItem sendToMenu = new MenuItem();
            sendToMenu.Header = ODFWidgetRes.Menu_SendTo;

            XmlDocument xml = null;

            try
            {
                string str = CDragDropHelper.GetVarsSendToHysys();
                if (!string.IsNullOrEmpty(str))
                {
                    xml = new XmlDocument();
                    xml.LoadXml(str);
                }
            }
            catch { xml = null; }

            if (xml != null)
            {
                foreach (string key in sendToMenuMaps.Keys)
                {
                    MenuItem subMenu = new MenuItem() { Header = key };

                    // Each child node of the mapped element is an existing target: its handle
                    // attribute becomes the parameter suffix and its inner text becomes the item
                    // header.
                    XmlNodeList nodeList = xml.SelectSingleNode(sendToMenuMaps[key]).ChildNodes;

                    if (key == ODFWidgetRes.Menu_SendTo_DataFit || key == ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        if (nodeList != null && nodeList.Count > 0)
                        {
                            sendToMenu.Items.Add(subMenu);
                        }
                    }
                    else
                    {
                        subMenu.Items.Add(new MenuItem()
                        {
                            Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                            CommandParameter = key + "$" + "0",
                            Header = ODFWidgetRes.Menu_SendTo_CreateNew,
                            CommandTarget = _gridControl
                        });

                        sendToMenu.Items.Add(subMenu);
                    }

                    if (nodeList != null && nodeList.Count != 0)
                    {
                        if (key != ODFWidgetRes.Menu_SendTo_DataFit && key != ODFWidgetRes.Menu_SendTo_PIM)
                        {
                            subMenu.Items.Add(new Separator());
                        }

                        foreach (XmlNode node in nodeList)
                        {

                            MenuItem sendToItem = new MenuItem()
                            {
                                Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                CommandParameter = key + "$" + node.Attributes["handle"].Value,
                                Header = node.InnerText,
                                CommandTarget = _gridControl
                            };

                            // Each PIM target gets two child items whose parameters end in "$1"
                            // (dependent) and "$0" (independent). SendToExecuted reads this
                            // trailing part as the flag.
                            if (key == ODFWidgetRes.Menu_SendTo_PIM)
                            {
                                sendToItem.Items.Add(new MenuItem()
                                {
                                    Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                    CommandParameter = key + "$" + node.Attributes["handle"].Value + "$" + "1",
                                    Header = ODFWidgetRes.Menu_SendTo_Dependent,
                                    CommandTarget = _gridControl
                                });
                                sendToItem.Items.Add(new MenuItem()
                                {
                                    Command = new DelegateCommand<object>(SendToExecuted, SendToCanExecute),
                                    CommandParameter = key + "$" + node.Attributes["handle"].Value + "$" + "0",
                                    Header = ODFWidgetRes.Menu_SendTo_Independent,
                                    CommandTarget = _gridControl
                                });
                            }
                            subMenu.Items.Add(sendToItem);
                        }
                    }
                }
            }

            return sendToMenu;
        }

        /// <summary>
        /// The parameter splits on '$' into the key, the handle and an optional flag. The dropped
        /// data is a package assembled from the grid's current selection, and nothing happens when
        /// no package can be built.
        /// </summary>
        void SendToExecuted(object arg)
        {
            string str = arg as string;
            if (str == null)
            {
                return;
            }

            string[] paras = str.Split(new char[] { '$' });
            if (paras == null)
            {
                if (paras.Length != 2 || paras.Length != 3)
                {
                    return;
                }
            }

            DragDropPackage package = DragAndDropHelper.AssembleDragDropPackage(_gridControl, false);
            if (package == null)
            {
                return;
            }

            long id = -1;
            // TryParse sets id to 0 when the handle cannot be parsed, so an unreadable handle is
            // treated the same as "Create new".
            long.TryParse(paras[1], out id);

            if (id == 0)
            {
                id = CDragDropHelper.CreateNewDropObj(sendToMenuMaps.Keys.ToList().IndexOf(paras[0]));
            }
            else
            {
                // For an existing spreadsheet, an options dialog owned by the main window is
                // shown. The send happens only if the user confirms, and the method returns either
                // way.
                if (paras[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
                {
                    sendToSprdOpts opts = new sendToSprdOpts(id, package);
                    opts.Owner = Application.Current.MainWindow;
                    bool? result = opts.ShowDialog();
                    if (result == true)
                    {
                        opts.DoSendTo();
                    }
                    return;
                }
            }

            int x = 0;
            int y = 0;
            int orginRow = 0;
            int orginColumn = 0;
            // This point is reached for a spreadsheet only after one was just created.
            // SpreadShtSize must succeed before the package is dropped at position 0,0.
            if (paras[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                if (!CDragDropHelper.SpreadShtSize(id, ref orginColumn, ref orginRow))
                {
                    return;
                }

                //export to spreadsheet
                SpreadsheetDropHelper.DropPackageToSpreadSheet(id, package, x, y);

                return;
            }

            // Handles and variable descriptions are paired by position. Data-fit and PIM targets
            // get their own drop calls. The PIM flag defaults to 1 when no third part is given,
            // and becomes 0 if that part does not parse. Every remaining key, such as data books,
            // strip charts and case studies, goes through DropToCaseStudy.
            for (int i = 0; i < package.ViewableHandles.Count(); i++)
            {
                var handle = package.ViewableHandles.ElementAt(i);
                var varDesc = package.VarDescs.ElementAt(i);
                
                if (paras[0] == ODFWidgetRes.Menu_SendTo_DataFit)
                {                    
                    CDragDropHelper.DropToDataFit(id, handle, varDesc);
                }
                else if (paras[0] == ODFWidgetRes.Menu_SendTo_PIM)
                {
                    int para = 1;
                    if (paras.Length == 3)
                    {
                        int.TryParse(paras[2], out para);
                    }
                    CDragDropHelper.DropToUtilityPIMSSprt(id, handle, varDesc, para);
                }
                else
                {
                    CDragDropHelper.DropToCaseStudy(id, handle, varDesc);
                }
            }
        }

        /// <summary>
        /// Always true, so Send To items are never disabled by their command.
        /// </summary>
        bool SendToCanExecute(object arg)
        {
            return true;
        }
    }
}
