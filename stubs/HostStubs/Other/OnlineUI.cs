// Stand-in for the host's online user interface (OnlineUI): online state of an editor, instance selection,
// and the dialog that prepares a value to write or force.
namespace PELTELOR.ElreVia.OnlineUI
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core.ComponentModel;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;

	/// <summary>Which application and which instance an editor shows online; InstancePath null means offline.</summary>
	public struct OnlineState
	{
		public Guid OnlineApplication { get; set; }
		public string InstancePath { get; set; }
	}

	public interface IHasOnlineMode
	{
		OnlineState OnlineState { get; set; }
	}

	public interface IHasOnlineMode2 : IHasOnlineMode
	{
		bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState);
	}

	public interface IHasOnlineMode3 : IHasOnlineMode2
	{
	}

	public interface ISupportOnlineInstancePreselection
	{
		string GetInstancePath(long nPosition);
		string GetPreselectedType(long nPosition);
	}

	public interface IOnlineUIServices
	{
		bool SelectOnlineState(int nProjectHandle, Guid objectGuid, out OnlineState onlineState);
	}

	public interface IOnlineUIServices5 : IOnlineUIServices
	{
		void BeginPreselectOnlineState(OnlineState onlineState);
		void EndPreselectOnlineState();
	}

	/// <summary>
	/// Chooses the online state of an editor that is opened while logged in: a preselected state when
	/// one is pending, else the first application logged in to (the online manager registered in the
	/// component model) with "application name.object name" as instance path.
	/// </summary>
	public class OnlineUIServices : IOnlineUIServices5
	{
		private OnlineState? _preselected;

		public void BeginPreselectOnlineState(OnlineState onlineState)
		{
			_preselected = onlineState;
		}

		public void EndPreselectOnlineState()
		{
			_preselected = null;
		}

		/// <summary>True while a preselected state is pending (between BeginPreselectOnlineState and EndPreselectOnlineState).</summary>
		public bool IsPreselecting
		{
			get { return _preselected.HasValue; }
		}

		public bool SelectOnlineState(int nProjectHandle, Guid objectGuid, out OnlineState onlineState)
		{
			if (_preselected.HasValue)
			{
				onlineState = _preselected.Value;
				return true;
			}
			onlineState = new OnlineState();
			OnlineManager onlineManager = ComponentModel.Singleton.GetSharedInstance(typeof(IOnlineManager), false) as OnlineManager;
			IObjectManager8 objectManager = (IObjectManager8)ComponentModel.Singleton.GetSharedInstance(typeof(IObjectManager8), false);
			if (onlineManager == null)
			{
				return false;
			}
			foreach (OnlineApplication app in onlineManager.Applications)
			{
				IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, objectGuid);
				if (mos == null)
				{
					return false;
				}
				onlineState.OnlineApplication = app.ApplicationGuid;
				onlineState.InstancePath = app.Name + "." + mos.Name;
				return true;
			}
			return false;
		}
	}

	public interface IChangeForceValueService
	{
		bool Invoke(string stExpression, string stType, string stCurrentValue, ref object oPreparedValue, bool bForced);
	}

	public interface IChangeForceValueService2 : IChangeForceValueService
	{
		bool Invoke(string stExpression, ICompiledType type, string stCurrentValue, ref object oPreparedValue, bool bForced, Guid application);
	}

	/// <summary>A plain dialog: shows the current value and takes a new prepared value (or an unforce request).</summary>
	public class ChangeForceValueService : IChangeForceValueService2
	{
		public bool Invoke(string stExpression, string stType, string stCurrentValue, ref object oPreparedValue, bool bForced)
		{
			return Show(stExpression, stType, null, stCurrentValue, ref oPreparedValue, bForced);
		}

		public bool Invoke(string stExpression, ICompiledType type, string stCurrentValue, ref object oPreparedValue, bool bForced, Guid application)
		{
			return Show(stExpression, type != null ? type.ToString() : string.Empty, type, stCurrentValue, ref oPreparedValue, bForced);
		}

		private static bool Show(string stExpression, string stType, ICompiledType type, string stCurrentValue, ref object oPreparedValue, bool bForced)
		{
			using (Form form = new Form())
			{
				form.Text = stExpression + " : " + stType;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(360, 150);
				Label current = new Label { Text = "Current value: " + stCurrentValue, Bounds = new Rectangle(10, 10, 340, 20) };
				RadioButton prepare = new RadioButton { Text = "Prepare a new value:", Bounds = new Rectangle(10, 35, 150, 20), Checked = true };
				TextBox value = new TextBox { Bounds = new Rectangle(165, 35, 185, 20), Text = oPreparedValue != null && !(oPreparedValue == PreparedValues.Unforce || oPreparedValue == PreparedValues.UnforceAndRestore) ? FormatValue(oPreparedValue) : string.Empty };
				RadioButton unforce = new RadioButton { Text = "Release the force", Bounds = new Rectangle(10, 60, 340, 20), Enabled = bForced };
				RadioButton unforceRestore = new RadioButton { Text = "Release the force and restore the value", Bounds = new Rectangle(10, 85, 340, 20), Enabled = bForced };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(190, 115, 75, 25) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(275, 115, 75, 25) };
				form.Controls.AddRange(new Control[] { current, prepare, value, unforce, unforceRestore, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				while (form.ShowDialog() == DialogResult.OK)
				{
					if (unforce.Checked)
					{
						oPreparedValue = PreparedValues.Unforce;
						return true;
					}
					if (unforceRestore.Checked)
					{
						oPreparedValue = PreparedValues.UnforceAndRestore;
						return true;
					}
					object parsed;
					if (TryParse(value.Text, type, out parsed))
					{
						oPreparedValue = parsed;
						return true;
					}
					MessageBox.Show(form, "'" + value.Text + "' is no valid value of type " + stType + ".");
				}
				return false;
			}
		}

		private static string FormatValue(object value)
		{
			if (value is bool)
			{
				return (bool)value ? "TRUE" : "FALSE";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads an IEC literal of the given type: TRUE/FALSE, an integer, a real or a string.</summary>
		private static bool TryParse(string stText, ICompiledType type, out object value)
		{
			value = null;
			string st = (stText ?? string.Empty).Trim();
			TypeClass typeClass = type != null ? type.Class : TypeClass.None;
			switch (typeClass)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					if (st.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || st == "1")
					{
						value = true;
					}
					else if (st.Equals("FALSE", StringComparison.OrdinalIgnoreCase) || st == "0")
					{
						value = false;
					}
					return value != null;
				case TypeClass.Real:
				case TypeClass.LReal:
					double d;
					// Underscores between digits and typed forms such as REAL#1.5 are rejected
					// here. IEC 61131-3 allows both in a real literal.
					if (double.TryParse(st, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					{
						value = d;
					}
					return value != null;
				case TypeClass.String:
				case TypeClass.WString:
					// Either quote mark is stripped for both STRING and WSTRING, $ escapes are
					// kept as typed, and text without matching quotes is taken as it stands. So
					// this branch always succeeds, while an IEC 61131-3 string literal needs its
					// quotes.
					value = st.Length >= 2 && (st[0] == '\'' || st[0] == '"') && st[st.Length - 1] == st[0] ? st.Substring(1, st.Length - 2) : st;
					return true;
				default:
					long l;
					// A typed literal such as INT#5 has a prefix that is not a number, so it falls
					// through to long.TryParse, which fails and rejects it. IEC 61131-3 allows
					// typed literals.
					int hash = st.IndexOf('#');
					if (hash > 0)
					{
						int radix;
						if (int.TryParse(st.Substring(0, hash), out radix) && (radix == 2 || radix == 8 || radix == 16))
						{
							try
							{
								value = Convert.ToInt64(st.Substring(hash + 1).Replace("_", string.Empty), radix);
							}
							catch (FormatException)
							{
							}
							return value != null;
						}
					}
					if (long.TryParse(st.Replace("_", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
					{
						value = l;
					}
					return value != null;
			}
		}
	}
}
