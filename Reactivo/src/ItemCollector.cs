/// <summary>
/// Frame sink whose Submit appends every node from the session timer to its list and then sets
/// loaded, telling readers the list is filled; the list is not cleared, so a second Submit appends
/// the nodes again.
/// </summary>
internal sealed class ItemCollector : IFrameSink
{
    private bool loaded;

    private System.Collections.Generic.List<DeviceEntry> items = new System.Collections.Generic.List<DeviceEntry>();

    public ItemCollector()
    {
    }

    public bool IsLoaded()
    {
        return loaded;
    }

    private void SetLoaded(bool value)
    {
        loaded = value;
    }

    public System.Collections.Generic.List<DeviceEntry> GetItems()
    {
        return items;
    }

    public void Submit(RenderSession session)
    {
        foreach (DeviceEntry entry in session.GetTimer().GetNodes())
        {
            GetItems().Add(entry);
        }

        SetLoaded(true);
    }
}
