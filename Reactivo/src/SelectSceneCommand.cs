/// <summary>
/// Makes the set scene the current one by looking up its address. When it is not found, the address
/// falls back to bank 0 and scene -1, with an error logged only if a scene was set. The address
/// state and the main view model are updated. Then a SceneRendererAttachment carrying the scene's
/// Clone(), or null, is queued on the render loop.
/// </summary>
internal sealed class SelectSceneCommand : CommandBase
{
    private Reactivo.Data.Scenes.Scene scene;

    public SelectSceneCommand()
    {
    }

    public Reactivo.Data.Scenes.Scene GetScene()
    {
        return scene;
    }

    public void SetScene(Reactivo.Data.Scenes.Scene value)
    {
        scene = value;
    }

    public override void Execute()
    {
        Reactivo.Data.Scenes.SceneAddress address = SceneLookup.FindSceneAddress(GetScene());
        if (address == null)
        {
            if (GetScene() != null)
                ValneVio.SystemUtils.EZLogger.Error(
                    StringTable.Get(1176691070));
            address = new Reactivo.Data.Scenes.SceneAddress()
            {
                BankIndex = 0,
                SceneIndex = -1,
            };
        }

        AppServices.GetSceneAddressState().SetAddress(address);

        AppServices.GetMainViewModel().UpdateSelectedScene();

        RenderLoop loop = AppServices.GetRenderLoop();

        SceneRendererAttachment attachment = new SceneRendererAttachment();
        attachment.SetScene(GetScene()?.Clone());
        loop.Enqueue(attachment);
    }
}
