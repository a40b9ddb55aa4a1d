using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using ValneVio.SystemUtils;

namespace ValneVio.FileUtils
{
    /// <summary>
    /// Implements compression and decompression of files system to/from file
    /// </summary>
    public class ZipFile
    {
        /// <summary>
        /// Function for notificating about progress in compress or decompress procedure. Used as delegate
        /// </summary>
        /// <param name="sMessage"></param>
        public delegate void ProgressDelegate(string sMessage);

        /// <summary>
        /// Compress directory <paramref name="sInDir"/> to file <paramref name="sOutFile"/> in compressed (GZip format)
        /// </summary>
        /// <param name="sInDir">input directory, from which code all subdirectories</param>
        /// <param name="sOutFile">output file</param>
        /// <param name="progress">for notifications in console output after each compress one file</param>
        public static void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress = null)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            int iDirLen = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;

            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
            {
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(iDirLen);
                    if (progress != null) progress(sRelativePath);
                    CompressFile(sInDir, sRelativePath, str);
                }
            }
        }

        /// <summary>
        /// Decompress all system of directories from file <paramref name="sCompressedFile"/> to directory <paramref name="sDir"/>.
        /// </summary>
        /// <param name="sCompressedFile">input - created by sCompressedFile</param>
        /// <param name="sDir">output decompressed directory root</param>
        /// <param name="progress">for notifications in console output after each decompress one file</param>
        public static void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress = null)
        {
            using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
            using (GZipStream zipStream = new GZipStream(inFile, CompressionMode.Decompress, true))
            {
                while (DecompressFile(sDir, zipStream, progress)) ;
            }
        }


        /// <summary>
        /// Compress file to compressed file
        /// </summary>
        /// <param name="sDir">directory to file</param>
        /// <param name="sRelativePath">relative path of file from <paramref name="sDir"/> or absolute path</param>
        /// <param name="zipStream">stream to write compressed data. Must be opened for writing</param>
        public static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            //Compress file name
            char[] chars = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content
            byte[] bytes = File.ReadAllBytes(Path.Combine(sDir, sRelativePath));
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);

            SystemUtils.LoadingInProgress.NextStep();
        }


        /// <summary>
        /// Decompress one file from stream <paramref name="zipStream"/>
        /// </summary>
        /// <param name="sDir">Root directory</param>
        /// <param name="zipStream">Input stream - opened for reading</param>
        /// <param name="progress">Used for progress bar</param>
        /// <returns></returns>
        public static bool DecompressFile(string sDir, GZipStream zipStream, ProgressDelegate progress = null)
        {
            //Decompress file name
            byte[] intBytes = new byte[4];  //long = 8, int = 4, short = 2, char = 2, byte = 1
            if (ReadFully(zipStream, intBytes, 4) < 4)
                return false;

            int iNameLen = BitConverter.ToInt32(intBytes, 0);
            byte[] nameBytes = new byte[2];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < iNameLen; i++)
            {
                ReadFully(zipStream, nameBytes, 2);
                char c = BitConverter.ToChar(nameBytes, 0);
                sb.Append(c);
            }
            string sFileName = sb.ToString();
            if (progress != null) progress(sFileName);

            //Decompress file content
            intBytes = new byte[4];
            ReadFully(zipStream, intBytes, 4);
            int iFileLen = BitConverter.ToInt32(intBytes, 0);
            byte[] bytes = new byte[iFileLen];
            int readTotal = 0;
            while (readTotal < bytes.Length)
            {
                int read = zipStream.Read(bytes, readTotal, bytes.Length - readTotal);
                if (read <= 0)
                    break;
                readTotal += read;
            }

            string sFilePath = Path.Combine(sDir, sFileName);
            if (!IsInsideDirectory(sDir, sFilePath))
                throw new InvalidDataException("Entry path lies outside the output directory: " + sFileName);
            string sFinalDir = Path.GetDirectoryName(sFilePath);
            if (!Directory.Exists(sFinalDir))
                Directory.CreateDirectory(sFinalDir);

            using (FileStream outFile = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                outFile.Write(bytes, 0, iFileLen);

            SystemUtils.LoadingInProgress.NextStep();
            return true;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }

        private static bool IsInsideDirectory(string sDir, string sFilePath)
        {
            string sRoot = Path.GetFullPath(string.IsNullOrEmpty(sDir) ? "." : sDir);
            if (sRoot[sRoot.Length - 1] != Path.DirectorySeparatorChar)
                sRoot += Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sFilePath);
            return sFull.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase);
        }
    }
}
