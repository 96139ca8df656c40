/*
 * Packs an item id and a position type into one long value. The item id sits in the low 44 bits,
 * mask 0xFFFFFFFFFFF, and the type sits in bits 44 to 47, mask 0x00F00000000000. Several constants
 * share a value, such as Box and MuxInConnector or Comment and MuxOutConnector, so the type alone
 * does not tell them apart. Callers must read it in its context.
 */
using System;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal abstract class NWLElementPosition
    {
        /// <summary>
        /// Text and Network are zero, so combining an id with them gives back the bare item id.
        /// </summary>
        public const long Text = 0x00000000000L; // No Element
        public const long BoxInConnector = 0x00100000000000L;	// LDIn
        public const long BoxOutConnector = 0x00200000000000L;
        public const long OperandInConnector = 0x00300000000000L;
        public const long OperandOutConnector = 0x00400000000000L; //FB Input
        public const long MainConnector = 0x00500000000000L; // RSOut
        public const long MuxInConnector = 0x00600000000000L;
        public const long MuxOutConnector = 0x00700000000000L;
        public const long BarLeft = 0x00800000000000L; // Left and Right Powerrail
        public const long BarRight = 0x00900000000000L;
        public const long Box = 0x00600000000000L; // whole Box
        public const long Comment = 0x00700000000000L;
        public const long SymbolComment = 0x00800000000000L; // Input assistent comment
        public const long Address = 0x00900000000000L;
        public const long Monitoring = 0x00A00000000000L;	// Watch-popup window
        public const long SubNetwork = 0x00B00000000000L;
        public const long Void = 0x00C00000000000L;
        public const long OperandOut = 0x00E00000000000L;
        public const long Network = 0x0000000000L;
        public const long NetworkTitle = 0x00100000000000L;
        public const long NetworkLabel = 0x00200000000000L;
        public const long DemuxLine = 0x00100000000000L;
        public static long Combine(long idItem, long positionType)
        {
            // OR does not mask, so ids must fit in 44 bits or they spill into the type field. For
            // example, Combine(0x2A, Box) gives 0x0060000000002A.
            return idItem | positionType;
        }
        public static void Split(long idCombined, out long idElement, out long positionType)
        {
            // For example, 0x0060000000002A splits into the id 0x2A and the type 0x00600000000000.
            idElement = idCombined & 0XFFFFFFFFFFF;
            positionType = idCombined & 0X00F00000000000;
        }
        public static long GetItemId(long idCombined)
        {
            return idCombined & 0XFFFFFFFFFFF;
        }
        public static long GetPositionType(long idCombined)
        {
            return idCombined & 0X00F00000000000;
        }
    }
}
