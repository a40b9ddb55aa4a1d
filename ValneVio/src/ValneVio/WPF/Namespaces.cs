// Namespaces that callers import but take no type from.
namespace ValneVio.WPF.DirectX.D3D { internal static class NamespaceMarker { } }
namespace ValneVio.WPF.DXControls { internal static class NamespaceMarker { } }
