// Stand-in for the host's option storage (hierarchical option keys and values, option pages).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Options
{
	public enum OptionRoot
	{
		Direct,
		ApplicationData,
		CurUserNonRoaming,
		Editors,
		NwlEditorRoot
	}

	/// <summary>
	/// What is selected after an element was inserted: 0 the network (or IL line), 1 the new
	/// element; the options page offers these two and the stored value must not exceed NextElement.
	/// </summary>
	public enum AIS
	{
		NoSelection,
		NextElement
	}

	public enum NetworkContent
	{
		Empty,
		Object,
		ObjectAtRightBottomCorner
	}

	public enum FitMethod
	{
		CutOnce,
		CutTwice
	}

	public interface IOptionKey
	{
		string Name { get; }

		object this[string stValueName] { get; set; }

		bool HasValue(string stValueName, Type type);

		IOptionKey CreateSubKey(string stName);

		void DeleteSubKey(string stName);

		void DeleteValue(string stValueName);

		string[] SubKeyNames { get; }

		string[] ValueNames { get; }
	}

	public class OptionEventArgs : EventArgs
	{
		public OptionEventArgs(IOptionKey optionKey)
		{
			OptionKey = optionKey;
		}

		public IOptionKey OptionKey { get; private set; }
	}

	public delegate void OptionEventHandler(object sender, OptionEventArgs e);

	public interface IOptionStorage
	{
		IOptionKey GetRootKey(OptionRoot root);

		event OptionEventHandler OptionChanged;
	}

	public interface IOptionEditor
	{
		OptionRoot OptionRoot { get; }

		string Name { get; }

		string Description { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		Control CreateControl();

		bool Save(Control control, ref string stMessage, ref Control failedControl);
	}

	public interface IExportableOption
	{
		string Name { get; }

		IEnumerable<string> Path { get; }

		OptionRoot Root { get; }
	}

	/// <summary>Keeps the option keys in memory, one tree per root.</summary>
	public class OptionStorage : IOptionStorage
	{
		private readonly Dictionary<OptionRoot, OptionKey> _roots = new Dictionary<OptionRoot, OptionKey>();

		public event OptionEventHandler OptionChanged;

		public IOptionKey GetRootKey(OptionRoot root)
		{
			// The network editor's root is the user's root, where its options page keeps its keys.
			if (root == OptionRoot.NwlEditorRoot)
				root = OptionRoot.CurUserNonRoaming;
			OptionKey key;
			if (!_roots.TryGetValue(root, out key))
				_roots[root] = key = new OptionKey(this, root.ToString());
			return key;
		}

		internal void RaiseOptionChanged(IOptionKey key)
		{
			if (OptionChanged != null)
				OptionChanged(this, new OptionEventArgs(key));
		}
	}

	public class OptionKey : IOptionKey
	{
		private readonly OptionStorage _storage;
		private readonly string _stName;
		private readonly Dictionary<string, OptionKey> _subKeys = new Dictionary<string, OptionKey>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public OptionKey(OptionStorage storage, string stName)
		{
			_storage = storage;
			_stName = stName;
		}

		public string Name
		{
			get { return _stName; }
		}

		/// <summary>Reading a missing value gives null; writing raises OptionChanged.</summary>
		public object this[string stValueName]
		{
			get
			{
				object value;
				return _values.TryGetValue(stValueName, out value) ? value : null;
			}
			set
			{
				_values[stValueName] = value;
				_storage.RaiseOptionChanged(this);
			}
		}

		public bool HasValue(string stValueName, Type type)
		{
			object value;
			if (!_values.TryGetValue(stValueName, out value) || value == null)
				return false;
			return type == null || type.IsInstanceOfType(value);
		}

		/// <summary>Opens the sub key, creating it when it does not exist yet.</summary>
		public IOptionKey CreateSubKey(string stName)
		{
			OptionKey key = this;
			foreach (string stPart in stName.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				OptionKey sub;
				if (!key._subKeys.TryGetValue(stPart, out sub))
					key._subKeys[stPart] = sub = new OptionKey(_storage, stPart);
				key = sub;
			}
			return key;
		}

		public void DeleteSubKey(string stName)
		{
			if (_subKeys.Remove(stName))
				_storage.RaiseOptionChanged(this);
		}

		public void DeleteValue(string stValueName)
		{
			if (_values.Remove(stValueName))
				_storage.RaiseOptionChanged(this);
		}

		public string[] SubKeyNames
		{
			get { return new List<string>(_subKeys.Keys).ToArray(); }
		}

		public string[] ValueNames
		{
			get { return new List<string>(_values.Keys).ToArray(); }
		}
	}
}
