/*
 * Describes a captured frame in unmanaged memory: a pointer to the bytes, the pixel size, and the
 * byte length of one row.
 */
using System;

namespace Reactivo.Data.Scenes.Grabber
{
    public class GrabBitmapData
    {
        public GrabBitmapData()
        {
        }

        public IntPtr Data
        {
            get; set;
        }
        public int Width
        {
            get; set;
        }
        public int Height
        {
            get; set;
        }
        public int Stride
        {
            get; set;
        }
    }
}
