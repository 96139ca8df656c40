using System;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	#region NWLVarRefOnlineValues

	/// <summary>
	/// Base online value that stores whatever is set. Subclasses that read live or fixed data
	/// override the getters and may ignore the setters.
	/// </summary>
	internal abstract class AbstractNWLOnlineValue : INWLOnlineValue {
		protected uint? _value;

		bool _valid = false;
		public virtual bool Valid {
			get { return _valid; }
			set { _valid = value; }
		}

		NWLOnlineValueType _type = NWLOnlineValueType.typeUnknown;
		public virtual NWLOnlineValueType Type {
			get { return _type; }
			set { _type = value; }
		}

		protected INWLOnlineValue _ovWiredOr = null;
		public virtual INWLOnlineValue WiredOr {
			get { return _ovWiredOr; }
			set { _ovWiredOr = value; }
		}

		public virtual uint? Value {
			get { return _value; }
			set { _value = value; }
		}

		private FlowControlState _fcState = FlowControlState.Monitored;
		public virtual FlowControlState FlowState {
			get { return _fcState; }
			set { _fcState = value; }
		}

		protected IVarRef _varRef = null;
		public virtual IVarRef VarRef {
			get { return _varRef; }
		}
	} // abstract class AbstractNWLOnlineValue

	/// <summary>
	/// Implementation of an online value as described by varRef.
	/// </summary>
	internal class NWLVarRefOnlineValue : AbstractNWLOnlineValue {

		private IOnlineVarRef _onlineVarRef = null;

		/// <summary>
		/// Either argument may be null. A null onlineVarRef makes Value null, Valid false and Type
		/// unknown.
		/// </summary>
		public NWLVarRefOnlineValue(IVarRef varRef, IOnlineVarRef onlineVarRef) {
			_varRef = varRef;
			_onlineVarRef = onlineVarRef;
		}

		/// <see cref="T:AbstractNWLOnlineValue.value"/>
		[SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Just a chain of if-statements, refactoring is not necessary")]
		[SuppressMessage("Critical Bug", "S4275:Getters and setters should access the expected fields", Justification = "The override is justified")]
		public override uint? Value {
			// Returns null unless the reference is in the Valid state, reading it throws, or its
			// type is not a bool or integer. Booleans become 0 or 1.
			get {
				if (_onlineVarRef != null && _onlineVarRef.State == VarRefState.Valid) {
					object value = null;
					try {
						value = _onlineVarRef.Value;
					} catch {
						return null;
					}
					if (value is Boolean) {
						return (bool)value ? (uint)1 : 0;
					} else if (value is int) {
						// Unchecked casts keep the low 32 bits, so negative values wrap: an int of
						// -1 becomes 4294967295. A long above 32 bits loses its high part;
						// 0x1_0000_0005 becomes 5.
						return (uint)(int)value;
					} else if (value is Int64) {
						return (uint)(long)value;
					} else if (value is short) {
						return (uint)(short)value;
					} else if (value is sbyte) {
						return (uint)(sbyte)value;
					} else if (value is uint) {
						return (uint)value;
					} else if (value is ushort) {
						return (uint)(ushort)value;
					} else if (value is byte) {
						return (uint)(byte)value;
					} else {
						return null;
					}
				}
				return null;
			}
		}

		/// <see cref="T:AbstractNWLOnlineValue.valid"/>
		public override bool Valid {
			// Reading State may throw; any exception counts as invalid instead of reaching the
			// caller.
			get {
				try {
					return _onlineVarRef != null && _onlineVarRef.State == VarRefState.Valid;
				} catch { }
				return false;
			}
		}

		public IOnlineVarRef OnlineVarRef {
			get {
				return _onlineVarRef;
			}
		}

		/// <summary>
		/// Derived from the expression's type class, so the setter is ignored. Arrays, structures
		/// and any class not listed are typeUnknown.
		/// </summary>
		public override NWLOnlineValueType Type {
			get {
				if (_onlineVarRef != null) {
					switch (_onlineVarRef.Expression.Type.Class) {
						case TypeClass.Bool:
						case TypeClass.Bit:
							return NWLOnlineValueType.typeBool;
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.LInt:
							return NWLOnlineValueType.typeSigned;
						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.LWord:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.ULInt:
							return NWLOnlineValueType.typeUnsigned;
						default: // ARRAY, STRUCT, etc.
							return NWLOnlineValueType.typeUnknown;
					}
				} else {
					return NWLOnlineValueType.typeUnknown;
				}
			}
			set {
				// nothing to do here
			}
		}
	} // class NWLVarRefOnlineValue

	#endregion

	#region NWLNegatedOnlineValue

	/// <summary>
	/// An online value representing a negated boolean online value.
	/// </summary>
	internal class NWLNegatedOnlineValue : AbstractNWLOnlineValue {

		INWLOnlineValue _originalValue = null;

		/// <summary>
		/// originalValue must not be null, because Value and Valid read it without a check.
		/// </summary>
		public NWLNegatedOnlineValue(INWLOnlineValue originalValue) {
			_originalValue = originalValue;
		}

		public INWLOnlineValue OriginalValue {
			get {
				return _originalValue;
			}
		}

		/// <see cref="T:AbstractNWLOnlineValue.value"/>
		public override uint? Value {
			get {
				uint? original = _originalValue.Value;
				if (original.HasValue) {
					// Only exactly 1 maps to 0; every other value, 0 or 2 alike, maps to 1. Null
					// stays null.
					return (original.Value == 1) ? (uint)0 : (uint)1;
				} else {
					return null;
				}
			}
		}

		/// <see cref="T:AbstractNWLOnlineValue.valid"/>
		public override bool Valid {
			get {
				return _originalValue.Valid;
			}
		}

		/// <see cref="P:AbstractNWLOnlineValue.type"/>
		public override NWLOnlineValueType Type {
			get {
				return NWLOnlineValueType.typeBool;
			}
		}

		/// <see cref="P:AbstractNWLOnlineValue.WiredOr"/>
		/// <remarks>The value cannot be negated</remarks>
		public override INWLOnlineValue WiredOr {
			get {
				return null; // impossible, negation of value has to take place after all conditions are wired together
			}
		}

	} // class NWLNegatedOnlineValue

	#endregion

	/// <summary>
	/// An online value with a constant boolean value (existing or non-existing hardware).
	/// </summary>
	/// <remarks>Used for the fake values of power rails and coils.</remarks>
	internal class NWLConstantOnlineValue : AbstractNWLOnlineValue {

		/// <summary>
		/// The stored value is fixed. Valid is always true and the type always boolean, whatever is
		/// set later.
		/// </summary>
		public NWLConstantOnlineValue(uint value) {
			_value = value;
		}

		/// <see cref="P:AbstractNWLOnlineValue.type"/>
		public override NWLOnlineValueType Type {
			get {
				return NWLOnlineValueType.typeBool;
			}
		}

		/// <see cref="P:AbstractNWLOnlineValue.WiredOr"/>
		public override INWLOnlineValue WiredOr {
			get {
				return null;
			}
		}

		/// <see cref="P:AbstractNWLOnlineValue.valid"/>
		public override bool Valid {
			get {
				return true;
			}
			set {
				// nothing to do
			}
		}

		/// <see cref="T:AbstractNWLOnlineValue.FlowState"/>
		public override FlowControlState FlowState {
			get {
				// The getter always reports Monitored. The setter still stores into the base
				// field, but this getter never reads it.
				return FlowControlState.Monitored;
			}
			set {
				base.FlowState = value;
			}
		}

	} // class NWLConstantOnlineValue

	/// <summary>
	/// Simulates a power rail (alsways high, always reached).
	/// </summary>
	internal class NWLPowerRailOnlineValue : NWLConstantOnlineValue {

		/// <summary>
		/// A constant 1 whose flow state is always FlowReached; set values are ignored.
		/// </summary>
		public NWLPowerRailOnlineValue()
			: base(1) {
		}

		/// <see cref="T:AbstractNWLOnlineValue.FlowState"/>
		public override FlowControlState FlowState {
			get {
				return FlowControlState.FlowReached;
			}
			set {
				// nothing to do
			}
		}

	} // class NWLPowerRailOnlineValue

	/// <summary>
	/// Cuurent online values of all elements of the network for a given online context.
	/// The table stores the current value of the element network's boolean properties.
	/// </summary>
	/// <remarks>Transient objects are cached with their UIDs. Transient objects include
	/// network elements, connections, link connections (probably not used).</remarks>
	public class OnlineValuesTable {
		/// <summary>
		/// Three parallel tables keyed by the same element ID. A key may appear in some tables and
		/// not in others, so each table has its own Exists check.
		/// </summary>
		LDictionary<long, uint?> _values;
		LDictionary<long, bool> _valids;
		LDictionary<long, FlowControlState> _flowStates;

		public OnlineValuesTable() {
			// the tables
			_values = new LDictionary<long, uint?>();
			_valids = new LDictionary<long, bool>();
			_flowStates = new LDictionary<long, FlowControlState>();
		}

		public void Clear() {
			_values.Clear();
			_valids.Clear();
			_flowStates.Clear();
		}

		/// <summary>
		/// A key of -1 marks an element that cannot be cached, for example a vertical connection,
		/// so it is silently skipped. The same rule applies in AddValid and AddFlowState.
		/// </summary>
		public void AddValue(long lKey, uint? value) {
			// Cache values if possible
			if (lKey != -1L) {
				_values.Add(lKey, value);
			}
		}
		public void AddValid(long lKey, bool bValid) {
			// Cache valid property of element if possible
			if (lKey != -1L) {
				_valids.Add(lKey, bValid);
			}
		}

		public void AddFlowState(long lKey, FlowControlState state) {
			// Cache flow property of element if possible
			if (lKey != -1L) {
				_flowStates.Add(lKey, state);
			}
		}

		/// <summary>
		/// Determines whether or not this <see cref="OnlineValuesTable"/> 
		/// constains the online value for specified reference.
		/// </summary>
		/// <param name="lId"></param>
		/// <returns></returns>
		public bool ValueExists(long lId) {
			return _values.ContainsKey(lId);
		}

		public bool ValidExists(long lId) {
			return _valids.ContainsKey(lId);
		}

		public bool FlowStateExists(long lId) {
			return _flowStates.ContainsKey(lId);
		}

		/// <summary>
		/// Gets the online value for specified reference of a network element.
		/// </summary>
		/// <param name="lId">	Cached reference to a network element from element cache.
		/// <para>May be a VarRef for LD execept vertical connections which return -1.</para>
		/// <para>UID to allow caching for these. </para> 
		/// </param>
		/// <returns></returns>
		public uint? GetValue(long lId) {
			uint? value;
			// A missing key and a stored null both return null; use ValueExists to tell them
			// apart.
			if (_values.TryGetValue(lId, out value)) {
				return value;
			} else {
				return null;
			}
		}

		public bool GetValid(long lId) {
			bool value;
			if (_valids.TryGetValue(lId, out value)) {
				return value;
			} else {
				// An unknown ID reads as invalid.
				return false;
			}
		}

		public FlowControlState? GetFlowControlState(long lId) {
			FlowControlState state;
			if (_flowStates.TryGetValue(lId, out state)) {
				return state;
			} else {
				// Null means no flow state has been recorded for this ID.
				return null;
			}
		}
	} // class OnlineValuesTable

}
