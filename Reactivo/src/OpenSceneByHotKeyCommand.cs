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
    public void SetHotKey(Reactivo.GUI.HotKey b)
    {
        hotKey = b;
    }

    /// <summary>
    /// Opens the scene whose hotkey matches both key and modifiers; does nothing when there is no
    /// hotkey or no match.
    /// </summary>
    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();
        if (GetHotKey() == null)
        {
            return;
        }
        Scene match = null;
        AppServices.GetWorkspace().GetElem<WEBanks>().Banks.ForEach(delegate(Bank b)
        {
            b.Scenes.ForEach(delegate(Scene c)
            {
                if (c.HotKey.IsUsed && c.HotKey.Key == GetHotKey().Key && c.HotKey.Modifiers == GetHotKey().Modifiers)
                {
                    // No early exit, so when several scenes share a hotkey the last one found
                    // wins.
                    match = c;
                }
            });
        });
        if (match == null)
        {
            return;
        }
        SelectSceneCommand @class = new SelectSceneCommand();
        @class.SetScene(match);
        @class.Execute();
    }
}
