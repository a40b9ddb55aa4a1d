using Reactivo.Data;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using System.Windows.Forms;

/// <summary>
/// Close the existing workspace and start a new one
/// </summary>
sealed class NewWorkspaceCommand : CommandBase
{
    /// <summary>
    /// True, if the user declined to save the workspace
    /// </summary>
    private bool _SaveDeclined;

    /// <summary>
    /// Get the save declined flag
    /// </summary>
    /// <returns></returns>
    public bool GetSaveDeclined()
    {
        return _SaveDeclined;
    }

    /// <summary>
    /// Set the save declined flag
    /// </summary>
    /// <param name="value"></param>
    public void SetSaveDeclined(bool value)
    {
        _SaveDeclined = value;
    }

    /// <summary>
    /// Execute the command
    /// </summary>
    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        // Ask for saving of the changed workspace
        if (AppServices.GetWorkspace().WorkspaceHasChanged)
        {
            DialogResult result = MessageBoxUtils.ShowYesNoCancelQuesion("The workspace has changed. Do you want to save it?", "New workspace");
            if (result == DialogResult.Cancel)
                return;

            if (result == DialogResult.Yes)
            {
                SaveWorkspaceCommand save = new SaveWorkspaceCommand();
                save.SetPromptOnSave(true);
                save.Execute();
                // If the save dialog is cancelled, the new workspace is abandoned and the
                // current one is kept.
                if (save.GetDialogResult() != true)
                    return;
            }
        }

        new SelectSceneCommand().Execute();

        // Reset the scene address
        AppServices.GetSceneAddressState().GetAddress().BankIndex = 0;
        // Scene index -1 means no scene is selected, with bank 0 active.
        AppServices.GetSceneAddressState().GetAddress().SceneIndex = -1;

        // Clear the workspace
        AppServices.GetWorkspace().Clear();

        new RenderSceneCommand().Execute();

        // There must be at least one bank
        WEBanks banks = AppServices.GetWorkspace().GetElem<WEBanks>();
        // Clear may leave no banks, and the scene list expects at least one.
        if (banks.Banks.Count == 0)
            banks.Banks.Add(new Bank());

        AppServices.GetMainViewModel().UpdateListOfScenes();

        // An empty name here makes the reload path fall back to the documents folder.
        AppServices.GetIniItems().GetItem<ProgramIniItems>().LastWorkspaceFilename = string.Empty;
        AppServices.GetWorkspace().WorkspaceHasChanged = false;
    }
}
