/*
 * Appends the held scene to the bank named by the shared scene address, naming it if it has no
 * name, then refreshes the main scene list, selects the scene through SelectSceneCommand and flags
 * the workspace as changed.
 */
using ValneVio.SystemUtils;
using Data = Reactivo.Data;

/// <summary>
/// Adds a scene to the working bank and selects it
/// </summary>
internal sealed class AddSceneCommand : CommandBase
{
	/// <summary>
	/// Scene to add
	/// </summary>
	private Data.Scenes.Scene scene;

	public Data.Scenes.Scene GetScene()
	{
		return scene;
	}

	public void SetScene(Data.Scenes.Scene value)
	{
		scene = value;
	}

	/// <summary>
	/// Execute the action
	/// </summary>
	public override void Execute()
	{
        EZLogger.LogFunctionNameInfo();
		if (GetScene() == null)
		{
			return;
		}
		var workingBankIndex1 = AppServices.GetSceneAddressState().GetAddress();
		var bs = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
		// An out-of-range bank index falls back to bank 0; with no banks at all, an error is
		// logged and nothing is added.
		if (!Arrays.IsInArrayRange(workingBankIndex1.BankIndex, bs.Banks))
		{
			if (bs.Banks.Count == 0)
			{
				EZLogger.Error(StringTable.GetString(1176691242) + workingBankIndex1.BankIndex.ToString());
				return;
			}
			AppServices.GetSceneAddressState().GetAddress().BankIndex = 0;
			workingBankIndex1.BankIndex = 0;
		}

		var bank = bs.Banks[workingBankIndex1.BankIndex];
		if (string.IsNullOrEmpty(GetScene().Name))
		{
			// The default name is a string-table prefix plus the bank's new scene count, e.g. a
			// bank with 4 scenes gives the suffix 5.
			GetScene().Name = StringTable.GetString(1176691221) + (bank.Scenes.Count + 1).ToString();
		}
		bank.Scenes.Add(GetScene());
		AppServices.GetMainViewModel().UpdateListOfScenes();

		var it = new SelectSceneCommand();
		it.SetScene(GetScene());
		it.Execute();

		AppServices.GetWorkspace().WorkspaceHasChanged = true;

    }
}
