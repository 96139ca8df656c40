using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor 
{
    /// <summary>
    /// Bit-Flag-Enumeration: Determination of pin-position-flags, regarding a pin and a box.
    /// </summary>
    [FlagsAttribute]
    public enum Pos
    {
        /// <summary>None pos</summary>
        None = 0,
        /// <summary>The pin is on the left side of the box.</summary>
        Left = 1,
        /// <summary>The pin is on the right side of the box.</summary>
        Right = 2,
        /// <summary>The pin is at the top of the box.</summary>
        Up = 4,
        /// <summary>The pin is at the bottom of the box.</summary>
        Down = 8,
        /// <summary>The pin is near the begin of a line.</summary>
        Begin = 16,
        /// <summary>The pin is near the end of a line.</summary>
        End = 32,
        /// <summary>The pin is inside the box.</summary>
        Inside = 64,
    }
    /// <summary>
    /// The position of an element in a box.
    /// </summary>
    public enum PositionInBox
    {
        /// <summary>The position is neither top nor middle nor bottom. It's off the box.</summary>
        None,
        /// <summary>The parameter is an input.</summary>
        Input,
        /// <summary>The parameter is an output.</summary>
        Output,
        /// <summary>The parameter is an instance.</summary>
        Instance,        
    }

    /// <summary>
    /// Bit-Flag-Enumeration: The pin-attribute
    /// </summary>
    [FlagsAttribute]
    public enum PinAttribute : short
    {
        /// <summary>The pin is a common pin.</summary>
        None = 0,
        /// <summary>The pin is the option-pin. (e.g. the 'M' in SET_RESET' Objekt)</summary>
        MainOutput = 1,
        /// <summary>The pin is an 'ENABLE' pin (e.g. the 'EN' pin of each IL-"Similar FuncBlockCall" - pin mapping (call instance or function))</summary>
        En = 2,
        /// <summary>The pin is an 'ENABLE_OUT' pin (e.g. the 'ENO' pin of each IL-"Similar FuncBlockCall" - pin mapping (call instance or function))</summary>
        Eno = 4,
    }
}
