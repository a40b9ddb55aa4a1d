namespace ValneVio.WPF.GUI.TreeNamespace
{
    /// <summary>
    /// What a TreeAction reports about its node: the user asked to edit it, or its visibility changed.
    /// </summary>
    public enum TreeActionType
    {
        Edit,
        VisibleChanged
    }
}
