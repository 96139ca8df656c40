namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// String resources provided as a class
	/// </summary>
	abstract class AdStrings
	{

		#region Resources

		/// <summary>
		/// Description of commands category
		/// </summary>
		/// <returns>See <see cref="Strings.NWLCommandCategory_Description"/> for details.</returns>
		public static string CommandCategoryDescription //NWLCommandCategory_Description
		{
			get
			{
				// Each property only forwards to the generated resource class, so the text follows
				// the current UI culture at the time of the call.
				return Strings.NWLCommandCategory_Description;
			}
		} //CommandCategoryDescription


		/// <summary>
		/// Name of commands category
		/// </summary>
		/// <returns>See <see cref="Strings.NWLCommandCategory_Name"/> for details.</returns>
		public static string CommandCategoryName //NWLCommandCategory_Name
		{
			get
			{
				// The category name is read on every access, not cached, so a culture switch is
				// picked up without restarting.
				return Strings.NWLCommandCategory_Name;
			}
		} //CommandCategoryName


		/// <summary>
		/// Value for parameter Description
		/// </summary>
		/// <returns>See <see cref="Strings.NWLFunctionBlocksCategory_Description"/> for details.</returns>
		public static string FunctionBlocksCategoryDescription //NWLFunctionBlocksCategory_Description
		{
			get
			{
				return Strings.NWLFunctionBlocksCategory_Description;
			}
		} //FunctionBlocksCategoryDescription


		/// <summary>
		/// Value for parameter Name
		/// </summary>
		/// <returns>See <see cref="Strings.NWLFunctionBlocksCategory_Name"/> for details.</returns>
		public static string FunctionBlocksCategoryName //NWLFunctionBlocksCategory_Name
		{
			get
			{
				// This name and the description below label the function block group, separate
				// from the commands group above.
				return Strings.NWLFunctionBlocksCategory_Name;
			}
		} //FunctionBlocksCategoryName


		/// <summary>
		/// Description of NWL POU Editor factory
		/// </summary>
		/// <returns>See <see cref="Strings.NWLPOUEditorFactory_Description"/> for details.</returns>
		public static string POUEditorFactoryDescription //NWLPOUEditorFactory_Description
		{
			get
			{
				return Strings.NWLPOUEditorFactory_Description;
			}
		} //POUEditorFactoryDescription


		/// <summary>
		/// Name of NWL POU Editor factory
		/// </summary>
		/// <returns>See <see cref="Strings.NWLPOUEditorFactory_Name"/> for details.</returns>
		public static string POUEditorFactoryName //NWLPOUEditorFactory_Name
		{
			get
			{
				// Name and description of the editor factory come from the same resource set, so
				// they are translated together.
				return Strings.NWLPOUEditorFactory_Name;
			}
		} //POUEditorFactoryName


		/// <summary>
		/// Description for NWLEditor options
		/// </summary>
		/// <returns>See <see cref="Strings.OptionEditor_Description"/> for details.</returns>
		public static string OptionEditorDescription //OptionEditor_Description
		{
			get
			{
				// Shown as the description of the options page that the exportable option also
				// points to.
				return Strings.OptionEditor_Description;
			}
		} //OptionEditorDescription


		/// <summary>
		/// Name for NWLEditor options
		/// </summary>
		/// <returns>See <see cref="Strings.OptionEditor_Name"/> for details.</returns>
		public static string OptionEditorName //OptionEditor_Name
		{
			get
			{
				// Used as the caption of the options page; changing the resource changes what
				// users see in the option tree.
				return Strings.OptionEditor_Name;
			}
		} //OptionEditorName

		#endregion


	}//class AdStrings
}//namespace PELTELOR.ElreVia.NWLEditor
