/*
 * Holds the ffmpeg executable path, which defaults to Tutorials\ffmpeg.exe under the path
 * GetExePath returns; BitmapToVideoEncoder reads it each time it starts a process.
 */
using ValneVio.SystemUtils;
using System.IO;

namespace ValneVio.Video.FFMpeg
{
    public static class FFMpegSettings
    {
        private static string ffmpegExe = Path.Combine(ImportantWindowsDirectories.GetExePath(), @"Tutorials\ffmpeg.exe");
        public static string FFMPEGExe
        {
            get { return ffmpegExe; }
            set { ffmpegExe = value;  }
        }
    }
}
