namespace ValneVio.Abstract_Classes
{
    /// <summary>
    /// Element names of a saved data mapping.
    /// </summary>
    internal static class DataMappingXML
    {
        internal const string Size = "Size";
        internal const string MinSize = "MinSize";
        internal const string MaxSize = "MaxSize";
        internal const string UseTrash = "UseTrash";
        internal const string Items = "Items";
        internal const string Item = "Item";
        internal const string Trash = "Trash";
        internal const string ColumnTitles = "ColumnTitles";
        internal const string ItemTitle = "ItemTitle";
        internal const string ItemPos = "ItemPos";
        internal const string ItemIndex = "ItemIndex";
        internal const string ItemColor = "ItemColor";
    }
}
