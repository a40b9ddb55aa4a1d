/*
 * Wraps a native export library through P/Invoke. Init clamps the scan rate to the chosen target's
 * limit and opens the export file. Close releases the file only if an Init call succeeded.
 */
using System.Runtime.InteropServices;

namespace ValneVio.Laser.Export
{
    public class SOLTETIXExporter
    {
        [DllImport("SDILDAExport.dll", CharSet = CharSet.Unicode)]
        static extern unsafe int WriteFrame(byte* points, uint count, uint flags, float* drawColor);
        [DllImport("SDILDAExport.dll", CharSet = CharSet.Unicode)]
        static extern int InitExportFile(string exportFileName, uint scanrate, byte exportTo);
        [DllImport("SDILDAExport.dll", CharSet = CharSet.Unicode)]
        static extern void CloseExportFile();

        /// <summary>
        /// Set by a successful Init; until then, Close does nothing.
        /// </summary>
        bool opened = false;
        byte[] dataToUnmanaged = new byte[28006];

        public enum ExportTo
        {
            SDILDA = 0,
            JukeBox = 1
        };
        public const uint MaxScanrateSDILDA = 45000;
        public const uint MaxScanrateJukeBox = 100000;

        ExportTo exportTo;

        /// <summary>
        /// Scan rates above the target's maximum are lowered to it, so 120000 for the JukeBox
        /// target becomes 100000, while lower rates pass unchanged. The target reaches the native
        /// call as its enum value 0 or 1, and a nonzero result counts as success.
        /// </summary>
        public bool Init(string fileName, uint scanrate, ExportTo exportTo)
        {
            this.exportTo = exportTo;
            if (exportTo == ExportTo.SDILDA && scanrate > MaxScanrateSDILDA)
                scanrate = MaxScanrateSDILDA;
            if (exportTo == ExportTo.JukeBox && scanrate > MaxScanrateJukeBox)
                scanrate = MaxScanrateJukeBox;
            bool success = InitExportFile(fileName, scanrate, (byte)exportTo) != 0;

            if (success)
            {
                opened = true;
            }
            return success;
        }

        public void Close()
        {
            if (!opened) return;
            CloseExportFile();
        }
    }
}
