using System;
using System.Globalization;

namespace BitMiracle.FreeType.Classic.Modules.TrueType
{
    /// <summary>
    /// The 'maxp' table as defined in the TrueType specification.
    /// </summary>
    /// <remarks>This is the memory-based representation of the 'maxp'
    /// table.</remarks>
    class TT_MaxProfile
    {
        public int version;

        /// <summary>
        /// The number of glyphs in this TrueType font.
        /// </summary>
        public ushort numGlyphs;

        /// <summary>
        /// The maximum number of points in a non-composite TrueType glyph. See also the structure element
        /// <c>maxCompositePoints</c>.
        /// </summary>
        public ushort maxPoints;

        /// <summary>
        /// The maximum number of contours in a non-composite TrueType glyph. See also the structure element
        /// <c>maxCompositeContours</c>.
        /// </summary>
        public ushort maxContours;
        
        /// <summary>
        /// The maximum number of points in a composite TrueType glyph. See also the structure element
        /// <c>maxPoints</c>.
        /// </summary>
        public ushort maxCompositePoints;
        
        /// <summary>
        /// The maximum number of contours in a composite TrueType glyph. See also the structure element
        /// <c>maxContours</c>.
        /// </summary>
        public ushort maxCompositeContours;
        
        /// <summary>
        /// 1 if instructions do not use the twilight zone (Z0), or 2 if instructions do use Z0; should be set to 2 
        /// in most cases.
        /// </summary>
        public ushort maxZones;

        /// <summary>
        /// Maximum points in the twilight zone (Z0).
        /// </summary>
        public ushort maxTwilightPoints;

        /// <summary>
        /// Number of Storage Area locations.
        /// </summary>
        public ushort maxStorage;

        /// <summary>
        /// Number of FDEFs, equal to the highest function number + 1.
        /// </summary>
        public ushort maxFunctionDefs;
        
        /// <summary>
        /// Number of IDEFs.
        /// </summary>
        public ushort maxInstructionDefs;
        
        /// <summary>
        /// Maximum stack depth. Scaler also uses super-glyph <b>instructions</b> stack.
        /// </summary>
        public ushort maxStackElements;
        
        /// <summary>
        /// Maximum byte count for glyph instructions.
        /// </summary>
        public ushort maxSizeOfInstructions;
        
        /// <summary>
        /// Maximum number of components referenced at “top level” for any composite glyph.
        /// </summary>
        public ushort maxComponentElements;
        
        /// <summary>
        /// Maximum levels of recursion; 1 for simple components.
        /// </summary>
        public ushort maxComponentDepth;
        
        /// <summary>
        /// Parse callbacks share one signature: the target record as object, an element index used
        /// only for array fields, and the raw value. A wrong record type throws
        /// InvalidCastException.
        /// </summary>
        public static void ParseVersion(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            // The value is read as unsigned 32 bits and cast to int, so a version word with the
            // high bit set becomes a negative int rather than throwing; Convert still throws if
            // the raw value itself is negative.
            profile.version = (int)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Convert.ToUInt32 throws OverflowException on a negative raw value, while the unchecked
        /// ushort cast silently keeps only the low 16 bits, e.g. 70000 becomes 4464.
        /// </summary>
        public static void ParseNumGlyphs(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            // Any code that sizes glyph arrays from this count depends on it never exceeding
            // 65535, which the cast guarantees by truncation.
            profile.numGlyphs = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// The remaining maxp setters all follow the same pattern: widen to uint, then truncate to
        /// ushort without checks.
        /// </summary>
        public static void ParseMaxPoints(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxPoints = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxContours(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxContours = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxCompositePoints(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxCompositePoints = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxCompositeContours(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxCompositeContours = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Stored as read; nothing here checks that the value is 1 or 2.
        /// </summary>
        public static void ParseMaxZones(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxZones = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxTwilightPoints(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxTwilightPoints = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxStorage(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxStorage = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Stored as read; no range check against actual function numbers is done here.
        /// </summary>
        public static void ParseMaxFunctionDefs(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxFunctionDefs = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxInstructionDefs(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxInstructionDefs = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxStackElements(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxStackElements = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxSizeOfInstructions(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxSizeOfInstructions = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxComponentElements(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxComponentElements = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseMaxComponentDepth(object obj, int index, object val)
        {
            TT_MaxProfile profile = (TT_MaxProfile)obj;
            profile.maxComponentDepth = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
    }
}
