/*
 * Bit flags for a hint, kept as a [Flags] enum so values combine.
 */
using System;

namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    [Flags]
    internal enum PSH_Hint_Flags
    {
        PSH_HINT_GHOST = (int)PS_Hint_Flags.PS_HINT_FLAG_GHOST,
        PSH_HINT_BOTTOM = (int)PS_Hint_Flags.PS_HINT_FLAG_BOTTOM,

        /// <summary>
        /// The first two values come from PS_Hint_Flags (1 and 2), so these two use 4 and 8.
        /// </summary>
        PSH_HINT_ACTIVE = 4,
        PSH_HINT_FITTED = 8
    }
}
