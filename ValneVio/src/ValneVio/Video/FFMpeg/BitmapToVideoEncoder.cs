/*
 * Encodes a sequence of bitmaps into a video by piping PNG frames into an ffmpeg child process.
 * TryToOpenVideoFile starts ffmpeg with the output size, frame rate and optional audio.
 * AddPngImage writes each frame to ffmpeg's standard input, and Close ends that input and waits
 * for the encoder to finish the file. A background task drains ffmpeg's standard error and traces
 * its progress lines.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ValneVio.Video.FFMpeg;
using ValneVio.SystemUtils;

namespace ValneVio.Video.FFMpeg
{
    public class BitmapToVideoEncoder
    {
        public BitmapToVideoEncoder()
        {
        }

        private int fps = 25;
        public int FPS 
        { 
            get { return fps; }
            set { fps = value; }
        }
        
        private Size targetVideoSize;
        private Process cmd;

        string[] formats = { ".tmp", ".avi", ".mp4", ".flv" };
        int totalFrames;

        public bool TryToOpenVideoFile(string fileName, int width, int height, string audioPath = "")
        {
            try
            {
                // The yuv420p output halves chroma resolution in both directions, so x264 needs
                // even sizes; e.g. 1281x720 is rejected, and the catch turns this into a false
                // return.
                if (width % 2 != 0 || height % 2 != 0)
                {
                    throw new Exception("Invalid video width / height! Both should be modulo to 2.");
                }


                this.targetVideoSize = new System.Drawing.Size(width, height);

                string audioPathComm = string.IsNullOrEmpty(audioPath) == true ? string.Empty : " -i \"" + audioPath + "\" -shortest ";

                // Example: FPS 25, 1280x720, "out.mp4" and no audio give -r 25 -f image2pipe -i
                // pipe:.png -y -vcodec libx264 -r 25 -vf
                // "scale=1280:720:flags=bilinear,format=yuv420p" "out.mp4". An audio path adds a
                // second input and -shortest, which ends the output at the shorter stream.
                string options = string.Format(
                " -r {0} -f image2pipe -i pipe:.png " + audioPathComm + "-y -vcodec libx264 -r {0} -vf \"scale={3}:{4}:flags=bilinear,format=yuv420p\" \"{1}\"", 
                
                    DoubleToString(FPS), 
                    fileName, 
                    formats[3], 
                    width, 
                    height);



                this.cmd = new Process()
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = false, // Must stay false, otherwise the standard output grows very large
                        RedirectStandardInput = true,
                        FileName = FFMpegSettings.FFMPEGExe,
                        Arguments = options,
                        CreateNoWindow = true,
                        RedirectStandardError = true
                    }
                };

                // Redirecting standard input and error requires UseShellExecute to be false.
                this.cmd.StartInfo.UseShellExecute = false;

                if (cmd.Start() == false)
                {
                    throw new Exception("Could not start video creation process!");
                }

                // Trace the encoder progress
                Task.Run(() =>
                {
                    // Grab the error output
                    var output = cmd.StandardError;

                    // Show the output (if available)
                    while (true)
                    {
                        // Standard error must be read continuously, because ffmpeg blocks and
                        // stops consuming frames if its pipe fills. ReadLine returns null once
                        // ffmpeg closes the pipe, which ends the task.
                        string line = output.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        if (line.StartsWith("frame="))
                        {
                            System.Diagnostics.Trace.WriteLine(line);
                        }
                    }
                });



                this.totalFrames = 0;
            }
            catch (Exception ex)
            {
                EZLogger.Error(ex.ToString());
                return false;
            }

            return true;
        }

        public bool AddPngImage(PngBitmapEncoder pngBitmapEncoder)
        {
            // Nothing is written when no process was started or the encoder does not hold exactly
            // one frame.
            if (this.cmd == null || pngBitmapEncoder.Frames.Count != 1)
            {
                return false;
            }

            // The frame must match the size given to TryToOpenVideoFile exactly; a mismatched
            // frame is refused, not scaled.
            if (this.targetVideoSize.Width != pngBitmapEncoder.Frames[0].PixelWidth || this.targetVideoSize.Height != pngBitmapEncoder.Frames[0].PixelHeight)
            {
                return false;
            }

            MemoryStream memoryStream = new MemoryStream();
            pngBitmapEncoder.Save(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);  // <--------------- IMPORTANT!

            // GetBuffer returns the stream's backing array, which can be longer than the data, so
            // Length limits the write to the PNG bytes.
            this.cmd.StandardInput.BaseStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);

            
            this.totalFrames++;

            return true;
        }

        public void Close()
        {
            if (this.cmd == null)
            {
                return;
            }

            // Closing standard input tells ffmpeg the frame stream has ended so it can finish the
            // file; WaitForExit then blocks until it exits.
            this.cmd.StandardInput.Close();
            this.cmd.WaitForExit();
            this.cmd.Close();
        }


        /// <summary>
        /// E.g. 29.97 gives "29.97" even under a culture that writes "29,97".
        /// </summary>
        public static string DoubleToString(double n)
        {
            return n.ToString(NumberFormatInfo.InvariantInfo); // Formatting doubles and floats the right way on non-american systems
        }
    }
}
