using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Implementation for providing attributes for this POU-language
	/// </summary>
	[TypeGuid("{7339C960-A050-4390-9C19-C23D813BDD95}")]
	class NWLEditorAttributeProvider : IAttributeProvider
	{
		/// <summary>
		/// NWL attribute.
		/// </summary>
		public static readonly CheckedStringAttribute ATTRIBUTE_PIN_GROUP =
			new CheckedStringAttribute("pingroup",
				Strings.AttributePinGroupDesc,
				null,
				AttributeScope.EditTime
			);
		
		/// <summary>
		/// Language attribute.
		/// </summary>
		public static readonly StringAttribute ATTRIBUTE_DATA_FLOW = new StringAttribute("dataflow");

		/// <summary>
		/// A list of attributes.
		/// </summary>
		private LList<IAttribute> _attributes = new LList<IAttribute>();


		/// <summary>
		/// Initializes a new instance of <see cref="NWLEditorAttributeProvider"/> class.
		/// </summary>
		public NWLEditorAttributeProvider()
		{
			// The order of adding is the order in which the attributes are enumerated to callers.
			_attributes.Add(ATTRIBUTE_PIN_GROUP);
			_attributes.Add(ATTRIBUTE_DATA_FLOW);
		}

		#region IAttributeProvider Members

		/// <summary>
		/// An enumeration of all attributes recognized by the language extensions.
		/// </summary>
		public IEnumerable<IAttribute> ProvidedAttributes
		{
			// The internal list is handed out directly; every provider instance exposes the same
			// two shared attribute objects.
			get { return _attributes; }
		}

		#endregion
	}
}
