// Stand-in for Sirenix.Serialization (Odin): the scripts only import the namespace, so it holds a single marker.
namespace Sirenix.Serialization
{
    internal static class NamespaceMarker { }
}
