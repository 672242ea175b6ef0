namespace BitMiracle.Quaralix.Pdf.Internal.Operators
{
    /// <summary>
    /// Names of the content-stream operators of the graphics state, colours, XObjects and inline
    /// images.
    /// </summary>
    internal static partial class OperatorNames
    {
        public const string SaveState = "q";
        public const string RestoreState = "Q";
        public const string ConcatMatrix = "cm";
        public const string LineWidth = "w";
        public const string LineCap = "J";
        public const string LineJoin = "j";
        public const string MiterLimit = "M";
        public const string Dash = "d";
        public const string ExtGState = "gs";

        public const string StrokeColorSpace = "CS";
        public const string FillColorSpace = "cs";
        public const string StrokeColor = "SC";
        public const string StrokeColorN = "SCN";
        public const string FillColor = "sc";
        public const string FillColorN = "scn";
        public const string StrokeGray = "G";
        public const string FillGray = "g";
        public const string StrokeRgb = "RG";
        public const string FillRgb = "rg";
        public const string StrokeCmyk = "K";
        public const string FillCmyk = "k";

        public const string PaintXObject = "Do";
        public const string BeginInlineImage = "BI";
        public const string InlineImageData = "ID";

        /// <summary>
        /// Not an operator of the format: the name under which the parser keeps a comment when
        /// comments are not skipped. Its only operand is the comment text.
        /// </summary>
        public const string Comment = "%";
    }
}
