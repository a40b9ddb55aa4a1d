// Stand-in for the missing hidden-string table of the laser editor: returns a placeholder made from the key; it decodes nothing.
namespace ValneVio.Laser
{
    internal static class LaserStringTable2
    {
        internal static string LoadString(int key, int start, int length) { return "s" + key; }
    }
}
