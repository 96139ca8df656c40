/*
 * Supplies the input assistant's argument formatter for NWL signatures; it ignores the signature
 * and always returns an empty string.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NWLArgumentFormatter : IInputAssistantArgumentsFormatter
	{
		public String FormatString(ISignature signature)
		{
			return "";
		}
	}
}
