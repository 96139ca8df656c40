/*
 * Stores the online display mode as an int under a fixed sub key of the direct option root; the
 * sub key is fetched or created anew on every access.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal abstract class OnlineOptionsHelper
	{
		public static readonly string DISPLAY_MODE = "DisplayMode";

		public static readonly string SUB_KEY = "{EFD5A0D8-B437-41b2-87B6-1D745A74AD55}";

		public const int DISPLAYMODE_BINARY = 0;
		public const int DISPLAYMODE_DECIMAL = 1;
		public const int DISPLAYMODE_HEXADECIMAL = 2;
		
		public static int DisplayMode
		{
			get
			{
				// A missing value, or one not stored as int, reads as DISPLAYMODE_DECIMAL.
				if (OptionKey.HasValue(DISPLAY_MODE, typeof(int)))
					return (int)OptionKey[DISPLAY_MODE];
				else
					return DISPLAYMODE_DECIMAL;
			}
			set
			{
				OptionKey[DISPLAY_MODE] = value;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Direct).CreateSubKey(SUB_KEY);
			}
		}

		protected OnlineOptionsHelper()
			: base()
		{
		}
		
	}
}
