using System;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.InputAssistant;

namespace _3S.ElreVia.NWLEditor
{
	internal class NWLArgumentFormatter : IInputAssistantArgumentsFormatter
	{
		/// <summary>
		/// Always returns an empty string, whatever signature is passed.
		/// </summary>
		public String FormatString(ISignature signature)
		{
			return "";
		}
	}
}
