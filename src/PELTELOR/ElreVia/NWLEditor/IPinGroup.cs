/*
 * Defines the contract for a named group of pins: pins are added, looked up by index or name,
 * removed, or moved to another group, and the group reports its state, size and bounding
 * rectangles.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor 
{
    /// <summary>
    /// Extends only the non-generic IEnumerable, so a foreach over a group yields object items that
    /// need a cast.
    /// </summary>
    internal interface IPinGroup : System.Collections.IEnumerable
    {
        long IdBox { get; set; }
        AbstractPin this[int i] { get; }
        void AddPin(AbstractPin pin);
        AbstractPin[] AllPins { get; }
        InputPin[] InputPins { get; }
        OutputPin[] OutputPins { get; }
        bool HasPin(string stName);
        bool HasPin(AbstractPin pin);
        int TotalHeight { get; }
        int TotalWidth { get; }
        AbstractPin GetPin(string stPinName);
        bool RemovePin(AbstractPin pin);
        bool RemovePin(string stPinName);

        void Move(AbstractPin pin, IPinGroup toGroup);
        void Move(AbstractPin pin, IPinGroup toGroup, bool bDeleteInToGroup);

        GroupState State { get; }
        System.Drawing.Rectangle BoundingBoxNames { get; }
        System.Drawing.Rectangle BoundingBoxOverall { get; }
        string Name { get; }
    }
}
