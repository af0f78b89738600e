/*
 * Lays out ODF widgets inside a WPF Grid at their declared Left and Top positions, and falls back
 * to ordinary Grid layout whenever any child is not ODF-described. OnVisualChildrenChanged counts
 * ODF and non-ODF children to decide whether the custom layout applies, and it marks the position
 * references stale. On the next measure or arrange, UpdatePositionReferences rebuilds the lists of
 * widgets that stretch vertically or horizontally along chains of position references.
 * MeasureOverride computes the extent of the content and, once the panel has an actual size,
 * splits the spare height and width among stretch depths and measures each child with its share.
 * ArrangeOverride repeats that split against the final size, places the children in order of
 * reference depth, and records each widget's laid-out edges so that dependent widgets can be
 * placed relative to them.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class ODFPanel: Panel used for handling the layoutvalues that are provided from ODF Layout files
    /// </summary>
    public class ODFPanel : Grid
    {
        /// <summary>
        /// Bool indicating if this grid is an ODFPanel with its own definde ODF values
        /// </summary>
        private bool ownLayout = false;

        /// <summary>
        /// Does our layout has childs that must be stretched?
        /// </summary>
        private bool stretchChild = false;

        /// <summary>
        /// Forces an update of positioning and stretching variables
        /// </summary>
        private bool _updatePositionReferences = false;

        /// <summary>
        /// Maximum number of stretching depth
        /// </summary>
        private int _maxStretch = 0;

        /// <summary>
        /// Items that can be stretched
        /// </summary>
        private List<OdfWidget> _stretchItems;

        /// <summary>
        /// Deepest PositionReferenceDepth among the horizontal stretch items. The spare width is
        /// split into this value plus one columns, so it stays 0 when nothing needs spreading
        /// across depths.
        /// </summary>
        private int _maxHorizStretch = 0;
        /// <summary>
        /// Widgets that stretch in width and belong to a position reference chain, either as the
        /// referring widget or as its width-stretching reference. UpdatePositionReferences rebuilds
        /// this list, and it has no value until that first runs.
        /// </summary>
        private List<OdfWidget> _stretchHorizItems;

        /// <summary>
        /// working size of the panel
        /// </summary>
        private Size mySize = new Size(10.0, 10.0);

        /// <summary>
        /// Number of children that have ODF Layout information
        /// </summary>
        private int countODFChildren = 0;

        /// <summary>
        /// Number of children without ODF Layout information
        /// </summary>
        private int countNonODFChildren = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ODFPanel"/> class.
        /// </summary>
        public ODFPanel() : base()
        {
            // Re-measuring on resize matters because the stretch shares computed in
            // MeasureOverride depend on ActualWidth and ActualHeight, which only change after a
            // layout pass.
            this.SizeChanged += new SizeChangedEventHandler(this.ODFPanel_SizeChanged);
        }

        /// <summary>
        /// Gets or sets the ODF ID of the panel.
        /// </summary>
        /// <value>The ODF ID.</value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets Vertical Offset of this panel in its parent.
        /// </summary>
        /// <value>The offset.</value>
        public double Offset { get; set; }

        /// <summary>
        /// Handles the SizeChanged event of the ODFPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void ODFPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only panels that use their own ODF layout and have stretching owned children react
            // here. A change whose PreviousSize is Size.Empty is ignored.
            if (this.ownLayout)
            {
                if (!e.PreviousSize.IsEmpty && this.stretchChild)
                {
                    // The new size changes the spare space that MeasureOverride hands out, so a
                    // fresh measure pass is requested.
                    this.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Size"/> value.
        /// </summary>
        /// <param name="availableSize">Size of the available.</param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Without an own ODF layout (no ODF child, or any non-ODF child), measurement goes to
            // the ordinary Grid logic.
            if (!this.ownLayout)
            {
                return base.MeasureOverride(availableSize);
            }

            // The ODF algorithm subtracts extents from the constraint, so a NaN or non-positive
            // constraint falls back to Grid. Infinite sizes pass this check.
            if (Double.IsNaN(availableSize.Width) || Double.IsNaN(availableSize.Height) || availableSize.Width <= 0 || availableSize.Height <= 0)
            {
                return base.MeasureOverride(availableSize);
            }

            // Starts from a 10 by 10 minimum that visible children can only enlarge. The result is
            // kept in the field so that ArrangeOverride can compare it with the final size.
            this.mySize = new Size(10.0, 10.0);

            // Extent pass: grows mySize to the furthest right and bottom edge of the visible
            // content. Any comparison with a NaN Width or Height is false, so widgets with unset
            // sizes add nothing to the extent.
            foreach (UIElement child in this.Children)
            {
                if (child.Visibility == Visibility.Visible)
                {
                    if (child.GetType() == typeof(ODFPanel))
                    {
                        // A nested panel that is the only child is left to Grid measurement, which
                        // also skips the stretch passes below.
                        if (this.Children.Count == 1)
                        {
                            return base.MeasureOverride(availableSize);
                        }

                        ODFPanel p = child as ODFPanel;
                        // Nested panels are measured without limits so their full content size is
                        // known. Their height counts from their vertical Offset: a panel 80 high
                        // at Offset 40 needs 120.
                        p.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        if (p.DesiredSize.Width > this.mySize.Width)
                        {
                            this.mySize.Width = p.DesiredSize.Width;
                        }

                        if (p.DesiredSize.Height + p.Offset > this.mySize.Height)
                        {
                            this.mySize.Height = p.DesiredSize.Height + p.Offset;
                        }
                    }
                    else if (typeof(OdfWidget).IsAssignableFrom(child.GetType()))
                    {
                        // Direct widgets contribute their declared geometry rather than a desired
                        // size. For example, Left 20 and Width 100 need a width of 120.
                        OdfWidget w = child as OdfWidget;
                        if (w.Left + w.Width > this.mySize.Width)
                        {
                            this.mySize.Width = w.Left + w.Width;
                        }

                        if (w.Top + w.Height > this.mySize.Height)
                        {
                            this.mySize.Height = w.Top + w.Height;
                        }
                    }
                    else if (OdfWidget.GetOwnerWidget(child) != null)
                    {
                        // A Grid owned by a RadioButtonGroup holds the buttons itself, so the
                        // extent comes from each inner element: either a widget, or the widget
                        // that owns the element.
                        if (OdfWidget.GetOwnerWidget(child).GetType() == typeof(RadioButtonGroup) && child.GetType() == typeof(Grid))
                        {
                            foreach (UIElement rbChild in (child as Grid).Children)
                            {
                                if (typeof(OdfWidget).IsAssignableFrom(rbChild.GetType()))
                                {
                                    OdfWidget w = rbChild as OdfWidget;
                                    if (w.Left + w.Width > this.mySize.Width)
                                    {
                                        this.mySize.Width = w.Left + w.Width;
                                    }

                                    if (w.Top + w.Height > this.mySize.Height)
                                    {
                                        this.mySize.Height = w.Top + w.Height;
                                    }
                                }
                                else
                                {
                                    // An inner element with no owning widget adds nothing.
                                    OdfWidget w = OdfWidget.GetOwnerWidget(rbChild);
                                    if (w != null)
                                    {
                                        if (w.Left + w.Width > this.mySize.Width)
                                        {
                                            this.mySize.Width = w.Left + w.Width;
                                        }

                                        if (w.Top + w.Height > this.mySize.Height)
                                        {
                                            this.mySize.Height = w.Top + w.Height;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other owned element is sized by the declared geometry of the
                            // widget that owns it.
                            OdfWidget w = OdfWidget.GetOwnerWidget(child);
                            if (w.Left + w.Width > this.mySize.Width)
                            {
                                this.mySize.Width = w.Left + w.Width;
                            }

                            if (w.Top + w.Height > this.mySize.Height)
                            {
                                this.mySize.Height = w.Top + w.Height;
                            }
                        }
                    }
                }
            }

            // Stretching needs an earlier actual size. On the very first pass only the extent is
            // returned, and no child except nested panels is measured here.
            if (this.ActualHeight > 0 && this.ActualWidth > 0)
            {
                double aHeight = this.ActualHeight;
                // The working size is the smaller of the actual size and the constraint. For
                // example, an actual height of 300 with 250 available gives 250.
                if (!Double.IsNaN(availableSize.Height) && availableSize.Height < this.ActualHeight)
                {
                    aHeight = availableSize.Height;
                }

                double aWidth = this.ActualWidth;
                if (!Double.IsNaN(availableSize.Width) && availableSize.Width < this.ActualWidth)
                {
                    aWidth = availableSize.Width;
                }

                // Spare space beyond the content extent, clamped at zero. With a working height of
                // 250 and an extent of 200, heightStretch is 50.
                double heightStretch = aHeight - this.mySize.Height;
                double widthStretch = aWidth - this.mySize.Width;
                if (heightStretch < 0)
                {
                    heightStretch = 0;
                }

                if (widthStretch < 0)
                {
                    widthStretch = 0;
                }

                // Rebuilds the stretch lists and maximum depths if the children changed since the
                // last pass. Everything below reads those fields.
                UpdatePositionReferences();

                double[] rowHeights = null;

                // Rows are built only when some vertical stretch item has a depth above zero.
                // Otherwise every height-stretching widget later receives the whole heightStretch.
                if (heightStretch > 0 && this._maxStretch > 0)
                {
                    // One row per depth from 0 to _maxStretch, each starting with an equal share.
                    // For example, heightStretch 90 and _maxStretch 2 give three rows of 30.
                    rowHeights = new double[this._maxStretch + 1];
                    for (int i = 0; i < this._maxStretch + 1; i++)
                    {
                        rowHeights[i] = heightStretch / (this._maxStretch + 1);
                    }

                    // recalc ends the loop once a pass finds every visible child fitting its row.
                    // extraHeight is the balance of height taken from or returned by rows in the
                    // current pass.
                    bool recalc = false;
                    double extraHeight = 0;
                    int loops = -1;
                    // Runs at most six passes (loops 0 to 5). A later pass runs only while no pass
                    // has ended with recalc set and the balance is non-zero, except that the pass
                    // with loops 1 always follows a failed first pass. Row heights carry over
                    // between passes, while rowAdjusted is rebuilt each pass.
                    while (!recalc && ((extraHeight != 0 || loops < 1) && loops < 5))
                    {
                        loops++;
                        // Per-row refinement assumes exactly one stretch item per depth. With any
                        // other count the equal shares stand and the loop ends at once.
                        if (this._stretchItems.Count != this._maxStretch + 1)
                        {
                            recalc = true;
                        }
                        else
                        {
                            // Each pass starts with a fresh balance and assumes success until a
                            // child fails to fit.
                            extraHeight = 0;
                            recalc = true;

                            // Keep track of what items adjusted themselves
                            bool?[] rowAdjusted = new bool?[this._maxStretch + 1];

                            foreach (OdfWidget stretcher in this._stretchItems)
                            {
                                // The stretch item may be the child itself or the widget that owns
                                // the child element.
                                UIElement stretchChild = this.Children.Cast<UIElement>().FirstOrDefault(p => p == stretcher || OdfWidget.GetOwnerWidget(p) == stretcher);

                                // A missing or hidden item on the first pass only forces another
                                // pass. On later passes its row is emptied and its height moved
                                // into extraHeight, and the row is marked null so it takes no
                                // share of the redistribution.
                                if (stretchChild == null || stretchChild.Visibility != Visibility.Visible)
                                {
                                    if (loops == 0)
                                    {
                                        recalc = false;
                                        break;
                                    }

                                    extraHeight += rowHeights[stretcher.PositionReferenceDepth];
                                    rowHeights[stretcher.PositionReferenceDepth] = 0.0;
                                    rowAdjusted[stretcher.PositionReferenceDepth] = null;
                                    continue;
                                }

                                // Measured at the widget's width and at its height plus all the
                                // spare height, so DesiredSize shows how tall the child wants to
                                // be within that limit.
                                stretchChild.Measure(new Size(stretcher.Width, stretcher.Height + heightStretch));
                                // A child that wants more than its row's share clears recalc. On
                                // the first pass that stops the scan; on later passes the row is
                                // marked false, meaning it still needs space.
                                if (stretchChild.DesiredSize.Height > rowHeights[stretcher.PositionReferenceDepth])
                                {
                                    recalc = false;
                                    if (loops == 0)
                                    {
                                        break;
                                    }

                                    rowAdjusted[stretcher.PositionReferenceDepth] = false;
                                    continue;
                                }

                                // On later passes, a row whose child fits is set to the child's
                                // desired height, and the difference (zero or negative) is added
                                // to extraHeight. For example, a row of 30 whose child wants 20
                                // adds -10.
                                if (loops != 0)
                                {
                                    extraHeight += stretchChild.DesiredSize.Height - rowHeights[stretcher.PositionReferenceDepth];
                                    rowHeights[stretcher.PositionReferenceDepth] = stretchChild.DesiredSize.Height;
                                    rowAdjusted[stretcher.PositionReferenceDepth] = true;
                                    continue;
                                }
                            } // End foreach

                            // Only a positive balance is handed back, and never on the first pass.
                            if (extraHeight > 0 && loops != 0)
                            {
                                // When every visible child fit, the balance is split evenly over
                                // all rows that have a value, which means every row except hidden
                                // ones.
                                if (recalc)
                                {
                                    // Reflect Enrtire expansion in rows and their number
                                    int addRows = 0;
                                    for (int i = 0; i < this._maxStretch + 1; i++)
                                    {
                                        if (rowAdjusted[i].HasValue)
                                        {
                                            addRows += 1;
                                        }
                                    }

                                    for (int i = 0; i < this._maxStretch + 1; i++)
                                    {
                                        if (rowAdjusted[i].HasValue)
                                        {
                                            // For example, a balance of 30 over three non-hidden
                                            // rows adds 10 to each.
                                            rowHeights[i] += extraHeight / addRows;
                                        }
                                    }
                                }
                                else
                                {
                                    // Reflect Enrtire expansion in rows that are unexpanded
                                    int addRows = 0;
                                    // Otherwise only rows marked false, whose child still wanted
                                    // more, receive the balance. GetValueOrDefault(true) counts
                                    // hidden rows, and rows no item visited, as done.
                                    for (int i = 0; i < this._maxStretch + 1; i++)
                                    {
                                        if (!rowAdjusted[i].GetValueOrDefault(true))
                                        {
                                            addRows += 1;
                                        }
                                    }

                                    for (int i = 0; i < this._maxStretch + 1; i++)
                                    {
                                        if (!rowAdjusted[i].GetValueOrDefault(true))
                                        {
                                            // For example, a balance of 30 and two rows still
                                            // short add 15 to each.
                                            rowHeights[i] += extraHeight / addRows;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                double[] colWidths = null;
                // Columns mirror the rows: one per depth up to _maxHorizStretch, each starting
                // with an equal share of widthStretch.
                if (widthStretch > 0 && this._maxHorizStretch > 0)
                {
                    colWidths = new double[this._maxHorizStretch + 1];
                    for (int i = 0; i < this._maxHorizStretch + 1; i++)
                    {
                        colWidths[i] = widthStretch / (this._maxHorizStretch + 1);
                    }

                    // Refinement runs only with exactly one horizontal stretch item per depth;
                    // otherwise the equal shares stand. Unlike the rows, this is a single
                    // measuring scan followed by redistribution.
                    if (this._stretchHorizItems.Count == this._maxHorizStretch + 1)
                    {
                        double extraHWidth = 0;
                        int hLoops = -1;

                        // Keep track of what items adjusted themselves
                        bool?[] columnAdjusted = new bool?[this._maxHorizStretch + 1];
                        int totAdjustedCols = 0;
                        double[] newColWidth = new double[this._maxHorizStretch + 1];
                        double[] origColWidth = new double[this._maxHorizStretch + 1];
                        double maxColDiff = 0;

                        // For each visible item, newColWidth records how much wider than its
                        // declared Width the child wants to be, and maxColDiff sums those wants
                        // across columns.
                        foreach (OdfWidget stretcher in this._stretchHorizItems)
                        {
                            UIElement stretchChild = this.Children.Cast<UIElement>().FirstOrDefault(p => p == stretcher || OdfWidget.GetOwnerWidget(p) == stretcher);
                            int depth = stretcher.PositionReferenceDepth;

                            // A hidden or missing item gives its whole share to extraHWidth and is
                            // marked null, which excludes its column from every later adjustment.
                            if (stretchChild == null || stretchChild.Visibility != Visibility.Visible)
                            {
                                newColWidth[depth] = 0;
                                extraHWidth += colWidths[depth];
                                colWidths[depth] = 0.0;
                                columnAdjusted[depth] = null;
                                continue;
                            }

                            // Get Minimum MinWidth for columns that are bigger
                            double tmpmw = (stretchChild as FrameworkElement).MinWidth;

                            origColWidth[stretcher.PositionReferenceDepth] = stretcher.Width;
                            // The constraint allows the full spare width on top of the declared
                            // width, so the child can report its real want.
                            stretchChild.Measure(new Size(stretcher.Width + widthStretch, stretcher.Height));

                            double addedColWidth = stretchChild.DesiredSize.Width - stretcher.Width;
                            // A child that wants less than its declared width counts as wanting
                            // nothing extra, never as a negative want.
                            addedColWidth = Math.Max(0, addedColWidth);
                            newColWidth[depth] = addedColWidth;
                            maxColDiff += addedColWidth;
                            // false marks a column that still takes part in the even spreading
                            // below, and totAdjustedCols counts those columns.
                            columnAdjusted[depth] = false;
                            totAdjustedCols++;
                        } // End foreach

                        // Now that we have analysed all horizontal stretch items, we can decide how to proceed, as if they arrive out of sync, we can onyl expand, or only contract, but not both

                        if (widthStretch >= maxColDiff)
                        {
                            // If we reduce, all unadjusted items must be forced to fit thier calc, or the size may be sub-optimal making controls too small
                            for (int i = 0; i < this._maxHorizStretch + 1; i++)
                            {
                                // Reached when the total want fits within widthStretch. Each
                                // column wanting more than its equal share gets exactly its want
                                // and is finished, and the excess comes out of extraHWidth, which
                                // may turn negative. For example, widthStretch 90 over three
                                // columns of 30 with wants 50, 10 and 0 makes column 0 equal 50
                                // and extraHWidth -20.
                                if (columnAdjusted[i].HasValue && newColWidth[i] > colWidths[i])
                                {
                                    // To make sure that we feed zero remainders, calculate this for each column
                                    extraHWidth -= (newColWidth[i] - colWidths[i]);
                                    colWidths[i] = newColWidth[i];
                                    columnAdjusted[i] = true;
                                    totAdjustedCols--;
                                }
                            }

                            // Spreads the remaining balance evenly over the unfinished columns, in
                            // at most six rounds (hLoops 0 to 5). Continuing the example, -20 over
                            // two columns takes 10 from each, leaving 50, 20 and 20, which sum to
                            // 90 and end the loop.
                            while (totAdjustedCols > 0 && extraHWidth != 0 && hLoops < 5)
                            {
                                hLoops++;
                                double evenHSpreadOut = extraHWidth / (totAdjustedCols);
                                for (int i = 0; i < this._maxHorizStretch + 1; i++)
                                {
                                    if (columnAdjusted[i].HasValue)
                                    {
                                        if (columnAdjusted[i] == false)
                                        {
                                            // If increment is insufficient to reach a column, arrest the insufficient column, not the whole deltahincrement
                                            double myinc = Math.Max(newColWidth[i] - colWidths[i], evenHSpreadOut);
                                            // A column never drops below its want. If the even
                                            // step would take it under, it takes only the step
                                            // down to its want, and because that step differs from
                                            // the even one, the column is finished.
                                            extraHWidth -= myinc;
                                            colWidths[i] += myinc;
                                            if (myinc != evenHSpreadOut)
                                            {
                                                columnAdjusted[i] = true;
                                                totAdjustedCols--;
                                            }
                                        }
                                    }
                                }
                            } // End while
                        }
                        else
                        {
                            // Reached when the wants exceed widthStretch. Columns wanting less
                            // than their share shrink to their want and return the surplus to
                            // extraHWidth, and a column wanting nothing is finished at zero.
                            for (int i = 0; i < this._maxHorizStretch + 1; i++)
                            {
                                if (columnAdjusted[i].HasValue && newColWidth[i] < colWidths[i])
                                {
                                    // To make sure that we feed zero remainders, calculate this for each column
                                    extraHWidth -= (newColWidth[i] - colWidths[i]);
                                    colWidths[i] = newColWidth[i];
                                    if (colWidths[i] == 0)
                                    {
                                        columnAdjusted[i] = true;
                                        totAdjustedCols--;
                                    }
                                }
                            }

                            // Columns wanting more than their share are raised to their want,
                            // which drives extraHWidth negative. For example, widthStretch 60 over
                            // two columns of 30 with wants 50 and 40 leaves 50, 40 and a balance
                            // of -30.
                            for (int i = 0; i < this._maxHorizStretch + 1; i++)
                            {
                                if (columnAdjusted[i].HasValue && newColWidth[i] > colWidths[i])
                                {
                                    // For the zeros, fill out the remainithng area as required
                                    extraHWidth -= (newColWidth[i] - colWidths[i]);
                                    colWidths[i] = newColWidth[i];
                                }
                            }

                            // The negative balance is then taken evenly from the unfinished
                            // columns. In the example, 15 comes off each, giving 35 and 25 for a
                            // total of 60.
                            while (totAdjustedCols > 0 && extraHWidth != 0 && hLoops < 5)
                            {
                                hLoops++;
                                double evenHSpreadOut = extraHWidth / (totAdjustedCols);
                                for (int i = 0; i < this._maxHorizStretch + 1; i++)
                                {
                                    if (columnAdjusted[i].HasValue)
                                    {
                                        if (columnAdjusted[i] == false)
                                        {
                                            // If increment is insufficient to reach a column, arrest the insufficient column, not the whole deltahincrement
                                            double myinc = Math.Max(-colWidths[i], evenHSpreadOut);
                                            // Math.Max against the negated width clamps the step
                                            // so the column stops at zero, and a clamped column is
                                            // finished.
                                            extraHWidth -= myinc;
                                            colWidths[i] += myinc;
                                            if (myinc != evenHSpreadOut)
                                            {
                                                columnAdjusted[i] = true;
                                                totAdjustedCols--;
                                            }
                                        }
                                    }
                                }
                            } // End while
                        }
                    }
                }

                // Second pass: measures each visible child that is not a nested panel with its
                // declared size plus its stretch share. Nested panels were already measured in the
                // extent pass.
                foreach (UIElement child in this.Children)
                {
                    if (child.Visibility == Visibility.Visible && child.GetType() != typeof(ODFPanel))
                    {
                        if (typeof(OdfWidget).IsAssignableFrom(child.GetType()))
                        {
                            OdfWidget w = child as OdfWidget;
                            Size s = new Size(w.Width, w.Height);

                            // An unset Width or Height is replaced by the constraint minus the
                            // spare space, but only when that difference is not negative.
                            if (Double.IsNaN(s.Width) && availableSize.Width - widthStretch >= 0)
                            {
                                s.Width = availableSize.Width - widthStretch;
                            }

                            if (Double.IsNaN(s.Height) && availableSize.Height - heightStretch >= 0)
                            {
                                s.Height = availableSize.Height - heightStretch;
                            }

                            // StretchHeight is compared with the string "true". A widget in the
                            // vertical list gets its row's height when rows exist; any other
                            // height-stretching widget gets all of heightStretch.
                            if (w.StretchHeight == "true")
                            {
                                if (rowHeights != null && this._stretchItems.Contains(w))
                                {
                                    s.Height += rowHeights[w.PositionReferenceDepth];
                                }
                                else
                                {
                                    s.Height += heightStretch;
                                }
                            }

                            // Width follows the same rule, using the horizontal list and the
                            // column widths.
                            if (w.StretchWidth == "true")
                            {
                                if (colWidths != null && this._stretchHorizItems.Contains(w))
                                {
                                    s.Width += colWidths[w.PositionReferenceDepth];
                                }
                                else
                                {
                                    s.Width += widthStretch;
                                }
                            }

                            w.Measure(s);
                            // The widget is told the same size it was measured with.
                            w.WidgetSized(s);
                        }
                        else if (OdfWidget.GetOwnerWidget(child) != null)
                        {
                            // Owned elements are sized from their owning widget. Here unset sizes
                            // are replaced without the non-negative check used for direct widgets.
                            OdfWidget w = OdfWidget.GetOwnerWidget(child);
                            Size s = new Size(w.Width, w.Height);

                            if (Double.IsNaN(s.Width))
                            {
                                s.Width = availableSize.Width - widthStretch;
                            }

                            if (Double.IsNaN(s.Height))
                            {
                                s.Height = availableSize.Height - heightStretch;
                            }

                            if (w.StretchHeight == "true")
                            {
                                if (rowHeights != null && this._stretchItems.Contains(w))
                                {
                                    s.Height += rowHeights[w.PositionReferenceDepth];
                                }
                                else
                                {
                                    s.Height += heightStretch;
                                }

                                // Once set, stretchChild is never cleared in this class. It keeps
                                // SizeChanged re-measuring and makes every later owned child
                                // invalidate its measure.
                                this.stretchChild = true;
                            }

                            if (w.StretchWidth == "true")
                            {
                                if (colWidths != null && this._stretchHorizItems.Contains(w))
                                {
                                    s.Width += colWidths[w.PositionReferenceDepth];
                                }
                                else
                                {
                                    s.Width += widthStretch;
                                }

                                this.stretchChild = true;
                            }

                            if (this.stretchChild)
                            {
                                // Invalidating first makes the following Measure recompute even
                                // when the constraint equals the previous one.
                                child.InvalidateMeasure();
                            }

                            child.Measure(s);
                            w.WidgetSized(s);
                        }
                    }
                }
            }

            // The reported desired size is the content extent, not the stretched size. Stretching
            // is worked out again in ArrangeOverride.
            return this.mySize;
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Size"/> value.
        /// </summary>
        /// <param name="finalSize">Size of the final.</param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Same fallback as in measurement: without an own ODF layout, Grid arranges the
            // children.
            if (!this.ownLayout)
            {
                return base.ArrangeOverride(finalSize);
            }

            // The arranged area is the final size enlarged to at least the measured extent, so a
            // smaller final size never shrinks the content. For example, a final size of 400 by
            // 150 with an extent of 300 by 200 becomes 400 by 200.
            Size arrangeRect = finalSize;
            double realWidth = this.mySize.Width;
            double realHeight = this.mySize.Height;

            if (realWidth > arrangeRect.Width)
            {
                arrangeRect.Width = realWidth;
            }

            if (realHeight > arrangeRect.Height)
            {
                arrangeRect.Height = realHeight;
            }

            // Spare space is the arranged area minus the extent: in that example, 100 in width and
            // 0 in height.
            double widthStretch = 0;

            if (arrangeRect.Width > realWidth)
            {
                widthStretch = arrangeRect.Width - realWidth;
            }

            double heightStretch = 0;

            if (arrangeRect.Height > realHeight)
            {
                heightStretch = arrangeRect.Height - realHeight;
            }

            // Rebuilds the stretch lists only if the children changed since measuring.
            UpdatePositionReferences();

            double[] rowHeights = null;

            // Row distribution repeats the measure pass step for step, except for how children are
            // measured, as noted below.
            if (heightStretch > 0 && this._maxStretch > 0)
            {
                rowHeights = new double[this._maxStretch + 1];
                for (int i = 0; i < this._maxStretch + 1; i++)
                {
                    rowHeights[i] = heightStretch / (this._maxStretch + 1);
                }

                bool recalc = false;
                double extraHeight = 0;
                int loops = -1;
                while (!recalc && ((extraHeight != 0 || loops < 1) && loops < 5))
                {
                    loops++;
                    if (this._stretchItems.Count != this._maxStretch + 1)
                    {
                        recalc = true;
                    }
                    else
                    {
                        extraHeight = 0;
                        recalc = true;

                        // Keep track of what items adjusted themselves
                        bool?[] rowAdjusted = new bool?[this._maxStretch + 1];

                        foreach (OdfWidget stretcher in this._stretchItems)
                        {
                            UIElement stretchChild = this.Children.Cast<UIElement>().FirstOrDefault(p => p == stretcher || OdfWidget.GetOwnerWidget(p) == stretcher);
                            if (stretchChild == null || stretchChild.Visibility != Visibility.Visible)
                            {
                                if (loops == 0)
                                {
                                    recalc = false;
                                    break;
                                }

                                extraHeight += rowHeights[stretcher.PositionReferenceDepth];
                                rowHeights[stretcher.PositionReferenceDepth] = 0.0;
                                rowAdjusted[stretcher.PositionReferenceDepth] = null;
                                continue;
                            }

                            // Normally the DesiredSize from MeasureOverride is reused. A child
                            // whose measure was invalidated is measured again against the content
                            // extent.
                            if (!stretchChild.IsMeasureValid)
                            {
                                stretchChild.Measure(this.mySize);
                            }

                            if (stretchChild.DesiredSize.Height > rowHeights[stretcher.PositionReferenceDepth])
                            {
                                recalc = false;
                                if (loops == 0)
                                {
                                    break;
                                }

                                rowAdjusted[stretcher.PositionReferenceDepth] = false;
                                continue;
                            }

                            if (loops != 0)
                            {
                                extraHeight += stretchChild.DesiredSize.Height - rowHeights[stretcher.PositionReferenceDepth];
                                rowHeights[stretcher.PositionReferenceDepth] = stretchChild.DesiredSize.Height;
                                rowAdjusted[stretcher.PositionReferenceDepth] = true;
                                continue;
                            }
                        } // End foreach

                        if (extraHeight > 0 && loops != 0)
                        {
                            if (recalc)
                            {
                                // Reflect Enrtire expansion in rows and their number
                                int addRows = 0;
                                for (int i = 0; i < this._maxStretch + 1; i++)
                                {
                                    if (rowAdjusted[i].HasValue)
                                    {
                                        addRows += 1;
                                    }
                                }

                                for (int i = 0; i < this._maxStretch + 1; i++)
                                {
                                    if (rowAdjusted[i].HasValue)
                                    {
                                        rowHeights[i] += extraHeight / addRows;
                                    }
                                }
                            }
                            else
                            {
                                // Reflect Enrtire expansion in rows that are unexpanded
                                int addRows = 0;
                                for (int i = 0; i < this._maxStretch + 1; i++)
                                {
                                    if (!rowAdjusted[i].GetValueOrDefault(true))
                                    {
                                        addRows += 1;
                                    }
                                }

                                for (int i = 0; i < this._maxStretch + 1; i++)
                                {
                                    if (!rowAdjusted[i].GetValueOrDefault(true))
                                    {
                                        rowHeights[i] += extraHeight / addRows;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            double[] colWidths = null;
            // Column distribution repeats the measure pass, with the same wants, expand and shrink
            // branches and round limit.
            if (widthStretch > 0 && this._maxHorizStretch > 0)
            {
                colWidths = new double[this._maxHorizStretch + 1];
                for (int i = 0; i < this._maxHorizStretch + 1; i++)
                {
                    colWidths[i] = widthStretch / (this._maxHorizStretch + 1);
                }

                if (this._stretchHorizItems.Count == this._maxHorizStretch + 1)
                {
                    double extraHWidth = 0;
                    int hLoops = -1;

                    // Keep track of what items adjusted themselves
                    bool?[] columnAdjusted = new bool?[this._maxHorizStretch + 1];
                    int totAdjustedCols = 0;
                    double[] newColWidth = new double[this._maxHorizStretch + 1];
                    double[] origColWidth = new double[this._maxHorizStretch + 1];
                    double maxColDiff = 0;

                    foreach (OdfWidget stretcher in this._stretchHorizItems)
                    {
                        UIElement stretchChild = this.Children.Cast<UIElement>().FirstOrDefault(p => p == stretcher || OdfWidget.GetOwnerWidget(p) == stretcher);
                        int depth = stretcher.PositionReferenceDepth;

                        if (stretchChild == null || stretchChild.Visibility != Visibility.Visible)
                        {
                            newColWidth[depth] = 0;
                            extraHWidth += colWidths[depth];
                            colWidths[depth] = 0.0;
                            columnAdjusted[depth] = null;
                            continue;
                        }

                        origColWidth[stretcher.PositionReferenceDepth] = stretcher.Width;
                        // As with rows, the child is measured again only if its measure is
                        // invalid, and then against the content extent.
                        if (!stretchChild.IsMeasureValid)
                        {
                            stretchChild.Measure(this.mySize);
                        }

                        double addedColWidth = System.Math.Max(0, stretchChild.DesiredSize.Width - stretcher.Width);
                        newColWidth[depth] = addedColWidth;
                        maxColDiff += addedColWidth;
                        columnAdjusted[depth] = false;
                        totAdjustedCols++;
                    } // End foreach

                    // Now that we have analysed all horizontal stretch items, we can decide how to proceed, as if they arrive out of sync, we can onyl expand, or only contract, but not both
                    if (widthStretch >= maxColDiff)
                    {
                        // If we reduce, all unadjusted items must be forced to fit thier calc, or the size may be sub-optimal making controls too small
                        for (int i = 0; i < this._maxHorizStretch + 1; i++)
                        {
                            if (columnAdjusted[i].HasValue && newColWidth[i] > colWidths[i])
                            {
                                // To make sure that we feed zero remainders, calculate this for each column
                                extraHWidth -= (newColWidth[i] - colWidths[i]);
                                colWidths[i] = newColWidth[i];
                                columnAdjusted[i] = true;
                                totAdjustedCols--;
                            }
                        }

                        while (totAdjustedCols > 0 && extraHWidth != 0 && hLoops < 5)
                        {
                            hLoops++;
                            double evenHSpreadOut = extraHWidth / (totAdjustedCols);
                            for (int i = 0; i < this._maxHorizStretch + 1; i++)
                            {
                                if (columnAdjusted[i].HasValue)
                                {
                                    if (columnAdjusted[i] == false)
                                    {
                                        // If increment is insufficient to reach a column, arrest the insufficient column, not the whole deltahincrement
                                        double myinc = Math.Max(newColWidth[i] - colWidths[i], evenHSpreadOut);
                                        extraHWidth -= myinc;
                                        colWidths[i] += myinc;
                                        if (myinc != evenHSpreadOut)
                                        {
                                            columnAdjusted[i] = true;
                                            totAdjustedCols--;
                                        }
                                    }
                                }
                            }
                        } // End while
                    }
                    else
                    {
                        for (int i = 0; i < this._maxHorizStretch + 1; i++)
                        {
                            if (columnAdjusted[i].HasValue && newColWidth[i] < colWidths[i])
                            {
                                // To make sure that we feed zero remainders, calculate this for each column
                                extraHWidth -= (newColWidth[i] - colWidths[i]);
                                colWidths[i] = newColWidth[i];
                                if (colWidths[i] == 0)
                                {
                                    columnAdjusted[i] = true;
                                    totAdjustedCols--;
                                }
                            }
                        }

                        for (int i = 0; i < this._maxHorizStretch + 1; i++)
                        {
                            if (columnAdjusted[i].HasValue && newColWidth[i] > colWidths[i])
                            {
                                // For the zeros, fill out the remainithng area as required
                                extraHWidth -= (newColWidth[i] - colWidths[i]);
                                colWidths[i] = newColWidth[i];
                            }
                        }

                        while (totAdjustedCols > 0 && extraHWidth != 0 && hLoops < 5)
                        {
                            hLoops++;
                            double evenHSpreadOut = extraHWidth / (totAdjustedCols);
                            for (int i = 0; i < this._maxHorizStretch + 1; i++)
                            {
                                if (columnAdjusted[i].HasValue)
                                {
                                    if (columnAdjusted[i] == false)
                                    {
                                        // If increment is insufficient to reach a column, arrest the insufficient column, not the whole deltahincrement
                                        double myinc = Math.Max(-colWidths[i], evenHSpreadOut);
                                        extraHWidth -= myinc;
                                        colWidths[i] += myinc;
                                        if (myinc != evenHSpreadOut)
                                        {
                                            columnAdjusted[i] = true;
                                            totAdjustedCols--;
                                        }
                                    }
                                }
                            }
                        } // End while
                    }
                }
            }

            // Children are arranged in ascending PositionReferenceDepth, with elements that have
            // no widget counting as 0. OrderBy keeps the original order for equal keys. Ordering
            // by depth lets a widget read its reference's ODFLayout edges from this same pass,
            // provided the reference has a smaller depth.
            foreach (UIElement child in this.Children.Cast<UIElement>().OrderBy(p =>
                    {
                        OdfWidget o = null;
                        if (typeof(OdfWidget).IsAssignableFrom(p.GetType()))
                        {
                            o = p as OdfWidget;
                        }
                        else if (OdfWidget.GetOwnerWidget(p) != null)
                        {
                            o = OdfWidget.GetOwnerWidget(p);
                        }

                        if (o != null)
                        {
                            return o.PositionReferenceDepth;
                        }

                        return 0;
                    }))
            {
                // Hidden children are not arranged, and their recorded ODFLayout edges keep their
                // earlier values.
                if (child.Visibility == Visibility.Visible)
                {
                    if (child.GetType() == typeof(ODFPanel))
                    {
                        //// Horizontal stretch of panels is still not supported
                        if (GetRow(child) == 1)
                        {
                            // Nested panels always span the full arranged width. A panel in Grid
                            // row 1 keeps its desired height and is pushed down by all the spare
                            // height plus its Offset; any other panel sits at the top and takes in
                            // the spare height.
                            child.Arrange(new Rect(0, heightStretch + (child as ODFPanel).Offset, arrangeRect.Width, child.DesiredSize.Height));
                        }
                        else
                        {
                            child.Arrange(new Rect(0, 0, arrangeRect.Width, child.DesiredSize.Height + heightStretch));                            
                        }
                    }
                    else if (typeof(OdfWidget).IsAssignableFrom(child.GetType()))
                    {
                        OdfWidget w = child as OdfWidget;
                        // Starts from the declared rectangle, which stretching or anchoring then
                        // adjusts.
                        Rect r = new Rect(w.Left, w.Top, w.Width, w.Height);

                        // A width-stretching widget widens by its column share or by all the spare
                        // width. A widget that does not stretch but is fixed to the right and has
                        // no reference moves right by the spare width instead.
                        if (w.StretchWidth == "true")
                        {
                            if (colWidths != null && this._stretchHorizItems.Contains(w))
                            {
                                r.Width += colWidths[w.PositionReferenceDepth];
                            }
                            else
                            {
                                r.Width += widthStretch;
                            }
                        }
                        else if (w.FixToRight && w.PositionReferenceWidget == null)
                        {
                            r.X += widthStretch;
                        }

                        // Height follows the same pattern: it grows by the row share or by all the
                        // spare height, or, for a widget fixed to the bottom without a reference,
                        // it moves down.
                        if (w.StretchHeight == "true")
                        {
                            if (rowHeights != null && this._stretchItems.Contains(w))
                            {
                                r.Height += rowHeights[w.PositionReferenceDepth];
                            }
                            else
                            {
                                r.Height += heightStretch;
                            }
                        }
                        else if (w.FixToBottom && w.PositionReferenceWidget == null)
                        {
                            r.Y += heightStretch;
                        }

                        // With a reference widget, the position follows the reference's laid-out
                        // rectangle. For example, take a reference at Left 10 and Width 100 laid
                        // out from 10 to 150, so it grew 40 and did not move. A FixToRight widget
                        // at Left 120 then moves to 160, and its top becomes the reference's
                        // laid-out top plus the original vertical gap.
                        if (w.PositionReferenceWidget != null)
                        {
                            if (w.FixToRight)
                            {
                                r.X += w.PositionReferenceWidget.ODFLayoutRight - w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Width
                                        + (w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Left);
                                r.Y = w.PositionReferenceWidget.ODFLayoutTop + (w.Top - w.PositionReferenceWidget.Top);
                            }
                            else
                            {
                                // Without FixToRight, the widget moves down by the reference's
                                // vertical growth plus its vertical movement, and its left follows
                                // the reference's laid-out left plus the original horizontal gap.
                                r.Y += w.PositionReferenceWidget.ODFLayoutBottom - w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Height
                                         + (w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Top);
                                r.X = w.PositionReferenceWidget.ODFLayoutLeft + (w.Left - w.PositionReferenceWidget.Left);
                            }
                        }

                        // Widgets with an unset width or height are not arranged. Arranged ones
                        // record their final edges for any widgets that reference them.
                        if (!Double.IsNaN(r.Width) && !Double.IsNaN(r.Height))
                        {
                            w.ODFLayoutTop = r.Top;
                            w.ODFLayoutBottom = r.Bottom;
                            w.ODFLayoutLeft = r.Left;
                            w.ODFLayoutRight = r.Right;
                            child.Arrange(r);
                        }
                    }
                    else if (OdfWidget.GetOwnerWidget(child) != null)
                    {
                        // Owned elements are placed by their owning widget's geometry, using the
                        // same stretching and anchoring rules as direct widgets.
                        OdfWidget w = OdfWidget.GetOwnerWidget(child);
                        Rect r = new Rect(w.Left, w.Top, w.Width, w.Height);

                        if (w.StretchWidth == "true")
                        {
                            if (colWidths != null && this._stretchHorizItems.Contains(w))
                            {
                                r.Width += colWidths[w.PositionReferenceDepth];
                            }
                            else
                            {
                                r.Width += widthStretch;
                            }
                        }
                        else if (w.FixToRight && w.PositionReferenceWidget == null)
                        {
                            r.X += widthStretch;
                        }

                        if (w.StretchHeight == "true")
                        {
                            if (rowHeights != null && this._stretchItems.Contains(w))
                            {
                                r.Height += rowHeights[w.PositionReferenceDepth];
                            }
                            else
                            {
                                r.Height += heightStretch;
                            }
                        }
                        else if (w.FixToBottom && w.PositionReferenceWidget == null)
                        {
                            r.Y += heightStretch;
                        }

                        if (w.PositionReferenceWidget != null)
                        {
                            // Unlike direct widgets, an owned element fixed both right and bottom
                            // follows its reference's growth and movement on both axes, keeping
                            // its own adjusted position as the base.
                            if (w.FixToRight && w.FixToBottom)
                            {
                                r.X += w.PositionReferenceWidget.ODFLayoutRight - w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Width
                                        + (w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Left);
                                r.Y += w.PositionReferenceWidget.ODFLayoutBottom - w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Height
                                        + (w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Top);
                            }
                            else if (w.FixToRight)
                            {
                                r.X += w.PositionReferenceWidget.ODFLayoutRight - w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Width
                                        + (w.PositionReferenceWidget.ODFLayoutLeft - w.PositionReferenceWidget.Left);
                                r.Y = w.PositionReferenceWidget.ODFLayoutTop + (w.Top - w.PositionReferenceWidget.Top);
                            }
                            else
                            {
                                r.Y += w.PositionReferenceWidget.ODFLayoutBottom - w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Height
                                         + (w.PositionReferenceWidget.ODFLayoutTop - w.PositionReferenceWidget.Top);
                                r.X = w.PositionReferenceWidget.ODFLayoutLeft + (w.Left - w.PositionReferenceWidget.Left);
                            }
                        }

                        // An unset width on a stretch-aligned element is taken from its desired
                        // size, measuring it against the content extent if needed. An unset size
                        // with any other alignment stays NaN, and the element is then not
                        // arranged.
                        if (Double.IsNaN(r.Width) && (child as FrameworkElement).HorizontalAlignment == HorizontalAlignment.Stretch)
                        {
                            if (!(child as FrameworkElement).IsMeasureValid)
                            {
                                child.Measure(this.mySize);
                            }

                            r.Width = child.DesiredSize.Width;
                        }

                        if (Double.IsNaN(r.Height) && (child as FrameworkElement).VerticalAlignment == VerticalAlignment.Stretch)
                        {
                            if (!(child as FrameworkElement).IsMeasureValid)
                            {
                                child.Measure(this.mySize);
                            }

                            r.Height = child.DesiredSize.Height;
                        }

                        if (!Double.IsNaN(r.Width) && !Double.IsNaN(r.Height))
                        {
                            var aw = w as ActiveXWidget;
                            // For an ActiveXWidget with this particular CLSID, the owning widget's
                            // declared size is overwritten and the element spans the whole
                            // arranged width, so its recorded right edge equals its left plus that
                            // width.
                            if (aw != null && aw.CLSID == "F010494F-0ABA-43EE-A805-296D2DC18E24")
                            {
                                w.Width = 10;  // Inert widgets that are important for positing only
                                w.Height = 10;
                                r.Width = arrangeRect.Width;
                            }

                            w.ODFLayoutTop = r.Top;
                            w.ODFLayoutBottom = r.Bottom;
                            w.ODFLayoutLeft = r.Left;
                            w.ODFLayoutRight = r.Right;

                            // The recorded edges are written before Arrange so that later children
                            // in depth order see this element's final rectangle.
                            child.Arrange(r);
                        }
                    }
                }
            }

            // Returns the enlarged area, which exceeds finalSize when the content extent is
            // larger.
            return arrangeRect;
        }

        /// <summary>
        /// Updates the position references.
        /// </summary>
        private void UpdatePositionReferences()
        {
            // Runs only after the children changed; otherwise the lists and maxima from the
            // previous rebuild stay in use.
            if (this._updatePositionReferences)
            {
                this._stretchItems = new List<OdfWidget>();
                this._maxStretch = 0;
                this._stretchHorizItems = new List<OdfWidget>();
                this._maxHorizStretch = 0;

                // Every child's widget is examined, whether the child is a widget itself or an
                // element owned by one.
                foreach (UIElement child in this.Children)
                {
                    OdfWidget w = null;
                    if (typeof(OdfWidget).IsAssignableFrom(child.GetType()))
                    {
                        w = child as OdfWidget;
                    }
                    else if (OdfWidget.GetOwnerWidget(child) != null)
                    {
                        w = OdfWidget.GetOwnerWidget(child);
                    }

                    if (w != null && w.PositionReference != null)
                    {
                        // The reference is found by matching PositionReference against the ID of
                        // each child's widget, and the first match wins. If none matches,
                        // PositionReferenceWidget keeps whatever value it had before.
                        UIElement rc = this.Children.Cast<UIElement>().FirstOrDefault(p =>
                        {
                            OdfWidget q = null;

                            if (typeof(OdfWidget).IsAssignableFrom(p.GetType()))
                            {
                                q = p as OdfWidget;
                            }
                            else if (OdfWidget.GetOwnerWidget(p) != null)
                            {
                                q = OdfWidget.GetOwnerWidget(p);
                            }

                            if (q != null && q.ID == w.PositionReference)
                            {
                                return true;
                            }

                            return false;
                        });

                        if (rc != null)
                        {
                            if (typeof(OdfWidget).IsAssignableFrom(rc.GetType()))
                            {
                                w.PositionReferenceWidget = rc as OdfWidget;
                            }
                            else if (OdfWidget.GetOwnerWidget(rc) != null)
                            {
                                w.PositionReferenceWidget = OdfWidget.GetOwnerWidget(rc);
                            }
                        }

                        // A widget that stretches in height and is not fixed to the right joins
                        // the vertical list, together with its reference if that also stretches in
                        // height. Otherwise a width-stretching widget joins the horizontal list
                        // with its width-stretching reference. Widgets without a PositionReference
                        // are never added themselves, so they later receive the whole spare space.
                        if (w.StretchHeight == "true" && !w.FixToRight)
                        {
                            if (!this._stretchItems.Contains(w))
                            {
                                this._stretchItems.Add(w);
                            }

                            if (w.PositionReferenceWidget != null && w.PositionReferenceWidget.StretchHeight == "true" && !this._stretchItems.Contains(w.PositionReferenceWidget))
                            {
                                this._stretchItems.Add(w.PositionReferenceWidget);
                            }
                        }
                        else if (w.StretchWidth == "true")
                        {
                            if (!this._stretchHorizItems.Contains(w))
                            {
                                this._stretchHorizItems.Add(w);
                            }

                            if (w.PositionReferenceWidget != null && w.PositionReferenceWidget.StretchWidth == "true" && !this._stretchHorizItems.Contains(w.PositionReferenceWidget))
                            {
                                this._stretchHorizItems.Add(w.PositionReferenceWidget);
                            }
                        }
                    }
                    else if (w != null)
                    {
                        // A widget without a PositionReference has any earlier reference widget
                        // cleared, so arrangement treats it as free-standing.
                        w.PositionReferenceWidget = null;
                    }
                }

                // The maximum depth in each list sets the number of rows or columns. For example,
                // depths 0, 1 and 2 give _maxStretch 2 and three rows.
                foreach (OdfWidget wx in this._stretchItems)
                {
                    int pVal = wx.PositionReferenceDepth;
                    if (pVal > this._maxStretch)
                    {
                        this._maxStretch = pVal;
                    }
                }

                foreach (OdfWidget wx in this._stretchHorizItems)
                {
                    int pVal = wx.PositionReferenceDepth;
                    if (pVal > this._maxHorizStretch)
                    {
                        this._maxHorizStretch = pVal;
                    }
                }

                this._updatePositionReferences = false;
            }
        }

        /// <summary>
        /// Invoked when the visual tree changes.
        /// </summary>
        /// <param name="visualAdded">The child element that has been added, if any.</param>
        /// <param name="visualRemoved">The child element that has been removed, if any.</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Any change to the children marks the reference lists stale; they are rebuilt at the
            // next measure or arrange.
            this._updatePositionReferences = true;
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualAdded != null)
            {
                // Nested panels count as ODF; elements owned by a PlyPicker, and TabControls,
                // count as non-ODF. Other widgets and owned elements count as ODF, and anything
                // else counts as non-ODF.
                if (visualAdded.GetType() == typeof(ODFPanel))
                {
                    this.countODFChildren += 1;
                }
                else if (OdfWidget.GetOwnerWidget(visualAdded) != null && OdfWidget.GetOwnerWidget(visualAdded).GetType() == typeof(PlyPicker))
                {
                    this.countNonODFChildren += 1;
                }
                else if (!typeof(TabControl).IsAssignableFrom(visualAdded.GetType()))
                {
                    if (typeof(OdfWidget).IsAssignableFrom(visualAdded.GetType()) || OdfWidget.GetOwnerWidget(visualAdded) != null)
                    {
                        // While no non-ODF child has been seen, an ODF element loses its margin,
                        // since its position comes from the widget's Left and Top. An owned
                        // element also takes Stretch alignment and an unset size on each axis its
                        // owner stretches, so the size handed out by this panel decides that
                        // dimension.
                        if (visualAdded is FrameworkElement && this.countNonODFChildren == 0)
                        {
                            (visualAdded as FrameworkElement).Margin = new Thickness(0.0);

                            if (!typeof(OdfWidget).IsAssignableFrom(visualAdded.GetType()))
                            {
                                OdfWidget w = OdfWidget.GetOwnerWidget(visualAdded);

                                if (w.StretchHeight == "true")
                                {
                                    (visualAdded as FrameworkElement).VerticalAlignment = VerticalAlignment.Stretch;
                                    (visualAdded as FrameworkElement).Height = double.NaN;
                                }

                                if (w.StretchWidth == "true")
                                {
                                    (visualAdded as FrameworkElement).HorizontalAlignment = HorizontalAlignment.Stretch;
                                    (visualAdded as FrameworkElement).Width = double.NaN;
                                }
                            }
                        }

                        this.countODFChildren += 1;
                    }
                    else
                    {
                        this.countNonODFChildren += 1;
                    }
                }
                else
                {
                    this.countNonODFChildren += 1;
                }
            }

            if (visualRemoved != null)
            {
                // Removal mirrors the addition rules so that both counts stay balanced. Margins
                // and alignments set when the element was added are not undone.
                if (visualRemoved.GetType() == typeof(ODFPanel))
                {
                    this.countODFChildren -= 1;
                }

                else if (OdfWidget.GetOwnerWidget(visualRemoved) != null && OdfWidget.GetOwnerWidget(visualRemoved).GetType() == typeof(PlyPicker))
                {
                    this.countNonODFChildren -= 1;
                }
                else if (!typeof(TabControl).IsAssignableFrom(visualRemoved.GetType()))
                {
                    if (typeof(OdfWidget).IsAssignableFrom(visualRemoved.GetType()) || OdfWidget.GetOwnerWidget(visualRemoved) != null)
                    {
                        this.countODFChildren -= 1;
                    }
                    else
                    {
                        this.countNonODFChildren -= 1;
                    }
                }
                else
                {
                    this.countNonODFChildren -= 1;
                }
            }

            // The custom layout is used only while at least one ODF child exists and no non-ODF
            // child does, so a single non-ODF child switches the whole panel back to Grid layout.
            this.ownLayout = this.countODFChildren > 0 && this.countNonODFChildren == 0;
        }
    }
}
