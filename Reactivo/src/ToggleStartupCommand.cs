/*
 * Turns starting with Windows on or off through a value, named after the application, under the
 * current user's Run registry key; the value holds the quoted executable path followed by -s.
 */
using Reactivo.Data.Devices;
using Reactivo.Data;
using Microsoft.Win32;
using ValneVio.Xml;
using System.Windows.Forms;

internal sealed class ToggleStartupCommand : CommandBase
{
    public override void Execute() 
    {
        SetStartupEnabled(!IsStartupEnabled());
    }

    public static void SetStartupEnabled(bool b)
    {
        RegistryKey c = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);
        if (b)
        {
            c.SetValue(AppEnvironment.GetSecondaryName(), GetStartupCommand());
        }
        else
        {
            c.DeleteValue(AppEnvironment.GetSecondaryName(), throwOnMissingValue: false);
        }
    }

    public static bool IsStartupEnabled()
    {
        object obj = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true).GetValue(AppEnvironment.GetSecondaryName());
        if (obj == null)
        {
            return false;
        }
        if (!(obj is string))
        {
            return false;
        }
        // Only an exact string match counts, so a value pointing at another executable path reads
        // as off and the next toggle overwrites it.
        return (string)obj == GetStartupCommand();
    }

    private static string GetStartupCommand() 
    {
        return "\"" + Application.ExecutablePath + "\" -s";
    }
}
