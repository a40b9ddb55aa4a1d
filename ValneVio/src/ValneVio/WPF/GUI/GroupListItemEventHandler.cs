namespace ValneVio.WPF.GUI
{
	/// <summary>
	/// The sender is the group list item that raised the event.
	/// </summary>
	public delegate void GroupListItemEventHandler(GroupListItem sender);
}
