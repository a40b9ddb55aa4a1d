/*
 * Selects the scene bound to the stored hot key through SelectSceneCommand; nothing happens
 * without a hot key or without a matching scene.
 */
using ValneVio.SystemUtils;
using Reactivo.Data.Scenes;
using Reactivo.Data;

internal sealed class OpenSceneByHotKeyCommand : CommandBase
{
    private Reactivo.GUI.HotKey hotKey;

    public Reactivo.GUI.HotKey GetHotKey()
    {
        return hotKey;
    }
    public void SetHotKey(Reactivo.GUI.HotKey value)
    {
        hotKey = value;
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();
        if (GetHotKey() == null)
        {
            return;
        }
        // Every bank and scene is scanned without stopping, so when several used hot keys share
        // the same key and modifiers the last one found is selected.
        Scene match = null;
        AppServices.GetWorkspace().GetElem<WEBanks>().Banks.ForEach(delegate(Bank bank)
        {
            bank.Scenes.ForEach(delegate(Scene scene)
            {
                if (scene.HotKey.IsUsed && scene.HotKey.Key == GetHotKey().Key && scene.HotKey.Modifiers == GetHotKey().Modifiers)
                {
                    match = scene;
                }
            });
        });
        if (match == null)
        {
            return;
        }
        SelectSceneCommand command = new SelectSceneCommand();
        command.SetScene(match);
        command.Execute();
    }
}
