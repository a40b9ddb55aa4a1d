/*
 * Keeps program-wide settings in one object: grid use and resolution, the last workspace file
 * name, mask pixel size, a list of ForcedIP entries and an Art-Net poll address. Each backing
 * field carries an XmlStclSerialized save name. Load and Save pass the object itself to
 * XmlLoadObject and XmlSaveObject, so the properties are plain pass-throughs with no checks. A new
 * instance starts with the grid off, a grid resolution of 1920, a mask pixel size of 21, empty
 * strings and an empty ForcedIP list.
 */
using System.Collections.Generic;
using System.Linq;

using ValneVio;

using ValneVio.SystemUtils.Log;
using ValneVio.Xml;

using Reactivo.Data.Devices;

using ValneVio.IniFile;

using System.Xml;

namespace Reactivo.Data.IniFileItems
{
    class ProgramIniItems : IIniFileItem2
    {
        [XmlStclSerialized(SaveName = "UseGrid")]
        private bool useGrid = false;

        [XmlStclSerialized(SaveName = "LastWorkspaceFilename")]
        private string lastWorkspaceFilename = string.Empty;

        [XmlStclSerialized(SaveName = "MaskPixelSize")]
        private int maskPixelSize = 21;

        /// <summary>
        /// Starts as an empty list, so reading ForcedIPs on a fresh object gives no entries rather
        /// than null.
        /// </summary>
        [XmlStclSerialized(SaveName = "ForcedIP")]
        private List<ForcedIP> forcedIPs = new List<ForcedIP>();

        [XmlStclSerialized(SaveName = "GridRes")]
        private int gridRes = 1920;

        /// <summary>
        /// Where the Art-Net poll goes (e.g. 127.0.0.1); empty keeps the broadcast.
        /// </summary>
        [XmlStclSerialized(SaveName = "ArtNetPollAddress")]
        private string artNetPollAddress = string.Empty;
        #region IIniFileSection Members

        public string Name => "Program";

        public string LastWorkspaceFilename
        {
            get
            {
                return lastWorkspaceFilename;
            }
            set
            {
                lastWorkspaceFilename = value;
            }
        }

        /// <summary>
        /// Mask pixel size
        /// </summary>
        public int MaskPixelSize
        {
            get
            {
                return maskPixelSize;
            }
            set
            {
                maskPixelSize = value;
            }
        }

        /// <summary>
        /// Hands out the live list, so adding or removing entries through it changes what the next
        /// Save writes; the setter accepts any list, null included.
        /// </summary>
        public List<ForcedIP> ForcedIPs
        {
            get
            {
                return forcedIPs;
            }
            set
            {
                forcedIPs = value;
            }
        }

        public string ArtNetPollAddress
        {
            get
            {
                return artNetPollAddress;
            }
            set
            {
                artNetPollAddress = value;
            }
        }

        /// <summary>
        /// Use grid in workspace editor
        /// </summary>
        public bool UseGrid
        {
            get
            {
                return useGrid;
            }
            set
            {
                useGrid = value;
            }
        }

        /// <summary>
        /// Grid resolution
        /// </summary>
        public int GridRes
        {
            get
            {
                return gridRes;
            }
            set
            {
                gridRes = value;
            }
        }

        /// <summary>
        /// Load this object from XML file.
        /// </summary>
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Returns the library call's result to the caller unchanged.
            return XmlLoadObject.Load(this, loadFile, parent, null);
        }

        /// <summary>
        /// Save this object to XML file.
        /// </summary>
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            XmlSaveObject.Save(this, saveFile, parent, null);
        }
        #endregion    
    }
}
