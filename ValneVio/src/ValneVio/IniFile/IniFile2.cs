using System.Collections.Generic;
using System.IO;
using System.Xml;
using ValneVio.SystemUtils;
using ValneVio.Xml;

namespace ValneVio.IniFile
{
    /// <summary>
    /// One section of a settings file: it saves its values under, and loads them from, the
    /// element named Name.
    /// </summary>
    public interface IIniFileItem2
    {
        string Name { get; }
        bool Load(XmlLoadFile loadFile, XmlNode parent);
        void Save(XmlSaveFile saveFile, XmlElement parent);
    }

    /// <summary>
    /// Settings file (XML) in the local application data folder: appName\subFolder\fileName.ini,
    /// one element per section.
    /// </summary>
    public class IniFile2
    {
        private const string RootName = "IniFile";

        public IniFile2(string appName, string subFolder, string fileName)
        {
            FilePath = ImportantWindowsDirectories.GetIniFileWithPathFromLocal(Path.Combine(appName, subFolder), fileName);
        }

        public string FilePath { get; }

        public bool SaveFile(IEnumerable<IIniFileItem2> items)
        {
            var saveFile = new XmlSaveFile();
            if (!saveFile.Init(RootName, out XmlElement root, FilePath, null))
                return false;
            foreach (var item in items)
            {
                XmlElement section = saveFile.XmlDoc.CreateElement(item.Name);
                item.Save(saveFile, section);
                root.AppendChild(section);
            }
            return saveFile.Close();
        }

        /// <summary>
        /// Loads each item from its section; items without a section keep their values. False when
        /// the file is missing or unreadable or a section fails to load.
        /// </summary>
        public bool TryToLoadFile(IEnumerable<IIniFileItem2> items)
        {
            if (!File.Exists(FilePath))
                return false;
            var loadFile = new XmlLoadFile();
            if (!loadFile.Open(FilePath, RootName, null))
            {
                loadFile.Close();
                return false;
            }
            bool result = true;
            try
            {
                foreach (var item in items)
                    foreach (XmlNode node in loadFile.RootNode.ChildNodes)
                        if (node.Name == item.Name)
                            result &= item.Load(loadFile, node);
            }
            finally
            {
                loadFile.Close();
            }
            return result;
        }
    }
}
