/*
 * Defines the payload and the aggregator event that a ply picker publishes after its selection
 * changes. The payload holds the picker and its root element, and the event's routing strategy is
 * set to propagate.
 */
using System;
using System.Windows;
using AspenTech.Visualisation.CommonShell.Unity;


namespace Odf2Xaml
{
    public class PlyPickerSelectionChangedEventArgs : EventArgs
    {
        public PlyPicker SourcePlyPicker { get; }

        public UIElement SourceElementInVisualTree { get; }

        public PlyPickerSelectionChangedEventArgs(PlyPicker sourcePlyPicker, UIElement sourceElementInVisualTree)
        {
            // Both references are required; a null for either one throws before the object is
            // built.
            SourcePlyPicker = sourcePlyPicker ?? throw new ArgumentNullException(nameof(sourcePlyPicker));
            SourceElementInVisualTree = sourceElementInVisualTree ?? throw new ArgumentNullException(nameof(sourceElementInVisualTree));
        }
    }

    public class PlyPickerSelectionChangedEvent : RoutedCompositePresentationEvent<PlyPickerSelectionChangedEventArgs>
    {
        public PlyPickerSelectionChangedEvent()
        {
            RoutingStrategy = CompositeEventRoutingStrategy.Propagate;
        }
    }
}
