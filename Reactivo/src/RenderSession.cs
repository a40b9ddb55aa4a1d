using System.Collections.Generic;
using Data = Reactivo.Data;

/// <summary>
/// Renderer that combines all time-varying signals that are currently being 
/// shown (Currently playing scene(s) and canvases in live mode)
/// </summary>
internal sealed class RenderSession : IFrameSource
{
	/// <summary>
	/// Scene that is currently active
	/// </summary>
	private Data.Scenes.Scene workingBankScene;

	/// <summary>
	/// Current frame
	/// </summary>
	private Data.Frames.RenderFrame frame = new Data.Frames.RenderFrame();

	/// <summary>
	/// Scenes that are currently being played
	/// </summary>
	private readonly List<Data.Scenes.Scene> scenes = new List<Data.Scenes.Scene>();

	/// <summary>
	/// Canvases that are currently being played
	/// </summary>
	private readonly List<OutputDevice> canvases = new List<OutputDevice>();

	/// <summary>
	/// Renderer for scenes
	/// </summary>
	private readonly FrameDispatcher scenesRenderer = new FrameDispatcher();

	/// <summary>
	/// Renderer for 3D devices from 3rd party apps
	/// </summary>
	private readonly DeviceRenderHub render3rd = new DeviceRenderHub();

    /// <summary>
    /// Scanner of ArtNet nodes
    /// </summary>
    private readonly ArtNetNodeScanner ledBoardPreview = new ArtNetNodeScanner();



	public RenderSession()
	{
		// The hub shares this session's node scanner; Present sends nothing while the scanner is
		// null or silent.
		GetDeviceRenderHub().SetSession(GetTimer());
		// Renderer order: the scene renderer first, then the 3rd-party device hub.
		GetRenderers().Add(GetStateDisplay());
		GetRenderers().Add(GetDeviceRenderHub());

    }

    /// <summary>
    /// Stop this real-time renderer
    /// </summary>
    public void CloseRenderers()
	{
		// Closes every registered canvas, including the two added in the constructor.
		GetRenderers().ForEach(delegate (OutputDevice x)
		{
			x.Close();
		});
	}

    /// <summary>
    /// Get last frame
    /// </summary>
    /// <returns>Last frame</returns>
    public Data.Frames.RenderFrame GetFrame()
	{
		return frame;
	}

    /// <summary>
    /// Set last frame
    /// </summary>
    /// <param name="LastFrame">Last frame</param>
    public void SetRenderFrame(Data.Frames.RenderFrame LastFrame)
	{
		frame = LastFrame;
	}

    /// <summary>
    /// Scenes that are currently being played
    /// </summary>
    /// <returns>Scenes that are currently being played</returns>
    public List<Data.Scenes.Scene> GetScenes()
	{
		return scenes;
	}

    /// <summary>
    /// Get the scene that is currently active
    /// </summary>
    /// <returns>Active scene</returns>
    public Data.Scenes.Scene GetActiveScene()
    {
        return workingBankScene;
    }


    /// <summary>
    /// Set the scene that is currently active
    /// </summary>
    public void SetActiveScene(Data.Scenes.Scene value)
    {
        workingBankScene = value;
    }

	/// <summary>
	/// Canvases that are currently being played
	/// </summary>
	/// <returns>Canvases that are currently being played</returns>
	public List<OutputDevice> GetRenderers()
	{
		return canvases;
	}

    /// <summary>
    /// Renderer for scenes
    /// </summary>
    /// <returns>Renderer for scenes</returns>
    public FrameDispatcher GetStateDisplay()
	{
		return scenesRenderer;
	}

    /// <summary>
    /// Renderer for 3D devices from 3rd party apps
    /// </summary>
    /// <returns>Renderer for 3D devices from 3rd party apps</returns>
    public DeviceRenderHub GetDeviceRenderHub()
	{
		return render3rd;
	}

	/// <summary>
	/// Scanner of ArtNet nodes
	/// </summary>
	/// <returns>Scanner of ArtNet nodes</returns>
	public ArtNetNodeScanner GetTimer()
	{
		return ledBoardPreview;
	}
}
