using Reactivo.Data;
using Reactivo.GUI;

/// <summary>
/// Global static members for various services 
/// </summary>
sealed class AppServices
{
    /// <summary>
    /// Reference to main window
    /// </summary>
    // Held as object so that AppServices loads where WPF is absent (the tests under Mono).
    static object _MainWindow = null;

    /// <summary>
    /// The render loop current instance
    /// </summary>
    static RenderLoop _RenderLoop = null;

    /// <summary>
    /// The Hotkeys current instance
    /// </summary>
    static HotKeyHost _HotkeyHostCurrInstance = null;

    /// <summary>
    /// Workspacr
    /// </summary>
    static readonly Workspace _Workspace = new Workspace();

    /// <summary>
    /// Reference to viewModel
    /// </summary>
    static readonly MainWindowViewModel _UI_ViewModel = new MainWindowViewModel();

    /// <summary>
    /// Ini file Items
    /// </summary>
    static readonly Reactivo.Data.IniFileItems.IniFileItems _IniFiles = new Reactivo.Data.IniFileItems.IniFileItems();

    /// <summary>
    /// Holds the reference to current scenaddress
    /// </summary>
    static SceneAddressState m_sceneAddress = new SceneAddressState();

    ////////////////////////////////////////////////////////
    /// Methods
    ////////////////////////////////////////////////////////
    
    /// <summary>
    /// Static #1 Get the workspace
    /// </summary>
    /// <returns></returns>
    public static Workspace GetWorkspace()
    {
        return _Workspace;
    }



    /// <summary>
    /// Static #2 Get the UI ViewModel
    /// </summary>
    /// <returns></returns>
    public static MainWindowViewModel GetMainViewModel()
    {
        return _UI_ViewModel;
    }

    /// <summary>
    /// Static #3 Get the Reference to Main windows
    /// </summary>
    /// <returns></returns>
    public static MainWindow GetMainWindow()
    {
        return (MainWindow)_MainWindow;
    }

   
    /// <summary>
    /// Static #4 Set the Reference to Main windows
    /// </summary>
    public static void SetMainWindow(MainWindow wpf)
    {
        _MainWindow = wpf;
    }

    /// <summary>
    /// Static #5 Get the render loop
    /// </summary>
    /// <returns></returns>
    public static RenderLoop GetRenderLoop()
    {
        return _RenderLoop;
    }

    /// <summary>
    /// Static #6 Set the render loop
    /// </summary>
    public static void SetRenderLoop(RenderLoop renderLoop)
    {
        _RenderLoop = renderLoop;
    }

    /// <summary>
    /// Static #7 Get the IniFileItems
    /// </summary>
    /// <returns></returns>
    public static Reactivo.Data.IniFileItems.IniFileItems GetIniItems()
    {
        return _IniFiles;
    }

    /// <summary>
    /// Static #8 Get sceneAddress
    /// </summary>
    /// <returns></returns>
    public static SceneAddressState GetSceneAddressState()
    {
        // NewWorkspaceCommand changes the address through this getter, so any holder of the old
        // SceneAddressState will miss a later SetSceneAddressState.
        return m_sceneAddress;
    }
    /// <summary>
    /// Static #9 Set the SceneAddress
    /// </summary>
    public static void SetSceneAddressState(SceneAddressState ca)
    {
        m_sceneAddress = ca;
    }


  

    /// <summary>
    /// Static #10 Get Hotkeys host
    /// </summary>
    /// <returns></returns>
    public static HotKeyHost GetHotKeyHost()
    {
        return _HotkeyHostCurrInstance;
    }

    /// <summary>
    /// Static #11 Set Static current Hotkeys host
    /// </summary>
    public static void SetHotKeyHost(HotKeyHost host)
    {
        _HotkeyHostCurrInstance = host;
    }
}
