/// <summary>
/// Copy scene to clipboard
/// </summary>
internal sealed class CopySceneCommand : CommandBase
{
    /// <summary>
    /// Copy scene to clipboard
    /// </summary>
    public override void Execute()
    {
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();
        // Copy current scene to clipboard
        Reactivo.Data.Scenes.Scene currScene = SceneLookup.GetScene(AppServices.GetSceneAddressState().GetAddress());
        if( currScene == null )
        {
            return;
        }
        Reactivo.Data.WEBanks wb = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEBanks>();
        // A clone is stored, so later edits to the scene do not change the clipboard copy.
        wb.ClipboardScene = currScene.Clone();
        // The copy gets an empty hotkey so that pasting it does not bring along the original
        // scene's key binding.
        wb.ClipboardScene.HotKey = new Reactivo.Data.HotkeyWithModifiers();
    }
}
