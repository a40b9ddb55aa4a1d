/*
 * Shows a modal user settings form with one check box, seeded from the current startup
 * registration, and applies its value back through ToggleStartupCommand after the form closes.
 */
using Reactivo.Data.IniFileItems;
using ValneVio.GUIUtils;
using ValneVio.GUIUtils.UserSettings;
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Windows.Interop;

/// <summary>
/// 사용자 설정 커맨드
/// </summary>
internal sealed class UserSettingsCommand : CommandBase
{
    /// <summary>
    /// 생성자
    /// </summary>
    public UserSettingsCommand()
    {
    }

    /// <summary>
    /// 사용자 설정 창을 띄우고 시작 프로그램 등록 여부를 바꾼다.
    /// </summary>
    public override void Execute()
    {
        ProgramIniItems ini = AppServices.GetIniItems().GetItem<ProgramIniItems>();

        UserSettingsForm frm = new UserSettingsForm();
        frm.Text = StringCollection.Get("szFontSetting");
        frm.ShowInTaskbar = false;
        List<UserSetting> settings = frm.Settings;
        USCheck startupCheck = new USCheck();
        startupCheck.Name = "szUsingXAttribute";
        startupCheck.Value = ToggleStartupCommand.IsStartupEnabled();
        settings.Add(startupCheck);
        frm.Width = 300;

        // Wraps the main window's handle in a NativeWindow so that the Windows Forms dialog can be
        // shown owned by it.
        System.Windows.Forms.NativeWindow win = new System.Windows.Forms.NativeWindow();
        win.AssignHandle(new WindowInteropHelper(AppServices.GetMainWindow()).Handle);
        frm.ShowDialog(win);

        // The dialog result is not checked: the first entry of Settings is read as a USCheck and
        // applied however the form was closed.
        ToggleStartupCommand.SetStartupEnabled( ((USCheck)frm.Settings[0]).Value );
    }
}
