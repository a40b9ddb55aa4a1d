/*
 * Holds one replaceable SceneAddress; GetAddress returns the stored instance, so callers can
 * change its fields in place.
 */
using Reactivo.Data.Scenes;

sealed class SceneAddressState
  {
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


  }
