/*
 * Reads and writes six editor switches as bool values under a fixed sub key of the editors option
 * root. Each getter returns the stored value only when a value of type bool exists, and otherwise
 * falls back to a default, which is true for every switch except EnableCoolIntelliSense. Each
 * setter writes the value back directly, and the sub key is fetched or created anew on every
 * access.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal abstract class SmartCodingOptionsHelper
	{
		private static readonly string SUB_KEY = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";
		private static readonly string ENABLE_AUTODECLARE = "EnableAutoDeclare";
		private static readonly string ENABLE_INTELLISENSE = "EnableIntelliSense";
		private static readonly string ENABLE_COOLINTELLISENSE = "EnableCoolIntelliSense";
		private static readonly string ENABLE_AUTOFORMAT = "EnableAutoFormat";
		private static readonly string ENABLE_FBAUTONAME = "EnableFBAutoNames";
        private static readonly string ENABLE_PRECOMCHECK = "EnablePrecomCheck";

		/// <summary>
		/// Defaults to true, so pre-compile checks stay on until the option is stored as false.
		/// </summary>
		public static bool EnablePreCompileCheck
        {
            get
            {
                if (OptionKey.HasValue(ENABLE_PRECOMCHECK, typeof(bool)))
                    return (bool)OptionKey[ENABLE_PRECOMCHECK];
                else
                    return true;
            }
            set
            {
                OptionKey[ENABLE_PRECOMCHECK] = value;
            }
        }

		public static bool EnableAutoDeclare
		{
			get
			{
				if (OptionKey.HasValue(ENABLE_AUTODECLARE, typeof(bool)))
					return (bool)OptionKey[ENABLE_AUTODECLARE];
				else
					return true;
			}
			set
			{
				OptionKey[ENABLE_AUTODECLARE] = value;
			}
		}

		public static bool EnableIntelliSense
		{
			get
			{
				if (OptionKey.HasValue(ENABLE_INTELLISENSE, typeof(bool)))
					return (bool)OptionKey[ENABLE_INTELLISENSE];
				else
					return true;
			}
			set
			{
				OptionKey[ENABLE_INTELLISENSE] = value;
			}
		}

		public static bool EnableCoolIntelliSense
		{
			get
			{
				// Unlike the other switches, this one reads false when no bool value is stored.
				if (OptionKey.HasValue(ENABLE_COOLINTELLISENSE, typeof(bool)))
					return (bool)OptionKey[ENABLE_COOLINTELLISENSE];
				else
					return false;
			}
			set
			{
				OptionKey[ENABLE_COOLINTELLISENSE] = value;
			}
		}

		public static bool EnableAutoFormat
		{
			get
			{
				if (OptionKey.HasValue(ENABLE_AUTOFORMAT, typeof(bool)))
					return (bool)OptionKey[ENABLE_AUTOFORMAT];
				else
					return true;
			}
			set
			{
				OptionKey[ENABLE_AUTOFORMAT] = value;
			}
		}

		public static bool EnableFBAutoName
		{
			get
			{
				if (OptionKey.HasValue(ENABLE_FBAUTONAME, typeof(bool)))
					return (bool)OptionKey[ENABLE_FBAUTONAME];
				else
					return true;
			}
			set
			{
				OptionKey[ENABLE_FBAUTONAME] = value;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				// Uses the Editors root, whereas the display-mode and pin-group helpers keep their
				// values under the Direct root.
				return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Editors).CreateSubKey(SUB_KEY);
			}
		}
	}
}
