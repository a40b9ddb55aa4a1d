namespace ValneVio.WPF.GUI
{
	/// <summary>
	/// The sender is the list item that raised the event.
	/// </summary>
	public delegate void CustomListItemEventHandler(CustomListItem sender);
}
