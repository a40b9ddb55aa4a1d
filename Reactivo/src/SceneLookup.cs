using Data = Reactivo.Data;

/// <summary>
/// Scene related utilities
/// </summary>
internal sealed class SceneLookup
{
	/// <summary>
	/// Address of this scene in the current workspace
	/// </summary>
	/// <param name="scene">Scene</param>
	/// <returns>Address of this scene in the current workspace</returns>
	public static Data.Scenes.SceneAddress FindSceneAddress(Data.Scenes.Scene scene) 
	{
		var banks = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
		for (var i = 0; i < banks.Banks.Count; i++)
		{
			// Scenes are compared by reference, so an equal copy is not found.
			var bank = banks[i];
			for (var j = 0; j < bank.Scenes.Count; j++)
			{
				if (scene == bank[j])
				{
                    return new Data.Scenes.SceneAddress()
                    {
                        BankIndex = i,
                        SceneIndex = j
                    };
                }
			}
		}
        // Null when the scene is in no bank.
        return null;
    }

	/// <summary>
	/// Get scene at specified address
	/// </summary>
	/// <param name="sceneAddress">Scene address</param>
	/// <returns>Scene with given address or null if not found</returns>
	public static Data.Scenes.Scene GetScene(Data.Scenes.SceneAddress sceneAddress) 
	{
        var banks = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
        if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(sceneAddress.BankIndex, banks.Banks))
        {
            return null;
        }
        var bank = banks[sceneAddress.BankIndex];
        if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(sceneAddress.SceneIndex, bank.Scenes))
        {
            return null;
        }
        return bank[sceneAddress.SceneIndex];
    }

	/// <summary>
	/// Overwrite scene at certain address
	/// </summary>
	/// <param name="sceneAddress">Scene address</param>
    /// <param name="newScene">Current scene</param>
    /// <returns>True on success, false otherwise</returns>
	public static bool ReplaceScene(Data.Scenes.SceneAddress sceneAddress, Data.Scenes.Scene newScene)
	{
        var banks = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
        if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(sceneAddress.BankIndex, banks.Banks))
        {
            return false;
        }
        var bank = banks[sceneAddress.BankIndex];
        if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(sceneAddress.SceneIndex, bank.Scenes))
        {
            return false;
        }
        // The replaced scene is cleared after it leaves the bank, so callers should not keep using
        // it.
        var oldScene = bank[sceneAddress.SceneIndex];
        bank[sceneAddress.SceneIndex] = newScene;
        oldScene.Clear();
        return true;
    }

}
