namespace ValneVio.Ethernet
{
    /// <summary>Whether a network adapter is up.</summary>
    public enum Connection { disconnected, connected }

    /// <summary>State of a TCP socket's connection.</summary>
    public enum ConnectionState { NotConnected, Connecting, Connected }
}
