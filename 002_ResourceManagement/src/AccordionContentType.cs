namespace ResourceManagement
{
	/// <summary>
	/// What an accordion row shows when opened; a row left at None shows nothing.
	/// </summary>
	public enum AccordionContentType
	{
		None,
		ListItem,
		InputField
	}
}
