using System.Collections.Generic;

/// <summary>
/// An ArtNet partition, partition of one serial
/// </summary>
public sealed class UniverseMapping
{
    /// <summary>
    /// The serial for which the partition is defined
    /// </summary>
    private int serial = -1;

	/// <summary>
	/// Indexes of the boards that are in the partition
	/// </summary>
	private List<int> boardIndexes = new List<int>();

	/// <summary>
	/// Universes of the boards in the partition
	/// </summary>
	private List<int> universes = new List<int>();

    /// <summary>
    /// Get serial for which the partition is valid
    /// </summary>
    /// <returns>Serial for which the partition is valid</returns>
    public int GetUniverse()
	{
		// The value read and written here is the serial field, whatever the method name says.
		return serial;
	}

    /// <summary>
    /// Set serial for which the partition is valid
    /// </summary>
    /// <param name="SerialOut">Serial of the partition</param>
    public void SetUniverse(int SerialOut)
	{
		serial = SerialOut;
	}

    /// <summary>
    /// Indexes of the boards that are in the partition
    /// </summary>
    /// <returns>Indexes of the boards that are in the partition</returns>
    public List<int> GetChannels()
	{
		return boardIndexes;
	}

	public void SetChannels(List<int> value)
	{
		boardIndexes = value;
	}

	public List<int> GetSecondaryChannels()
	{
		return universes;
	}

	public void SetSecondaryChannels(List<int> value)
	{
		universes = value;
	}

	/// <summary>
	/// Create a copy of this partition.
	/// </summary>
	/// <returns>Copy of this partition</returns>
	public UniverseMapping Clone()
	{
		// Copies list contents element by element, so the clone does not share lists with the
		// source.
		var MyClone = new UniverseMapping();
		MyClone.SetUniverse(GetUniverse());
		GetChannels().ForEach(delegate (int ddIndex)
		{
			MyClone.GetChannels().Add(ddIndex);
		});
		GetSecondaryChannels().ForEach(delegate (int universe)
		{
			MyClone.GetSecondaryChannels().Add(universe);
		});


		return MyClone;
	}

}
