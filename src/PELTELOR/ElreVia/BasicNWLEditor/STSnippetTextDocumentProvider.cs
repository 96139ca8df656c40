/*
 * Gives the IEC text editor the text document of an ST snippet. It accepts only an action object
 * whose implementation is an ST implementation object, and returns that implementation's text
 * document.
 */
using System;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.BasicNWLEditor
{
	class STSnippetTextDocumentProvider: ITextDocumentProvider
	{
		#region ITextDocumentProvider Member

		/// <summary>
		/// Returns the text document of an action object.
		/// </summary>
		/// <param name="obj">Must have type IActionObject.</param>
		public ITextDocument GetTextDocument(IObject obj)
		{
			if (obj is IActionObject)
			{
				if (((IActionObject)obj).Implementation is ISTImplementationObject)
				{
					return ((ISTImplementationObject)((IActionObject)obj).Implementation).TextDocument;
				}
			}
			
			// Any other object, null included, ends here.
			throw new ArgumentException("Wrong type.");
		}
		
		#endregion
	}
}
