/*
 * Carries the STSnippetControl that raised an event; Control is set only by the constructor.
 */
using System;
using PELTELOR.ElreVia.BasicNWLEditor;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal class STSnippeltControlEventArgs : EventArgs
    {
        internal STSnippeltControlEventArgs(STSnippetControl control)
        {
            Control = control;
        }

        internal STSnippetControl Control { get; private set; }
    }
}
