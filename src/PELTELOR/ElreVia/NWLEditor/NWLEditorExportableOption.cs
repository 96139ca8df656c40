using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.NWLEditor
{
	[TypeGuid("{54B1F615-F545-4600-8B00-D521FA39B1C0}")]
	public class NWLEditorExportableOption : IExportableOption
	{
		/// <summary>
		/// A single path element, so the option sits directly under the NWL key below the root.
		/// </summary>
		private readonly static string[] PATH = new string[]{Options.NWL_SUB_KEY};

		#region IExportableOption Members

		/// <summary>
		/// <para tack="Brief">Name of the category
		/// under which option packages are listed.</para>
		/// <para tack="Long">This name is shown as the name of
		/// the exportable option. When this name is changed,
		/// you may have to update the export package version
		/// number to ensure that other ELREVIA versions
		/// may not import outdated packages.
		/// </para>
		/// </summary>
		/// <returns>Translated Name.</returns>
		public string Name
		{
			get
			{
				// Renaming this resource changes the exported category name, which may call for a
				// new package version as noted above.
				return Strings.ExportableOption_NWLEditor;
			}
		}

		/// <summary>
		/// <para tack="Brief">Path of options in the option tree view.</para>
		/// </summary>
		/// <returns>Collection with strings describing the path.</returns>
		public IEnumerable<string> Path
		{
			get
			{
				return PATH;
			}
		}

		/// <summary>
		/// <para tack="Brief">Root of options, where Path starts.</para>
		/// </summary>
		/// <returns>Option root where to place exportable option.</returns>
		public OptionRoot Root
		{
			get
			{
				// The path is resolved from this root, so root and path must be changed together.
				return OptionRoot.NwlEditorRoot;
			}
		}

		#endregion
	}
}
