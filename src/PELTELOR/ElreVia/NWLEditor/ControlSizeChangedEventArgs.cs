namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Provides data for the control size change event.
    /// </summary>
    public class ControlSizeChangedEventArgs : EventArgs
    {
        public ControlSizeChangedEventArgs(Rectangle orignPos, Rectangle curPos)
        {
            // Original is fixed at creation, while the current position can still be changed by
            // handlers.
            OrignPosition = orignPos;
            CurrentPosition = curPos;
        }

        /// <summary>
        /// Gets the original control position before changed.
        /// </summary>
        public Rectangle OrignPosition { get; private set; }

        /// <summary>
        /// Gets the current control position.
        /// </summary>
        public Rectangle CurrentPosition { get; set; }
    }
}
