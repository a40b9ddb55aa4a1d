/// <summary>
/// Stand-in for the program's missing table of UI strings: it decodes nothing and returns the key itself.
/// </summary>
internal static class StringCollection
{
    public static string Get(string key)
    {
        return key;
    }
}
