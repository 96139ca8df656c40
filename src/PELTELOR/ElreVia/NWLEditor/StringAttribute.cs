/*
 * Named attribute with no value checking; it only stores and returns the name it was given.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
	class StringAttribute : IAttribute
	{

		string _stName;

		public StringAttribute(string stName)
		{
			_stName = stName;
		}

		#region IAttribute Members

		public String Name
		{
			get { return _stName; }
		}

		#endregion
	}
}
