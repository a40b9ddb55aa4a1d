/// <summary>
/// Opens a workspace file chosen in a file dialog, after first offering to save unsaved changes.
/// Cancel, or a cancelled save, stops here; Yes saves with a prompt, and No drops the changes. The
/// dialog starts at the last workspace file named in the ini items, and the chosen file goes
/// through Open.
/// </summary>
internal sealed class OpenWorkspaceCommand : CommandBase
{
    public OpenWorkspaceCommand()
    {
    }

    public override void Execute()
    {
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();

        if (AppServices.GetWorkspace().WorkspaceHasChanged)
        {
            System.Windows.Forms.DialogResult answer =
                ValneVio.GUIUtils.MessageBoxUtils.ShowYesNoCancelQuesion(
                    StringTable.Get(1176690789), StringTable.Get(1176690731));

            if (answer == System.Windows.Forms.DialogResult.Cancel)
                return;

            if (answer == System.Windows.Forms.DialogResult.Yes)
            {
                SaveWorkspaceCommand save = new SaveWorkspaceCommand();
                save.SetPromptOnSave(true);
                save.Execute();

                // A cancelled save dialog stops opening, so the changes are not lost.
                if (save.GetDialogResult() != true)
                    return;
            }
        }

        Reactivo.Data.IniFileItems.ProgramIniItems items =
            AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>();

        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
        dialog.Multiselect = false;

        // Without a remembered file the dialog keeps its default folder and an empty file name.
        if (!string.IsNullOrEmpty(items.LastWorkspaceFilename))
        {
            dialog.FileName = System.IO.Path.GetFileName(items.LastWorkspaceFilename);
            dialog.InitialDirectory = System.IO.Path.GetDirectoryName(items.LastWorkspaceFilename);
        }

        string filterName = AppEnvironment.GetPrimaryName() + StringTable.Get(1176690707);
        dialog.Filter = filterName + StringTable.Get(1176690692);

        // ShowDialog returns a nullable bool; both false and null count as not confirmed.
        if (dialog.ShowDialog(AppServices.GetMainWindow()) != true)
            return;

        Open(dialog.FileName);
    }

    /// <summary>
    /// Runs once the question is answered: the changes are saved or dropped, so New asks nothing
    /// and clears the workspace before the load.
    /// </summary>
    internal static void Open(string fileName)
    {
        AppServices.GetWorkspace().WorkspaceHasChanged = false;
        new NewWorkspaceCommand().Execute();
        // Loading runs only after NewWorkspaceCommand has emptied the workspace, so the file is
        // read into a fresh one.
        new LoadWorkspaceFileCommand(fileName).Execute();
    }
}
