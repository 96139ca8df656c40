using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using System;
using System.Linq;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Per-object editor view settings, keyed by the object guid below this key.
	/// </summary>
	internal abstract class OptionsEditorView
    {
        public static readonly string SUB_KEY = "{6C1303D4-057D-44B9-A260-B46562675D4E}";

        private static readonly string ZOOM_FACTOR = "ZoomFactor";

        /// <summary>
        /// Returns the option key containing all editor view settings
        /// </summary>
        private static IOptionKey OptionKey
        {
            get
            {
                return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Direct).CreateSubKey(SUB_KEY);
            }
        }
        private static IOptionKey GetOptionKeyObjectGuid(string stGuid)
        {
            return OptionKey.CreateSubKey(stGuid);
        }

        /// <summary>
        ///  Retrieves the editor view zoom factor save in the option storage for the object with the specified GUID
        /// </summary>
        /// <returns>the zoom factor</returns>
        public static float GetZoomFactor(Guid guid)
        {
            string stGuid = guid.ToString();
            float fZoomFactor = 1;

            // Only a value stored as float is used; otherwise the zoom factor defaults to 1,
            // meaning 100 percent.
            if (GetOptionKeyObjectGuid(stGuid).HasValue(ZOOM_FACTOR, typeof(float)))
                return (float)GetOptionKeyObjectGuid(stGuid)[ZOOM_FACTOR];
            else
                return fZoomFactor;
        }

        /// <summary>
        /// Store the editor view zoom factor in the option storage for the object with the specified GUID
        /// </summary>
        public static void SetZoomFactor(Guid guid, float fZoomFactor)
        {
            string stGuid = guid.ToString();

            // Creates the object subkey on first write, so the object then appears in
            // GetAllEditorViews.
            GetOptionKeyObjectGuid(stGuid)[ZOOM_FACTOR] = fZoomFactor;
        }

        /// <summary>
        /// Removes guid from the option store
        /// </summary>
        public static void RemoveObject(Guid stGuid)
        {
            // Deletes all view settings of the object, not just the zoom factor.
            OptionKey.DeleteSubKey(stGuid.ToString());
        }

		/// <summary>
		/// Gets an array of all guids of objects that have editor view settings in the option store
		/// </summary>
		public static Guid[] GetAllEditorViews
		{
			get
			{
				string[] arst = OptionKey.SubKeyNames;
				if (arst.Any())
					return arst.Select(stGuid => Guid.Parse(stGuid)).ToArray();
				else
					return new Guid[] { };
			}
		}
	}
}
