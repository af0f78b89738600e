using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml
{
    /// <summary>
    /// Slider thumb owned by an OdfWidget; the value goes to the parent only when a drag ends or a
    /// key step is taken, not on every change.
    /// </summary>
    public class SetPoint : System.Windows.Controls.Slider
    {
        OdfWidget _parent;
        double _currentvalue = 0;

        public SetPoint(OdfWidget parent)
        {
            _parent = parent;
            Loaded += SetPoint_Loaded;
            AutoToolTipPlacement = AutoToolTipPlacement.BottomRight;
        }

        void SetPoint_Loaded(object sender, RoutedEventArgs e)
        {
        }
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // Every change is kept here, but only SendSetPoint passes it on, so during a drag
            // nothing is sent until the thumb is released.
            _currentvalue = newValue; // Go ahead and save and keep re-sending this value
            base.OnValueChanged(oldValue, newValue);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e) // called when left mouse button goes down on the slider button
        {
            // Marks an edit in progress for the whole drag; OnThumbDragCompleted clears it before
            // sending the value.
            CHysysAppSession.EdittingValue(true);
            base.OnThumbDragStarted(e);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e) // called when left mouse button goes up on the slider button
        {
            CHysysAppSession.EdittingValue(false);
            SendSetPoint();
            base.OnThumbDragCompleted(e);
        }

        private void SendSetPoint()
        {
            // Only Level and Slider parents receive the value; for any other parent type it is
            // dropped.
            if (_parent is Level)
            {
                (_parent as Level).SetSetPoint(_currentvalue);
            }
            else if (_parent is Slider)
            {
                (_parent as Slider).SetSetPoint(_currentvalue);
            }
        }

        protected override void OnDecreaseLarge()
        {
            // If they move the slider using Page Up or Page Down Keys
            base.OnDecreaseLarge();
            // The base call runs first so that _currentvalue already holds the stepped value when
            // it is sent.
            SendSetPoint();
        }

        protected override void OnDecreaseSmall()
        {
            // If they move the slider using Up or Down Keys
            base.OnDecreaseSmall();
            SendSetPoint();
        }

        protected override void OnIncreaseLarge()
        {
            // If they move the slider using Page Up or Page Down Keys
            base.OnIncreaseLarge();
            SendSetPoint();
        }

        protected override void OnIncreaseSmall()
        {
            // If they move the slider using Up or Down Keys
            base.OnIncreaseSmall();
            SendSetPoint();
        }
    }
}
