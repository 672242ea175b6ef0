/*
 * Bit flags for one hint; PSH_Hint_Flags reuses both values unchanged.
 */
using System;

namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    [Flags]
    internal enum PS_Hint_Flags
    {
        PS_HINT_FLAG_GHOST = 0x1,
        PS_HINT_FLAG_BOTTOM = 0x2
    }
}
