using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes.Grabber;
using ValneVio.SystemUtils;

/// <summary>
/// Saves the workspace to the last used file, as the program exits (App.OnExit)
/// </summary>
sealed class LoadLastWorkspaceCommand : CommandBase
{
    /// <summary>
    /// Execote the options
    /// </summary>
    public override void Execute()
    {
        // Stop render loop
        AppServices.GetRenderLoop().Stop();

        // Stops the render loop first so no frame renders while the workspace is saved.
        var ini = AppServices.GetIniItems().GetItem<ProgramIniItems>();

        // Empty workspace name
        if (string.IsNullOrEmpty(ini.LastWorkspaceFilename))
        {
            string app_path = ImportantWindowsDirectories.GetDocumentWithPath("Reactivo", "Workspace.rws");
            // With no previous file, the workspace goes to a file in the Reactivo documents folder.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(app_path));
            ini.LastWorkspaceFilename = app_path;
        }

        // Save workspace
        new SaveXmlCommand(ini.LastWorkspaceFilename).Execute();

        // Saves the ini so the chosen file name is kept.
        new SaveIniCommand().Execute();

        // Close all scene grabbers
        SceneGrabber.CloseAllGrabbers();
    }
}
