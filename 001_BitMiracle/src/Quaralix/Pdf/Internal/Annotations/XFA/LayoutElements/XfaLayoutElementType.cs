namespace BitMiracle.Quaralix.Pdf.Internal.Annotations.XFA.LayoutElements
{
    /// <summary>
    /// The high four bits of a value give its category: 0xf000 Unknown, 0xe000 Physical, 0xd000
    /// Structural and 0xc000 Displayable. The low twelve bits number members within that category.
    /// For example, ContentArea 0xe003 &amp; 0xf000 = 0xe000, which is Physical.
    /// </summary>
    internal enum XfaLayoutElementType
    {
        /// <summary>
        /// Unknown element type.
        /// </summary>
        Unknown = 0xf000,

        /// <summary>
        /// Physical element type.
        /// </summary>
        Physical = 0xe000,

        /// <summary>
        /// Structural element type.
        /// </summary>
        Structural = 0xd000,

        /// <summary>
        /// Displayable element type.
        /// </summary>
        Displayable = 0xc000,

        /// <summary>
        /// Caption element type.
        /// </summary>
        Caption = 0xf001,

        /// <summary>
        /// Value element type.
        /// </summary>
        Value = 0xf002,

        /// <summary>
        /// Exclusion data element type.
        /// </summary>
        ExData = 0xf003,

        /// <summary>
        /// Medium element type.
        /// </summary>
        Medium = 0xf004,

        /// <summary>
        /// Page set element type.
        /// </summary>
        PageSet = 0xe001,

        /// <summary>
        /// Page area element type.
        /// </summary>
        PageArea = 0xe002,

        /// <summary>
        /// Content area element type.
        /// </summary>
        ContentArea = 0xe003,

        /// <summary>
        /// Subform element type.
        /// </summary>
        Subform = 0xd001,

        /// <summary>
        /// Subform set element type.
        /// </summary>
        SubformSet = 0xd002,

        /// <summary>
        /// Area element type.
        /// </summary>
        Area = 0xd003,

        /// <summary>
        /// Exclusion group element type.
        /// </summary>
        ExclGroup = 0xd004,

        /// <summary>
        /// Field element type.
        /// </summary>
        Field = 0xd005,

        /// <summary>
        /// Draw element type.
        /// </summary>
        Draw = 0xd006,

        /// <summary>
        /// Text element type.
        /// </summary>
        Text = 0xc001
    }
}
