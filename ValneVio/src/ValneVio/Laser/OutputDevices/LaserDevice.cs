using System.Collections.Generic;

namespace ValneVio.Laser.OutputDevices
{
    /// <summary>
    /// A laser output unit. DeviceLocator asks every subclass for its connected units.
    /// </summary>
    public abstract class LaserDevice
    {
        public abstract void GetConnectedDevices(out List<LaserDevice> devices);

        public abstract string Identifier { get; }

        public abstract void Close();

        public abstract bool SendBlankOut();

        public abstract bool SendFrameOut(LFrame frame, uint delay);

        public abstract int GetNumberOfErrors();
    }
}
