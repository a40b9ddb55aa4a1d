/*
 * Keeps process-wide state behind static getters: the thread culture at start, names and paths
 * read from StringTable, a flag set by the DisconnectDevice argument, and the current log file
 * path. Initialize must run first. It saves the thread culture, tries to switch the thread to
 * another culture, and then builds the log path. That path comes from a run counter kept in a file
 * under the per-user local application data folder. The counter is loaded, advanced and written
 * back on each Initialize, so log file names rotate through 100 numbers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

internal static class AppEnvironment
{
    private static CultureInfo savedCulture;
    /// <summary>
    /// Both names are read once, when the type is first used, and do not change afterwards.
    /// </summary>
    private static readonly string primaryName = StringTable.Get(1176692664);
    private static readonly string secondaryName = StringTable.Get(1176692664);
    private static bool flag = false;
    /// <summary>
    /// Stays empty until Initialize has run CreateLogFilePath.
    /// </summary>
    private static string logFilePath = string.Empty;
    private static int counter = 0;

    /// <summary>
    /// First line of the crash message.
    /// </summary>
    public const string WhoopsMessage = "Whoops! Something went wrong.";

    /// <summary>
    /// The product picture the About window shows.
    /// </summary>
    public const string ProductPictureLocation = "pack://application:,,,/Reactivo;component/Resources/App.ico";

    public static CultureInfo GetSavedCulture()
    {
        return savedCulture;
    }

    private static void SetSavedCulture(CultureInfo culture)
    {
        savedCulture = culture;
    }

    public static string GetPrimaryName()
    {
        return primaryName;
    }

    public static string GetSecondaryName()
    {
        return secondaryName;
    }

    public static string GetLogFilePath()
    {
        return logFilePath;
    }

    public static string GetSubfolderName()
    {
        return StringTable.Get(1176697827);
    }

    public static string GetTempFilePath()
    {
        return ValneVio.SystemUtils.ImportantWindowsDirectories.GetTempPath() +
            StringTable.Get(1176697801);
    }

    public static bool GetFlag()
    {
        return flag;
    }

    public static void SetFlag(bool value)
    {
        flag = value;
    }

    /// <summary>
    /// The DisconnectDevice argument switches the program into test mode.
    /// </summary>
    public static void ApplyArguments(string[] args)
    {
        ValneVio.SystemUtils.CommandLineArguments cla = new ValneVio.SystemUtils.CommandLineArguments(args);
        if (cla.Exists("DisconnectDevice"))
        {
            ValneVio.SystemUtils.EZLogger.Info("Closing in test mode");
            SetFlag(true);
        }
    }

    public static string GetAppDataDirectory()
    {
        string path = Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData);

        // When the local application data folder does not exist, a fixed string from StringTable
        // is returned and nothing is created.
        if (!Directory.Exists(path))
            return StringTable.Get(1176695092);

        path = path + StringTable.Get(1176697779) + GetSecondaryName();

        // Creates the per-product folder on first use, so the counter file and log folder below it
        // can be written.
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        return path + StringTable.Get(1176692743);
    }

    public static void Initialize()
    {
        SetSavedCulture(Thread.CurrentThread.CurrentCulture);
        // The thread culture is saved first so it can be read back via GetSavedCulture.
        // The culture's name is a hidden string; where the StringTable stand-in gives no known
        // culture, the thread keeps its own.
        try
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringTable.Get(1176697765));
        } catch (CultureNotFoundException)
        {
        }

        // Runs after the culture switch, so the format call on the counter in CreateLogFilePath
        // uses the new thread culture.
        CreateLogFilePath();
    }

    private static void CreateLogFilePath()
    {
        // The counter has to be loaded before it is advanced; without it every run would start
        // from 0 and reuse the same log name.
        LoadCounter();

        string folder = GetAppDataDirectory() + StringTable.Get(1176697745);

        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        // the program is running more and more times
        counter = (counter + 1) % 100;

        // The counter was just advanced modulo 100: a stored 41 gives 42, a stored 99 wraps to 0,
        // and a missing counter file gives 1.
        logFilePath = folder + StringTable.Get(1176697740) +
            counter.ToString(StringTable.Get(1176697735)) +
            StringTable.Get(1176692957);
        SaveCounter();
    }

    private static void LoadCounter()
    {
        try
        {
            string text = File.ReadAllText(GetCounterFilePath());

            // Empty text leaves the counter unchanged; unreadable or non-numeric content throws,
            // and the catch below also keeps the old value.
            if (text != string.Empty)
                counter = Convert.ToInt32(text);
        } catch
        {
        }
    }

    private static void SaveCounter()
    {
        try
        {
            // Write failures are swallowed, so the next run reads the previous value and builds
            // the same log file name again.
            File.WriteAllText(GetCounterFilePath(), counter.ToString() ?? string.Empty);
        } catch
        {
        }
    }

    public static string GetCounterFilePath()
    {
        string path = GetAppDataDirectory();
        if (!Directory.Exists(path))
            return StringTable.Get(1176697456);

        return path + StringTable.Get(1176697456);
    }
}
