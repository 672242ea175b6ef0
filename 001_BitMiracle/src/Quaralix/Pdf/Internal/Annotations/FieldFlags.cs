/*
 * Names the bits of a form field's flags integer, tested with &, e.g. (flags & FieldFlags.Combo)
 * != 0. Bit n in PDF's 1-based field-flag numbering is 1 << (n - 1), so Combo, bit 18, is 1 << 17.
 * Undefined means no bit is set.
 */
using System;

namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// Describes common field characteristics.
    /// </summary>
    [Flags]
    internal enum FieldFlags
    {
        Undefined = 0,
        ReadOnly = 1 << 0,
        Required = 1 << 1,
        NoExport = 1 << 2,
        MultiLine = 1 << 12,
        Password = 1 << 13,
        NoToggleToOff = 1 << 14,
        RadioButton = 1 << 15,
        PushButton = 1 << 16,
        Combo = 1 << 17,
        ComboEdit = 1 << 18,
        FileSelect = 1 << 20,
        MultiSelect = 1 << 21,
        DoNotSpellCheck = 1 << 22,
        DoNotScroll = 1 << 23,
        Comb = 1 << 24,
        RadiosInUnison = 1 << 25,
        RichText = 1 << 25
    }
}
