/*
 * Commands run from the workspace UI: opening the help file, saving the workspace, pasting the
 * clipboard scene into the active bank, and editing the active scene's settings with an optional
 * revert. Each command reads its state through AppServices. The scene commands finish by running
 * SelectSceneCommand on the affected scene and refreshing the scene list.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using ValneVio.SystemUtils;


sealed class ShowHelpCommand : CommandBase
{
    public ShowHelpCommand()
    {
    }

    public override void Execute()
    {
        // Help.chm is looked up in the directory of the running executable.
        string path = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Help.chm";
        System.Windows.Forms.Help.ShowHelp(parent: null, url: path);
    }
}

sealed class SaveWorkspaceCommand : CommandBase
{
    /// <summary>
    /// Result of the last save dialog. It keeps its previous value when no dialog is shown, and a
    /// cancel leaves it not true.
    /// </summary>
    private bool? m_fileDialogResult;
    /// <summary>
    /// Defaults to true, so the dialog appears unless a caller turns prompting off and a last
    /// workspace file name exists.
    /// </summary>
    bool m_forceSaveDialog = true;

    public SaveWorkspaceCommand()
    {
    }

    public bool GetPromptOnSave()
    {
        return m_forceSaveDialog;
    }

    public void SetPromptOnSave(bool forceSaveDialog)
    {
        m_forceSaveDialog = forceSaveDialog;
    }

    public bool? GetDialogResult()
    {
        return m_fileDialogResult;
    }

    public void SetDialogResult(bool? fileDialogResult)
    {
        m_fileDialogResult = fileDialogResult;
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        Reactivo.Data.IniFileItems.ProgramIniItems program_ini_items = AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>();

        string fileName = program_ini_items.LastWorkspaceFilename;

        // The dialog is skipped only when prompting is off and a previous file name is known. When
        // it is shown, it starts in that file's folder with the name filled in.
        if (this.GetPromptOnSave() || String.IsNullOrEmpty(fileName))
        {
            SaveFileDialog save_file_dialog = new SaveFileDialog();
            save_file_dialog.OverwritePrompt = true;

            if (string.IsNullOrEmpty(fileName) == false)
            {
                save_file_dialog.FileName = System.IO.Path.GetFileName(fileName);
                save_file_dialog.InitialDirectory = System.IO.Path.GetDirectoryName(fileName);
            }

            string file_filter = AppEnvironment.GetPrimaryName() + " Workspace files |";
            save_file_dialog.Filter = file_filter + "*.rws";
            
            this.SetDialogResult(save_file_dialog.ShowDialog(AppServices.GetMainWindow()));
            
            if (this.GetDialogResult() == true)
            {
                fileName = save_file_dialog.FileName;
            }
            else
            {
                // If the user canceled - do not save workspace.
                return;
            }
        }

        // The changed flag and the remembered file name are updated only after the save call
        // returns.
        new SaveXmlCommand(fileName).Execute();

        AppServices.GetWorkspace().WorkspaceHasChanged = false;
        program_ini_items.LastWorkspaceFilename = fileName;
    }
}

sealed class PasteSceneCommand : CommandBase
{
    public PasteSceneCommand()
    {
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        Reactivo.Data.WEBanks radar_banks = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEBanks>();
        if (radar_banks.ClipboardScene == null)
        {
            return;
        }
        if (radar_banks.Banks.Count == 0)
        {
            return;
        }

        Reactivo.Data.Scenes.SceneAddress active_scene_address = AppServices.GetSceneAddressState().GetAddress();
        // The active bank index must fall within the bank list; otherwise an error is logged and
        // nothing is pasted.
        if (!Arrays.IsInArrayRange(active_scene_address.BankIndex, radar_banks.Banks))
        {
            EZLogger.Error("Error! Cannot paste to bank " + active_scene_address.BankIndex.ToString());
            return;
        }
        
        // The clipboard scene is cloned, so repeated pastes add independent scenes.
        Reactivo.Data.Scenes.Scene new_scene = radar_banks.ClipboardScene.Clone();
        radar_banks.Banks[active_scene_address.BankIndex].Scenes.Add(new_scene);
        AppServices.GetMainViewModel().UpdateListOfScenes();

        SelectSceneCommand SceneSelectedDoUpdatesCommand = new SelectSceneCommand();
        SceneSelectedDoUpdatesCommand.SetScene(new_scene);
        SceneSelectedDoUpdatesCommand.Execute();

        AppServices.GetWorkspace().WorkspaceHasChanged = true;
    }
}

sealed class SceneSettingsCommand : CommandBase
{
    /// <summary>
    /// Scene being edited. SceneChanged reads it, so it must be set before the dialog runs, and on
    /// revert it is swapped to the restored copy.
    /// </summary>
    Reactivo.Data.Scenes.Scene active_scene;

    public SceneSettingsCommand()
    {
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        active_scene = SceneLookup.GetScene(AppServices.GetSceneAddressState().GetAddress());
   
        if (active_scene == null)
        {
            return;
        }

        // SceneChanged is passed as a callback, so the dialog can reselect the scene while it is
        // still open.
        Reactivo.Data.Scenes.Scene.DisplaySettingsContext displaySettingsContext = new Reactivo.Data.Scenes.Scene.DisplaySettingsContext()
        {
            ParentWindow = AppServices.GetMainWindow(),
            SceneChanged = this.SceneChanged,
        };

        // Snapshot taken before the dialog, so a revert can restore the previous state.
        Reactivo.Data.Scenes.Scene prev_scene = active_scene.Clone();

        active_scene.DisplaySettings(displaySettingsContext);

        if (displaySettingsContext.RevertToPreviousScene)
        {
            EZLogger.Info("Revert to previous scene");
            // On revert, the clone replaces the edited scene at the active address, and the edited
            // instance is cleared.
            SceneLookup.ReplaceScene(AppServices.GetSceneAddressState().GetAddress(), prev_scene);
            // Update the thumbnail for the reverted scene
            active_scene.Clear();
            active_scene = prev_scene;
            AppServices.GetMainViewModel().UpdateListOfScenes();
        }
        else
        {
            AppServices.GetWorkspace().WorkspaceHasChanged = true;
        }

        // Update to the selected scene, even if it was reverted.
        SceneChanged();

        AppServices.GetMainViewModel().UpdateListOfScenes();
    }

    private void SceneChanged()
    {
        SelectSceneCommand SceneSelectedDoUpdatesCommand = new SelectSceneCommand();
        SceneSelectedDoUpdatesCommand.SetScene(active_scene);
        SceneSelectedDoUpdatesCommand.Execute();
    }
}
