using ValneVio.IniFile;
using ValneVio.SystemUtils;

/// <summary>
/// 프로그램 정보 파일을 시도하여 로드하는 커맨드
/// </summary>
internal sealed class LoadIniCommand : CommandBase
{
    public LoadIniCommand()
    {
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        var items = AppServices.GetIniItems().Items;

        string folder = AppEnvironment.GetSecondaryName();

        // The file SaveIniCommand writes.
        string file = "Solution";

        IniFile2 iniFile = new IniFile2(folder, AppEnvironment.GetSubfolderName(), file);
        
        // Loads into the shared item collection; a missing file is left to TryToLoadFile.
        iniFile.TryToLoadFile(items);
    }
}
