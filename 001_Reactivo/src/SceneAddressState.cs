using Reactivo.Data.Scenes;

sealed class SceneAddressState
  {
  /// <summary>
  /// Callers edit the returned address in place, so changes apply to this shared instance.
  /// </summary>
  SceneAddress m_scene_address = new SceneAddress();
  public SceneAddressState()
    {
    }

  public SceneAddress GetAddress()
    {
    return m_scene_address;
    }

  public void SetAddress( SceneAddress ad )
    {
    m_scene_address = ad;
    }

  // Callers name the one address by these names too.
  public SceneAddress ve() => GetAddress();
  public SceneAddress GetWorkingAddress() => GetAddress();
  public SceneAddress GetCurrentAddress() => GetAddress();
  public SceneAddress GetCurrentSceneAddress() => GetAddress();
  public SceneAddress GetSelectedAddress() => GetAddress();
  public void SetSelectedAddress( SceneAddress ad ) => SetAddress(ad);


  }
