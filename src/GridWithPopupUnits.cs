/*
 * Extends DataGrid so that its owner handles edit start, editor preparation, edit end and
 * current-cell changes through the Odf* events. It keeps at most one units popup, placed to the
 * right of the cell editor. It also holds back a matrix redraw requested during a commit until
 * that commit finishes. A matrix calls UpdateQueued while InOnExecutedCommitEdit is true, and
 * OnExecutedCommitEdit then runs UpdateView on it after the base commit returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Odf2Xaml
{
    /// <summary>
    /// DataGrid base of OdfDataGrid: raises the editing events as Odf* events, holds the units popup
    /// opened beside a cell editor, and defers the matrix updates asked for while an edit is committed.
    /// </summary>
    public class GridWithPopupUnits : DataGrid
    {
        /// <summary>
        /// The popup opened by OpenUnitsPopup. popup_Closed or OnCellEditEnding clears it.
        /// </summary>
        private PopupComboBox _popup;
        /// <summary>
        /// Holds only the last matrix queued during a commit; a second call replaces the first.
        /// </summary>
        private MatrixBase _queued;

        public event EventHandler<DataGridBeginningEditEventArgs> OdfBeginningEdit;
        public event EventHandler<DataGridCellEditEndingEventArgs> OdfCellEditEnding;
        public event EventHandler<DataGridPreparingCellForEditEventArgs> OdfPreparingCellForEdit;
        public event EventHandler OdfCurrentCellChanged;

        public GridWithPopupUnits()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
        }

        /// <summary>
        /// True while the grid commits an edit: the matrix then queues its update (UpdateQueued).
        /// </summary>
        public bool InOnExecutedCommitEdit { get; private set; }

        /// <summary>
        /// The units popup open beside the cell being edited, or null.
        /// </summary>
        public PopupComboBox Popup
        {
            get { return _popup; }
        }

        public void UpdateQueued(MatrixBase matrix)
        {
            _queued = matrix;
        }

        public void OpenUnitsPopup(string unit, FrameworkElement editingElement, PopupComboBox popup, MatrixBase owner)
        {
            // A different open popup is closed first, so only one units popup shows at a time.
            if (_popup != null && _popup != popup)
                _popup.Close();
            _popup = popup;
            // Removing the handler before adding it keeps a single handler when the same popup is
            // opened again.
            popup.Closed -= popup_Closed;
            popup.Closed += popup_Closed;
            popup.Height = editingElement.ActualHeight + 2;
            popup.Width = 100;
            popup.Placement = PlacementMode.Right;
            popup.PlacementTarget = editingElement;
            popup.Open(owner, editingElement.Parent as DataGridCell);
            popup.SelectItem(unit);
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            // Only the current popup clears the field, so a replaced popup that closes late leaves
            // the new one in place.
            if (sender == _popup)
                _popup = null;
        }

        protected override void OnExecutedCommitEdit(ExecutedRoutedEventArgs e)
        {
            // The flag is reset in finally, so a commit that throws does not leave later updates
            // being queued.
            InOnExecutedCommitEdit = true;
            try
            {
                base.OnExecutedCommitEdit(e);
            }
            finally
            {
                InOnExecutedCommitEdit = false;
            }
            if (_queued != null)
            {
                // The field is cleared before UpdateView, so a queued matrix is updated once per
                // commit.
                MatrixBase matrix = _queued;
                _queued = null;
                matrix.UpdateView();
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            // Odf handlers run before base here and in OnCellEditEnding, but after base for editor
            // preparation and current-cell changes.
            if (OdfBeginningEdit != null)
                OdfBeginningEdit(this, e);
            base.OnBeginningEdit(e);
        }

        protected override void OnPreparingCellForEdit(DataGridPreparingCellForEditEventArgs e)
        {
            base.OnPreparingCellForEdit(e);
            if (OdfPreparingCellForEdit != null)
                OdfPreparingCellForEdit(this, e);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            if (OdfCellEditEnding != null)
                OdfCellEditEnding(this, e);
            base.OnCellEditEnding(e);
            // a cancelled edit sends nothing: the unit chosen for it goes
            if (e.EditAction == DataGridEditAction.Cancel && _popup != null)
                _popup.TakeEditUnit();
            // The popup stays open when a handler cancels the end of the edit or the mouse is over
            // the popup, so clicking in it keeps it.
            if (!e.Cancel && _popup != null && !_popup.MouseIn)
            {
                _popup.Close();
                _popup = null;
            }
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (OdfCurrentCellChanged != null)
                OdfCurrentCellChanged(this, e);
        }
    }
}
