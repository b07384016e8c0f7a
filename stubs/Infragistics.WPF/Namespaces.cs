// Stand-in for control library namespaces that 004 imports with `using` but takes no type from
// (Infragistics.Windows.DockManager.Events, Infragistics.Controls.Charts.Primitives).
// One internal marker each, so those using directives resolve; nothing else.
namespace Infragistics.Windows.DockManager.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace Infragistics.Controls.Charts.Primitives
{
    internal static class NamespaceMarker
    {
    }
}
