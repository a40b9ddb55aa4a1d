using System.Xml;
using ValneVio.Xml;

namespace ValneVio.SystemUtils.Plugins
{
    /// <summary>
    /// An object saved with its type name so PluginUtils can construct it again on load.
    /// </summary>
    public interface IPlugin
    {
        string TypeName { get; }
        void Save(XmlSaveFile saveFile, XmlElement parent);
        bool Load(XmlLoadFile loadFile, XmlNode parent);
    }
}
