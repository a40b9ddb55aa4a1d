using System.Xml;
using Reactivo.Data;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes;
using ValneVio.SystemUtils;
using ValneVio.Xml;

/// <summary>
/// Load workspace from XML File
/// </summary>
internal sealed class LoadWorkspaceFileCommand : CommandBase
{
    private bool mIsSuccessful;
    /// <summary>
    /// File path where to load the file
    /// </summary>
    private string mFilePath;
    public LoadWorkspaceFileCommand(string f)
    {
        mFilePath = f;
    }
    /// <summary>
    /// Is load successful ?
    /// </summary>
    /// <returns></returns>
    public bool IsLoaded()
    {
        return mIsSuccessful;
    }
    /// <summary>
    /// Setter of mIsSuccessful field
    /// </summary>
    /// <param name="val"></param>
    void SetSuccessful(bool val)
    {
        mIsSuccessful = val;
    }
    public override void Execute()
    {
        LoadWorkspace();
        // Scene hotkeys are registered after all banks have loaded, so every scene's key is known.
        if (IsLoaded())
            new SceneHotkeyRegistrar().Execute();
    }
    /// <summary>
    /// The load beneath Execute: a file that can't be opened or has another root is logged and
    /// leaves the workspace as it is.
    /// </summary>
    internal void LoadWorkspace()
    {
        EZLogger.LogFunctionNameInfo();
        EZLogger.Info(mFilePath);
        // Success is reset first, so any early return leaves IsLoaded false.
        SetSuccessful(false);
        // Open xml from prepared path
        XmlLoadFile ReactivoSettingsFile = new XmlLoadFile();
        if (ReactivoSettingsFile.Open(mFilePath, StringTable.hr(1176690925), null) == false)
        {
            EZLogger.Error(StringTable.hr(1176690911) + mFilePath);
            return;
        }
        // Only root children with the expected element name are passed to the workspace loader;
        // all others are ignored.
        foreach (XmlNode xmlNode in ReactivoSettingsFile.RootNode.ChildNodes)
            if (xmlNode.Name == StringTable.hr(1176690881))
                AppServices.GetWorkspace().Load(ReactivoSettingsFile, xmlNode);
        ReactivoSettingsFile.Close();
        WEBanks workspaceElementSettings = AppServices.GetWorkspace().GetElem<WEBanks>();
        // If no banks are loaded, it add a new bank : So that there is at least one bank loaded
        if (workspaceElementSettings.Banks.Count == 0)
            workspaceElementSettings.Banks.Add(new Bank());

        // Bank 0 always exists at this point because an empty bank list was filled above.
        AppServices.GetSceneAddressState().GetAddress().BankIndex = 0;
        AppServices.GetMainViewModel().UpdateListOfScenes();
        RenderSceneCommand renderScene = new RenderSceneCommand();
        renderScene.Execute();
        AppServices.GetIniItems().GetItem<ProgramIniItems>().LastWorkspaceFilename = mFilePath;
        // The change flag is cleared last, after loading and the first render, so these steps do
        // not count as user edits.
        AppServices.GetWorkspace().WorkspaceHasChanged = false;
        SetSuccessful(true);
        // display first scene
        if (workspaceElementSettings.Banks.Count > 0 && workspaceElementSettings.Banks[0].Scenes.Count > 0)
        {
            SelectSceneCommand selectSceneByObject = new SelectSceneCommand();
            selectSceneByObject.SetScene(workspaceElementSettings[0].Scenes[0]);
            selectSceneByObject.Execute();
        }
    }
}
