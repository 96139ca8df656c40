namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Container for static string instances representing keys of IDS_ONLINEHELP resource strings.
	/// Use proper equality comparison (==, string.Equals, string.Compare) to compare resource strings with the following constants.
	/// </summary>
	public static class OnlineHelpTopics
	{
        /// <summary>
        /// The form is help file, then "::", then the page path inside it.
        /// </summary>
        internal static readonly string CTRL_NWL_EDITOR = "ELREVIA_Safety.chm::/sil3_fbd_editor.htm";
	}
}
