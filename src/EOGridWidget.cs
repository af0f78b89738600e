/*
 * Hosts a tab grid ActiveX control in place of the base widget's CLSID-created control and
 * connects its events to the field manager and the clipboard. Loading builds the grid; the base
 * OnLoaded then pushes property values and registers the unique tag before the grid's events are
 * wired. A value change sends the configured message. A live-link copy resolves the selected
 * variables into monikers and publishes them both as a drag-drop package and as internal and OS
 * clipboard content.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;

using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AxASCGridLib360;
using System.Windows.Forms;

namespace Odf2Xaml
{
    public class EOGridWidget : ActiveXWidget
    {
        private AxASCTabGrid _eogrid;
        private string sCopyVarLiveLink;

        /// <summary>
        /// Replaces the base load path, so no CLSID or registry check is made. Any exception leaves
        /// _bLoaded false, which skips OnLoaded and makes later UpdateView calls return at once.
        /// </summary>
        protected override void Control_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_bLoaded) return;
            WidgetLoaded();
            try
            {
                _eogrid = new AxCustomASCTabGrid();
                _formsHost.Child = _eogrid;
                _eogrid.CreateControl();
                _axObject = _eogrid.GetOcx();
                _axHost = _eogrid;

                _bLoaded = true;
            }
            catch (Exception)
            {
            }

            if (_bLoaded) OnLoaded();
        }

        /// <summary>
        /// Stays empty until OnLoaded finds a ValueChanged entry in AxEventList.
        /// </summary>
        private string sValueChangedMessage = string.Empty;

        protected override void OnLoaded()
        {
            base.OnLoaded();
            _eogrid.ValueChanged += new _DASCTabGridEvents_ValueChangedEventHandler(_eogrid_ValueChanged);
            _eogrid.CopyVarLiveLink += new _DASCTabGridEvents_CopyVarLiveLinkEventHandler(_eogrid_CopyVarLiveLink);

            // When several entries share a name, the later entry overwrites the earlier message.
            foreach (AxEvent axevent in AxEventList)
            {
                if (axevent.Name == "ValueChanged")
                    sValueChangedMessage = axevent.Message;
                else if (axevent.Name == "CopyVarLiveLink")
                    sCopyVarLiveLink = axevent.Message;
            }
        }

        void _eogrid_CopyVarLiveLink(object sender, _DASCTabGridEvents_CopyVarLiveLinkEvent e)
        {
            // e.variable holds newline-separated source monikers. For example, "A\n\nB\n" splits
            // into "A", "", "B" and "", and only A and B are looked up. Each is wrapped as
            // CopyVarLiveLink.0(...) and resolved through GetTextData, and blank results are
            // dropped, so the list can end up empty.
            if (e == null || string.IsNullOrWhiteSpace(e.variable))
                return;

            List<String> allMonikers = new List<string>();
            String[] proDesignMonikers = e.variable.Split(new char[] { '\n' });
            foreach (String proDesignMoniker in proDesignMonikers)
            {
                if (!string.IsNullOrWhiteSpace(proDesignMoniker))
                {
                    String connAssignedMoniker = GetTextData("CopyVarLiveLink.0(" + proDesignMoniker + ")", ViewableReqType.VR_TEXT);
                    if (!string.IsNullOrWhiteSpace(connAssignedMoniker))
                        allMonikers.Add(connAssignedMoniker);
                }
            }
            // The package is null when no monikers survived or the viewable handle is zero, and
            // that null is still stored.
            Matrix2.ClipboardHelper.ObjectCopyPackage = AssembleDragDropPackage(allMonikers);

            AssembleClipBoardPackage(allMonikers);
        }

        private DragDropPackage AssembleDragDropPackage(List <String> lstVarMonikers )
        {
            DragDropPackage package = null;
            long vbHandle = this.GetViewableHandle();
            // Only variables the package accepts get a slot, so indexes stay contiguous. For A, B,
            // C with B rejected, A gets 0 and C gets 1, yet all three are recorded in
            // OriginalMonikers, each at most once.
            if (lstVarMonikers.Count > 0 && vbHandle != 0)
            {

                    package = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat);
                    package.SourceID = this.ID;
                    package.SourceHandle = vbHandle;
                    long iCount = 0;
                    for (int iInd = 0; iInd < lstVarMonikers.Count; ++iInd)
                    {
                        String varMoniker = lstVarMonikers[iInd];
                        if (package.CanAddVariable(vbHandle, varMoniker))
                        {
                            package.AddConnectedVariable(vbHandle, varMoniker, (int)iCount, 0);
                            ++iCount;
                        }
                        if (!package.OriginalMonikers.Contains(varMoniker))
                            package.OriginalMonikers.Add(varMoniker);
                    }
            }
            return package;
        }

        private void AssembleClipBoardPackage(List<String> lstVarMonikers)
        {
            // Cleared first so that a failed or skipped copy never leaves the previous text in the
            // shared field.
            OdfWidget._OSClipboardContent = string.Empty;
            // Returns early only when the list is empty and the handle is zero together; either
            // condition alone still runs the loop.
            if (lstVarMonikers.Count == 0 && this.GetViewableHandle() == 0)
                return;

            int MAX_TRY_COUNT = 40;
            int iMilliSecondToWait = 20;
            // Starting at 1 with a limit of 40 gives 39 attempts. Any exception restarts the whole
            // clear, add, update and put sequence after a 20 ms pause, so giving up takes about
            // 780 ms of sleeping and leaves _OSClipboardContent empty.
            for (int iTryCnt = 1; iTryCnt < MAX_TRY_COUNT; ++iTryCnt)
            {
                try
                {
                    CHysysClipboardMgrHelper.ClearInternalClipBoard();

                    AddMonikersToHysysClipBoard(lstVarMonikers);

                    CHysysClipboardMgrHelper.UpdateInternalClipBoard();
                    CHysysClipboardMgrHelper.PutOSClipBoard();
                
                    OdfWidget._OSClipboardContent = System.Windows.Clipboard.GetText();
                    break;
                }
                catch (System.Exception)
                {
                }

                Thread.Sleep(iMilliSecondToWait);
            }
            
                
        }

        private void AddMonikersToHysysClipBoard(List <String> lstVarMonikers)
        {
            long vbHandle = this.GetViewableHandle();
            for (int iVarInd = 0; iVarInd < lstVarMonikers.Count; ++iVarInd)
            {
                // The unit lookup key uses the part after the last dot: "X.Y.Z" gives "Z", and a
                // moniker without dots is used whole.
                String[] FTokens = lstVarMonikers[iVarInd].Split(new char[] { '.' });
                String targetVarUnit = GetTextData("ACMVariableUnit.888." + FTokens[FTokens.Length - 1], ViewableReqType.VR_TEXT);
                double vtValue = 0.0;
                double vtDisplayValue = 0.0;
                int eVarType = 0;
                // The number and display text are added only when the value lookup succeeds, at
                // position (0, index); the variable itself is added for every moniker.
                if (CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue(vbHandle, lstVarMonikers[iVarInd], null,
                                                                         targetVarUnit, ref eVarType, ref vtValue, ref vtDisplayValue) )
                {
                    CHysysClipboardMgrHelper.CBAddNumber(
                                                                vtValue, eVarType.ToString(), 
                                                                targetVarUnit, 0, iVarInd);
                    CHysysClipboardMgrHelper.CBAddText(vtDisplayValue.ToString(),  
                                                                0, iVarInd);
                }

                CHysysClipboardMgrHelper.CBAddVariable(vbHandle, lstVarMonikers[iVarInd],  0, iVarInd);
            }            
        }


        public void _eogrid_ValueChanged(object sender, _DASCTabGridEvents_ValueChangedEvent e)
        {
            // Sends an empty message name when no ValueChanged event was configured.
            _fieldmgr.SendMessage(sValueChangedMessage);
        }

        public override void UpdateView()
        {
            // Repeats the steps of the base OnLoaded on each view update, so property values and
            // the tag registration follow the field manager.
            if (!_bLoaded) return;
            SetAllPropertyValues();
            if (!string.IsNullOrEmpty(UniqueTag))
            {
                IntPtr iUnk = Marshal.GetIUnknownForObject(_axObject);
                Hysys.SetAXControlInfo(iUnk, UniqueTag, ref _axEventSinkHolder);
                Marshal.Release(iUnk);
                iUnk = IntPtr.Zero;
                _axHost.Refresh();
            }
        }
    }
}
