/*
 * Queues an attachment of the main window's scene frame renderer on the render loop, registers hot
 * keys on the main window's Win32 handle, then loads the workspace file last named in the program
 * settings.
 */
using System.Windows;
using System.Windows.Interop;
using Reactivo.Data.IniFileItems;

internal sealed class InitializeCommand : CommandBase
{
    public override void Execute()
    {
        RenderLoop b = AppServices.GetRenderLoop();
        RendererAttachment c = new RendererAttachment();
        c.SetRenderer(AppServices.GetMainWindow().dxForm.D3DApp.Scene.FrameRenderer);
        b.Enqueue(c);
        AppServices.SetHotKeyHost(new Reactivo.GUI.HotKeyHost((HwndSource)PresentationSource.FromVisual(Application.Current.MainWindow)));
        new LoadWorkspaceFileCommand(AppServices.GetIniItems().GetItem<ProgramIniItems>().LastWorkspaceFilename).Execute();
    }
}
