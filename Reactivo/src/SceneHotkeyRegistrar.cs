/// <summary>
/// Rebuilds the global scene hotkeys from the workspace. Every registered hotkey is removed first,
/// so hotkeys of deleted or changed scenes disappear, and when there are no banks none remain. Each
/// scene whose hotkey is in use gets a new HotKey, wired to the main window's handler before it is
/// added.
/// </summary>
internal sealed class SceneHotkeyRegistrar : CommandBase
{
    public SceneHotkeyRegistrar()
    {
    }

    public override void Execute()
    {
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();

        AppServices.GetHotKeyHost().RemoveAll();

        Reactivo.Data.WEBanks banks = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEBanks>();
        if (banks.Banks.Count == 0)
            return;

        Reactivo.GUI.MainWindow mainWindow = AppServices.GetMainWindow();

        banks.Banks.ForEach(bank => bank.Scenes.ForEach(scene =>
        {
            if (!scene.HotKey.IsUsed)
                return;

            Reactivo.GUI.HotKey hotKey =
                new Reactivo.GUI.HotKey(scene.HotKey.Key, scene.HotKey.Modifiers, true);
            hotKey.HotKeyPressed += mainWindow.SceneHotkey_HotKeyPressed;
            try
            {
                AppServices.GetHotKeyHost().AddHotKey(hotKey);
            }
            catch (Reactivo.GUI.HotKeyAlreadyRegisteredException e)
            {
                // Reported, and the other scenes' hotkeys are still registered.
                ValneVio.SystemUtils.EZLogger.Error("Hotkey of scene " + scene.Name + " is already used: " + e.Message);
            }
        }));
    }
}
