/// <summary>
/// Deletes the scene at the current scene address after a yes/no question, then re-registers all
/// scene hotkeys from the scenes that remain. Execute returns without change when no scene is found
/// at the address or there are no banks, and it logs an error when the bank index is out of range.
/// RemoveScene does the removal itself and can be called without the question.
/// </summary>
internal sealed class DeleteSceneCommand : CommandBase
{
    public DeleteSceneCommand()
    {
    }

    public override void Execute()
    {
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();

        Reactivo.Data.WEBanks banks = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEBanks>();

        Reactivo.Data.Scenes.Scene scene = SceneLookup.GetScene(AppServices.GetSceneAddressState().GetAddress());
        if (scene == null)
            return;

        if (banks.Banks.Count == 0)
            return;

        Reactivo.Data.Scenes.SceneAddress address = AppServices.GetSceneAddressState().GetAddress();
        if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(
                address.BankIndex, banks.Banks))
        {
            ValneVio.SystemUtils.EZLogger.Error(
                StringTable.Get(1176691202) + address.BankIndex.ToString());
            return;
        }

        if (!ValneVio.GUIUtils.MessageBoxUtils.ShowYesNoQuesion(
            StringTable.Get(1176691424) + scene.Name + StringTable.Get(1176691390),
            StringTable.Get(1176691383)))
            return;

        RemoveScene(banks, address, scene);

        new SceneHotkeyRegistrar().Execute();
    }

    /// <summary>
    /// The deletion beneath the question: the scene leaves the bank at the address.
    /// </summary>
    internal static void RemoveScene(Reactivo.Data.WEBanks banks, Reactivo.Data.Scenes.SceneAddress address, Reactivo.Data.Scenes.Scene scene)
    {
        // Selecting null first moves the selection off this scene and queues a null scene on the
        // render loop before the scene is removed and cleared.
        SelectSceneCommand select =
            new SelectSceneCommand();
        select.SetScene(null);
        select.Execute();

        banks.Banks[address.BankIndex].Scenes.Remove(scene);
        scene.Clear();

        AppServices.GetMainViewModel().UpdateListOfScenes();
        AppServices.GetWorkspace().WorkspaceHasChanged = true;
    }
}
