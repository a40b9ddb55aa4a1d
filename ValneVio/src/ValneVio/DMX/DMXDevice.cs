using System;
using System.Collections.Generic;

namespace ValneVio.DMX
{
    /// <summary>
    /// Represents a DMX device.
    /// </summary>
    public abstract class DMXDevice : IDisposable
    {
        /// <summary>
        /// Returns true if the object has been disposed.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Gets all devices of this type.
        /// </summary>
        /// <param name="devices">List of device objects.</param>
        /// <returns>True if successful, else False.</returns>
        public abstract bool GetConnectedDevices(out List<DMXDevice> devices);

        /// <summary>
        /// Opens the connection of the device.
        /// </summary>
        /// <returns>True if successful, else false.</returns>
        public abstract bool Open();

        /// <summary>
        /// Sends the DMX data to the connected device.
        /// </summary>
        /// <param name="dmxChannels">DMX channels to send.</param>
        /// <returns>True if successful, else false.</returns>
        public abstract bool SendDMX(byte[] dmxChannels);

        /// <summary>
        /// Gets the DMX channel data from the device (if available).
        /// </summary>
        /// <param name="dmxChannels">DMX channels to write the data to.</param>
        /// <returns>True if successful, else false.</returns>
        public abstract bool GetDMX(byte[] dmxChannels);

        /// <summary>
        /// Closes the connection to the device.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Gets the unique identifier of the device.
        /// </summary>
        public abstract string Identifier { get; }

        #region IDisposable

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DMXDevice()
        {
            // Runs on the finalizer thread if the device was never disposed, so Close can be
            // called there too.
            Dispose();
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // This class never sets disposed itself, so Close runs on every call until the flag is
            // set elsewhere.
            if (!disposed)
            {
                Close();
            }
            else
            {
                // Reached only when disposed is already true. A call that runs Close does not
                // suppress finalization, so the finalizer will call Dispose again later.
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
