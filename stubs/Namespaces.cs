// Stand-in for namespaces of the maker's libraries that callers import but take no type from (StclSharpDX.Common, Wpf.Common, ValneVio.WPF.DirectX.D3D, ValneVio.WPF.DXControls).
namespace StclSharpDX.Common { internal static class NamespaceMarker { } }
namespace Wpf.Common { internal static class NamespaceMarker { } }
namespace ValneVio.WPF.DirectX.D3D { internal static class NamespaceMarker { } }
namespace ValneVio.WPF.DXControls { internal static class NamespaceMarker { } }
