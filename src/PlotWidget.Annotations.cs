/*
 * Runs a free-text annotation layer over the plot. A transparent canvas sits inside a scroll
 * viewer with hidden scrollbars, placed over the graph area, and positions are stored as fractions
 * from 0 to 1 with Y measured upward from the bottom. Add-text mode hooks mouse move and left
 * click on the plot control: moving drags a dashed placeholder and keeps the fractional cursor
 * position in X and Y, and the click turns that position into a new annotation and unhooks both
 * handlers. Existing annotations are dragged through ActivedTBAnnotation, and a viewport resize
 * moves every tracked annotation back to its stored fractions. The file also moves 3D rotation
 * between the graph and the parser, and finds the series index for the selected strip-chart Y
 * axis.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Odf2Xaml
{
    public partial class PlotWidget : UserControl
    {
        /// <summary>
        /// Does nothing unless the plot type string is exactly "ThreeDimPlot", a graph exists and
        /// it uses 3D axes, so it is safe to call for any plot type.
        /// </summary>
        internal void SetThreeDimGraphRotation(ThreeDimRotationInfos GraphThreeDimRotationInfos)
        {
            if (PlotType == "ThreeDimPlot" && null != this.graph && this.graph.AxesStyle == PlotAxesStyle.ThreeDimAxes)
            {
                this.graph.SceneRotation.Angle = GraphThreeDimRotationInfos.AngleVal;
                this.graph.SceneRotation.Axis = new System.Windows.Media.Media3D.Vector3D(GraphThreeDimRotationInfos.XVal, GraphThreeDimRotationInfos.YVal, GraphThreeDimRotationInfos.ZVal);
            }
        }

        /// <summary>
        /// Works the other way from SetThreeDimGraphRotation: it copies the axis components and
        /// angle into a new ThreeDimRotationInfos, writes it to the parser under the key spelled
        /// exactly as shown, then notifies the engine.
        /// </summary>
        private void UpdateThreeDimGraphRotation(AxisAngleRotation3D rotation)
        {
            ThreeDimRotationInfos ThreeDimRotationInfosTemp = new ThreeDimRotationInfos();
            ThreeDimRotationInfosTemp.XVal = rotation.Axis.X;
            ThreeDimRotationInfosTemp.YVal = rotation.Axis.Y;
            ThreeDimRotationInfosTemp.ZVal = rotation.Axis.Z;
            ThreeDimRotationInfosTemp.AngleVal = rotation.Angle;
            PlotWidgetParser token = Parser;
            token.Write("ThreeDimGraphRoateionInfs", ThreeDimRotationInfosTemp);
            NotifyEngineDataChanged();
        }

        /// <summary>
        /// Builds the dashed placeholder rectangle lazily and caches it in _virtualtextbox. It
        /// returns null while the canvas or scroll view is missing, so callers must check for null,
        /// as the mouse-move handler does.
        /// </summary>
        private System.Windows.Shapes.Rectangle VirtualTextBox
        {
            get
            {
                if (this._virtualtextbox != null)
                    return this._virtualtextbox;
                if (GraphAnnotationBasedCanvas == null || GraphAnnotationScrollView == null)
                    return null;
                this._virtualtextbox = new System.Windows.Shapes.Rectangle()
                {
                    Fill = System.Windows.Media.Brushes.White,
                    Stroke = System.Windows.Media.Brushes.Blue,
                    StrokeThickness = 1.0,
                    StrokeDashOffset = 8.0,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection()
                    {
            4.0,
            4.0
                    },
                    Width = 75.0,
                    Height = 23.0,
                    Cursor = System.Windows.Input.Cursors.Arrow
                };
                // The rectangle starts at (0,0) and is moved on every mouse move.
                this.GraphAnnotationBasedCanvas.AddChild((UIElement)this._virtualtextbox, new System.Windows.Point(0.0, 0.0));
                // This lowers the scroll view's Z-index from the 10 set when the viewport is built
                // down to 1.
                System.Windows.Controls.Panel.SetZIndex((UIElement)this.GraphAnnotationScrollView, 1);
                return this._virtualtextbox;
            }
        }

        public void RemoveVirtualTextBox()
        {
            if (this._virtualtextbox == null)
                return;
            if (this.GraphAnnotationBasedCanvas == null)
                return;
            this.GraphAnnotationBasedCanvas.RemoveChild((UIElement)this._virtualtextbox);
            // Clearing the cache makes the next VirtualTextBox access build and add a fresh
            // rectangle.
            this._virtualtextbox = (System.Windows.Shapes.Rectangle)null;
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls never attach it twice. The
        /// click handler removes both handlers again and resets the static DraggingAnnotation flag.
        /// </summary>
        public void SetAddTextEventHandler()
        {
            this.myPlotControl.MouseMove -= new System.Windows.Input.MouseEventHandler(this.myPlotControl_MouseMove);
            this.myPlotControl.MouseMove += new System.Windows.Input.MouseEventHandler(this.myPlotControl_MouseMove);
            CustomizedGraphTextAnnotation.DraggingAnnotation = true;
            this.myPlotControl.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.myPlotControl_MouseLeftButtonDown);
            this.myPlotControl.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.myPlotControl_MouseLeftButtonDown);
        }

        /// <summary>
        /// Add-text mode for 2D charts also switches off the chart's own mouse interactions;
        /// ResumeTwoDimChartMouseEvent undoes that.
        /// </summary>
        public void LaunchTwoDimAddTextMode()
        {
            this.SetAddTextEventHandler();
            this.PauseTwoDimChartMouseEvent();
        }

        /// <summary>
        /// The strip-chart version pauses the range processor's events instead;
        /// ResumeStripChartMouseEvent restores them.
        /// </summary>
        public void LaunchStripChartAddTextMode()
        {
            this.SetAddTextEventHandler();
            this.PauseStripChartMouseEvent();
        }

        public void PauseStripChartMouseEvent()
        {
            this.myCtlRngProcessor.UnRgnEventInit();
        }

        public void PauseTwoDimChartMouseEvent()
        {
            this.myPlotControl.Interactions = PlotControlInteractions.None;
        }

        public void ResumeTwoDimChartMouseEvent()
        {
            // Restores interactions by recomputing them with CalcPlotInteractions, not from a
            // saved value.
            this.myPlotControl.Interactions = this.CalcPlotInteractions();
        }

        public void ResumeStripChartMouseEvent()
        {
            this.myCtlRngProcessor.RgnEventInit();
        }

        /// <summary>
        /// Uses the canvas's actual size first. If either dimension is zero, for example before
        /// layout has run, it falls back to the graph area from CalcGraphArea(0,0). Any invalid
        /// double ends up as 0.
        /// </summary>
        private void CalcGraphAnnotationBasedCanvasArea(out double Width, out double Height)
        {
            Height = 0.0;
            Width = 0.0;
            if (this.GraphAnnotationBasedCanvas != null)
            {
                Width = this.GraphAnnotationBasedCanvas.ActualWidth;
                Height = this.GraphAnnotationBasedCanvas.ActualHeight;
            }
            if (Width == 0.0 || Height == 0.0)
            {
                System.Nullable<Rect> PlotPanelGraphCanvasRect = CalcGraphArea(0.0, 0.0);
                if (PlotPanelGraphCanvasRect != null)
                {
                    Width = PlotPanelGraphCanvasRect.Value.Width;
                    Height = PlotPanelGraphCanvasRect.Value.Height;
                }
            }
            Width = IsInValidDouble(Width) ? 0.0 : Width;
            Height = IsInValidDouble(Height) ? 0.0 : Height;
        }

        /// <summary>
        /// Converts fractions to canvas pixels and flips Y. Example: on a 400×200 canvas, (0.25,
        /// 0.75) becomes (100, 50). Without a canvas the result is (0,0).
        /// </summary>
        public System.Windows.Point TransFromGraphAnnFractionPosi(System.Windows.Point posi)
        {
            if (this.GraphAnnotationBasedCanvas != null)
            {
                double Width = 0.0;
                double Height = 0.0;
                this.CalcGraphAnnotationBasedCanvasArea(out Width, out Height);
                posi.X *= Width;
                posi.Y = ((1.0 - posi.Y) * Height);
            }
            else
            {
                posi.X = 0.0;
                posi.Y = 0.0;
            }
            return posi;
        }

        /// <summary>
        /// Converts canvas pixels to fractions, the inverse of TransFromGraphAnnFractionPosi: (100,
        /// 50) on 400×200 gives (0.25, 0.75).
        /// </summary>
        public System.Windows.Point TransToGraphAnnFractionPosi(System.Windows.Point posi)
        {
            if (this.GraphAnnotationBasedCanvas != null)
            {
                double Width = 0.0;
                double Height = 0.0;
                this.CalcGraphAnnotationBasedCanvasArea(out Width, out Height);
                posi.X /= Width;
                posi.Y = (1.0 - posi.Y / Height);
                // Out-of-range values are reset to 0, not clamped to the nearest edge, and each
                // axis is checked on its own. For example, Y=250 on a height of 200 gives -0.25,
                // which becomes 0.
                if (posi.X > 1.0 || posi.X < 0.0)
                    posi.X = 0.0;
                if (posi.Y > 1.0 || posi.Y < 0.0)
                    posi.Y = 0.0;
            }
            else
            {
                posi.X = 0.0;
                posi.Y = 0.0;
            }
            return posi;
        }

        /// <summary>
        /// posi is a fractional position and is converted to pixels before the element is placed.
        /// </summary>
        public void AddGraphAnnotationText(System.Windows.UIElement textvisual, System.Windows.Point posi)
        {
            if (this.GraphAnnotationBasedCanvas == null)
                return;
            this.GraphAnnotationBasedCanvas.AddChild(textvisual, this.TransFromGraphAnnFractionPosi(posi));
        }

        public void DeleteGraphAnnotationText(System.Windows.UIElement textvisual)
        {
            if (this.GraphAnnotationBasedCanvas == null)
                return;
            this.GraphAnnotationBasedCanvas.RemoveChild(textvisual);
        }

        /// <summary>
        /// Only removes the item from the tracking list; the visual is removed separately with
        /// DeleteGraphAnnotationText.
        /// </summary>
        public void DeleteGraphAnnotation(CustomizedGraphTextAnnotation item)
        {
            if (this.GraphTextAnnotationCollection == null)
                return;
            this.GraphTextAnnotationCollection.Remove(item);
        }

        // create and add the base canvas to hold graph annotation and the scroll view to hold it
        private void AddCustomGraphAnnotationViewPort(System.Nullable<Rect> rc, PlotFrameVisual frameVS)
        {
            // The previous scroll view is removed before a new one replaces it. A fresh annotation
            // list is also created, so annotations tracked before this call are no longer
            // repositioned on resize. rc must have a value, because .Value throws otherwise.
            frameVS.RemoveChild((UIElement)this.GraphAnnotationScrollView);
            this.GraphAnnotationScrollView = new AnnScrollViewer() { VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            this.GraphTextAnnotationCollection = new List<CustomizedGraphTextAnnotation>();
            this.GraphAnnotationBasedCanvas = new AnnBaseCanvas() { Background = System.Windows.Media.Brushes.Transparent, Width = rc.Value.Width, Height = rc.Value.Height };
            this.GraphAnnotationScrollView.Content = (object)this.GraphAnnotationBasedCanvas;
            frameVS.AddChild((UIElement)this.GraphAnnotationScrollView, new System.Windows.Point(rc.Value.X, rc.Value.Y));
            // Z-index 10 draws the annotation layer above lower-indexed siblings in the frame.
            System.Windows.Controls.Panel.SetZIndex((UIElement)this.GraphAnnotationScrollView, 10);
        }

        /// <summary>
        /// Resizes the canvas and moves the scroll view to the new graph rectangle, then always
        /// repositions the annotations. If the viewport is missing, each annotation returns early
        /// on the null canvas.
        /// </summary>
        private void AdjustGraphAnnotationViewPort(System.Nullable<Rect> rc)
        {
            if (this.GraphAnnotationScrollView != null && this.GraphAnnotationBasedCanvas != null)
            {
                this.GraphAnnotationBasedCanvas.Width = rc.Value.Width;
                this.GraphAnnotationBasedCanvas.Height = rc.Value.Height;
                System.Windows.Controls.Canvas.SetLeft((UIElement)this.GraphAnnotationScrollView, rc.Value.X);
                System.Windows.Controls.Canvas.SetTop((UIElement)this.GraphAnnotationScrollView, rc.Value.Y);
            }
            this.AdjustGraphTextAnnotations(rc);
        }

        private void AdjustGraphTextAnnotations(System.Nullable<Rect> rc)
        {
            if (this.GraphTextAnnotationCollection == null)
                return;
            foreach (CustomizedGraphTextAnnotation ga in this.GraphTextAnnotationCollection)
                this.AdjustTextAnnPostion(ga);
        }

        private void AdjustTextAnnPostion(CustomizedGraphTextAnnotation item)
        {
            double fractionX = 0;
            double fractionY = 0;
            // PointX and PointY are invariant-culture strings holding fractions. If either fails
            // to parse, that annotation stays where it is.
            if (!LocalizationHelper.DoubleTryParseInvariant(item.TextSetting.PointX, out fractionX))
                return;

            if (!LocalizationHelper.DoubleTryParseInvariant(item.TextSetting.PointY, out fractionY))
                return;

            if (GraphAnnotationBasedCanvas == null)
                return;

            System.Windows.Point GraphAnnFractionPosi = this.TransFromGraphAnnFractionPosi(new System.Windows.Point(fractionX, fractionY));
            System.Windows.Controls.Canvas.SetLeft(item.TextVisualElement, GraphAnnFractionPosi.X);
            System.Windows.Controls.Canvas.SetTop(item.TextVisualElement, GraphAnnFractionPosi.Y);
        }

        /// <summary>
        /// This alternative click handler focuses the plot and clears the active annotation, so
        /// MouseMove2 stops moving anything until another annotation becomes active.
        /// </summary>
        public void myPlotControl_MouseLeftButtonDown2(object sender, System.Windows.Input.MouseButtonEventArgs arg)
        {
            this.myPlotControl.Focusable = true;
            this.myPlotControl.Focus();
            if (this.ActivedTBAnnotation != null)
            {
                this.ActivedTBAnnotation = (CustomizedGraphTextAnnotation)null;
            }
            arg.Handled = true;
        }

        private void myPlotControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This click ends add-text mode. The placeholder is removed and an annotation is
            // created from the X and Y that the mouse-move handler has already turned into
            // fractions.
            this.RemoveVirtualTextBox();
            this.UpdateGraphTextAnnotationList(new TextAnnotationSetting()
            {
                Index = this.TextAnnotationPack.GraphTextAnnotationInfos != null && this.TextAnnotationPack.GraphTextAnnotationInfos.AnnotationItems != null ? this.TextAnnotationPack.GraphTextAnnotationInfos.AnnotationItems.Count : 0,
                PointX = Convert.ToString(this.X, this.nfi),
                PointY = Convert.ToString(this.Y, this.nfi),
                IsRelativeToAxes = false,
                Text = "Empty",
                Rotation = 0.0,
                fontsetting = new FontSetting
                {
                    Colour = System.Windows.Media.Colors.Black,
                    Decorations = FontDecorations.None,
                    Size = 13.2,
                    FontFamilyName = "Segoe UI"
                }
            }, true);
            // After one annotation both handlers are detached, so each add-text mode places
            // exactly one text. Chart mouse interactions are not resumed here.
            e.Handled = true;
            this.myPlotControl.MouseMove -= new System.Windows.Input.MouseEventHandler(this.myPlotControl_MouseMove);
            CustomizedGraphTextAnnotation.DraggingAnnotation = false;
            this.myPlotControl.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.myPlotControl_MouseLeftButtonDown);
        }

        private void myPlotControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.GraphAnnotationBasedCanvas == null)
                return;
            // The cursor is shifted 24 pixels upward so the placeholder sits above the pointer.
            this.X = e.GetPosition((IInputElement)this.GraphAnnotationBasedCanvas).X;
            this.Y = e.GetPosition((IInputElement)this.GraphAnnotationBasedCanvas).Y - 24.0;
            // The VirtualTextBox getter may create the rectangle here, on the first move after
            // entering add-text mode.
            if (this.VirtualTextBox != null)
            {
                System.Windows.Controls.Canvas.SetLeft((UIElement)this.VirtualTextBox, this.X);
                System.Windows.Controls.Canvas.SetTop((UIElement)this.VirtualTextBox, this.Y);
            }
            // X and Y hold pixels only until this line. They are then overwritten with fractions,
            // which is the form the click handler writes into PointX and PointY.
            System.Windows.Point GraphAnnotationPoint = this.TransToGraphAnnFractionPosi(new System.Windows.Point(this.X, this.Y));
            this.X = GraphAnnotationPoint.X;
            this.Y = GraphAnnotationPoint.Y;
            // Interactions are forced off on every move, in case something restored them during
            // add-text mode.
            this.myPlotControl.Interactions = PlotControlInteractions.None;
            e.Handled = true;
        }

        /// <summary>
        /// Drag handler for an existing annotation. Releasing the button ends the move through
        /// StopAnnTextBlockMoving.
        /// </summary>
        public void myPlotControl_MouseMove2(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.GraphAnnotationBasedCanvas == null)
                return;
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                if (this.ActivedTBAnnotation != null)
                {
                    this.ActivedTBAnnotation.StopAnnTextBlockMoving();
                }
                e.Handled = true;
            }
            else
            {
                this.X = e.GetPosition((IInputElement)this.GraphAnnotationBasedCanvas).X;
                this.Y = e.GetPosition((IInputElement)this.GraphAnnotationBasedCanvas).Y;
                if (this.ActivedTBAnnotation != null)
                {
                    // Subtracting the grab offset in RelativeStartPoint keeps the text from
                    // jumping to the cursor. RelativeStartPoint must have a value while an
                    // annotation is active. Example: cursor (150,80) with offset (10,5) places the
                    // text at (140,75), which on a 400×200 canvas is (0.35, 0.625).
                    this.X -= this.ActivedTBAnnotation.RelativeStartPoint.Value.X;
                    this.Y -= this.ActivedTBAnnotation.RelativeStartPoint.Value.Y;
                    System.Windows.Controls.Canvas.SetLeft((UIElement)this.ActivedTBAnnotation.TextVisualElement, this.X);
                    System.Windows.Controls.Canvas.SetTop((UIElement)this.ActivedTBAnnotation.TextVisualElement, this.Y);
                    System.Windows.Point GraphAnnotationPoint = this.TransToGraphAnnFractionPosi(new System.Windows.Point(this.X, this.Y));
                    this.X = GraphAnnotationPoint.X;
                    this.Y = GraphAnnotationPoint.Y;
                    // The fractional position is pushed back into the annotation's own properties,
                    // so later resizes use it.
                    this.ActivedTBAnnotation.UpdateAnnotationProperties((object)this.X, (object)this.Y);
                }
                this.myPlotControl.Interactions = PlotControlInteractions.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Both branches need GraphTextAnnotationCollection, which AddCustomGraphAnnotationViewPort
        /// creates; before that, Add throws on null.
        /// </summary>
        public void UpdateGraphTextAnnotationList(TextAnnotationSetting setting, bool create = false)
        {
            if (create)
            {
                // With create true, the new annotation becomes the active one, is registered with
                // the parser and triggers an engine notification.
                CustomizedGraphTextAnnotation gta = new CustomizedGraphTextAnnotation(this, (AspenTech.Visualisation.Controls.Plot.IGraph)this.graph, true);
                this.ActivedTBAnnotation = gta;
                gta.TextSetting = setting;
                this.GraphTextAnnotationCollection.Add(gta);
                this.Parser.AddGraphTextAnnotationItem(setting);
                NotifyEngineDataChanged();
            }
            else
            {
                // With create false, the annotation is only tracked locally; the parser is not
                // written and the engine is not notified.
                CustomizedGraphTextAnnotation customGraphAnnTBAnnotation = new CustomizedGraphTextAnnotation(this, (AspenTech.Visualisation.Controls.Plot.IGraph)this.graph, false);
                customGraphAnnTBAnnotation.TextSetting = setting;
                this.GraphTextAnnotationCollection.Add(customGraphAnnTBAnnotation);
            }
        }

        public static string PlotDataSourceToString(DataSeriesSetting setting)
        {
            return setting.SeriesDataSourceType.ToString();
        }

        /// <summary>
        /// Every fallback returns 0, so a result of 0 cannot be told apart from a series whose
        /// Index is 0.
        /// </summary>
        public int GetSCSelectedDataSeriesIndex()
        {
            if (this.SCYAxisSettingPack.GraphYAxisSetting != null && this.SCYAxisSettingPack.GraphYAxisSetting is SCYAxisSetting && this.SCYAxisSettingPack.GraphYAxisSetting.YAxisId != null)
            {
                SCYAxisSetting tScYAxisSetting = this.SCYAxisSettingPack.GraphYAxisSetting as SCYAxisSetting;
                if (tScYAxisSetting.YAxisId.Length == 0)
                    return 0;
                int i, yAxisId = -1;
                // Takes the first flagged axis. IsSelectedSCYAxis is indexed in step with YAxisId
                // and must be at least as long. Example: YAxisId [3,7] with flags [false,true]
                // selects axis 7.
                for (i = 0; i < tScYAxisSetting.YAxisId.Length; i++)
                {
                    if (tScYAxisSetting.IsSelectedSCYAxis[i])
                    {
                        yAxisId = tScYAxisSetting.YAxisId[i];
                        break;
                    }
                }
                if (yAxisId < 0)
                    return 0;
                List<SCDataPlotConnected> scDataSeriesSEttingList = this.SCDataSeriesSettingListPack.SCDataSeriesSettingList;
                if (scDataSeriesSEttingList == null)
                    return 0;
                // Returns the Index of the first series on the selected axis, for example 2 if
                // that series sits on axis 7.
                for (i = 0; i < scDataSeriesSEttingList.Count; i++)
                {
                    if (scDataSeriesSEttingList[i].SeriesData.YAxisId == yAxisId)
                        return scDataSeriesSEttingList[i].SeriesData.Index;
                }
                return 0;
            }
            return 0;
        }
    }
}
