/*
 * Exposes the native video DLL's playback, tuner and capture functions to managed code. Each
 * public static method calls one native export and reports success as true when that export
 * returns 0. Output values are preset to zero before the call. A video is addressed by the UInt32
 * ID that OpenVideo or OpenGRF fills in, and the other per-video calls take that ID. The two
 * structs mirror native layouts and are passed by reference.
 */
using System;
using System.Runtime.InteropServices;
using ValneVio.SystemUtils;

namespace ValneVio.Video
{
    public class SoltetixVideoDll
    {
        /// <summary>
        /// Pack = 1 removes padding, so the fields follow each other byte for byte: 2 + 2 + 1 + 4 +
        /// 4 bytes, then the pointer at offset 13. That makes 17 bytes in a 32-bit process and 21
        /// in a 64-bit one, and the field order and types must match the native struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VideoImage
        {
            public UInt16 width;
            public UInt16 height;
            public byte bitsPerPixel;
            public UInt32 bufferSize;
            public UInt32 stride;
            /// <summary>
            /// Raw native pointer; dereferencing it requires unsafe code in the caller.
            /// </summary>
            public unsafe byte* pBuffer;
        }

        /// <summary>
        /// Six packed ints, 24 bytes in all, passed by reference to SetTunerSettings, so the layout
        /// must match the native side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TunerSettings
        {
            public int channel;
            public int countryCode;
            public int connectInput;
            public int mode;
            public int inputType;
            public int tuningSpace;

            /// <summary>
            /// Returns a fresh struct on each get, so changing the result does not affect later
            /// defaults; mode and inputType hold the enums' int values, TV = 1 and Antenna = 1.
            /// </summary>
            public static TunerSettings DefaultSettings
            {
                get
                {
                    TunerSettings result = new TunerSettings()
                    {
                        channel = 0,

                        countryCode = 421,

                        connectInput = 0,

                        mode = (int)Mode.AMTUNER_MODE_TV,

                        inputType = (int)TunerInputType.TunerInputAntenna,

                        tuningSpace = 0
                    };

                    return result;
                }
            }

            public enum TunerInputType
            {
                TunerInputCable = 0,
                /// <summary>
                /// Implicitly 1, following Cable = 0.
                /// </summary>
                TunerInputAntenna
            };

            public enum Mode
            {
                /// <summary>
                /// The non-default modes are distinct powers of two.
                /// </summary>
                AMTUNER_MODE_DEFAULT = 0,
                AMTUNER_MODE_TV = 1,
                AMTUNER_MODE_FM_RADIO = 2,
                AMTUNER_MODE_AM_RADIO = 4,
                AMTUNER_MODE_DSS = 8
            };

        }

#pragma warning disable IDE1006 // Naming Styles

        [DllImport("SoltetixVideo.dll", EntryPoint = "Init")]
        private static extern int NativeInit();

        [DllImport("SoltetixVideo.dll", EntryPoint = "Close")]
        private static extern int NativeClose();


        /// <summary>
        /// CharSet.Unicode marshals the file name as a UTF-16 string; the ID comes back through the
        /// ref argument.
        /// </summary>
        [DllImport("SoltetixVideo.dll", EntryPoint = "OpenVideo", CharSet = CharSet.Unicode)]
        private static extern int NativeOpenVideo(string filename, ref UInt32 videoID);

        [DllImport("SoltetixVideo.dll", EntryPoint = "OpenGRF", CharSet = CharSet.Unicode)]
        private static extern int NativeOpenGRF(string filename, ref UInt32 videoID);

        [DllImport("SoltetixVideo.dll", EntryPoint = "CloseVideo")]
        private static extern int NativeCloseVideo(UInt32 videoID);


        [DllImport("SoltetixVideo.dll", EntryPoint = "SetVideoHWND")]
        private static extern int NativeSetVideoHWND(UInt32 videoID, Int32 hWnd, Int32 x, Int32 y, UInt16 width, UInt16 height);

        [DllImport("SoltetixVideo.dll", EntryPoint = "GetVideoInfo")]
        private static extern int NativeGetVideoInfo(UInt32 videoID, ref UInt16 width, ref UInt16 height);


        [DllImport("SoltetixVideo.dll", EntryPoint = "Play")]
        private static extern int NativePlay(UInt32 videoID);

        [DllImport("SoltetixVideo.dll", EntryPoint = "Pause")]
        private static extern int NativePause(UInt32 videoID);

        [DllImport("SoltetixVideo.dll", EntryPoint = "Stop")]
        private static extern int NativeStop(UInt32 videoID);


        [DllImport("SoltetixVideo.dll", EntryPoint = "GetPositions")]
        private static extern int NativeGetPositions(UInt32 videoID, ref UInt32 currPosMs, ref UInt32 durationMs);

        [DllImport("SoltetixVideo.dll", EntryPoint = "GetCurrentPosFast")]
        private static extern int NativeGetCurrentPosFast(UInt32 videoID, ref UInt32 currPosMs);

        [DllImport("SoltetixVideo.dll", EntryPoint = "SetCurrentPos")]
        private static extern int NativeSetCurrentPos(UInt32 videoID, UInt32 newPosMs);


        [DllImport("SoltetixVideo.dll", EntryPoint = "SetForegroundBitmap")]
        private static extern int NativeSetForegroundBitmap(UInt32 videoID, System.IntPtr hBitmap);


