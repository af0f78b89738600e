/*
 * Coordinates focus, drawing, validation and an optional unit-selection popup for a numeric field
 * that it reaches through INumericFieldInterface. Focus, mouse and key events on the box control
 * and on the popup's combo box all lead into FocusOn, FocusOff and Cancel. FocusOn marks focus,
 * redraws and opens the popup. FocusOff closes the popup, validates and redraws, and Cancel does
 * the same without validating. The shared counter _gettingFocusCount is raised while focus is
 * arriving or while these routines run, so the lost-focus and selection events they cause do not
 * start a second FocusOff. _hasValidated lets each focus session end in one validation or cancel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;

namespace Odf2Xaml
{
    public class NumericWithUnitsManager
    {
        private FrameworkElement _box;
        private FrameworkElement _boxControl;
        private PopupComboBox _popup;
        System.Windows.Controls.ComboBox _popupCombo;
        private INumericFieldInterface _NFI;
        private bool _inMatrix;
        /// <summary>
        /// Set once a session has been ended by FocusOff or Cancel, which makes later calls to
        /// either a no-op. It is cleared again by ShowPopup, or by FocusOn when there is no popup.
        /// </summary>
        private bool _hasValidated;
        private bool _popupIsOpen = false;
        /// <summary>
        /// Re-entrancy guard, not a real count of focused elements. While it is non-zero, the
        /// lost-focus and selection-changed handlers skip FocusOff. Each increment is paired with a
        /// decrement in a matching handler or later in the same method.
        /// </summary>
        private int _gettingFocusCount = 0;
        /// <summary>
        /// Makes repeated PreviewGotKeyboardFocus events for the same focus arrival raise
        /// _gettingFocusCount only once. GotKeyboardFocus then clears the flag and lowers the
        /// counter.
        /// </summary>
        private bool _boxControlGettingKeyboardFocus = false;

        /// <summary>
        /// Read by Cancel and FocusOff, which act only while this is true. It is set by FocusOn and
        /// by the combo's focus handlers.
        /// </summary>
        public bool HasFocus { get; set; }
        public NumericWithUnitsManager(INumericFieldInterface NFI, FrameworkElement box, FrameworkElement boxControl, PopupComboBox popup, System.Windows.Controls.ComboBox popupCombo, bool inMatrix)
        {
            _box = box;
            _boxControl = boxControl;
            _popup = popup;
            _popupCombo = popupCombo;
            _NFI = NFI;
            HasFocus = false;
            _inMatrix = inMatrix;

            _boxControl.PreviewLostKeyboardFocus += _box_PreviewLostKeyboardFocus;
            _boxControl.MouseEnter += _box_MouseEnter;
            _boxControl.MouseLeave += _box_MouseLeave;
            _boxControl.LostFocus += _box_LostFocus;
            _boxControl.GotFocus += _boxControl_GotFocus;
            _boxControl.LostKeyboardFocus += _box_LostKeyboardFocus;
            _boxControl.PreviewGotKeyboardFocus += _boxControl_PreviewGotKeyboardFocus;
            _boxControl.GotKeyboardFocus += _boxControl_GotKeyboardFocus;
            _boxControl.MouseDown += _boxControl_MouseDown;
            _boxControl.PreviewMouseDown += _boxControl_PreviewMouseDown;
            _boxControl.PreviewKeyDown += _boxControl_PreviewKeyDown;

            // The popup handlers are attached only when a popup is supplied. In that case
            // popupCombo must be non-null too, because it is dereferenced here without its own
            // check.
            if (_popup != null)
            {
                _popupCombo.SelectionChanged += _popupCombo_SelectionChanged;
                _popupCombo.PreviewGotKeyboardFocus += _popupCombo_PreviewGotKeyboardFocus;
                _popupCombo.DropDownOpened += _popupCombo_DropDownOpened;
                _popupCombo.GotFocus += _popupCombo_GotFocus;
                _popupCombo.GotKeyboardFocus += _popupCombo_GotKeyboardFocus;
                _popupCombo.LostKeyboardFocus += _popupCombo_LostKeyboardFocus;
                _popupCombo.KeyDown += _popupCombo_KeyDown;
                _popup.Closed += _popup_Closed;
            }
        }

        /// <summary>
        /// Escape inside the unit combo ends the session without validating the value.
        /// </summary>
        private void _popupCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Space moves focus to the unit combo and opens its drop-down. Marking the key handled
        /// keeps it from reaching the box as typed text.
        /// </summary>
        private void _boxControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && _popupCombo != null)
            {
                _popupCombo.Focus();
                _popupCombo.IsDropDownOpen = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Cancel();
            }
        }

        /// <summary>
        /// A click on a box that already has keyboard focus produces no new focus event, so the
        /// session is restarted here unless the popup is already open.
        /// </summary>
        private void _boxControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_boxControl.IsKeyboardFocused == true && (_popup == null || _popup.IsOpen == false))
            {
                FocusOn();
            }
        }

        private void _boxControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }



        /// <summary>
        /// FocusOff runs only if the popup still reports IsOpen when Closed is raised.
        /// </summary>
        void _popup_Closed(object sender, EventArgs e)
        {
            if (_popup.IsOpen)
            {
                FocusOff();
            }
        }

        /// <summary>
        /// Leaving the combo ends the session only when no focus change is in progress and the
        /// drop-down is closed. Picking from an open list therefore does not validate early.
        /// </summary>
        private void _popupCombo_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_gettingFocusCount == 0 && _popupCombo.IsDropDownOpen == false)
            {
                FocusOff();
            }
        }

        private void _boxControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_boxControlGettingKeyboardFocus == true)
            {
                _boxControlGettingKeyboardFocus = false;
            }
            _gettingFocusCount--;
        }

        /// <summary>
        /// FocusOn runs before the counter is raised, so anything FocusOn triggers is not
        /// suppressed by this arrival.
        /// </summary>
        private void _boxControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusOn();
            if (_boxControlGettingKeyboardFocus == false)
            {
                _gettingFocusCount++;
            }
            _boxControlGettingKeyboardFocus = true;
        }

        /// <summary>
        /// This decrement is paired with the increment in the combo's PreviewGotKeyboardFocus. Both
        /// run only while the drop-down is closed, so focus that moves while the list is open is
        /// not counted.
        /// </summary>
        private void _popupCombo_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_popupCombo.IsDropDownOpen == false)
            {
                _gettingFocusCount--;
                HasFocus = true;
            }
        }

        private void _popupCombo_GotFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = true;
        }

        private void _popupCombo_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void _popupCombo_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_popupCombo.IsDropDownOpen == false)
            {
                _gettingFocusCount++;
            }
        }
        /// <summary>
        /// When the user picks a new unit, the current value is converted from the old unit to the
        /// selected one, and then the session is closed and validated. The change is ignored while
        /// the counter is non-zero or while the field reports it is updating itself. This stops
        /// programmatic selection changes from converting the value.
        /// </summary>
        private void _popupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_gettingFocusCount == 0 && _NFI.NFIUpdating == false)
            {
                _NFI.NFIValue = _popup.ConvertValue(_NFI.NFIValue, _NFI.NFIUnit, (string)_popupCombo.SelectedValue);
                FocusOff();
            }
        }


        private void _boxControl_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusOn();
        }

        private void _popup_MouseMove(object sender, MouseEventArgs e)
        {
            SetStaysOpen();
        }

        private void _box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same rule as the combo's lost-focus handler. The session ends only when no focus change
        /// is under way and the unit list is not dropped down.
        /// </summary>
        private void _box_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_gettingFocusCount == 0 && (_popupCombo == null || _popupCombo.IsDropDownOpen == false))
            {
                FocusOff();
            }
        }

        private void _box_MouseLeave(object sender, MouseEventArgs e)
        {
            SetStaysOpen();
        }

        private void _box_MouseEnter(object sender, MouseEventArgs e)
        {
            SetStaysOpen();
        }

        private void _box_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// The counter is held up around NFIShowPopup so that focus events caused by opening the
        /// popup do not close it. Clearing _hasValidated starts a new session that FocusOff or
        /// Cancel can end.
        /// </summary>
        private void ShowPopup()
        {
            if (_popup.IsOpen == false)
            {
                _gettingFocusCount++;
                _NFI.NFIShowPopup();
                // In case there is any delay displaying the popup because there is some other activity going on
                // Make sure we pickup any mousemove event that happens
                _popup.MouseMove += _popup_MouseMove;
                // This should handle the case where we have set stayOpen to true previously
                // You are not moving the mouse over a control that will reset it
                // e.g. OBS grid - you use mouse wheel to select new unit.
                // Leave the mouse over the new unit
                // The spin box has already got focus from the wheel. focus hasn't changed and it stays open 
                SetStaysOpen();
                _gettingFocusCount--;
                _hasValidated = false;
            }
        }
        /// <summary>
        /// StaysOpen is true only while the pointer is strictly inside the box, with a 2-pixel
        /// margin on the right and bottom. For example, with ActualWidth 100, X = 50 gives true,
        /// and X = 98 gives false because 98 is not below 98.
        /// </summary>
        void SetStaysOpen()
        {
            if (_popup == null)
            {
                return;
            }
            Point mousep = Mouse.GetPosition(_boxControl);
            if (mousep.X > 0 && mousep.X < _boxControl.ActualWidth - 2 &&
        mousep.Y > 0 && mousep.Y < _boxControl.ActualHeight - 2)
            {
                _popup.StaysOpen = true;
            }
            else
            {
                _popup.StaysOpen = false;
            }

        }

        /// <summary>
        /// Public entry for callers that must abandon the edit, such as when an error box
        /// interrupts it. It ends the session without running NFIValidate.
        /// </summary>
        public void HandleErrorBoxInterrupt()
        {
            Cancel();
        }

        /// <summary>
        /// This mirrors FocusOff except that it skips NFIValidate. The counter is raised so that
        /// the lost-focus events caused by closing the popup do not call FocusOff.
        /// </summary>
        protected void Cancel()
        {
            if (HasFocus == true && _hasValidated == false)
            {
                _hasValidated = true;
                _gettingFocusCount++;
                HasFocus = false;
                if (_popup != null)
                {
                    _popup.MouseMove -= _popup_MouseMove;
                    _popup.Close();
                }
                _NFI.NFIDrawWithoutFocus();

                _gettingFocusCount--;
            }

        }


        /// <summary>
        /// NFIValidate runs before NFIDrawWithoutFocus, so the field is redrawn with the validated
        /// value.
        /// </summary>
        protected void FocusOff()
        {
            if (HasFocus == true && _hasValidated == false)
            {
                _hasValidated = true;
                _gettingFocusCount++;
                HasFocus = false;
                if (_popup != null)
                {
                    _popup.MouseMove -= _popup_MouseMove;
                    _popup.Close();
                }

                _NFI.NFIValidate();
                _NFI.NFIDrawWithoutFocus();

                _gettingFocusCount--;
            }
            else
            {
                // An already-ended session still drops the focus flag, so a later FocusOn starts
                // cleanly.
                HasFocus = false;
            }
        }

        /// <summary>
        /// Focus is marked and drawn before the popup opens. Without a popup, this is the only
        /// place that re-arms _hasValidated.
        /// </summary>
        protected void FocusOn()
        {
            HasFocus = true;
            _NFI.NFIDrawWithFocus();

            if (_popup != null)
            {
                ShowPopup();
            }
            else
            {
                _hasValidated = false;
            }
        }

    }
}
