/*
 * SaveIniCommand writes every program settings item to an ini file named Solution under the
 * application's names; CloseWindowCommand closes the main window's dxForm.
 */
using System.Windows;
using ValneVio.SystemUtils;
using ValneVio.Xml;
using ValneVio.IniFile;
using Reactivo.Data.IniFileItems;

internal sealed class SaveIniCommand : CommandBase
{
    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();
        new IniFile2(AppEnvironment.GetSecondaryName(), AppEnvironment.GetSubfolderName(), "Solution").SaveFile(AppServices.GetIniItems().Items);
    }
}

internal sealed class CloseWindowCommand : CommandBase
{
    public override void Execute()
    {
        AppServices.GetMainWindow().dxForm.CloseWindow();
    }
}
