namespace ValneVio.MIDI
{
    /// <summary>
    /// Kind of a MIDI event; the number is what EventLoader saves. 0 is not a valid type.
    /// </summary>
    public enum EventType
    {
        None = 0,
        Note,
        ControlModeChange,
        PitchBlend,
        Time,
        Other
    }

    /// <summary>
    /// MIDI time code frame rate, as the driver reports it.
    /// </summary>
    public enum TimeFramesType
    {
        _24Frame = 0,
        _25Frame = 1,
        _29_97Frame = 2,
        _30Frame = 3
    }
}

namespace ValneVio.MIDI
{
    /// <summary>
    /// Parts of a device's display name. NameSeparator is two characters: Device(string) skips two.
    /// </summary>
    internal static class Def
    {
        internal const string NameSeparator = ": ";
        internal const string NameStatusSeparator = " - ";
        internal const string Connected = "connected";
        internal const string Disconnected = "disconnected";
    }
}
