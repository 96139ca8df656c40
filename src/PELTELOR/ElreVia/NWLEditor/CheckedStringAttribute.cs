using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Implementation for a string value attribute with custom value checking.
	/// </summary>
	class CheckedStringAttribute : ICheckedAttribute
	{
		private string _name;
		private string _description;
		private System.Version _requiredCompilerVersion;
		private AttributeScope _scope;


		/// <summary>
		/// Initializes a new instance of the <see cref="NWLEditor.CheckedStringAttribute"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="requiredCompilerVersion">The required compiler version. May be <see langword="null"/>.</param>
		/// <param name="scope">The scope.</param>
		public CheckedStringAttribute(string name, string description, System.Version requiredCompilerVersion, AttributeScope scope)
		{
			// All values are stored as given with no checks; a null name would later be formatted
			// into the error message as empty.
			_name = name;
			_description = description;
			_requiredCompilerVersion = requiredCompilerVersion;
			_scope = scope;
		} 


		#region ICheckedAttribute Members

		/// <summary>
		/// The reasonable description of this attribute.
		/// </summary>
		public string Description
		{
			get { return _description; }
		}

		/// <summary>
		/// When this value is not <see langword="null"/> and the compiler version during compilation is lower than this version, 
		/// this attribute is be treated as an unknown attribute.
		/// </summary>
		public System.Version RequiredCompilerVersion
		{
			// Null means no minimum version, so the attribute is known to every compiler.
			get { return _requiredCompilerVersion; }
		}

		/// <summary>
		/// A bit combination of Compilation and EditTime in which this attribute is effective.
		/// </summary>
		public AttributeScope Scope
		{
			// Taken from the constructor unchanged; the pin group attribute passes only EditTime.
			get { return _scope; }
		}

		/// <summary>
		/// Determines whether the specified <paramref name="value"/> is valid for this attribute in the specified <paramref name="scope"/>.
		/// </summary>
		/// <param name="value">The value of this attribute.</param>
		/// <param name="scope">The scope. Normally this is <see cref="AttributeScope"/>.<see cref="AttributeScope.Compilation"/> in the context
		/// of regular compilations and <see cref="AttributeScope"/>.<see cref="AttributeScope.EditTime"/> in the context of e. g. Intellisense.</param>
		/// <param name="signature">If an object with a signature is attributed (e. g. parameter/method/property),
		/// the signature of the object is transfered, otherwise this value is <see langword="null"/>.</param>
		/// <param name="variable">If a variable is attibuted, the signature of the variable is transfered, otherwise this value is <see langword="null"/>.</param>
		/// <param name="error">On return: If the value is not valid, an error message is transfered, otherwise <see cref="F:System.String.Empty"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the attribute is valid for this scope; otherwise, <see langword="false"/>.
		/// </returns>
		public bool CheckValue(string value, AttributeScope scope, PELTELOR.ElreVia.Core.LanguageModel.ISignature signature,
			PELTELOR.ElreVia.Core.LanguageModel.IVariable variable, out string error)
		{
			// Null, empty and whitespace-only values are all rejected; the scope, signature and
			// variable are not consulted, so any other text passes in every scope.
			if (string.IsNullOrWhiteSpace(value))
			{
				// The message names the attribute so the user can tell which one is empty.
				error = string.Format(Strings.AttributeEmpty, Name);
				return false;
			}

			// Callers get an empty string rather than null on success, as the out parameter
			// contract promises.
			error = string.Empty;
			return true;
		}

		#endregion

		#region IAttribute Members

		/// <summary>
		/// The case insensitive name of the attribute
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		#endregion

	}
}
