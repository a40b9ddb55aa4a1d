using ValneVio.SystemUtils;

/// <summary>
/// Renderer that adds the canvas to real-time renderer
/// </summary>
internal sealed class RendererAttachment : IFrameSink
{
	/// <summary>
	/// Canvas to add to the RT renderer
	/// </summary>
	private OutputDevice canvas;

	public OutputDevice GetRenderer()
	{
		return canvas;
	}

	public void SetRenderer(OutputDevice value)
	{
		canvas = value;
	}

    /// <summary>
    /// Update state of the renderer based on GUI settings of the application
    /// </summary>
    /// <param name="RTRendererr">Real-time renderer that needs to update its state</param>
    public void Submit(RenderSession RTRendererr)
	{
        EZLogger.LogFunctionNameInfo();
		// Each canvas is added only once, however often this is submitted.
		if (RTRendererr.GetRenderers().Contains(GetRenderer()))
		{
			return;
		}
		RTRendererr.GetRenderers().Add(GetRenderer());
	}
}
