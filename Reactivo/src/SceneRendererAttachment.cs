using Data = Reactivo.Data;

/// <summary>
/// Renderer that adds scene to RT signals renderer
/// </summary>
internal sealed class SceneRendererAttachment : IFrameSink
{
    /// <summary>
    /// Scene to add to the RT renderer
    /// </summary>
    private Data.Scenes.Scene scene;
    /// <summary>
    /// Only one bank scene or all of the bank scenes
    /// </summary>
    private bool bankSceneOnly;

    /// <summary>
    /// Get current scene
    /// </summary>
    /// <returns>Current scene</returns>
    public Data.Scenes.Scene GetScene()
    {
        return scene;
    }

    /// <summary>
    /// Set current scene
    /// </summary>
    /// <param name="value">Current scene</param>
    public void SetScene(Data.Scenes.Scene value)
    {
        scene = value;
    }

    /// <summary>
    /// Only one bank scene or all of the bank scenes from bank
    /// </summary>
    /// <returns>Only one bank scene or all of the bank scenes from bank</returns>
    public bool GetUseActiveScene()
    {
        return bankSceneOnly;
    }

    /// <summary>
    /// SET Only one bank scene or all of the bank scenes from bank
    /// </summary>
    /// <param name="value">Only one bank scene or all of the bank scenes from bank</param>
    public void SetUseActiveScene(bool value)
    {
        bankSceneOnly = value;
    }

    /// <summary>
    /// Update state of the renderer based on GUI settings of the application
    /// </summary>
    /// <param name="RTRendererr">Real-time renderer that needs to update its state</param>
    public void Submit(RenderSession RTRendererr)
    {
        // In active-scene mode only the active scene is set; the list of playing scenes stays
        // unchanged.
        if (GetUseActiveScene())
        {
            RTRendererr.SetActiveScene(GetScene());
            return;
        }

        // Otherwise the playing list is replaced by this single scene, or left empty for a null
        // scene.
        RTRendererr.GetScenes().Clear();
        if (GetScene() != null)
        {
            RTRendererr.GetScenes().Add(GetScene());
        }
    }
}
