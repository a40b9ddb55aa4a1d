namespace ValneVio.Laser
{
    /// <summary>
    /// Four-byte signatures of the laser file formats (the one ILDAImporter checks for).
    /// </summary>
    internal static class Resources
    {
        internal const string Ild = "ILDA";
    }
}
