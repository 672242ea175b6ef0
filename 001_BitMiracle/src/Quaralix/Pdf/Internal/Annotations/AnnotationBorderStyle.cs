namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// No explicit values are given, so the members are numbered by declaration order, S = 0
    /// through U = 4. Reordering or inserting members changes those numbers for any code that
    /// stores or compares them.
    /// </summary>
    internal enum AnnotationBorderStyle
    {
#pragma warning disable CA1700 // Do not name enum values 'Reserved'
        /// <summary>
        /// A solid rectangle surrounding the annotation.
        /// </summary>
        S,

        /// <summary>
        /// A dashed rectangle surrounding the annotation.
        /// </summary>
        D,

        /// <summary>
        /// A beveled (embossed, or raised) border effect.
        /// </summary>
        B,

        /// <summary>
        /// An inset (engraved, or sunken) border effect.
        /// </summary>
        I,

        /// <summary>
        /// An underline only along the bottom edge of the annotation rectangle.
        /// </summary>
        U
#pragma warning restore CA1700 // Do not name enum values 'Reserved'
    }
}
