// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure.Events): the EO grid events
// and their payloads, published on the Prism event aggregator. A plain stand-in.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Events;

namespace AspenTech.AspenHysys.Infrastructure.Events
{
    public enum GridType
    {
        EOGrid,
        OperatingTable
    }

    public class EOGridValueChangedEventArgs
    {
        public string Variable { get; set; }
        public string Attribute { get; set; }
        public double? Value { get; set; }
    }

    public class EOGridRowSelectedEventArgs
    {
        public IEnumerable<string> Variables { get; set; }
    }

    public class EOGridCopyCell
    {
        public object Value { get; set; }
        public Type ValueType { get; set; }
    }

    public class EOGridCopyColumn
    {
        public string Key { get; set; }
    }

    public class EOGridCopyRow
    {
        public string Variable { get; set; }
        public string Units { get; set; }
        public IDictionary<int, EOGridCopyCell> Items { get; set; }
    }

    public class EOGridCopyEventArgs
    {
        public object Sender { get; set; }
        public GridType GridType { get; set; }
        public int? MinimumColumn { get; set; }
        public IDictionary<int, EOGridCopyColumn> Columns { get; set; }
        public IEnumerable<EOGridCopyRow> Variables { get; set; }
        public IDataObject DataObject { get; set; }
    }

    public class EOGridValueChangedEvent : CompositePresentationEvent<EOGridValueChangedEventArgs>
    {
    }

    public class EOGridRowSelectedEvent : CompositePresentationEvent<EOGridRowSelectedEventArgs>
    {
    }

    public class EOGridCopyEvent : CompositePresentationEvent<EOGridCopyEventArgs>
    {
    }
}
