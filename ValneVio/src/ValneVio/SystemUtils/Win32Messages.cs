/*
 * Gives names to a few standard Win32 window message codes.
 */
namespace ValneVio.SystemUtils
{
    public class Win32Messages
    {
        /// <summary>
        /// Each value equals its Windows message number, so a raw message id cast to this enum
        /// compares by name.
        /// </summary>
        public enum Messages
        {
            WM_CLOSE = 0x0010,
            WM_ACTIVATEAPP = 0x001C,
            WM_KEYDOWN = 0x0100,
            WM_SYSKEYDOWN = 0x0104,
            WM_MOUSEMOVE = 0x0200,
            WM_LBUTTONDOWN = 0x0201,
            WM_LBUTTONUP = 0x0202,
            WM_RBUTTONDOWN = 0x0204,
            WM_RBUTTONUP = 0x0205,
            WM_MOUSEWHEEL = 0x20A,
            WM_DEVICECHANGE = 0x0219
        }
    }
}
