/*
 * Holds PDF name strings as constants so each dictionary key and name value is spelled once. Each
 * value is the name without its leading slash, so "Type" stands for /Type. C# inlines const
 * strings into the code that uses them at compile time. PDF names are case-sensitive, so CA and ca
 * are different keys. A short name such as S, F or D means different things in different
 * dictionaries.
 */
using System;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// PDF internal identifiers.
    /// </summary>
    /// <remarks>
    /// This class contains identifiers that are used for PDF internal purposes.
    /// </remarks>
    internal static partial class KnownNames
    {
        /// <summary>
        /// Keys found on many objects: Type and Subtype classify a dictionary. On stream
        /// dictionaries, Filter names the encoding filters and Length gives the count of encoded
        /// bytes.
        /// </summary>
        public const string Type = "Type";
        public const string Subtype = "Subtype";
        public const string Filter = "Filter";
        public const string Length = "Length";

        /// <summary>
        /// In the page tree, Parent links a node upward and Count on a Pages node is the number of
        /// leaf pages below it. MediaBox through ArtBox are the page boundary rectangles, and
        /// Rotate holds a multiple of 90 degrees.
        /// </summary>
        public const string Parent = "Parent";
        public const string Pages = "Pages";
        public const string Count = "Count";
        public const string Page = "Page";
        public const string MediaBox = "MediaBox";
        public const string CropBox = "CropBox";
        public const string BleedBox = "BleedBox";
        public const string TrimBox = "TrimBox";
        public const string ArtBox = "ArtBox";
        public const string BoxColorInfo = "BoxColorInfo";
        public const string Rotate = "Rotate";
        public const string Dur = "Dur";
        public const string Trans = "Trans";
        public const string Annots = "Annots";
        public const string PZ = "PZ";
        public const string SeparationInfo = "SeparationInfo";
        public const string Tabs = "Tabs";
        public const string TemplateInstantiated = "TemplateInstantiated";
        public const string PresSteps = "PresSteps";
        /// <summary>
        /// UserUnit scales default user space, so a value of 2 makes one unit 2/72 inch instead of
        /// 1/72.
        /// </summary>
        public const string UserUnit = "UserUnit";
        public const string VP = "VP";
        public const string LastModified = "LastModified";

        /// <summary>
        /// Resources maps the names used in content to fonts, images and other objects.
        /// StructParents on a page and StructParent on an annotation or XObject both index into the
        /// structure parent tree.
        /// </summary>
        public const string Resources = "Resources";
        public const string Group = "Group";
        public const string Metadata = "Metadata";
        public const string PieceInfo = "PieceInfo";
        public const string StructParents = "StructParents";
        public const string StructParent = "StructParent";

        /// <summary>
        /// In a simple font, FirstChar, LastChar and Widths form the width table, so Widths holds
        /// LastChar - FirstChar + 1 entries; codes 32 to 126, for instance, need 95 widths.
        /// </summary>
        public const string Font = "Font";
        public const string BaseFont = "BaseFont";
        public const string FontName = "FontName";
        public const string FontDescriptor = "FontDescriptor";
        public const string FontBBox = "FontBBox";
        public const string FontMatrix = "FontMatrix";
        public const string CharProcs = "CharProcs";
        public const string ToUnicode = "ToUnicode";
        public const string DescendantFonts = "DescendantFonts";
        public const string FontWeight = "FontWeight";
        public const string ItalicAngle = "ItalicAngle";
        public const string Ascent = "Ascent";
        public const string Descent = "Descent";
        public const string MissingWidth = "MissingWidth";
        public const string CapHeight = "CapHeight";
        public const string XHeight = "XHeight";
        public const string StemV = "StemV";
        public const string CharSet = "CharSet";
        /// <summary>
        /// FontFile, FontFile2 and FontFile3 hold embedded font programs, and Length1 to Length3
        /// give the lengths of those programs' parts.
        /// </summary>
        public const string FontFile = "FontFile";
        public const string FontFile2 = "FontFile2";
        public const string FontFile3 = "FontFile3";
        public const string Length1 = "Length1";
        public const string Length2 = "Length2";
        public const string Length3 = "Length3";
        public const string FirstChar = "FirstChar";
        public const string LastChar = "LastChar";
        public const string Widths = "Widths";
        /// <summary>
        /// CID font keys: CIDSystemInfo groups Registry, Ordering and Supplement. DW is the default
        /// glyph width, W lists widths per CID, DW2 holds default vertical metrics, and CIDToGIDMap
        /// maps CIDs to glyph indices.
        /// </summary>
        public const string CIDFontType2 = "CIDFontType2";
        public const string CIDSystemInfo = "CIDSystemInfo";
        public const string Registry = "Registry";
        public const string Ordering = "Ordering";
        public const string Supplement = "Supplement";
        public const string DW = "DW";
        public const string DW2 = "DW2";
        public const string W = "W";
        public const string CIDToGIDMap = "CIDToGIDMap";

        /// <summary>
        /// Differences is an array of a start code followed by glyph names that replace
        /// BaseEncoding entries from that code on, so [65 /X /Y] remaps codes 65 and 66.
        /// </summary>
        public const string Encoding = "Encoding";
        public const string BaseEncoding = "BaseEncoding";
        public const string Differences = "Differences";

        /// <summary>
        /// Indexed maps a palette index to a colour in a base space, and Alternate names the space
        /// used in place of an ICCBased profile.
        /// </summary>
        public const string ColorSpace = "ColorSpace";
        public const string DeviceGray = "DeviceGray";
        public const string DeviceRGB = "DeviceRGB";
        public const string DeviceCMYK = "DeviceCMYK";
        public const string ICCBased = "ICCBased";
        public const string Indexed = "Indexed";
        public const string Alternate = "Alternate";

        /// <summary>
        /// AHx through DCT are the abbreviated filter names allowed in inline images, each meaning
        /// the same filter as its full name. A filter read from inline image data may therefore
        /// appear in either form.
        /// </summary>
        public const string ASCIIHexDecode = "ASCIIHexDecode";
        public const string ASCII85Decode = "ASCII85Decode";
        public const string LZWDecode = "LZWDecode";
        public const string FlateDecode = "FlateDecode";
        public const string RunLengthDecode = "RunLengthDecode";
        public const string CCITTFaxDecode = "CCITTFaxDecode";
        public const string DCTDecode = "DCTDecode";
        public const string JBIG2Decode = "JBIG2Decode";
        public const string JPXDecode = "JPXDecode";
        public const string Crypt = "Crypt";
        public const string AHx = "AHx";
        public const string A85 = "A85";
        public const string LZW = "LZW";
        public const string Fl = "Fl";
        public const string RL = "RL";
        public const string CCF = "CCF";
        public const string DCT = "DCT";

        /// <summary>
        /// Domain and Range are arrays of min/max pairs, so a one-input function has a two-number
        /// Domain. C0 and C1 are an exponential function's outputs at the ends of its domain, while
        /// Functions and Bounds describe a stitching function.
        /// </summary>
        public const string FunctionType = "FunctionType";
        public const string Domain = "Domain";
        public const string Range = "Range";
        public const string C0 = "C0";
        public const string C1 = "C1";
        public const string Functions = "Functions";
        public const string Bounds = "Bounds";
        /// <summary>
        /// Coords and Extend belong to axial and radial shadings: Coords gives the geometry and
        /// Extend says whether to paint beyond each end.
        /// </summary>
        public const string Coords = "Coords";
        public const string Extend = "Extend";
        
        public const string Function = "Function";

        /// <summary>
        /// Form XObject keys: BBox clips the form in its own space, and Matrix maps that space into
        /// the space of the content that paints it.
        /// </summary>
        public const string XObject = "XObject";
        public const string Form = "Form";
        public const string Matrix = "Matrix";
        public const string BBox = "BBox";

        /// <summary>
        /// Transparency is the S value of a transparency group, whose CS names its colour space.
        /// Alpha and Luminosity are soft-mask kinds, and G holds the group a soft mask is computed
        /// from.
        /// </summary>
        public const string Transparency = "Transparency";
        public const string CS = "CS";
        public const string Alpha = "Alpha";
        public const string Luminosity = "Luminosity";
        public const string G = "G";

        /// <summary>
        /// Decode maps sample values to colour ranges. DecodeParms carries filter parameters such
        /// as Predictor, Columns and Colors for Flate or LZW, or K and BlackIs1 for CCITT.
        /// </summary>
        public const string Image = "Image";
        public const string Decode = "Decode";
        public const string DecodeParms = "DecodeParms";
        public const string Height = "Height";
        public const string ImageMask = "ImageMask";
        public const string Mask = "Mask";
        public const string SMask = "SMask";
        public const string Interpolate = "Interpolate";
        public const string Width = "Width";
        public const string BitsPerComponent = "BitsPerComponent";
        public const string Predictor = "Predictor";
        public const string Columns = "Columns";
        public const string Rows = "Rows";
        public const string EarlyChange = "EarlyChange";
        public const string Colors = "Colors";
        public const string Intent = "Intent";
        public const string BlackIs1 = "BlackIs1";
        /// <summary>
        /// For CCITT data, K &lt; 0 means two-dimensional Group 4 coding, K = 0 one-dimensional
        /// Group 3, and K &gt; 0 mixed Group 3.
        /// </summary>
        public const string K = "K";
        public const string EncodedByteAlign = "EncodedByteAlign";
        public const string EndOfLine = "EndOfLine";
        public const string EndOfBlock = "EndOfBlock";

        /// <summary>
        /// Document information dictionary keys: CreationDate and ModDate hold PDF date strings,
        /// and Trapped holds a name rather than a boolean.
        /// </summary>
        public const string Author = "Author";
        public const string Creator = "Creator";
        public const string Keywords = "Keywords";
        public const string Producer = "Producer";
        public const string Subject = "Subject";
        public const string Title = "Title";
        public const string CreationDate = "CreationDate";
        public const string ModDate = "ModDate";
        public const string Trapped = "Trapped";
        public const string Thumb = "Thumb";

        /// <summary>
        /// A holds a single action and AA an additional-actions dictionary. Its document triggers
        /// WC, WS, DS, WP and DP fire before close, before save, after save, before print and after
        /// print.
        /// </summary>
        public const string A = "A";
        public const string AA = "AA";
        public const string JavaScript = "JavaScript";
        public const string JS = "JS";
        public const string WC = "WC";
        public const string WS = "WS";
        public const string DS = "DS";
        public const string WP = "WP";
        public const string DP = "DP";
        
        public const string URI = "URI";

        /// <summary>
        /// A name tree node has either Kids or Names, a flat array of key/value pairs. Limits gives
        /// a node's first and last key, e.g. (a) and (m) for a leaf holding keys a to m.
        /// </summary>
        public const string D = "D";
        public const string Dest = "Dest";
        public const string Dests = "Dests";
        public const string Kids = "Kids";
        public const string Names = "Names";
        public const string Limits = "Limits";

        /// <summary>
        /// In a file specification, UF is the Unicode file name, and EF maps F or UF to the
        /// embedded file stream, whose Params can hold size and CheckSum.
        /// </summary>
        public const string EmbeddedFiles = "EmbeddedFiles";
        public const string UF = "UF";
        public const string EF = "EF";
        public const string Desc = "Desc";
        public const string Params = "Params";
        public const string CheckSum = "CheckSum";
        public const string EmbeddedFile = "EmbeddedFile";

        public const string Filespec = "Filespec";
        public const string FS = "FS";
        
        /// <summary>
        /// F is reused across dictionaries, for example as a file name in a file specification and
        /// as the flags integer of an annotation.
        /// </summary>
        public const string F = "F";

        public const string URL = "URL";

        public const string NeedsRendering = "NeedsRendering";

        /// <summary>
        /// MarkInfo is the catalog dictionary holding the Marked, Suspects and UserProperties
        /// booleans of tagged PDF.
        /// </summary>
        public const string MarkInfo = "MarkInfo";
        public const string Marked = "Marked";
        public const string Suspects = "Suspects";
        public const string UserProperties = "UserProperties";

        public const string OutputIntents = "OutputIntents";

        /// <summary>
        /// Viewer preference booleans, all stored inside the catalog's ViewerPreferences
        /// dictionary.
        /// </summary>
        public const string ViewerPreferences = "ViewerPreferences";
        public const string HideToolbar = "HideToolbar";
        public const string HideMenubar = "HideMenubar";
        public const string HideWindowUI = "HideWindowUI";
        public const string FitWindow = "FitWindow";
        public const string CenterWindow = "CenterWindow";
        public const string DisplayDocTitle = "DisplayDocTitle";

        /// <summary>
        /// Size is one more than the highest object number. Index pairs a first object number with
        /// a count, so [0 5 10 2] covers objects 0-4 and 10-11. Prev is the byte offset of the
        /// previous cross-reference section.
        /// </summary>
        public const string XRef = "XRef";
        public const string Size = "Size";
        public const string Index = "Index";
        public const string Prev = "Prev";
        public const string Root = "Root";
        public const string Info = "Info";
        public const string ID = "ID";
        public const string Encrypt = "Encrypt";
        public const string XRefStm = "XRefStm";
        /// <summary>
        /// In an object stream, N is the number of objects it holds and First is the byte offset of
        /// the first object's data.
        /// </summary>
        public const string ObjStm = "ObjStm";
        public const string N = "N";
        public const string First = "First";

        /// <summary>
        /// Encryption keys: CF holds named crypt filters, StmF and StrF pick the filter for streams
        /// and strings, CFM names a filter's method, and UE and OE hold encrypted file keys.
        /// </summary>
        public const string EncryptMetadata = "EncryptMetadata";
        public const string CF = "CF";
        public const string StmF = "StmF";
        public const string StrF = "StrF";
        public const string UE = "UE";
        public const string OE = "OE";
        public const string CFM = "CFM";
        public const string AuthEvent = "AuthEvent";

        /// <summary>
        /// Btn, Ch and Tx are the FT values of button, choice and text fields.
        /// </summary>
        public const string Annot = "Annot";
        public const string Widget = "Widget";
        public const string Btn = "Btn";
        public const string Ch = "Ch";
        public const string Tx = "Tx";

        /// <summary>
        /// V is a field's value and DV its default. MK holds widget appearance characteristics, and
        /// H is the widget's highlighting mode.
        /// </summary>
        public const string V = "V";
        public const string DV = "DV";
        public const string MK = "MK";
        public const string H = "H";
        public const string O = "O";

        public const string T = "T";

        public const string R = "R";
        public const string BC = "BC";
        public const string BG = "BG";
        /// <summary>
        /// CA and ca differ only in case: in MK, CA is a button caption, while in a graphics state
        /// CA is the stroking alpha and ca the non-stroking alpha.
        /// </summary>
        public const string CA = "CA";
        public const string ca = "ca";
        public const string I = "I";
        public const string TP = "TP";
        public const string IF = "IF";
        public const string SW = "SW";
        public const string B = "B";
        public const string S = "S";
        public const string P = "P";
        public const string FB = "FB";
        public const string XFA = "XFA";
        public const string C = "C";

        /// <summary>
        /// Rect is [llx lly urx ury]. QuadPoints lists 8 numbers per quadrilateral, so two
        /// highlighted lines need 16.
        /// </summary>
        public const string Rect = "Rect";
        public const string QuadPoints = "QuadPoints";
        public const string Border = "Border";
        public const string BS = "BS";

        /// <summary>
        /// Annotation subtype names. ThreeD is used because a C# identifier cannot start with a
        /// digit.
        /// </summary>
        public const string Name = "Name";
        public const string Link = "Link";
        public const string Text = "Text";
        public const string FreeText = "FreeText";
        public const string Line = "Line";
        public const string Square = "Square";
        public const string Circle = "Circle";
        public const string Polygon = "Polygon";
        public const string PolyLine = "PolyLine";
        public const string Highlight = "Highlight";
        public const string Underline = "Underline";
        public const string Squiggly = "Squiggly";
        public const string StrikeOut = "StrikeOut";
        public const string Stamp = "Stamp";
        public const string Caret = "Caret";
        public const string Ink = "Ink";
        public const string Popup = "Popup";
        public const string FileAttachment = "FileAttachment";
        public const string Sound = "Sound";
        public const string Movie = "Movie";
        public const string Screen = "Screen";
        public const string PrinterMark = "PrinterMark";
        public const string TrapNet = "TrapNet";
        public const string Watermark = "Watermark";
        public const string ThreeD = "3D";

        /// <summary>
        /// Perms holds permission signatures such as UR3.
        /// </summary>
        public const string Perms = "Perms";
        public const string UR3 = "UR3";

        public const string Contents = "Contents";

        /// <summary>
        /// Outline item keys. Here Count's sign tells whether an item is open, so -3 means closed
        /// with three descendants shown once opened.
        /// </summary>
        public const string Outlines = "Outlines";
        public const string Flags = "Flags";
        public const string Next = "Next";
        public const string Last = "Last";

        /// <summary>
        /// FT is the field type and Ff its flags. DA is the default appearance string, and Q the
        /// quadding, 0 left, 1 centred, 2 right. AP and AS hold the appearance streams and the
        /// current appearance state.
        /// </summary>
        public const string FT = "FT";
        public const string Ff = "Ff";
        public const string TU = "TU";
        public const string TM = "TM";
        public const string U = "U";
        public const string E = "E";
        public const string X = "X";
        public const string Fo = "Fo";
        public const string Bl = "Bl";
        public const string AP = "AP";
        public const string AS = "AS";
        public const string DA = "DA";
        public const string Opt = "Opt";
        public const string MaxLen = "MaxLen";
        public const string Q = "Q";

        /// <summary>
        /// In the linearization dictionary, L is the file length in bytes.
        /// </summary>
        public const string Linearized = "Linearized";
        public const string L = "L";

        /// <summary>
        /// ParentTreeNextKey is the next free key in the structure parent tree, and Nums is a
        /// number tree's flat key/value array.
        /// </summary>
        public const string StructTreeRoot = "StructTreeRoot";
        public const string ParentTreeNextKey = "ParentTreeNextKey";
        public const string IDTree = "IDTree";
        
        public const string Nums = "Nums";

        /// <summary>
        /// PageLabels is a number tree keyed by zero-based page index.
        /// </summary>
        public const string PageLabels = "PageLabels";
        public const string ParentTree = "ParentTree";

        public const string NewWindow = "NewWindow";

        public const string Pattern = "Pattern";
        public const string PatternType = "PatternType";
        public const string Shading = "Shading";
        public const string ShadingType = "ShadingType";

        /// <summary>
        /// BM names the blend mode in a graphics state dictionary.
        /// </summary>
        public const string ExtGState = "ExtGState";
        public const string BM = "BM";

        /// <summary>
        /// FDF form data keys: Fields lists the field entries, and DR holds default resources for
        /// form appearances.
        /// </summary>
        public const string FDF = "FDF";
        public const string Fields = "Fields";
        public const string DR = "DR";

        /// <summary>
        /// WhitePoint and BlackPoint are three-number CIE XYZ arrays used by CIE-based spaces such
        /// as Lab.
        /// </summary>
        public const string WhitePoint = "WhitePoint";
        public const string BlackPoint = "BlackPoint";
        public const string Lab = "Lab";

        /// <summary>
        /// In a sampled function, BitsPerSample sets the sample size, and Encode maps inputs to
        /// sample table positions.
        /// </summary>
        public const string BitsPerSample = "BitsPerSample";
        public const string Encode = "Encode";

        /// <summary>
        /// CO lists the fields in calculation order, and NeedAppearances asks a viewer to rebuild
        /// field appearances.
        /// </summary>
        public const string CO = "CO";
        public const string NeedAppearances = "NeedAppearances";

        public const string PageLayout = "PageLayout";
        public const string PageMode = "PageMode";
        public const string OpenAction = "OpenAction";

        public const string AcroForm = "AcroForm";

        /// <summary>
        /// LW, LC and LJ are the line width, cap style and join style in a graphics state
        /// dictionary.
        /// </summary>
        public const string LW = "LW";
        public const string LC = "LC";
        public const string LJ = "LJ";

        /// <summary>
        /// OCProperties lists OCGs and a default configuration, whose BaseState, ON, OFF and Order
        /// set initial visibility and panel order. OC ties content to a group.
        /// </summary>
        public const string OCProperties = "OCProperties";
        public const string OCG = "OCG";
        public const string OCGs = "OCGs";
        public const string BaseState = "BaseState";
        public const string ON = "ON";
        public const string OFF = "OFF";
        public const string OC = "OC";
        public const string Order = "Order";

        /// <summary>
        /// Properties is the resource category for marked-content property lists.
        /// </summary>
        public const string Properties = "Properties";
    }
}
