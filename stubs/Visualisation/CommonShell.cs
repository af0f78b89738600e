// Stand-in for AspenTech.Visualisation.CommonShell (namespace AspenTech.Visualisation.CommonShell.Unity), part of the
// AspenTech.Visualisation library: a plain stand-in, not the real library. A Prism event that also states how it is
// routed; it publishes like the Prism event it derives from.
using Microsoft.Practices.Composite.Presentation.Events;

namespace AspenTech.Visualisation.CommonShell.Unity
{
    public enum CompositeEventRoutingStrategy
    {
        Propagate
    }

    public class RoutedCompositePresentationEvent<TPayload> : CompositePresentationEvent<TPayload>
    {
        public CompositeEventRoutingStrategy RoutingStrategy { get; set; }
    }
}
