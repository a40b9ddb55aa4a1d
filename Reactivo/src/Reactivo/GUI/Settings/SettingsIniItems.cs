/*
 * GUI settings item named GUISetting that holds the background brightness. Load and Save delegate
 * to the library's XML object helpers, which store backgroundBrightness under the name given in
 * its XmlStclSerialized attribute.
 */
using ValneVio.IniFile;
using ValneVio.SystemUtils.Log;
using ValneVio.SystemUtils;
using ValneVio.Xml;

namespace Reactivo.GUI.Settings
{
    class SettingsIniItems : IIniFileItem2
    {
        public string Name
        {
            get
            {
                return "GUISetting";
            }
        }

        public int BackgroundBrightness
        {
            get { return backgroundBrightness; }
            set { backgroundBrightness = value; }
        }

        /// <summary>
        /// Starts at 255, the same full-brightness value that DrawCanvasUC.Brightness defaults to.
        /// </summary>
        [XmlStclSerialized(SaveName = "BackgroundBrightness")]
        int backgroundBrightness = 255;

        public bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
        {
            return XmlLoadObject.Load(this, loadFile, parent);
        }

        public void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
        {
            XmlSaveObject.Save(this, saveFile, parent);
        }
    }
}
