using System.CodeDom.Compiler;
using System.Diagnostics;

/// <summary>
///   Classe de ressource fortement typée destinée, entre autres, à la consultation des images.
/// </summary>
[GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode()]
internal sealed class ImageResources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal ImageResources() {
    }
    
    /// <summary>
    ///   Retourne l'instance ResourceManager utilisée par cette classe.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringTable.hr(1176697436), typeof(ImageResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Retourne la culture utilisée pour les recherches de ressources à l'aide de cette classe.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
    ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    /// <summary>
    ///   Recherche une ressource localisée du type System.Drawing.Bitmap.
    /// </summary>
    internal static System.Drawing.Bitmap GetImage() {
        object obj = GetResourceManager().GetObject(StringTable.hr(1176697431), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
}
