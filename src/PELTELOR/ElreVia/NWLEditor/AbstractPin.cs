/*
 * Models the pins of a block in the NWL editor. The abstract base holds each pin's name, type,
 * hint, position, direction and attribute flags, plus the cells that display it. InputPin and
 * OutputPin fill those fields in their constructors and add the input tree or output operand the
 * pin is bound to. Name, Hint, Index and direction are fixed at construction, while Type,
 * PinAttribute and the cells can be set later. PinComparer treats two pins as equal when their
 * names match ignoring case and both face the same way.
 */
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Pin attribute.
    /// </summary>
    internal abstract class AbstractPin
    {
        /// <summary>
        /// Returns if the pin is an input pin
        /// </summary>
        public bool Input
        {
            get { return _bInput; }
        }

        /// <summary>
        /// Pin name
        /// </summary>
        public string Name
        {
            get { return _stName; }
        }

        /// <summary>
        /// Pin type
        /// </summary>
        public string Type
        {
            get { return _stType; }
            set { _stType = value; }
        }

        /// <summary>
        /// Pin hint
        /// </summary>
        public string Hint
        {
            get { return _stHint; }
        }

        /// <summary>
        /// Pin attribute
        /// </summary>
        public PinAttribute PinAttribute
        {
            get { return _pinAttribute; }
            set { _pinAttribute = value; }
        }

        /// <summary>
        /// Cell with the pin name
        /// </summary>
        public AbstractNWLTextCell NameCell
        {
            get { return _nameCell; }
            set { _nameCell = value; }
        }

        /// <summary>
        /// Cell with the connection point
        /// </summary>
        public NWLBoxConnectorCell ConnectorCell
        {
            get { return _connectorCell; }
            set { _connectorCell = value; }
        }

        /// <summary>
        /// Position of the pin in the pin group
        /// </summary>
        public int Index
        {
            get { return _nIndex; }
        }

        /// <summary>
        /// Protected so that the derived constructors can fill them; outside code can only read
        /// them through the properties above.
        /// </summary>
        protected bool _bInput;
        protected string _stName = string.Empty;
        protected string _stType = string.Empty;
        protected string _stHint = string.Empty;
        protected int _nIndex;

        /// <summary>
        /// Starts at its default value, so En, Eno and MainOutputPin all read false until an
        /// attribute is assigned.
        /// </summary>
        private PinAttribute _pinAttribute;

        private AbstractNWLTextCell _nameCell;
        private NWLBoxConnectorCell _connectorCell;
    }

    internal class InputPin : AbstractPin
    {
        /// <summary>
        /// A pin built from a name alone keeps an empty type and hint, index 0, and no input tree
        /// or flags.
        /// </summary>
        public InputPin(string stName)
        {
            _stName = stName;
            _bInput = true;
        }

        /// <summary>
        /// Runs the name-only constructor first, which stores the name and marks the pin as input,
        /// then fills the remaining fields.
        /// </summary>
        public InputPin(string stName, string stType, string stHint, int nIndex, IBoxTree ibtInput, IFlags2 inputPinFlags)
            : this(stName)
        {
            _stType = stType;
            _stHint = stHint;
            _ibtInput = ibtInput;
            _nIndex = nIndex;
            _inputPinFlags = inputPinFlags;
        }

        public IFlags2 InputFlag
        {
            get { return _inputPinFlags; }
        }

        public IBoxTree InputTree
        {
            get { return _ibtInput; }
        }

        public bool En
        {
            // True when the En bit is set in PinAttribute; other bits in the value do not change
            // the result.
            get { return (PinAttribute & PinAttribute.En) > 0; }
        }

        public bool ConnectedToBranch
        {
            // True only when the tree is an IBoxTreeDemux whose own Input is null; any other tree,
            // or no tree, gives false.
            get { return _ibtInput is IBoxTreeDemux && (_ibtInput as IBoxTreeDemux).Input == null; }
        }

        IBoxTree _ibtInput;
        private IFlags2 _inputPinFlags = null;
    }

    internal class OutputPin : AbstractPin
    {
        public OutputPin(string stName) 
        {
            _stName = stName; 
            _bInput = false; 
        }

        public OutputPin(string stName, string stType, string stHint, int nIndex, IOperand iopOutput)
            : this(stName)
        {
            _stType = stType;
            _stHint = stHint;
            _iopOutput = iopOutput;
            _nIndex = nIndex;
        }

        public IOperand OutputOperand
        {
            get { return _iopOutput; }
        }

        public GfxCell OutputCell
        {
            get { return _cellOutput; }
            set { _cellOutput = value; }
        }

        public bool MainOutputPin
        {
            // True when the MainOutput bit is set; NamedPinGroup.CollapseEnabled uses this to
            // refuse collapsing a group that holds such a pin.
            get { return (PinAttribute & PinAttribute.MainOutput) > 0; }
        }

        public bool Eno
        {
            get { return (PinAttribute & PinAttribute.Eno) > 0; }
        }

        IOperand _iopOutput;
        GfxCell _cellOutput; 
    }

    /// <summary>
    /// Compare pins in order that inputs and outputs are distinguishable
    /// </summary>
    class PinComparer : IEqualityComparer<AbstractPin>
    {
        public bool Equals(AbstractPin x, AbstractPin y)
        {
            // Direction is part of the key: an input named IN and an output named In differ, while
            // two inputs named in and IN are equal.
            return x.Name.Equals(y.Name, System.StringComparison.OrdinalIgnoreCase) && x.Input == y.Input;
        }

        public int GetHashCode(AbstractPin obj)
        {
            // Hashes the name case-insensitively to match Equals, so "En" and "EN" get the same
            // hash.
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name) ^ obj.Input.GetHashCode();
        }
    }
}
