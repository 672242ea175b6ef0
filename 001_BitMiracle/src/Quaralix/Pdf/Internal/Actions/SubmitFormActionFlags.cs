/*
 * Names the bits of a submit-form action's flags integer. [Flags] lets members be combined with |
 * and tested with &. Each member is one bit, e.g. EmbedForm = 1 << 13 = 8192.
 */
using System;

namespace BitMiracle.Quaralix.Pdf.Internal.Actions
{
    /// <summary>
    /// Describes behavior of the submit action.
    /// </summary>
    [Flags]
    internal enum SubmitFormActionFlags
    {
        IncludeExclude = 1 << 0,
        IncludeNoValueFields = 1 << 1,
        ExportFormat = 1 << 2,
        GetMethod = 1 << 3,
        SubmitCoordinates = 1 << 4,
        XFDF = 1 << 5,
        IncludeAppendSaves = 1 << 6,
        IncludeAnnotations = 1 << 7,
        SubmitPDF = 1 << 8,
        CanonicalFormat = 1 << 9,
        ExclNonUserAnnots = 1 << 10,
        ExclFKey = 1 << 11,
        EmbedForm = 1 << 13
    }
}
