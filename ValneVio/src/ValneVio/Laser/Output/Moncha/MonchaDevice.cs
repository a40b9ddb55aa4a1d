/*
 * Presents one MONCHA unit found through the FTDI driver as an ILDevice. Each instance owns a
 * FrameWorker built from the device path, and every member forwards to that worker.
 * OpenConnectedDevices enumerates the FTDI devices and creates one instance for each path the
 * driver returns.
 */
using System;
using System.Collections.Generic;

using ValneVio.SystemUtils;

namespace ValneVio.Laser.Output.Moncha
{
    public class MonchaDevice : ILDevice
    {
        private FrameWorker handle;

        private MonchaDevice(String path)
        {
            handle = new FrameWorker(path);
        }

        public static unsafe List<ILDevice> OpenConnectedDevices()
        {
            byte* serialPtr = null;

            List<ILDevice> connectedDevices = new List<ILDevice>();

            int devicesCount = FtdiDriver.GetDeviceCount();
            for (int i = 0; i < devicesCount; ++i)
            {
                string path;
                if (FtdiDriver.GetDevicePath(i, out serialPtr, out path))
                {
                    MonchaDevice unit = new MonchaDevice(path);
                    connectedDevices.Add(unit);
                    // The handle from the path lookup is closed once the path is taken; the new
                    // instance keeps only its path-based worker.
                    FtdiDriver.CloseDevice(serialPtr);
                }
            }

            return connectedDevices;
        }

        public bool IsConnected
        {
            get { return handle.IsConnected(); }
        }

        public void Close()
        {
            handle.Stop();
        }

        public string GetIdentifier()
        {
            // The identifier changes with whatever message the worker last reported.
            return "MONCHA " + handle.GetLastMessage();
        }

        public bool SendFrameOut(LFrame frame)
        {
            return handle.QueueFrame(frame);
        }

        public int GetNumberOfErrors()
        {
            // The status code from the worker is reported as the error count.
            return handle.GetStatusCode();
        }
    }
}
