namespace ValneVio.WPF.GUI
{
	/// <summary>
	/// The sender is the list item that raised the event.
	/// </summary>
	public delegate void CustomListItemEventHandler(CustomListItem sender);

	/// <summary>
	/// Asked before deleting; a handler vetoes by setting result to false.
	/// </summary>
	public delegate void DCLIEventHandlerWithReturnBool(ref bool result, CustomListItem sender);
}
