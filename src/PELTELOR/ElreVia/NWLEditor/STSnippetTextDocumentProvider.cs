namespace PELTELOR.ElreVia.NWLEditor
{
	using System;

	using PELTELOR.ElreVia.ActionObject;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECTextEditor;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.STObject;

	/// <summary>
	/// Type needed to get the STSnippet TextDocument
	/// </summary>
	internal class STSnippetTextDocumentProvider : PELTELOR.ElreVia.IECTextEditor.ITextDocumentProvider
	{
		#region Interface implementations (ITextDocumentProvider)

		/// <summary>
		/// Extracts the text document of action from IActionObject
		/// </summary>
		/// <param name="obj">The action object to extract the text document from</param>
		/// <returns>The extracted text document</returns>
		public ITextDocument GetTextDocument(PELTELOR.ElreVia.Core.Objects.IObject obj)
		{
			// An object that is not an action object and an action object with a non-ST
			// implementation both end in the ArgumentException below.
			IActionObject actionObj = obj as IActionObject;

			if (actionObj != null)
				if (actionObj.Implementation is ISTImplementationObject)
					return ((ISTImplementationObject) actionObj.Implementation).TextDocument;

			throw new ArgumentException("Wrong type.");
		}
		#endregion
	}
}
