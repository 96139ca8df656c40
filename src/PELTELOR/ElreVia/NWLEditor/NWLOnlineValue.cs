/*
 * Online values for the network editor behind INWLOnlineValue. NWLOnlineValue keeps value,
 * validity, type, flow state and the wired-or link in settable fields. NWLMonitoredOnlineValue
 * only seeds the value. NWLInterpretedOnlineValue computes Value, Valid and Type from an
 * IOnlineExpression on every read; the inherited setters still write the base fields, but those
 * reads ignore them. GfxExecutionControlCell checks Valid before reading Value and paints null as
 * undefined.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.NWLEditor
{
    public abstract class NWLOnlineValue : INWLOnlineValue
    {
        /// <summary>
        /// Protected so NWLMonitoredOnlineValue can seed it in its constructor; null means no known
        /// value.
        /// </summary>
        protected uint? _value;
        /// <summary>
        /// False by default, so a value reports invalid until Valid is set.
        /// </summary>
        private  bool _valid;
        private NWLOnlineValueType _type;
        protected INWLOnlineValue _ovWiredOr;
        private FlowControlState _fcState;


        public virtual bool Valid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }
        public virtual NWLOnlineValueType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public virtual INWLOnlineValue WiredOr
        {
            get
            {
                return _ovWiredOr;
            }
            set
            {
                _ovWiredOr = value;
            }
        }
        public virtual uint? Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        public virtual FlowControlState FlowState
        {
            get
            {
                return _fcState;
            }
            set
            {
                _fcState = value;
            }
        }
        /// <summary>
        /// These values carry no variable reference; null, as in AbstractNWLOnlineValue until set.
        /// </summary>
        public virtual IVarRef VarRef
        {
            get
            {
                return null;
            }
        }
    }

    public class NWLMonitoredOnlineValue : NWLOnlineValue
    {
        /// <summary>
        /// Only the value is set; Valid stays false and Type stays at its default until assigned.
        /// </summary>
        public NWLMonitoredOnlineValue(uint? value)
            : base()
        {
            this._value = value;
        }
    }

    public class NWLInterpretedOnlineValue : NWLOnlineValue
    {
        private IOnlineExpression _onlineExpression;

        public NWLInterpretedOnlineValue(IOnlineExpression onlineExpression)
            : base()
        {
            _onlineExpression = onlineExpression;
        }

        /// <summary>
        /// A Bool result becomes 1 for true and 0 for false, and an exception while reading or
        /// casting gives null. When the state isn't Ok or the type isn't Bool, the result is 0, not
        /// null.
        /// </summary>
        public override uint? Value
        {
            get
            {
                if (_onlineExpression.State == VarRefState.Ok &&
                    _onlineExpression.ResultingType == TypeClass.Bool)
                {
                    bool? value;
                    try
                    {
                        value = (bool?)_onlineExpression.Value;
                        return (value.Value)?1u:0u;
                    }
                    catch
                    {
                        return null;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// An exception while reading the state counts as invalid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                try
                {
                    return _onlineExpression.State == VarRefState.Ok;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// SInt, Int and DInt map to signed. Byte, Word, DWord, LWord, LInt and the U types map to
        /// unsigned. Any other type class, such as Bool's neighbours not listed, maps to
        /// typeUnknown.
        /// </summary>
        public override NWLOnlineValueType Type
        {
            get
            {
                switch (_onlineExpression.ResultingType)
                {
                    case TypeClass.Bool:
                        return NWLOnlineValueType.typeBool;

                    case TypeClass.SInt:
                    case TypeClass.Int:
                    case TypeClass.DInt:
                        return NWLOnlineValueType.typeSigned;
                    case TypeClass.Byte:
                    case TypeClass.Word:
                    case TypeClass.DWord:
                    case TypeClass.LWord:
                    case TypeClass.LInt:
                    case TypeClass.USInt:
                    case TypeClass.UInt:
                    case TypeClass.UDInt:
                    case TypeClass.ULInt:
                        return NWLOnlineValueType.typeUnsigned;


                    default:
                        return NWLOnlineValueType.typeUnknown;
                }
            }
        }

        /// <summary>
        /// Interpreted values never report a wired-or link; a value assigned through the inherited
        /// setter is stored but not returned here.
        /// </summary>
        public override INWLOnlineValue WiredOr
        {
            get
            {
                return null;
            }
        }
    }
}
