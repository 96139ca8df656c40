using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Class for the rectangle around breakpoints at network elements
    /// </summary>
    public class BreakpointRect
    {
        Rectangle _rect;
        bool _bEnable;

        /// <summary>
        /// Initializes a new <see cref="BreakpointRect"/> object.
        /// </summary>
        /// <param name="r">the rectnagle on he network cell</param>
        /// <param name="bEnable">true for an enabled breakpoint</param>
        public BreakpointRect(Rectangle r, bool bEnable)
        {
            _rect = r;
            _bEnable = bEnable;
        }

        /// <summary>
        /// The rectangle around the network element
        /// </summary>
        public Rectangle Rect
        {
            get { return _rect; }
            set { _rect = value; }
        }

        /// <summary>
        /// Indicates wether the breakpoint should be drawn in enabled or disabled mode
        /// </summary>
        public bool Enable
        {
            get { return _bEnable; }
            set { _bEnable = value; }
        }
    }


    /// <summary>
    /// List of Breakpoints
    /// </summary>
    public class BreakPointList
    {
        /// <remarks>
        /// List of breakpoint rectangles without duplicates
        /// </remarks>
        public LList<BreakpointRect> List()
        {
            LList<BreakpointRect> l = new LList<BreakpointRect>();
            // One rectangle object may be stored under several ids; it is listed once, in the
            // dictionary's iteration order.
            foreach (BreakpointRect bp in _rBreakpoints.Values)
            {
                // Contains on this list is linear, so building the list is quadratic in the
                // breakpoint count.
                if (!l.Contains(bp))
                    l.Add(bp);
            }
            return l;
        }

        /// <summary>
        /// Adds a breakpoint rectangle
        /// </summary>
        /// <param name="id">id of the network element carrying the breakpoint</param>
        /// <param name="bpRect">rectangle around the network element</param>
        public void AddBreakpointRect(long id, BreakpointRect bpRect)
        {
            // Adding an id that is already present is left to the dictionary's Add, which for a
            // standard dictionary throws.
            _rBreakpoints.Add(id, bpRect);
        }

        /// <summary>
        /// Removes a breakpoint rectangle
        /// </summary>
        /// <param name="id">id of the network element carrying the breakpoint</param>
        public void RemoveBreakpointRect(long id)
        {
            // Removing an unknown id is allowed.
            _rBreakpoints.Remove(id);

        }

        /// <summary>
        /// Removes all breakpoint rectangles
        /// </summary>
        public void RemoveAllBreakpointRect()
        {
            _rBreakpoints.Clear();
        }

        /// <summary>
        /// Changes the breakpoint rectangle's enable flag
        /// </summary>
        /// <param name="id">id of the network element carrying the breakpoint</param>
        /// <param name="bEnable">true for an enabled breakpoint</param>
        public void SetBreakpointEnable(long id, bool bEnable)
        {
            BreakpointRect r;
            // An unknown id is ignored; a rectangle shared by several ids changes for all of them.
            if (_rBreakpoints.TryGetValue(id, out r))
                r.Enable = bEnable;
        }

        /// <summary>
        /// Returns the distcriptor of a breakpoint
        /// </summary>
        /// <param name="id">id of the network element carrying the breakpoint</param>
        /// <returns>the breakpoint rectangle</returns>
        public BreakpointRect GetBreakpoint(long id)
        {
            BreakpointRect r;
            if (!_rBreakpoints.TryGetValue(id, out r) )
                return null;
            return r;
        }

        LDictionary<long,BreakpointRect> _rBreakpoints = new LDictionary<long,BreakpointRect>();

    }
}
