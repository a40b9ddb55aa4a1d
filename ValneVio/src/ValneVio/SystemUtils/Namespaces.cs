// Namespaces that callers import but take no type from.
namespace ValneVio.SystemUtils.OS { internal static class NamespaceMarker { } }
