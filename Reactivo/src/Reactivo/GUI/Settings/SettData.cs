/*
 * Container for the device list edited in settings. Clone copies it by cloning each device, and a
 * null Devices list yields a clone with an empty list.
 */
using System.Collections.Generic;
using ValneVio;
using ValneVio.Performance;
using ValneVio.Xml;
using Reactivo.Data.Devices;
using ValneVio.IniFile;
using ValneVio.SystemUtils.Log;

namespace Reactivo.GUI.Settings
{
    class SettData
    {
        public List<ReactivoDevice> Devices { get; set; } = new List<ReactivoDevice>();

        public SettData()
        {
        }

        public SettData Clone()
        {
            var nd = new SettData();
            if(Devices != null)
                Devices.ForEach(d => nd.Devices.Add(d.Clone()));

            return nd;
        }
    }
}
