/*
 * Builds a WPF context menu for a column-analysis widget and handles its commands. Copy, Paste and
 * Cut are routed commands bound on the widget. A Send To submenu is rebuilt from an XML listing
 * each time the menu opens. Each clipboard action sets the widget's clipboard source and parameter
 * first and clears both afterwards. Cut runs Copy and clears the variable only when copySucceeded
 * comes back true. Send To items carry a "key$handle" or "key$handle$flag" string that
 * SendToExecuted splits to choose the target kind and object, and a handle of 0 creates a new
 * object.
 */
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Localization;
using AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Odf2Xaml
{
    public class CAContextMenuHelper
    {
        /// <summary>
        /// Widget that every command binding targets and whose clipboard and data methods are
        /// called. OnClosing sets it to null, after which SendToExecuted and HasCAData return
        /// early.
        /// </summary>
        private CABaseWidget CAWidget;
        private MenuItem Copy;
        private MenuItem Paste;
        private MenuItem Cut;
        private Separator Separator = new Separator();
        private MenuItem SendTo;
        /// <summary>
        /// Set by DoCopy and read by OnCut right after OnCopy, so Cut clears data only after a copy
        /// that completed.
        /// </summary>
        private bool copySucceeded;
        /// <summary>
        /// Maps each localized Send To header to the XPath of its object list in the XML. The
        /// headers must be distinct, since a duplicate key throws here. The key order also gives
        /// the index passed to CreateNewDropObj, so reordering entries changes which kind of object
        /// is created.
        /// </summary>
        private readonly Dictionary<string, string> sendToMenuMaps = new Dictionary<string, string>()
        {
            { ODFWidgetRes.Menu_SendTo_DataTable, "VarsSendTo/DataBooks" },
            { ODFWidgetRes.Menu_SendTo_StripCharts, "VarsSendTo/StripCharts" },
            { ODFWidgetRes.Menu_SendTo_CaseStudy, "VarsSendTo/CaseStudies" },
            { ODFWidgetRes.Menu_SendTo_DataFit, "VarsSendTo/DataFits" },
            { ODFWidgetRes.Menu_SendTo_PIM, "VarsSendTo/PIMSUtils" },
            { ODFWidgetRes.Menu_SendTo_SpreadSheet, "VarsSendTo/SprdShts" }
        };

        public CAContextMenuHelper(CABaseWidget ca, ContextMenu InputBoxContextMenu)
        {
            CAWidget = ca;
            CreateContextMenu(InputBoxContextMenu);
        }

        private void CreateContextMenu(ContextMenu InputBoxContextMenu)
        {
            // CommandTarget on each item starts command routing at the widget, where these
            // bindings live, rather than at whichever element has focus.
            CAWidget.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, CanCopy));
            Copy = new MenuItem()
            {
                Command = ApplicationCommands.Copy,
                CommandTarget = CAWidget
            };
            CAWidget.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste, CanPaste));
            Paste = new MenuItem()
            {
                Command = ApplicationCommands.Paste,
                CommandTarget = CAWidget
            };
            CAWidget.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut, CanCut));
            Cut = new MenuItem()
            {
                Command = ApplicationCommands.Cut,
                CommandTarget = CAWidget
            };
            SendTo = new MenuItem()
            {
                Header = ODFWidgetRes.Menu_SendTo
            };

            // The handler rebuilds the items on every opening, so the Send To submenu reflects the
            // objects that exist at that moment.
            InputBoxContextMenu.Opened += InputBoxContextMenu_Opened;

            // This first order is Copy, Paste, Cut; the Opened handler replaces it with Cut, Copy,
            // Paste.
            InputBoxContextMenu.Items.Add(Copy);
            InputBoxContextMenu.Items.Add(Paste);
            InputBoxContextMenu.Items.Add(Cut);
            InputBoxContextMenu.Items.Add(Separator);
            InputBoxContextMenu.Items.Add(SendTo);
        }

        /// <summary>
        /// Releases references to the menu items and the widget. The Opened subscription stays
        /// attached, and that handler returns early once SendTo is null.
        /// </summary>
        public void OnClosing()
        {
            Copy = null;
            Paste = null;
            Cut = null;
            Separator = null;
            SendTo = null;
            CAWidget = null;
        }

        private void InputBoxContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // When SendTo or its CommandParameter is unset, the menu keeps its current items and
            // no Send To entries are built.
            if (SendTo == null || SendTo.CommandParameter == null)
                return;

            ContextMenu contextMenu = sender as ContextMenu;
            if (contextMenu == null)
                return;

            // The same item instances are cleared and re-added, so command bindings and targets
            // set in CreateContextMenu carry over.
            contextMenu.Items.Clear();

            contextMenu.Items.Add(Cut);
            contextMenu.Items.Add(Copy);
            contextMenu.Items.Add(Paste);
            contextMenu.Items.Add(Separator);
            contextMenu.Items.Add(SendTo);

            SendTo.Items.Clear();
            XmlDocument doc = null;
            try
            {
                // An empty string or XML that fails to load leaves doc null, and Send To then has
                // no children; the catch absorbs any exception from the call or the parse.
                String docStr = AspenHysysUnmanagedWrapper.CDragDropHelper.GetVarsSendToHysys();
                if (!String.IsNullOrEmpty(docStr))
                {
                    doc = new XmlDocument();
                    doc.LoadXml(docStr);
                }
            }
            catch { doc = null; }

            if (doc != null)
            {
                foreach (var key in sendToMenuMaps.Keys)
                {
                    MenuItem parent = new MenuItem()
                    {
                        Header = key
                    };

                    // Each mapped path must exist in the XML, because a missing node makes the
                    // ChildNodes access throw outside the try.
                    XmlNodeList nodeList = doc.SelectSingleNode(sendToMenuMaps[key]).ChildNodes;

                    // Data Fit and PIM headers appear only when at least one object exists and
                    // have no create-new item. The other kinds always appear with a create-new
                    // item ending in "$0", which SendToExecuted reads as handle 0.
                    if (key == ODFWidgetRes.Menu_SendTo_DataFit || key == ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        if (nodeList != null && nodeList.Count > 0)
                        {
                            SendTo.Items.Add(parent);
                        }
                    }
                    else
                    {
                        parent.Items.Add(new MenuItem()
                        {
                            Command = new DelegateCommand<object>(this.SendToExecuted, this.SendToCanExecute),
                            CommandParameter = key + "$0",
                            Header = ODFWidgetRes.Menu_SendTo_CreateNew
                        });

                        SendTo.Items.Add(parent);
                    }

                    if (nodeList == null || nodeList.Count == 0)
                        continue;

                    // The separator divides create-new from the existing objects, so it is added
                    // only for kinds that have create-new.
                    if (key != ODFWidgetRes.Menu_SendTo_DataFit && key != ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        parent.Items.Add(new Separator());
                    }

                    foreach (XmlNode node in nodeList)
                    {
                        // Each node needs a "handle" attribute. For key K and handle 42, the
                        // parameter is "K$42" and the header is the node text.
                        var item = new MenuItem()
                        {
                            Command = new DelegateCommand<object>(this.SendToExecuted, this.SendToCanExecute),
                            CommandParameter = key + "$" + node.Attributes["handle"].Value,
                            Header = node.InnerText
                        };

                        // PIM objects get two children whose parameters end in "$1" for dependent
                        // and "$0" for independent, giving three-part strings such as "K$42$1".
                        if (key == ODFWidgetRes.Menu_SendTo_PIM)
                        {
                            item.Items.Add(new MenuItem()
                            {
                                Command = new DelegateCommand<object>(this.SendToExecuted, this.SendToCanExecute),
                                CommandParameter = key + "$" + node.Attributes["handle"].Value + "$1",
                                Header = ODFWidgetRes.Menu_SendTo_Dependent
                            });
                            item.Items.Add(new MenuItem()
                            {
                                Command = new DelegateCommand<object>(this.SendToExecuted, this.SendToCanExecute),
                                CommandParameter = key + "$" + node.Attributes["handle"].Value + "$0",
                                Header = ODFWidgetRes.Menu_SendTo_Independent
                            });
                        }

                        parent.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a drag-drop packet for the variable held in SendTo.CommandParameter, keyed by
        /// TrayGeometryData followed by the variable name in parentheses. It then routes the packet
        /// by the target kind and handle parsed from arg.
        /// </summary>
        private void SendToExecuted(object arg)
        {
            if (CAWidget == null)
                return;

            // varuom is set only for a LengthVariable or StringVariable parameter. Without it no
            // packet is built and nothing is sent.
            string varuom = null;
            if (SendTo != null)
            {
                LengthVariable var = SendTo.CommandParameter as LengthVariable;
                StringVariable svar = SendTo.CommandParameter as StringVariable;
                if (var != null)
                {
                    varuom = var.Name;
                }
                else if (svar != null)
                {
                    varuom = svar.Name;
                }

                if (varuom != null)
                {
                    varuom = "(" + varuom + ")";
                }
            }

            string tgd = CAWidget.TrayGeometryData;
            if (string.IsNullOrEmpty(tgd))
                return;

            DragDropPackage packet = null;
            if (tgd != null && varuom != null)
            {
                packet = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                // With tray data T and variable name N, the package is created for the string
                // "T(N)".
                CAWidget.CreateDragDropPackage(tgd + varuom, packet);
            }

            if (packet == null) return;

            string param = arg as string;

            if (param == null) return;

            // Only two or three parts are accepted, so headers must not contain '$'. For example
            // "K$42" splits to ["K","42"] and "K$42$0" to three parts.
            var property = param.Split('$');
            if (property == null || (property.Length != 2 && property.Length != 3))
                return;

            long handle = -1;

            // TryParse writes 0 when parsing fails, so a non-numeric handle is treated like "$0"
            // and creates a new object.
            long.TryParse(property[1], out handle);
            if (handle == 0)
            {
                // The index of the key in sendToMenuMaps selects the kind to create; the third
                // entry gives 2. Control then falls through, so a new spreadsheet receives the
                // packet directly at 0, 0 without the options dialog.
                handle = AspenHysysUnmanagedWrapper.CDragDropHelper.CreateNewDropObj(sendToMenuMaps.Keys.ToList().IndexOf(property[0]));
            }
            else if (property[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                // An existing spreadsheet shows the sendToSprdOpts dialog owned by the main window
                // and sends only when the dialog returns true.
                sendToSprdOpts opts = new sendToSprdOpts(handle, packet);
                opts.Owner = Application.Current.MainWindow;
                bool? dig = opts.ShowDialog();
                if (dig == true)
                    opts.DoSendTo();
                return;
            }

            if (property[0] == ODFWidgetRes.Menu_SendTo_SpreadSheet)
            {
                SpreadsheetDropHelper.DropPackageToSpreadSheet(handle, packet, 0, 0);
            }
            else
            {
                // ViewableHandles and VarDescs are paired by position, so both sequences must have
                // the same count.
                for (var i = 0; i < packet.ViewableHandles.Count(); i++)
                {
                    var h = packet.ViewableHandles.ElementAt(i);
                    var d = packet.VarDescs.ElementAt(i);
                    if (property[0] == ODFWidgetRes.Menu_SendTo_DataFit)
                    {
                        AspenHysysUnmanagedWrapper.CDragDropHelper.DropToDataFit(handle, h, d);
                    }
                    else if (property[0] == ODFWidgetRes.Menu_SendTo_PIM)
                    {
                        // Dependency defaults to 1 when the parameter has two parts. "$0" gives 0,
                        // and an unparseable third part also yields 0 through TryParse.
                        int depded = 1;
                        if (property.Length == 3)
                        {
                            int.TryParse(property[2], out depded);
                        }
                        AspenHysysUnmanagedWrapper.CDragDropHelper.DropToUtilityPIMSSprt(handle, h, d, depded);
                    }
                    else
                    {
                        // Every other key reaches DropToCaseStudy, including Data Table and Strip
                        // Charts.
                        AspenHysysUnmanagedWrapper.CDragDropHelper.DropToCaseStudy(handle, h, d);
                    }
                }
            }
        }

        /// <summary>
        /// All Send To entries are disabled when the menu's parameter is a StringVariable and
        /// enabled otherwise.
        /// </summary>
        private bool SendToCanExecute(object arg)
        {
            if (SendTo != null && SendTo.CommandParameter is StringVariable)
            {
                return false;
            }
            return true;
        }

        /*  copy section*/
        protected void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // The widget's clipboard source and parameter must be set before DoCopy and are
            // cleared afterwards.
            CAWidget.updateClipboardSource();
            CAWidget.setClipboardParameter(e.Parameter);
            DoCopy();
            CAWidget.clearClipboardParameter();
            CAWidget.clearClipboardSource();
            e.Handled = true;
        }

        protected void CanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // HasCAData rejects read-only variables, so the IsReadOnly branch is what enables Copy
            // for them. IsReadOnly also returns true when the widget or its loaded data is
            // missing.
            e.CanExecute = e.Parameter != null ? HasCAData(e.Parameter, true) || IsReadOnly(e.Parameter) : false;
        }

        /*  paste section*/
        protected void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            CAWidget.updateClipboardSource();
            CAWidget.setClipboardParameter(e.Parameter);
            DoPaste();
            CAWidget.clearClipboardParameter();
            CAWidget.clearClipboardSource();
            e.Handled = true;
        }

        private void DoPaste()
        {
            // Loads the OS clipboard into the internal one. DataPaste(false) then checks the
            // paste, and only an OK result lets DataPaste(true) apply it; any other code shows the
            // error dialog.
            AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.GetOSClipBoard();
            CPCBRetVal tmpRet = CAWidget.DataPaste(false);
            if (tmpRet == CPCBRetVal.CPCB_RetVal_OK)
            {
                tmpRet = CAWidget.DataPaste(true);
                if (tmpRet != CPCBRetVal.CPCB_RetVal_OK)
                {
                    AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ErrorDialog(tmpRet);
                    return;
                }
            }
            else
                AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ErrorDialog(tmpRet);
        }

        protected void CanPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // emptyCheck is off, so a writable non-string variable whose value starts with -32767
            // still allows Paste.
            e.CanExecute = !(e.Parameter is StringVariable) && HasCAData(e.Parameter);
        }

        /*  cut section*/
        protected void OnCut(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // OnCut reuses OnCopy. The parameter must be a LengthVariable for the clear, and
                // the empty catch absorbs any exception.
                OnCopy(sender, e);
                if (copySucceeded)
                    CAWidget.DataClear((e.Parameter as LengthVariable).Name);
            }
            catch (Exception ex) { }
        }

        protected void CanCut(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is StringVariable)
            {
                e.CanExecute = false;
            }
            else
                e.CanExecute = e.Parameter != null ? HasCAData(e.Parameter, true) && !IsReadOnly(e.Parameter) : false;
        }

        /// <summary>
        /// Retries the copy up to 39 times, sleeping 20 ms after each failure, about 780 ms in all.
        /// The dialog shows the last result; if every attempt threw, it shows the initial
        /// CPCB_SpecTypeMismatch.
        /// </summary>
        private void DoCopy()
        {
            copySucceeded = false;
            int tries = 1;
            int maxTries = 40;
            int sleepTime = 20;
            CPCBRetVal tmpRetCopy = CPCBRetVal.CPCB_SpecTypeMismatch;
            do
            {
                try
                {
                    // DataCopy(false) is the check. Only on OK is the internal clipboard cleared,
                    // filled by DataCopy(true), updated and pushed to the OS clipboard.
                    tmpRetCopy = CAWidget.DataCopy(false);
                    if (tmpRetCopy == CPCBRetVal.CPCB_RetVal_OK)
                    {
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ClearInternalClipBoard();
                        CAWidget.DataCopy(true);
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.UpdateInternalClipBoard();
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.PutOSClipBoard();
                        CAWidget.updateClipboardContent();
                        copySucceeded = true;
                        return;
                    }
                }
                catch (Exception ex) { }

                System.Threading.Thread.Sleep(sleepTime);
                tries++;
            } while (tries < maxTries);
            AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ErrorDialog(tmpRetCopy);
        }

        /// <summary>
        /// Returns true only for a writable LengthVariable or StringVariable whose value
        /// GetPropertyValue can read. With emptyCheck, a value starting with -32767 counts as no
        /// data.
        /// </summary>
        private bool HasCAData(object parameter, bool emptyCheck = false)
        {
            try
            {
                if (parameter == null || CAWidget == null || CAWidget._loadeddata == null)
                    return false;
                LengthVariable length = parameter as LengthVariable;
                StringVariable str = parameter as StringVariable;
                String name = null;
                if (length != null)
                {
                    name = length.IsReadOnly == false ? length.Name : null;
                }
                else if (str != null)
                {
                    name = str.IsReadOnly == false ? str.Name : null;
                }

                if (name == null)
                    return false;

                string result = string.Empty;
                if (CAWidget.GetPropertyValue(name, out result))
                {
                    var ret = result != null;
                    if (emptyCheck)
                    {
                        // A null result makes StartsWith throw, and the catch turns that into
                        // false.
                        ret = !result.StartsWith("-32767");
                    }
                    return ret;
                }
            }
            catch (Exception ex) { }
            return false;
        }
        /// <summary>
        /// Returns true for a null parameter, a missing widget or missing loaded data, or a
        /// read-only variable; any other object gives false.
        /// </summary>
        private bool IsReadOnly(object parameter)
        {
            try
            {
                if (parameter == null || CAWidget == null || CAWidget._loadeddata == null)
                    return true;
                LengthVariable length = parameter as LengthVariable;
                StringVariable str = parameter as StringVariable;
                if (length != null && length.IsReadOnly)
                {
                    return true;
                }
                else if (str != null && str.IsReadOnly)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}
