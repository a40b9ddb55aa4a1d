// Stand-in for namespaces of the maker's libraries that callers import but take no type from (StclSharpDX.Common, Wpf.Common).
namespace StclSharpDX.Common { internal static class NamespaceMarker { } }
namespace Wpf.Common { internal static class NamespaceMarker { } }
