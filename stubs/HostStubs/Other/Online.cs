// Stand-in for the host's online layer (Core.Online, OnlineUI): a device the start logs in to and out of.
// Logged in, each watched variable holds its declared initial value (else its type's initial value);
// values change only when prepared values are written or forced. Nothing of the program is computed.
namespace PELTELOR.ElreVia.Core.Online
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Core.LanguageModel;

	public enum VarRefState
	{
		NotYetKnown = 0,
		Suspended = 1,
		Good = 2,
		Ok = Good,
		Valid = Good,
		NormalValue = Good,
		TempValue = 3
	}

	public static class PreparedValues
	{
		public static readonly object Unforce = new object();
		public static readonly object UnforceAndRestore = new object();
	}

	public delegate void OnlineVarRefEventHandler(IOnlineVarRef onlineVarRef);

	public class OnlineEventArgs : EventArgs
	{
		public OnlineEventArgs(Guid guidObject)
		{
			GuidObject = guidObject;
		}

		public Guid GuidObject { get; private set; }
	}

	public interface IMonitoringExpression
	{
		IVarRef VarRef { get; }
	}

	public interface IOnlineVarRef
	{
		VarRefState State { get; }
		object Value { get; }
		IExpression Expression { get; }
		bool Forced { get; }
		object PreparedValue { get; set; }
		event OnlineVarRefEventHandler Changed;
		void SuspendMonitoring();
		void ResumeMonitoring();
		void Release();
	}

	public interface IOnlineVarRef6 : IOnlineVarRef
	{
		bool FlowControl { get; }
		bool Writeable { get; }
		IMonitoringExpression GetMonitoringExpression();
	}

	public interface IOnlineApplication
	{
		ApplicationState ApplicationState { get; }
	}

	public interface IOnlineApplication12 : IOnlineApplication
	{
		bool FlowControlEnabled { get; }
	}

	public interface IOnlineManager
	{
		event EventHandler<OnlineEventArgs> ApplicationStateChanged;
		IOnlineApplication GetApplication(Guid applicationGuid);
		IOnlineVarRef CreateWatch(IVarRef varRef);
		IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] varRefs);
	}

	/// <summary>A logged-in application of the stand-in device. It runs no code, so it reports Stop.</summary>
	public class OnlineApplication : IOnlineApplication12
	{
		public OnlineApplication(Guid applicationGuid, string name)
		{
			ApplicationGuid = applicationGuid;
			Name = name;
			ApplicationState = ApplicationState.Stop;
		}

		public Guid ApplicationGuid { get; private set; }
		public string Name { get; private set; }
		public ApplicationState ApplicationState { get; internal set; }
		public bool FlowControlEnabled { get; set; }
		/// <summary>Current value of each variable, by its address (or its watch expression text).</summary>
		internal Dictionary<string, object> Values = new Dictionary<string, object>();
		internal Dictionary<string, bool> ForcedValues = new Dictionary<string, bool>();
		/// <summary>The value a variable had when it was forced, restored by UnforceAndRestore.</summary>
		internal Dictionary<string, object> ValuesBeforeForce = new Dictionary<string, object>();
	}

	public class MonitoringExpression : IMonitoringExpression
	{
		public MonitoringExpression(IVarRef varRef)
		{
			VarRef = varRef;
		}

		public IVarRef VarRef { get; private set; }
	}

	/// <summary>A watch on one variable of a logged-in application.</summary>
	public class OnlineVarRef : IOnlineVarRef6
	{
		private readonly OnlineManager _manager;
		private readonly OnlineApplication _app;
		private readonly string _key;
		private bool _suspended = true;
		private bool _released;
		private object _preparedValue;

		internal OnlineVarRef(OnlineManager manager, OnlineApplication app, IVarRef varRef)
		{
			_manager = manager;
			_app = app;
			VarRef = varRef;
			Expression = varRef.WatchExpression;
			// one value per variable: by its address where the language model gives one, else by the expression text
			IAbsoluteAddressInfo address = varRef.AddressInfo as IAbsoluteAddressInfo;
			_key = address != null ? "@" + address.Area + ":" + address.Offset : Expression.ToString().ToUpperInvariant();
			if (!_app.Values.ContainsKey(_key))
			{
				_app.Values[_key] = DeclaredValue(Expression) ?? InitialValue(Expression.Type);
			}
		}

		public IVarRef VarRef { get; private set; }
		public IExpression Expression { get; private set; }
		public event OnlineVarRefEventHandler Changed;

		public VarRefState State
		{
			get
			{
				if (_released || !_manager.IsLoggedIn(_app.ApplicationGuid))
				{
					return VarRefState.NotYetKnown;
				}
				return _suspended ? VarRefState.Suspended : VarRefState.Good;
			}
		}

		public object Value
		{
			get
			{
				object value;
				return _app.Values.TryGetValue(_key, out value) ? value : null;
			}
		}

		public bool Forced
		{
			get
			{
				bool forced;
				return _app.ForcedValues.TryGetValue(_key, out forced) && forced;
			}
		}

		public object PreparedValue
		{
			get { return _preparedValue; }
			set
			{
				_preparedValue = value;
				RaiseChanged();
			}
		}

		public bool FlowControl
		{
			get { return _app.FlowControlEnabled; }
		}

		public bool Writeable
		{
			get { return true; }
		}

		public IMonitoringExpression GetMonitoringExpression()
		{
			return new MonitoringExpression(VarRef);
		}

		public void SuspendMonitoring()
		{
			_suspended = true;
		}

		public void ResumeMonitoring()
		{
			bool wasSuspended = _suspended;
			_suspended = false;
			if (wasSuspended)
			{
				RaiseChanged();
			}
		}

		public void Release()
		{
			_released = true;
			_manager.Remove(this);
		}

		/// <summary>Writes (bForce false) or forces (bForce true) the prepared value into the variable.</summary>
		internal bool ApplyPreparedValue(bool bForce)
		{
			if (_preparedValue == null)
			{
				return false;
			}
			if (_preparedValue == PreparedValues.Unforce || _preparedValue == PreparedValues.UnforceAndRestore)
			{
				object valueBeforeForce;
				if (_preparedValue == PreparedValues.UnforceAndRestore && _app.ValuesBeforeForce.TryGetValue(_key, out valueBeforeForce))
				{
					_app.Values[_key] = valueBeforeForce;
				}
				_app.ForcedValues.Remove(_key);
				_app.ValuesBeforeForce.Remove(_key);
			}
			else
			{
				if (bForce && !Forced)
				{
					_app.ValuesBeforeForce[_key] = Value;
				}
				_app.Values[_key] = _preparedValue;
				if (bForce)
				{
					_app.ForcedValues[_key] = true;
				}
			}
			_preparedValue = null;
			return true;
		}

		internal bool IsOf(OnlineApplication app)
		{
			return _app == app;
		}

		internal string Key
		{
			get { return _key; }
		}

		internal void RaiseChanged()
		{
			if (Changed != null && !_suspended && !_released)
			{
				Changed(this);
			}
		}

		/// <summary>The value the declaration of the watched variable gives it (":= literal"), null when none or not readable.</summary>
		internal static object DeclaredValue(IExpression expression)
		{
			IExpression3 expression3 = expression as IExpression3;
			IVariable variable = expression3 != null ? expression3.GetVariable(null) : null;
			if (variable == null || variable.Initial == null || expression.Type == null)
			{
				return null;
			}
			string st = variable.Initial.ToString().Trim();
			int hash = st.IndexOf('#');
			switch (expression.Type.Class)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					// A typed literal such as BOOL#TRUE matches none of these forms and gives
					// null, though IEC 61131-3 allows typed literals.
					if (st.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || st == "1")
					{
						return true;
					}
					if (st.Equals("FALSE", StringComparison.OrdinalIgnoreCase) || st == "0")
					{
						return false;
					}
					return null;
				case TypeClass.Real:
				case TypeClass.LReal:
					double d;
					// Underscores between digits, and typed forms such as REAL#1.5, fail to parse
					// here and give null. IEC 61131-3 allows both in a real literal.
					return double.TryParse(st, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (object)d : null;
				case TypeClass.String:
				case TypeClass.WString:
					// Either quote mark is taken for both STRING and WSTRING, and $ escape
					// sequences stay as written. IEC 61131-3 quotes STRING with ' and WSTRING with
					// ", and reads $ escapes.
					return st.Length >= 2 && (st[0] == '\'' || st[0] == '"') && st[st.Length - 1] == st[0] ? st.Substring(1, st.Length - 2) : null;
				case TypeClass.TIME:
				case TypeClass.LTIME:
					// Only the text after the first '#' is read, and the duration pattern takes no
					// sign. So T#-14ms gives null: the pattern matches 4 of the 5 characters
					// "-14ms". IEC 61131-3 allows a negative duration.
					return hash > 0 ? Duration(st.Substring(hash + 1)) : null;
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.LInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.ULInt:
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.LWord:
					try
					{
						int radix;
						// A typed literal such as INT#5 has a prefix that is not a number, so it
						// falls through to long.Parse. That throws, and the catch gives null. Only
						// the based forms 2#, 8# and 16# are read as IEC 61131-3 writes them.
						if (hash > 0 && int.TryParse(st.Substring(0, hash), out radix))
						{
							return Convert.ToInt64(st.Substring(hash + 1).Replace("_", string.Empty), radix);
						}
						return long.Parse(st.Replace("_", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						return null;
					}
				default:
					return null;
			}
		}

		/// <summary>An IEC duration such as "2S", "1m30s" or "1h_5ms" (units d, h, m, s, ms, us, ns); null when not readable.</summary>
		private static object Duration(string stDuration)
		{
			System.Text.RegularExpressions.MatchCollection parts = System.Text.RegularExpressions.Regex.Matches(stDuration.Replace("_", string.Empty).ToLowerInvariant(), @"(\d+(?:\.\d+)?)(ms|us|ns|d|h|m|s)");
			if (parts.Count == 0)
			{
				return null;
			}
			double ms = 0;
			int nLength = 0;
			foreach (System.Text.RegularExpressions.Match part in parts)
			{
				double n = double.Parse(part.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
				switch (part.Groups[2].Value)
				{
					case "d": ms += n * 86400000; break;
					case "h": ms += n * 3600000; break;
					case "m": ms += n * 60000; break;
					case "s": ms += n * 1000; break;
					case "ms": ms += n; break;
					case "us": ms += n / 1000; break;
					case "ns": ms += n / 1000000; break;
				}
				nLength += part.Length;
			}
			return nLength == stDuration.Replace("_", string.Empty).Length ? (object)TimeSpan.FromMilliseconds(ms) : null;
		}

		/// <summary>The initial value of a variable of the given type (IEC defaults: FALSE, 0, 0.0, '').</summary>
		internal static object InitialValue(ICompiledType type)
		{
			if (type == null)
			{
				return null;
			}
			switch (type.Class)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					return false;
				case TypeClass.Real:
				case TypeClass.LReal:
					return 0.0;
				case TypeClass.String:
				case TypeClass.WString:
					return string.Empty;
				case TypeClass.TIME:
				case TypeClass.LTIME:
					return TimeSpan.Zero;
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.LInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.ULInt:
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.LWord:
				case TypeClass.Enum:
					return 0L;
				default:
					return null;
			}
		}
	}

	/// <summary>The stand-in device: the start logs in to an application and out again.</summary>
	public class OnlineManager : IOnlineManager
	{
		private readonly Dictionary<Guid, OnlineApplication> _apps = new Dictionary<Guid, OnlineApplication>();
		private readonly List<OnlineVarRef> _watches = new List<OnlineVarRef>();

		public event EventHandler<OnlineEventArgs> ApplicationStateChanged;

		public OnlineApplication Login(Guid applicationGuid, string applicationName)
		{
			OnlineApplication app;
			if (!_apps.TryGetValue(applicationGuid, out app))
			{
				app = new OnlineApplication(applicationGuid, applicationName);
				_apps[applicationGuid] = app;
				OnStateChanged(applicationGuid);
			}
			return app;
		}

		public void Logout(Guid applicationGuid)
		{
			OnlineApplication app;
			if (_apps.TryGetValue(applicationGuid, out app))
			{
				_apps.Remove(applicationGuid);
				_watches.RemoveAll(w => w.IsOf(app));
				OnStateChanged(applicationGuid);
			}
		}

		public bool IsLoggedIn(Guid applicationGuid)
		{
			return _apps.ContainsKey(applicationGuid);
		}

		public IEnumerable<OnlineApplication> Applications
		{
			get { return _apps.Values; }
		}

		public IOnlineApplication GetApplication(Guid applicationGuid)
		{
			OnlineApplication app;
			return _apps.TryGetValue(applicationGuid, out app) ? app : null;
		}

		public IOnlineVarRef CreateWatch(IVarRef varRef)
		{
			if (varRef == null)
			{
				throw new ArgumentNullException("varRef");
			}
			OnlineApplication app;
			if (!_apps.TryGetValue(varRef.ApplicationGuid, out app))
			{
				throw new InvalidOperationException("Not logged in to the application of this variable.");
			}
			OnlineVarRef watch = new OnlineVarRef(this, app, varRef);
			_watches.Add(watch);
			return watch;
		}

		public IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] varRefs)
		{
			IMonitoringExpression[] result = new IMonitoringExpression[varRefs.Length];
			for (int i = 0; i < varRefs.Length; i++)
			{
				IOnlineVarRef6 varRef6 = varRefs[i] as IOnlineVarRef6;
				result[i] = varRef6 != null ? varRef6.GetMonitoringExpression() : null;
			}
			return result;
		}

		/// <summary>Writes all prepared values of the application once.</summary>
		public void WriteValues(Guid applicationGuid)
		{
			Apply(applicationGuid, false);
		}

		/// <summary>Forces all prepared values of the application (Unforce values release the force).</summary>
		public void ForceValues(Guid applicationGuid)
		{
			Apply(applicationGuid, true);
		}

		private void Apply(Guid applicationGuid, bool bForce)
		{
			OnlineApplication app;
			if (!_apps.TryGetValue(applicationGuid, out app))
			{
				return;
			}
			HashSet<string> changed = new HashSet<string>();
			foreach (OnlineVarRef watch in _watches.ToArray())
			{
				if (watch.IsOf(app) && watch.ApplyPreparedValue(bForce))
				{
					changed.Add(watch.Key);
				}
			}
			// every watch on a changed variable sees the new value (and loses its own prepared value)
			foreach (OnlineVarRef watch in _watches.ToArray())
			{
				if (watch.IsOf(app) && changed.Contains(watch.Key))
				{
					watch.PreparedValue = null;
				}
			}
		}

		internal void Remove(OnlineVarRef watch)
		{
			_watches.Remove(watch);
		}

		private void OnStateChanged(Guid applicationGuid)
		{
			if (ApplicationStateChanged != null)
			{
				ApplicationStateChanged(this, new OnlineEventArgs(applicationGuid));
			}
		}
	}
}
