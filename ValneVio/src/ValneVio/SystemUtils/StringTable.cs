// Stand-in for the missing hidden-string table: returns a placeholder made from the key (a valid XML name); it decodes nothing.
public static class StringTable
{
    public static string Get(int key) { return "s" + key; }
    public static string GetString(int key) { return Get(key); }
    public static string hr(int key) { return Get(key); }
    public static string aft(int key) { return Get(key); }
    public static string DecryptS(int key) { return Get(key); }
}
