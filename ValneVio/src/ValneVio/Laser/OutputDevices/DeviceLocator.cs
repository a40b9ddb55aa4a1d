/*
 * Collects connected devices by reflection. It creates an instance of each type that inherits
 * LaserDevice, asks that instance for its devices, and returns all of them together in one array.
 */
using System;
using System.Collections.Generic;

using VelveZo.SystemUtils;

namespace ValneVio.Laser.OutputDevices
{
    [Obsolete("Use rather Laser.Output")]
    public class DeviceLocator
    {
        public static bool GetConnectedDevices(out LaserDevice[] connectedDevices)
        {
            List<LaserDevice> cdevs = new List<LaserDevice>();

            foreach (Type t in InheritedFinder.FindInheritedTypes(typeof(LaserDevice)))
            {
                // Activator.CreateInstance needs a public parameterless constructor on every type
                // found.
                LaserDevice dev = (LaserDevice)Activator.CreateInstance(t);
                List<LaserDevice> devs = null;

                dev.GetConnectedDevices(out devs);

                for (int i = 0; i < devs.Count; i++)
                    cdevs.Add(devs[i]);

            }

            if (cdevs.Count == 0)
            {
                // When no devices are found, the caller gets null and false rather than an empty
                // array.
                connectedDevices = null;
                return false;
            }

            connectedDevices = new LaserDevice[cdevs.Count];
            for (int i = 0; i < cdevs.Count; i++)
                connectedDevices[i] = cdevs[i];

            return true;
        }
    }
}
