/*
 * Opens an animation file with the first reader whose Init accepts it, trying LN2 before LNT.
 */
using ValneVio.LEDNET3.LNTFiles.LN2;
using ValneVio.LEDNET3.LNTFiles.LNT;

namespace ValneVio.LEDNET3.LNTFiles
{
    public class LNTFileUtils
    {
        public LNTFileUtils()
        {
        }

        public static ILNTFileReader TryToOpenFile(string filename)
        {
            // Returns null for an empty name or when neither reader can open the file.
            if (string.IsNullOrEmpty(filename))
                return null;

            FileReaderLN2 readerLn2 = new FileReaderLN2();
            if (readerLn2.Init(filename))
                return readerLn2;

            FileReaderLNT readerLnt = new FileReaderLNT();
            if (readerLnt.Init(filename))
                return readerLnt;

            return null;
        }
    }
}
