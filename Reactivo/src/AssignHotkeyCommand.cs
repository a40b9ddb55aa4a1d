/*
 * Lets the user pick a new hotkey for the scene at the current scene address, stores it on that
 * scene and then re-registers the scene hotkeys. It stops with no change when no scene resolves,
 * when the dialog is cancelled, or when the user declines the warning shown for a key with no
 * modifiers.
 */
using Reactivo.Data;
using Reactivo.Data.Scenes;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.KeyboardUtils;

/// <summary>
/// 핫키 변경 커맨드, Sept 16, 2007
/// </summary>
internal sealed class AssignHotkeyCommand : CommandBase
{
    /// <summary>
    /// 생성자
    /// </summary>
    public AssignHotkeyCommand()
    {
    }

    /// <summary>
    /// 핫키 변경하기
    /// </summary>
    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();

        Scene curScene = SceneLookup.GetScene(AppServices.GetSceneAddressState().GetAddress());
        if (curScene == null)
        {
            return;
        }

        HotkeyWindow hotkeyWin = new HotkeyWindow();
        if (hotkeyWin.ShowDialog(AppServices.GetMainWindow()) == false)
        {
            return;
        }

        Hotkey temp = hotkeyWin.Hotkey;
        // A key with no modifier keys brings up a yes/no confirmation, and answering no keeps the
        // old hotkey.
        if (temp.Modifiers == eKeyModifiers.None)
        {
            if (
                MessageBoxUtils.ShowYesNoQuesion(
                    StringCollection.Get( "szChangingSceneHotKeyDisable" ),
                    StringCollection.Get( "szChangingSceneHotKeyDisableQuestion" )) == false)
            {
                return;
            }
        }

        curScene.HotKey = new HotkeyWithModifiers
                              {
                                  Key = temp.Key,
                                  Modifiers = (System.Windows.Input.ModifierKeys)temp.Modifiers
                              };

        new SceneHotkeyRegistrar().Execute();
    }
}
