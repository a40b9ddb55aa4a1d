/*
 * Picks a frame importer from the first four bytes of a file. Those bytes are compared with the
 * Ild and Mpr resource strings, and a match creates the corresponding importer on the same path.
 * The file is opened only to read those bytes and is closed before any importer is created.
 */
using System;
using System.IO;
using ValneVio.Laser.ILDA;
using ValneVio.Laser.MONCHA;
using ValneVio.SystemUtils;

namespace ValneVio.Laser
{
    /// <summary>
    /// Loads frames - no matter from ilda or moncha.
    /// Root class for laser frames - actually it decides what import to use.
    /// </summary>
    public class FramesLoader
    {
        /// <summary>
        /// Loads all importer types
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static ILFrames TryToLoad(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            string shortname;
            if (!GetShortName(filePath, out shortname))
                return null;

            // Any other signature leaves result null, the same value returned for an empty path or
            // a file that cannot be opened.
            ILFrames result = null;
            if (shortname == Resources.Ild)
            {
                result = new ILDAImporterAdapter(filePath);
            }
            else if (shortname == Resources.Mpr)
            {
                result = new MONCHAImporter(filePath);
            }

            return result;
        }

        public FramesLoader()
        {
        }

        private static bool GetShortName(string filePath, out string shortName)
        {
            shortName = null;
            BinaryReader br;
            try
            {
                br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read));
            }
            catch (Exception e)
            {
                // Open failures are logged and reported as false instead of thrown.
                EZLogger.Error(e.ToString());
                return false;
            }

            byte[] data = new byte[4];
            // A file shorter than four bytes leaves the rest of data at zero, so those positions
            // become '\0' characters in the name.
            br.Read(data, 0, 4);
            char[] buff = new char[4];
            br.Close();
            // Each byte becomes the char with the same code, so the comparison works on raw byte
            // values, not on decoded text.
            for (int i = 0; i < 4; i++)
                buff[i] = (char)data[i];

            shortName = new string(buff);

            return true;
        }
    }
}
