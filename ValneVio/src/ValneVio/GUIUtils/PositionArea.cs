namespace ValneVio.GUIUtils
{
    /// <summary>
    /// The part of a PositionUC that caught the mouse press.
    /// </summary>
    public enum PositionArea
    {
        NONE,
        VERTICALSCROLLBARCAUGHT,
        HORIZONTALSCROLLBARCAUGHT,
        VIRTUALBACKGROUNDCAUGHT
    }
}
