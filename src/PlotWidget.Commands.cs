/*
 * Builds and handles the plot's right-click menu. It takes the actions the plot control offers and
 * keeps only the copy, reset-zoom, scooter and 3D reset-view entries, relabelled with localized
 * text. It then rebuilds the list with one layout for 3D plots and another for all other plots.
 * Menu handlers pass work on to printing, scaled copying, text annotation, the parent widget, or a
 * single 3D graph-control dialog kept in a field until it closes or the widget unloads. The
 * tracking and zooming toggles flip flags and recompute the control's interaction flags, and
 * ribbon removal either raises a routed event or clears hooks and runs a callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Plot;
using AspenTech.Visualisation.Controls.Support;
using _3dPlot.ThreeDimChartPropDlg;
using Odf2Xaml.Resources;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Input;

namespace Odf2Xaml
{
    public partial class PlotWidget : UserControl, IComponentConnector
    {
        #region Private method

        /// <summary>
        /// Rewrites e.Actions in place. The control's own entries are first captured by id, then
        /// the list is cleared and refilled with widget entries plus the captured ones.
        /// </summary>
        private void myPlotControl_GetContextActions(object sender, GetActionsEventArgs<PlotClickEventArgs> e)
        {
            // With no offered actions the method returns at once, so no widget entries are added
            // either.
            if (e.Actions.Count <= 0) return;

            // These hold relabelled copies of control entries: the control's id and handler are
            // kept, but the text comes from the localized resources. An id that is never offered
            // leaves its variable null.
            ActionMenu<PlotClickEventArgs> copyMenu = null;
            ActionMenu<PlotClickEventArgs> resetZoomMenu = null;
            ActionMenu<PlotClickEventArgs> scooterMenu = null;
            ActionMenu<PlotClickEventArgs> reset3DMenu = null;
            for (int i = 0; i < e.Actions.Count; i++)
            {
                if (e.Actions[i].Id == "resetZoom")
                {
                    resetZoomMenu = new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.ResetZoomItem,
                        e.Actions[i].Id, e.Actions[i].Handler);
                }
                else if (e.Actions[i].Id == "scooters")
                {
                    scooterMenu = new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.ScooterItem, e.Actions[i].Id,
                        e.Actions[i].Handler);
                    // Scooter subitems are mapped by position: 0 adds a vertical scooter, 1 a
                    // horizontal one, 2 deletes the selected one and 3 deletes all, each keeping
                    // its Enabled state. Any count other than four leaves the scooter entry
                    // without a submenu.
                    if (e.Actions[i].Subitems.Count == 4)
                    {
                        scooterMenu.Subitems.Add(new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.AddVScooterItem,
                            e.Actions[i].Subitems[0].Id, e.Actions[i].Subitems[0].Handler,
                            e.Actions[i].Subitems[0].Enabled));
                        scooterMenu.Subitems.Add(new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.AddHScooterItem,
                            e.Actions[i].Subitems[1].Id, e.Actions[i].Subitems[1].Handler,
                            e.Actions[i].Subitems[1].Enabled));
                        scooterMenu.Subitems.Add(new ActionMenu<PlotClickEventArgs>(
                            PlotWidgetResources.DeleteSelectedScooterItem, e.Actions[i].Subitems[2].Id,
                            e.Actions[i].Subitems[2].Handler, e.Actions[i].Subitems[2].Enabled));
                        scooterMenu.Subitems.Add(new ActionMenu<PlotClickEventArgs>(
                            PlotWidgetResources.DeleteAllScootersItem,
                            e.Actions[i].Subitems[3].Id, e.Actions[i].Subitems[3].Handler,
                            e.Actions[i].Subitems[3].Enabled));
                    }
                }
                else if (e.Actions[i].Id == "copy")
                {
                    copyMenu = new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.CopyItem, e.Actions[i].Id,
                        e.Actions[i].Handler);
                    // The submenu is emptied so that only the four scale entries added further
                    // down appear under copy.
                    copyMenu.Subitems.Clear();
                }
                else
                {
                    // resetView is kept only for 3D plots. Adding RestAzimuthAngleValues to the
                    // handler combines the delegates, so the control's reset runs first and the
                    // widget's angle refresh runs after it.
                    if(PlotType== "ThreeDimPlot" && e.Actions[i].Id == "resetView")
                    {
                        reset3DMenu = new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.Reset3DViewItem,
                            e.Actions[i].Id, e.Actions[i].Handler + RestAzimuthAngleValues);
                    }
                }
            }

            // Clearing happens after every needed handler has been captured, so any offered id
            // that was not matched above drops out of the menu.
            e.Actions.Clear();
            ActionMenu<PlotClickEventArgs> graphControlMenu =
                new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.GraphControlItem + @"...", "GraphControl",
                    GraphControlClick);
            ActionMenu<PlotClickEventArgs> threeDimGraphControlMenu =
                new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.GraphControlItem + @"...", "ThreeDimGraphControl",
                    ThreeDimGraphControlClick);
            ActionMenu<PlotClickEventArgs> printMenu =
                new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.PrintItem, "PrintPlot", PrintPlotClick);
            ActionMenu<PlotClickEventArgs> printSetupMenu =
                new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.PrintSetupItem, "PrintSetup", PrintSetupClick);
            ActionMenu<PlotClickEventArgs> copy50 = new ActionMenu<PlotClickEventArgs>(
                PlotWidgetResources.Scale50InPercent, "copy50",
                Copy50Click);
            ActionMenu<PlotClickEventArgs> copy100 = new ActionMenu<PlotClickEventArgs>(
                PlotWidgetResources.Scale100InPercent, "copy100",
                Copy100Click);
            ActionMenu<PlotClickEventArgs> copy200 = new ActionMenu<PlotClickEventArgs>(
                PlotWidgetResources.Scale200InPercent,
                "copy200",
                Copy200Click);
            ActionMenu<PlotClickEventArgs> copyCustom = new ActionMenu<PlotClickEventArgs>(
                PlotWidgetResources.ScaleCutomized + @"...",
                "copyCustom",
                CopyCustomClick);
            ActionMenu<PlotClickEventArgs> addTextMenu = new ActionMenu<PlotClickEventArgs>(
                PlotWidgetResources.AddText,
                "addText",
                AddGraphTextAnnotation);
            ActionMenu<PlotClickEventArgs>
                trackingMode = new ActionMenu<PlotClickEventArgs>(
                    PlotWidgetResources.trackingmode,
                    "trackingvalue",
                    SetTrackingValue);
            ActionMenu<PlotClickEventArgs>
                zoomingMode = new ActionMenu<PlotClickEventArgs>(PlotWidgetResources.zoomingmode,
                    "zoomingvalue",
                    SetZoomingValue);

            copyMenu.Subitems.Add(copy50);
            copyMenu.Subitems.Add(copy100);
            copyMenu.Subitems.Add(copy200);
            copyMenu.Subitems.Add(copyCustom);

            if (PlotType != "ThreeDimPlot")
            {
                e.Actions.Add(graphControlMenu);
                // Parameterless entries are inserted between the groups of the menu.
                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());

                // The check mark is taken from the current flag; SetZoomingValue later reads it
                // back to decide which way to toggle.
                zoomingMode.IsChecked = ZoomingValue;
                e.Actions.Add(zoomingMode);

                e.Actions.Add(resetZoomMenu);

                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());
                e.Actions.Add(scooterMenu);

                e.Actions.Add(addTextMenu);
                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());
                trackingMode.IsChecked = TrackingValue;
                e.Actions.Add(trackingMode);
                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());

                e.Actions.Add(copyMenu);
                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());
                e.Actions.Add(printMenu);
                e.Actions.Add(printSetupMenu);
            }
            else
            {
                // The 3D layout leaves out zooming, scooters, text and tracking, and opens the
                // local dialog instead of messaging the parent.
                e.Actions.Add(threeDimGraphControlMenu);
                e.Actions.Add(reset3DMenu);

                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());
                e.Actions.Add(copyMenu);
                e.Actions.Add(new ActionMenu<PlotClickEventArgs>());

                e.Actions.Add(printMenu);
                e.Actions.Add(printSetupMenu);
            }
        }
        /// <summary>
        /// After a rotate drag, the scene's current rotation is pushed into the 3D graph state so
        /// both agree. Nothing happens if there is no graph or no rotation yet.
        /// </summary>
        private void myPlotControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.myPlotControl.DragMode == PlotCtrl.MouseDragMode.Rotate && this.graph != null &&
                this.graph.SceneRotation != null)
            {
                this.UpdateThreeDimGraphRotation(this.graph.SceneRotation);
            }
        }

        /// <summary>
        /// Runs as the second part of the combined reset-view delegate. It refreshes the rotate
        /// angles only for 3D plots whose axes style is Graph3D.
        /// </summary>
        public void RestAzimuthAngleValues(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            if (PlotType == "ThreeDimPlot")
            {
                if (graph != null)
                    if (graph.AxesStyle == PlotAxesStyle.Graph3D)
                        _3dviewmodel.UpdateRotateAngles();
            }
        }

        /// <summary>
        /// Dropping the reference on closing makes the next ThreeDimGraphControlClick create a new
        /// dialog, since a closed WPF window cannot be shown again.
        /// </summary>
        private void _3DGraphControlDlg_Closing(object sender, CancelEventArgs e)
        {
            _3DGraphControlDlg = null;
        }

        /// <summary>
        /// Wired to Unloaded so the dialog does not stay open after the widget leaves the visual
        /// tree.
        /// </summary>
        private void Close3DDlgHandler(object sender, RoutedEventArgs e)
        {
            if (_3DGraphControlDlg != null)
            {
                this._3DGraphControlDlg.Close();
                this._3DGraphControlDlg = null;
            }
        }
        private void ThreeDimGraphControlClick(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            if (_3DGraphControlDlg == null)
            {
                _3DGraphControlDlg = new GraphControlDlg(this,_3dviewmodel);
                // Removing each handler before adding it keeps exactly one subscription, however
                // often a dialog is created.
                this.Unloaded -= Close3DDlgHandler;
                this.Unloaded += Close3DDlgHandler;
                this._3DGraphControlDlg.Closing -= _3DGraphControlDlg_Closing;
                this._3DGraphControlDlg.Closing += _3DGraphControlDlg_Closing;
            }
            // The same instance is reused while it stays open, so repeated clicks show the
            // existing dialog instead of opening another.
            _3DGraphControlDlg.Topmost = true;
            this._3DGraphControlDlg.Show();
        }
        private void GraphControlClick(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            // 2D graph control is handed to the parent as a message; without a parent the click
            // does nothing.
            if (_parent != null) _parent.SendMessage("GraphControl");
        }

        private void PrintPlotClick(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            PrintPlot();
        }

        private void PrintSetupClick(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            PrintSetup();
        }

        private void Copy50Click(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            // CopyHandler receives the scale as percentage text; the custom entry instead goes
            // through CustomGraphCopyScale.
            CopyHandler("50");
        }

        private void Copy100Click(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            CopyHandler("100");
        }

        private void Copy200Click(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            CopyHandler("200");
        }

        private void CopyCustomClick(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            CustomGraphCopyScale();
        }

        private void AddGraphTextAnnotation(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            AddText();
        }

        private void SetTrackingValue(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            // IsChecked reflects TrackingValue when the menu was built, so a checked entry means
            // tracking is being turned off. The flag must be set before CalcPlotInteractions runs,
            // because that method reads it.
            if (e.Menu.IsChecked)
            {
                TrackingValue = false;
                this.myPlotControl.Interactions = CalcPlotInteractions();
            }
            else
            {
                TrackingValue = true;
                this.myPlotControl.Interactions = CalcPlotInteractions();
            }
        }

        /// <summary>
        /// Same toggle as tracking: a checked entry turns zooming off. The flag is updated before
        /// the interactions, and with them the cursor, are recalculated.
        /// </summary>
        private void SetZoomingValue(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            if (e.Menu.IsChecked)
            {
                ZoomingValue = false;
                this.myPlotControl.Interactions = CalcPlotInteractions();
            }
            else
            {
                ZoomingValue = true;
                this.myPlotControl.Interactions = CalcPlotInteractions();
            }
        }

        /// <summary>
        /// ContextMenu is always present, and Probe and Zoom are added from the flags. Example:
        /// tracking on and zooming off gives ContextMenu|Probe with an arrow cursor; both on gives
        /// ContextMenu|Probe|Zoom with a cross cursor.
        /// </summary>
        private PlotControlInteractions CalcPlotInteractions()
        {
            PlotControlInteractions plotInteractions = PlotControlInteractions.ContextMenu;

            PlotFrameVisual frameVisual = this.myPlotControl.Plot.SelectedFrame.Renderer.Visual as PlotFrameVisual;
            // The cursor is reset to an arrow first so that switching zoom off restores it.
            frameVisual.Cursor = Cursors.Arrow;

            if (TrackingValue == true)
            {
                plotInteractions = plotInteractions | PlotControlInteractions.Probe;
            }

            if (ZoomingValue == true)
            {
                plotInteractions = plotInteractions | PlotControlInteractions.Zoom;
                frameVisual.Cursor = Cursors.Cross;
            }

            return plotInteractions;
        }
        /// <summary>
        /// Zooming and scooter moves both trigger a layout re-render.
        /// </summary>
        private void myPlotControl_GraphZoom<PlotZoomEventArgs>(object sender, PlotZoomEventArgs e)
        {
            ReRenderGraphLayout();
        }
        private void myPlotControl_ScooterMove<PlotScooterEventArgs>(object sender, PlotScooterEventArgs e)
        {
            ReRenderGraphLayout();
        }
        #endregion

        /// <summary>
        /// Callback run by RemoveContextualRibbon on the path without a host parent; it is cleared
        /// after one call.
        /// </summary>
        public RemovePlotRibbonWhenUnload RemoveRibbonHandler { get; set; }

        /// <summary>
        /// Acts only while the displayed flag is set, and clears it on both paths, so a repeated
        /// call does nothing. When the host-parent check succeeds it raises PlotWidgetDisplayEvent;
        /// otherwise it tears down the ribbon hooks and runs the callback.
        /// </summary>
        private void RemoveContextualRibbon()
        {
            if (_HasDisplayPlotCtlOnCurrentScreenCtl)
            {
                if (CanFindHysysFormContentHostParent())
                {
                    // A null plot in the event args marks the plot as no longer displayed for
                    // handlers up the tree.
                    var args = new PlotWidgetDisplayEventArgs(PlotWidgetDisplayEvent, this) { plot = null };
                    RaiseEvent(args);
                    _HasDisplayPlotCtlOnCurrentScreenCtl = false;

                }
                else
                {
                    // The ribbon hooks are dropped before the callback runs.
                    FreshAxisDataRangeHook = null;
                    RTUpdateRibbonDataHook = null;
                    GetRibbonSelectedDataSeriesLabelHook = null;
                    RefreshRibbonYAxisSetting = null;
                    SelectCurveForPlotRibbonHook = null;
                    _HasDisplayPlotCtlOnCurrentScreenCtl = false;

                    if (RemoveRibbonHandler != null)
                    {
                        RemoveRibbonHandler.Invoke(this);
                    }
                    // Cleared after the call so one assignment runs at most once.
                    RemoveRibbonHandler = null;
                }
            }
        }
    }
}
