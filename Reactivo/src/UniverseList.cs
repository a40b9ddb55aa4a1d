using System.Collections.Generic;

/// <summary>
/// Container of universe mappings
/// </summary>
public sealed class UniverseList
{
    /// <summary>
    /// List of mappings
    /// </summary>
    private System.Collections.Generic.List<UniverseMapping> BankScenes = new System.Collections.Generic.List<UniverseMapping>();

    /// <summary>
    /// Get mappings list
    /// </summary>
    /// <returns>Mappings list</returns>
    public System.Collections.Generic.List<UniverseMapping> GetUniverses()
    {
        return BankScenes;
    }

    /// <summary>
    /// Set mappings list
    /// </summary>
    /// <param name="value">Mappings list</param>
    public void SetUniverses(System.Collections.Generic.List<UniverseMapping> value)
    {
        BankScenes = value;
    }

    /// <summary>
    /// Indexer for easier accessing the list of mappings
    /// </summary>
    /// <param name="index">Index of the mapping we wish to read/write</param>
    /// <returns>Mapping at the index</returns>
    public UniverseMapping this[int index]
    {
        get
        {
            return GetUniverses()[index];
        }
        set
        {
            GetUniverses()[index] = value;
        }
    }

    /// <summary>
    /// Create a deep copy of this container
    /// </summary>
    /// <returns>Clone of this container</returns>
    public UniverseList Clone()
    {
        // Deep copy: each mapping is cloned, not shared.
        var MyClone = new UniverseList();

        GetUniverses().ForEach(delegate (UniverseMapping nextManager)
        {
            MyClone.GetUniverses().Add(nextManager.Clone());
        });
        return MyClone;

    }



    /// <summary>
    /// Create mappings from the list of serials
    /// </summary>
    /// <param name="serials">Serials</param>
    public void LoadUniverses(List<int> serials)
    {
        // Replaces every existing mapping; one empty mapping is made per serial, in input order.
        GetUniverses().Clear();
        for (var i = 0; i < serials.Count; i++)
        {
            var SM = new UniverseMapping();
            SM.SetUniverse(serials[i]);
            GetUniverses().Add(SM);
        }

    }

    /// <summary>
    /// Clear this container
    /// </summary>
    public void ClearUniverses()
    {
        GetUniverses().Clear();
    }
}
