using System;
using System.IO;

namespace ValneVio.SystemUtils
{
    /// <summary>
    /// Paths of the user's folders the programs store their files in. Returned folder paths end
    /// with a directory separator.
    /// </summary>
    public static class ImportantWindowsDirectories
    {
        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public static string GetExePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The file in the given folder under My Documents; an empty file name gives the folder.
        /// </summary>
        public static string GetDocumentWithPath(string subFolder, string fileName)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), subFolder);
            return fileName.Length == 0 ? dir + Path.DirectorySeparatorChar : Path.Combine(dir, fileName);
        }

        /// <summary>
        /// The .ini file of that name in the given folder under the local application data; the
        /// folder is created if missing.
        /// </summary>
        public static string GetIniFileWithPathFromLocal(string subPath, string name)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subPath);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name + ".ini");
        }
    }
}
