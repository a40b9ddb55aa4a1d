namespace ValneVio.WPF.GUI.ListWithItem
{
    /// <summary>
    /// Element and attribute names ListWithItems uses to save and load its items.
    /// </summary>
    public static class XmlNames
    {
        public const string Item = "Item";
        public const string Type = "Type";
        public const string Title = "Title";
    }
}
