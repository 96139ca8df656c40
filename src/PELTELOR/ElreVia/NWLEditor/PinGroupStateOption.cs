using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using System;
using System.Linq;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Static class to manage states (expanded or collapsed) of pin groups
	/// For each group a value named stGuid/lIdBox/stGroupName is saved in the options
	/// </summary>
	internal abstract class PinGroupStateOption
	{
		/// <summary>
		/// Values are nested as object guid, then box id, then group name, each level a subkey of
		/// this key.
		/// </summary>
		public static readonly string SUB_KEY = "{6449F234-DF9F-4DA5-90AD-5994A6029F73}";

		/// <summary>
		/// Returns the option key containing all pin group states
		/// </summary>
		private static IOptionKey OptionKey
		{
			get
			{
				return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Direct).CreateSubKey(SUB_KEY);
			}
		}

		/// <summary>
		/// Returns the option key of guid.
		/// Creates one if not existing
		/// </summary>
		/// <param name="stGuid">Guid of the object</param>
		private static IOptionKey GetOptionKeyObjectGuid(string stGuid)
		{
			return OptionKey.CreateSubKey(stGuid);
		}

		/// <summary>
		/// The the option key of box id.
		/// Creates one if not existing
		/// </summary>
		/// <param name="stGuid">Guid of the object</param>
		/// <param name="stBoxId">Id of the box</param>
		private static IOptionKey GetOptionKeyBoxId(string stGuid, string stBoxId)
		{
			return GetOptionKeyObjectGuid(stGuid).CreateSubKey(stBoxId);
		}

		/// <summary>
		/// Retrieves a Box option value expanded or collapsed saved in the engineering options of this computer.
		/// </summary>
		/// <param name="guid">Guid of the current object.</param>
		/// <param name="lIdBox">Box id of the current Box.</param>
		/// <param name="stGroupName">Name of the current pin group</param>
		public static bool GetExpanded(Guid guid, long lIdBox, string stGroupName)
		{
			string stGuid = guid.ToString();
			string stBoxId = lIdBox.ToString();

			// A group with no stored state counts as expanded. The key is looked up twice; each
			// call creates any missing subkeys.
			return GetOptionKeyBoxId(stGuid, stBoxId).HasValue(stGroupName, typeof(bool))
					? (bool)GetOptionKeyBoxId(stGuid, stBoxId)[stGroupName]
					: true;
		}

		/// <summary>
		/// Stores a Box option value expanded or collapsed to the engineering options of this computer.
		/// </summary>
		/// <param name="guid">Guid of the current object.</param>
		/// <param name="lIdBox">Box id of the current Box.</param>
		/// <param name="stGroupName">Name of the current pin group</param>
		/// <param name="bExpanded">Value expanded or collapsed</param>
		public static void SetExpanded(Guid guid, long lIdBox, string stGroupName, bool bExpanded)
		{
			string stGuid = guid.ToString();
			string stBoxId = lIdBox.ToString();

			GetOptionKeyBoxId(stGuid, stBoxId)[stGroupName] = bExpanded;
		}

		/// <summary>
		/// Gets an array of the names all pin groups of lIdBox in guid that have a state in the option store
		/// </summary>
		public static string[] GetAllPinGroupsOfBox(Guid guid, long lIdBox)
		{
			string stGuid = guid.ToString();
			string stBoxId = lIdBox.ToString();

			return GetOptionKeyBoxId(stGuid, stBoxId).ValueNames;
		}

		/// <summary>
		/// Removes pin group stGroupName of lIdBox in guid from the option store
		/// </summary>
		public static void RemovePinGroupOfBox(Guid guid, long lIdBox, string stGroupName)
		{
			string stGuid = guid.ToString();
			string stBoxId = lIdBox.ToString();

			GetOptionKeyBoxId(stGuid, stBoxId).DeleteValue(stGroupName);
		}

		/// <summary>
		/// Gets an array of all box ids in guid that have PinGroup states in the option store
		/// </summary>
		public static long[] GetAllBoxesWithPinGroups(Guid guid)
		{
			// Subkey names are parsed back as box ids; a name that is not a valid long makes
			// long.Parse throw FormatException.
			string[] arst = GetOptionKeyObjectGuid(guid.ToString()).SubKeyNames;

			// Returns an empty array rather than null when the object has no stored boxes.
			if (arst.Any())
				return arst.Select(st => long.Parse(st)).ToArray();
			else
				return new long[] { };
		}

		/// <summary>
		/// Removes all pin groups of lBoxId in guid from the option store
		/// </summary>
		public static void RemoveAllPinGroupsOfBox(Guid stGuid, long lBoxId)
		{
			// Deletes the whole box subkey, taking every group state of that box with it.
			GetOptionKeyObjectGuid(stGuid.ToString()).DeleteSubKey(lBoxId.ToString());
		}

		/// <summary>
		/// Gets an array of all guids of objects that have PinGroup states in the option store
		/// </summary>
		public static Guid[] GetAllObjectsWithPinGroups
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

		/// <summary>
		/// Removes guid from the option store
		/// </summary>
		public static void RemoveObject(Guid stGuid)
		{
			// Removes every stored box and group state of the object in one call.
			OptionKey.DeleteSubKey(stGuid.ToString());
		}
	}
}