        [DllImport("SoltetixVideo.dll", EntryPoint = "SetVideoCapture")]
        private static extern int NativeSetVideoCapture(UInt32 videoID, int doCapture);

        [DllImport("SoltetixVideo.dll", EntryPoint = "LockAndGetVideoImage")]
        private static extern int NativeLockAndGetVideoImage(UInt32 videoID, ref VideoImage videoImage);

        [DllImport("SoltetixVideo.dll", EntryPoint = "UnlockVideoImage")]
        private static extern int NativeUnlockVideoImage(UInt32 videoID);

        [DllImport("SoltetixVideo.dll", EntryPoint = "SetTunerSettings")]
        private static extern int NativeSetTunerSettings(UInt32 videoID, ref TunerSettings ts);

#pragma warning restore IDE1006 // Naming Styles




        /// <summary>
        /// Integer division splits the time into hours, minutes, seconds and hundredths before
        /// formatting. E.g. 3723450 ms gives 1, then 62 % 60 = 2, then 3450 / 1000 = 3 and 450 / 10
        /// = 45. string.Format applies the current culture.
        /// </summary>
        public static string TimeMsToString(UInt32 time)
        {
            return string.Format("{0:0.00}", time / 3600000) + ":" + string.Format("{0:0.00}", ((time / 60000) % 60)) + ":" + string.Format("{0:0.00}", ((time % 60000) / 1000)) + ":" + string.Format("{0:0.00}", ((time % 1000) / 10));
        }

        public static bool Init()
        {
            return NativeInit() == 0;
        }

        public static void Close()
        {
            NativeClose();
        }

        public static bool OpenVideo(string fileName, out UInt32 videoID)
        {
            // Zeroed first because an out parameter must be definitely assigned before it can be
            // passed by ref.
            videoID = 0;
            return NativeOpenVideo(fileName, ref videoID) == 0;
        }

        public static bool OpenGRF(string fileName, out UInt32 videoID)
        {
            videoID = 0;
            return NativeOpenGRF(fileName, ref videoID) == 0;
        }

        public static bool CloseVideo(UInt32 videoID)
        {
            return NativeCloseVideo(videoID) == 0;
        }


        public static bool SetWindow(UInt32 videoID, IntPtr hwnd, System.Drawing.Rectangle rect)
        {
            // hwnd.ToInt32 throws OverflowException for a handle value outside the Int32 range.
            // Under default unchecked arithmetic the ushort casts wrap sizes, e.g. a width of
            // 70000 becomes 4464 and -1 becomes 65535.
            return NativeSetVideoHWND(videoID, hwnd.ToInt32(), rect.X, rect.Y, (ushort)(rect.Width), (ushort)(rect.Height)) == 0;
        }

        public static bool GetVideoRes(UInt32 videoID, out int width, out int height)
        {
            width = 0;
            height = 0;
            UInt16 w = 0;
            UInt16 h = 0;
            // width and height stay 0 unless the native call succeeds; the 16-bit values widen to
            // int without loss.
            if (NativeGetVideoInfo(videoID, ref w, ref h) == 0)
            {
                width = w;
                height = h;
                return true;
            }

            return false;
        }

        public static bool Play(UInt32 videoID)
        {
            return NativePlay(videoID) == 0;
        }

        public static bool Pause(UInt32 videoID)
        {
            return NativePause(videoID) == 0;
        }

        public static bool Stop(UInt32 videoID)
        {
            return NativeStop(videoID) == 0;
        }

        public static bool GetPositions(UInt32 videoID, out UInt32 currPosMs, out UInt32 durationMs)
        {
            currPosMs = 0;
            durationMs = 0;
            return NativeGetPositions(videoID, ref currPosMs, ref durationMs) == 0;
        }

        /// <summary>
        /// A separate native entry that fills only the current position, not the duration.
        /// </summary>
        public static bool GetPosFast(UInt32 videoID, out UInt32 currPosMs)
        {
            currPosMs = 0;
            return NativeGetCurrentPosFast(videoID, ref currPosMs) == 0;
        }

        public static bool SetPos(UInt32 videoID, UInt32 newPosMs)
        {
            return NativeSetCurrentPos(videoID, newPosMs) == 0;
        }

        public static bool SetVideoForegroundBitmap(UInt32 videoID, IntPtr hBitmap)
        {
            return NativeSetForegroundBitmap(videoID, hBitmap) == 0;
        }

        public static bool SetVideoCapture(UInt32 videoID, bool capture)
        {
            // The native side takes an int flag, so the bool is mapped to 1 or 0.
            return NativeSetVideoCapture(videoID, capture ? 1 : 0) == 0;
        }


        public static bool LockAndGetVideoImage(UInt32 videoID, out VideoImage videoImage)
        {
            videoImage = new VideoImage();
            // Success also requires a non-zero bufferSize, so a call that returns 0 with an empty
            // buffer still reports false.
            if (NativeLockAndGetVideoImage(videoID, ref videoImage) == 0 && videoImage.bufferSize != 0)
            {
                return true;
            }

            return false;
        }

        public static bool SetTunerSettings(UInt32 videoID, TunerSettings ts)
        {
            // ts is the method's own copy of the caller's struct, so anything the native side
            // writes back through ref is not seen by the caller.
            return NativeSetTunerSettings(videoID, ref ts) == 0;
        }

        public static bool UnlockVideoImage(UInt32 videoID)
        {
            return NativeUnlockVideoImage(videoID) == 0;
        }
    }
}
