/*
 * Stores one named string in ten redundant places, alternating file-based and registry-based
 * stores, and reads it back by agreement between copies. Init must run before any other call: it
 * builds the ten stores with derived names, alters each store's key bytes, and precomputes
 * five-store subsets that mix both kinds. ReadFile first tries the subset chosen from the hour and
 * second captured at Init, then windows of five consecutive stores, then backup files in an
 * application folder. WriteFile writes to all ten stores, and MakeBackup writes the backup copies.
 * All state is static and shared by every caller, and failures found while reading are appended to
 * the text that LastError returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValneVio.SystemUtils;

namespace ValneVio.DRM
{
    public class RedundantFile
    {
        /// <summary>
        /// Counter advanced once per character by CreateStringName, so each generated name depends
        /// on how many characters were processed before it; Init resets it to 0 so the ten names
        /// come out the same on every run for the same appName.
        /// </summary>
        private static int currentRedundunt = 0;
        /// <summary>
        /// The ten stores built by Init; even indices hold FileReadWrite and odd indices hold
        /// RegistryReadWrite, so any five consecutive entries include both kinds.
        /// </summary>
        private static StorageBase[] methods = null;
        /// <summary>
        /// Outer list has one entry per accepted six-store combination; each inner list holds the
        /// five-store subsets drawn from that combination, and GetCurrentMethodsRow indexes into
        /// both levels.
        /// </summary>
        private static List<List<StorageBase[]>> setsOfMethods = null;
        private static string appName = string.Empty;
        /// <summary>
        /// Captured once in Init, so the row and column picked from its hour and second stay fixed
        /// for the whole session.
        /// </summary>
        private static DateTime time;
        private static string logSubPath = string.Empty;

        private static string lastError = string.Empty;

        /// <summary>
        /// AES key used only to turn each store's AppName into a backup file name, in GetFromBackup
        /// and MakeBackup alike, so both derive the same names.
        /// </summary>
        static byte[] backupKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, };

        /// <summary>
        /// Resets all shared state, so calling it again discards the previous stores and subsets.
        /// </summary>
        public static void Init(string _appName, string _logSubPath)
        {
            lastError = string.Empty;
            currentRedundunt = 0;

            appName = _appName;
            logSubPath = _logSubPath;
            time = Microsoft.VisualBasic.DateAndTime.Now;
            methods = new StorageBase[10];
            setsOfMethods = new List<List<StorageBase[]>>();

            for (int i = 0; i < methods.Length; ++i)
            {
                if (i % 2 == 0)
                    methods[i] = new ValneVio.DRM.FileReadWrite(CreateStringName(appName, (i + 1) * 1299));
                else
                    methods[i] = new ValneVio.DRM.RegistryReadWrite(CreateStringName(appName, (i + 1) * 1299));

                for (int j = 0; j < methods[i].Key.Length; ++j)
                {
                    // Byte derived from key position and store index, truncated to 8 bits; for a
                    // 16-byte key, j = 0 and i = 0 give (1 * 1 + 13) * (16 / 2 + 1) = 126. The XOR
                    // targets methods[i].Key[j], so it only changes the store's key if Key returns
                    // the store's own array, as RegistryReadWrite's getter does.
                    byte alloff = (byte)(((j + 1) * (i + 1) + 13) * ((methods[i].Key.Length / 2) + 1));
                    methods[i].Key[j] ^= alloff;
                }
            }


            // A six-store combination is kept only if every five-store subset taken from it holds
            // two or three registry stores. With k registry stores, the subsets hold k or k - 1,
            // and both lie in {2, 3} only when k is 3, so each kept combination has exactly three
            // stores of each kind.
            foreach (var combination in Iterator.Combinations(methods.ToList(), 6))
            {
                List<StorageBase[]> setOfMethods = new List<StorageBase[]>();
                bool valid = true;
                foreach (var combination2 in Iterator.Combinations(combination.ToArray().Take(6).ToList(), 5))
                {
                    StorageBase[] method = combination2.ToArray().Take(5).ToArray();
                    int num = 0;
                    foreach (var m in method)
                        if (m is ValneVio.DRM.RegistryReadWrite)
                            ++num;
                    // A subset with 0, 1, 4 or 5 registry stores rejects the whole combination,
                    // not just that subset.
                    if (num == 0 || num == 1 || num == 4 || num == 5)
                    {
                        valid = false;
                        break;
                    }

                    setOfMethods.Add(method);
                }
                if (!valid)
                    continue;
                setsOfMethods.Add(setOfMethods);
            }
        }

        #region Exists

        /// <summary>
        /// Reads every store of the current subset and returns true if at least one of them reports
        /// the name. When the stores disagree, lastError lists each store's result, for example
        /// "0-True, 1-False, ..."; a store that throws is counted as false.
        /// </summary>
        public static bool Exists(string name)
        {
            lastError = string.Empty;

            var row = GetCurrentMethodsRow();
            int num = 0;
            StorageBase[] methods = setsOfMethods[row.Item1][row.Item2];
            bool[] result = new bool[methods.Length];
            for (int i = 0; i < methods.Length; ++i)
            {
                bool flag = false;
                StorageBase method = methods[i];
                try
                {
                    flag = method.Exists(name);

                    if (flag)
                        ++num;
                }
                catch (Exception e)
                {
                    lastError += "Try " + row.Item1 + "." + row.Item2 + " " + e + "\r\n";
                }

                result[i] = flag;
            }

            if (num != methods.Length)
            {
                lastError += "Only " + num + " of " + row.Item1 + "." + row.Item2 + " ";
                for (int i = 0; i < result.Length; ++i)
                    lastError += i + "-" + result[i].ToString() + ", ";
                lastError += "\r\n";
            }

            return num != 0;
        }

        #endregion

        #region Get

        public static string ReadFile(string name)
        {
            ReadingResult r;
            return ReadFile(name, out r);
        }

        /// <summary>
        /// Tries three readers in order and reports which one succeeded through result; an empty
        /// string with Fail means none found a value.
        /// </summary>
        public static string ReadFile(string name, out ReadingResult result)
        {
            lastError = string.Empty;
            string data = string.Empty;

            if (GetOnePartOfFile(ref data, name))
            {
                result = ReadingResult.Succes;
                return data;
            }
            else
            {
                if (GetSequenceOfFile(ref data, name))
                {
                    result = ReadingResult.ReadedFromAllFiles;
                    return data;
                }
                else
                {
                    if (GetFromBackup(ref data, name))
                    {
                        result = ReadingResult.ReadedFromBackup;
                        return data;
                    }
                    else
                    {
                        result = ReadingResult.Fail;
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Reads all five stores of the current subset, recording a failed read as an empty string,
        /// then accepts a value only if it comes from a file store and at least three of the five
        /// reads equal it, counting itself. For example, two file stores and one registry store
        /// holding "x" give a count of 3, so "x" is returned. Registry stores can only corroborate
        /// a value, never supply it.
        /// </summary>
        private static bool GetOnePartOfFile(ref string data, string name)
        {
            data = string.Empty;
            var matrix = GetCurrentMethodsRow();
            StorageBase[] currentMethodsRow = setsOfMethods[matrix.Item1][matrix.Item2];
            List<string> fileContents = new List<string>();
            for (int i = 0; i < currentMethodsRow.Length; ++i)
            {
                string res = string.Empty;
                try
                {
                    res = currentMethodsRow[i].ReadFile(name);
                }
                catch (Exception e)
                {
                    lastError += "Read " + i + " of " + matrix.Item1 + "." + matrix.Item2 + " " + e + "\r\n";
                }
                fileContents.Add(res);
            }

            for (int i = 0; i < currentMethodsRow.Length; ++i)
            {
                // Registry entries are skipped as candidates but still counted in the inner loop.
                if (currentMethodsRow[i] is ValneVio.DRM.RegistryReadWrite) continue;
                var candidate = fileContents[i];
                // Empty reads are skipped, otherwise three failed stores would agree on an empty
                // value.
                if (candidate == string.Empty) continue;
                int num = 0;
                foreach (var f in fileContents)
                    if (candidate == f)
                        ++num;
                if (num >= 3)
                {
                    data = candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Slides a window the length of a subset (five stores) over the ten stores in order:
        /// stores 0-4, 1-5, up to 5-9. Each window alternates the two kinds and uses the same vote
        /// as GetOnePartOfFile, returning the first value that wins; a store reads only when its
        /// Exists reports the name.
        /// </summary>
        private static bool GetSequenceOfFile(ref string data, string name)
        {
            int sequenceLen = setsOfMethods[0][0].Length;
            for (int i = 0; i < methods.Length - sequenceLen + 1; ++i)
            {
                List<StorageBase> runningMethods = new List<StorageBase>();
                for (int j = i; j < i + sequenceLen; ++j)
                {
                    if (j >= methods.Length) break;
                    runningMethods.Add(methods[j]);
                }
                List<string> res = new List<string>();
                for (int j = 0; j < runningMethods.Count; ++j)
                {
                    string r = string.Empty;
                    try
                    {
                        if (runningMethods[j].Exists(name))
                            r = runningMethods[j].ReadFile(name);
                    }
                    catch (Exception e)
                    {
                        lastError += "Sequence " + i + " Read " + j + " " + e + "\r\n";
                    }
                    res.Add(r);
                }
                for (int j = 0; j < runningMethods.Count; ++j)
                {
                    if (runningMethods[j] is ValneVio.DRM.RegistryReadWrite) continue;
                    var candidate = res[j];
                    if (candidate == string.Empty) continue;
                    int num = 0;
                    foreach (var f in res)
                        if (candidate == f)
                            ++num;
                    if (num >= 3)
                    {
                        data = candidate;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks in the appName folder beside the "Options" ini path returned by
        /// ImportantWindowsDirectories, returning false if either folder is missing. It tries one
        /// backup file per store and stops at the first non-empty read. Any exception, including a
        /// Substring call on an encrypted name shorter than ten characters, is appended to
        /// lastError and the next store is tried.
        /// </summary>
        private static bool GetFromBackup(ref string data, string name)
        {
            data = string.Empty;
            string path = System.IO.Path.GetDirectoryName(ImportantWindowsDirectories.GetIniFileWithPathFromLocal(logSubPath, "Options")) + "\\";
            if (!System.IO.Directory.Exists(path)) return false;
            path += appName + "\\";
            if (!System.IO.Directory.Exists(path)) return false;
            for (int i = 0; data == string.Empty && i < methods.Length; ++i)
            {
                try
                {
                    FileReadWrite backupMethod = new FileReadWrite(AES.Encrypt(methods[i].AppName, backupKey).Substring(0, 10)) { FilePath = path };
                    if (backupMethod.Exists(name))
                        data = backupMethod.ReadFile(name);
                }
                catch (Exception e)
                {
                    lastError += "Backup " + i + " " + e + "\r\n";
                }
            }
            return data != string.Empty;
        }

        #endregion

        #region Set

        /// <summary>
        /// Writes the same data to all ten stores in order; exceptions are not caught here, so a
        /// store that throws stops the remaining writes and reaches the caller.
        /// </summary>
        public static void WriteFile(string name, string data)
        {
            lastError = string.Empty;
            foreach (var method in methods)
                method.WriteFile(name, data);
        }

        /// <summary>
        /// Does nothing if the ini file's folder is missing, but creates the appName subfolder when
        /// needed. It writes one copy per store under the same derived names GetFromBackup reads.
        /// </summary>
        public static void MakeBackup(string name, string data)
        {
            string path = System.IO.Path.GetDirectoryName(ImportantWindowsDirectories.GetIniFileWithPathFromLocal(logSubPath, "Options")) + "\\";
            if (!System.IO.Directory.Exists(path)) return;
            path += appName + "\\";
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            for (int i = 0; i < methods.Length; ++i)
            {
                FileReadWrite backupMethod = new FileReadWrite(AES.Encrypt(methods[i].AppName, backupKey).Substring(0, 10)) { FilePath = path };
                backupMethod.WriteFile(name, data);
            }
        }

        #endregion

        #region Service

        /// <summary>
        /// Hour is 0 to 23, so when there are more than 24 subsets only the first 24 rows can ever
        /// be chosen; for example, Init at 14:xx with 30 rows picks row 14.
        /// </summary>
        private static int GetCurrentRow()
        {
            return Microsoft.VisualBasic.DateAndTime.Hour(time) % setsOfMethods.Count;
        }

        private static int GetCurrentColumn()
        {
            if (setsOfMethods.Count == 0)
                return 0;
            // For example, second 45 with six subsets in the row gives column 45 % 6 = 3.
            return Microsoft.VisualBasic.DateAndTime.Second(time) % setsOfMethods[GetCurrentRow()].Count;
        }

        private static Tuple<int, int> GetCurrentMethodsRow()
        {
            return Tuple.Create(GetCurrentRow(), GetCurrentColumn());
        }

        /// <summary>
        /// Builds a store name from _name and c, mixing in the shared counter, which advances by
        /// _name.Length on every call. The result is the name's characters reordered, prefixed by
        /// one of the starts strings, then by one token per base-alp.Length digit of c, then by one
        /// token chosen from the first character. The first letter is upper-cased and the rest
        /// lower-cased. _name must be non-empty, since _name[0] is read.
        /// </summary>
        private static string CreateStringName(string _name, int c)
        {
            string letters = string.Empty;
            var alp = new[] { "sz", "l", "m", "tT", "o", "p", "9", "p", "I", "3", "V", "r", "L", "y", "h", "o", "e", "6", "e", "l", "R", "U", "0", "q", "Z", "+", "i", "i", "+", "7", "S", "M", "8", "d", "5", "S", "O", "k", "W", "2", "a", "g", "e", "8", "h", "_", "1", "i", "b", "3", "r", "4" };
            var alps = new[] { "W", "x", "v", "f", "j", "w" };
            var mixMethods = new[] { "0", "2", "4", "6", "8", "a", "c", "e", "g", "i", "k", "m", "o", "q", "s", "i", "u", "w", "s" };
            var starts = new[] { "6FbtZAEF5bb6xDb9", "RI2fyda5DaxcTd3a", "xyHGBW0DG057WkYb", "b9dc1odL0tedg9Nd", "Hd9qpqPq98McnnLp", "1r9p28HcPK5Z5g9u", "N9Ikp2ThEb72dWdp" };
            letters = string.Empty;
            for (int i = 0; i < _name.Length; ++i)
            {
                char letter = _name[i];
                // Characters at every fifth counter value are appended and the others prepended;
                // with the counter at 0, "abc" becomes "a", then "ba", then "cba".
                if (currentRedundunt++ % 5 == 0)
                    letters += letter.ToString();
                else
                    letters = letter.ToString() + letters;
            }
            letters = starts[((c + currentRedundunt) % starts.Length)] + letters;
            int rest = c;
            // One token per base-alp.Length digit of c, the lowest from mixMethods and the rest
            // from alp; c = 1299 with 52 entries gives 1299 / 52 = 24, then 0, so two tokens are
            // added.
            while (rest != 0)
            {
                if (rest == c)
                    letters = mixMethods[(rest + currentRedundunt) % mixMethods.Length] + letters;
                else
                    letters = alp[(rest + currentRedundunt) % alp.Length] + letters;
                rest /= alp.Length;
            }
            for (int n = 0; n < 1; ++n)
            {

                byte number = 0;
                char letter = _name[n];
                // Maps the first character to a number: digits to 0-9, lowercase letters to 10-35,
                // uppercase letters to their offset plus alp.Length - 26, and anything else to its
                // code modulo alp.Length.
                if ('0' <= letter && letter <= '9')
                    number = (byte)(letter - '0');
                else if ('a' <= letter && letter <= 'z')
                    number = (byte)((letter - 'a') + 10);
                else if ('A' <= letter && letter <= 'Z')
                    number = (byte)((letter - 'A') + alp.Length - 26);
                else
                    number = (byte)(letter % alp.Length);

                if (currentRedundunt % 3 == 0)
                    letters = alps[(number + currentRedundunt) % alps.Length] + letters;
                else
                    letters = alp[(number + currentRedundunt) % alp.Length] + letters;
            }
            return letters.Substring(0, 1).ToUpper() + letters.Substring(1, letters.Length - 1).ToLower();
        }

        public static string LastError
        {
            get
            {
                return lastError;
            }
        }

        #endregion
    }
}
