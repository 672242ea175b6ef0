/*
 * Builds a CID-keyed PostScript face: the constructor runs cid_face_init, which looks up the psaux
 * and pshinter modules, calls cid_face_open to parse the font dictionary, and then fills the
 * public face metrics and names from the parsed CID_FaceInfo. cid_face_open picks the stream that
 * holds the glyph and subroutine data. If that data is hex-encoded, cid_hex_to_binary decodes it
 * into an in-memory stream; otherwise the font's own stream is reused. cid_read_subrs then loads
 * every font dict's subroutines from that stream, and cleanupSubrs drops them all on any failure.
 * CID_FaceInfo and CID_FaceDict hold parsed values and expose static setter callbacks that take
 * (target, index, value).
 */
using System;
using System.Globalization;

using BitMiracle.FreeType.Classic.Modules.PSAux;
using BitMiracle.FreeType.Classic.Modules.PSHinter;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cid
{
	class CID_Face : FT_Face
	{
        /// <summary>
        /// Stored as object and cast to PSAux_Service when used; it is filled lazily by
        /// cid_face_init, so a face that already has one skips the module lookup.
        /// </summary>
        public object psaux;
        public object pshinter;
        /// <summary>
        /// Owns the decoded bytes that back cid_stream when the font data is hex-encoded; it stays
        /// null when the data is binary.
        /// </summary>
        public byte[] binary_data;          /* used if hex-encoded     */
        /// <summary>
        /// Stream that cid_read_subrs reads from, with offsets relative to cid.data_offset. It is
        /// either a memory stream over binary_data or the face's own stream.
        /// </summary>
        public FT_Stream cid_stream;           /* or binary font stream   */

        public CID_FaceInfo cid = new CID_FaceInfo();                    /* cid face info */
        public PS_FontExtra font_extra = new PS_FontExtra();             /* extra Type1 info */
        /// <summary>
        /// Holds one entry per font dict once cid_read_subrs has run; cleanupSubrs resets it to an
        /// empty array.
        /// </summary>
        public CID_Subrs[] subrs = new CID_Subrs[0];		/* array of subrs per dict */

        public CID_Face(FT_Driver driver, FT_Stream stream, int face_index,
			int num_params, FT_Parameter[] parameters)
		: base(driver, stream, face_index, num_params, parameters)
		{
            // Any nonzero code from initialisation becomes an exception, so a constructed CID_Face
            // has always passed parsing and, for face index 0, subroutine loading.
            int error = cid_face_init(stream, this, face_index);
            if (error != FT_Err.Ok)
                throw new FreeTypeException(error);
        }

        private static int cid_face_init(FT_Stream stream, CID_Face face, int face_index)
        {
            face.num_faces = 1;

			PSAux_Service psaux = (PSAux_Service)face.psaux;
			if (psaux == null)
			{
                FT_Library library = face.driver.library;
				psaux = (PSAux_Service)library.FT_Get_Module_Interface(
					"psaux");
				if (psaux == null)
				{
					FreeTypeDebug.FT_ERROR(
						"cid_face_init: cannot access `psaux' module\n");

					return FT_Err.Missing_Module;
				}
				face.psaux = psaux;
			}
			
			// A missing pshinter module is not an error: the field simply stays null.
			PSHinter_Interface pshinter = (PSHinter_Interface)face.pshinter;
			if (pshinter == null)
			{
                FT_Library library = face.driver.library;
				pshinter = (PSHinter_Interface)library.FT_Get_Module_Interface(
					"pshinter");
				face.pshinter = pshinter;
			}

			// The stream is rewound so the parser in cid_face_open starts at the first byte.
			int error = FT_Stream.FT_Stream_Seek(stream, 0);
			if (error != 0)
				return error;

			/* open the tokenizer; this will also check the font format */
			error = cid_face_open(face, face_index);
			if (error != 0)
				return error;

			/* if we just wanted to check the format, leave successfully now */
			if (face_index < 0)
				return error;

			/* check the face index */
			if (face_index != 0)
			{
				FreeTypeDebug.FT_ERROR("cid_face_init: invalid face index\n");
				return FT_Err.Invalid_Argument;
			}

			CID_FaceInfo cid = face.cid;
			PS_FontInfo info = cid.font_info;
			
			/* now load the CID font program into the face object */

			face.GlyphCount = (int)cid.cid_count;

			face.ClearCharMaps();

			face.face_index = face_index;
			face.FaceFlags = FT_FACE_FLAG.FT_FACE_FLAG_SCALABLE | 
				FT_FACE_FLAG.FT_FACE_FLAG_HORIZONTAL | 
				FT_FACE_FLAG.FT_FACE_FLAG_HINTER;

			if (info.is_fixed_pitch)
				face.FaceFlags |= FT_FACE_FLAG.FT_FACE_FLAG_FIXED_WIDTH;
			
			face.FamilyName = info.family_name;
			face.StyleName = "Regular";

			// The style is taken from whatever follows the family name inside the full name,
			// skipping spaces and dashes on both sides. For example, full "Foo Sans-Bold" and
			// family "FooSans" match through "Sans"; the dash is skipped; and with the family used
			// up, "Bold" becomes the style. A mismatch before the family is used up, or a full
			// name that ends first, keeps "Regular".
			if (face.FamilyName != null)
			{
				string full = info.full_name;
				string family = face.FamilyName;

				if (full != null)
				{
					/* We try to extract the style name from the full name.    */
					/* We need to ignore spaces and dashes during the search.   */

					int f = 0, fam = 0;
					while (f < full.Length)
					{
						bool eos = fam >= family.Length;

						if (!eos && full[f] == family[fam])
						{
							fam++;
							f++;
						}
						else
						{
							if (full[f] == ' ' || full[f] == '-')
								f++;
							else if (!eos && (family[fam] == ' ' || family[fam] == '-'))
								fam++;
							else
							{
								if (eos)
									face.StyleName = full.Substring(f);
								break;
							}
						}
					}
				}
			}
			else
			{
				/* We don't have a CID name! */
				if (cid.cid_font_name != null)
					face.FamilyName = cid.cid_font_name;
			}
			
			face.StyleFlags = 0;
			if (info.italic_angle != 0)
				face.StyleFlags |= FT_STYLE_FLAG.FT_STYLE_FLAG_ITALIC;
			
			if (info.weight != null)
			{
				// Only the exact weight strings "Bold" and "Black" set the bold flag; other
				// weights and other casings do not.
				if (info.weight == "Bold" || info.weight == "Black")
					face.StyleFlags |= FT_STYLE_FLAG.FT_STYLE_FLAG_BOLD;
			}
			
			// font_bbox holds 16.16 fixed values: the right shift floors the minimums, and adding
			// 0xFFFF before shifting rounds the maximums up. For example, an XMax of 0x18000 (1.5)
			// gives (0x18000 + 0xFFFF) >> 16 = 2, and a YMin of -0x18000 gives -2.
			face.BBox.XMin = cid.font_bbox.XMin >> 16;
			face.BBox.YMin = cid.font_bbox.YMin >> 16;
			/* no `U' suffix here to 0xFFFF! */
			face.BBox.XMax = (cid.font_bbox.XMax + 0xFFFF) >> 16;
			face.BBox.YMax = (cid.font_bbox.YMax + 0xFFFF) >> 16;

			/* Now check whether face.Units_per_EM isn't zero; */
			/* we use the value 1000 in this case.             */

			if (face.Units_per_EM == 0)
				face.Units_per_EM = 1000;

			// Ascender and descender come straight from the rounded bounding box.
			face.Ascender = (short)face.BBox.YMax;
			face.Descender = (short)face.BBox.YMin;
			
			// The line height is 1.2 em but never less than the box height. With 1000 units it is
			// 1200, unless Ascender minus Descender is larger.
			face.Height = (short)((face.Units_per_EM * 12) / 10);
			if (face.Height < (face.Ascender - face.Descender))
				face.Height = (short)(face.Ascender - face.Descender);
			
			face.UnderlinePosition = info.underline_position;
			face.UnderlineThickness = (short)info.underline_thickness;
			
			return error;
		}

        public static int cid_face_open(CID_Face face, int face_index)
        {
            // Every exit path below calls cid_done_loader, so the loader and parser are released
            // whether parsing succeeds or fails.
            CID_Loader loader = new CID_Loader();
            CID_Parser parser = loader.parser;

            int error = CID_Parser.cid_parser_new(parser, face.stream, (PSAux_Service)face.psaux);
            if (error != 0)
            {
                loader.cid_done_loader();
                return error;
            }

            // Parsing fills face.cid, including font_dicts, cid_count and the data location that
            // is used further down.
            error = CID_Parser.cid_parse_dict(face, loader, parser.postscript.offset, parser.postscript_len);
            if (error != 0)
            {
                loader.cid_done_loader();
                return error;
            }

            if (face_index < 0)
            {
                loader.cid_done_loader();
                return error;
            }

            // A nonzero binary_length means the data section is hex text. It is decoded into
            // binary_data and read through a memory stream, so offsets are then counted from 0
            // rather than from parser.data_offset.
            face.cid_stream = new FT_Stream();
            if (parser.binary_length != 0)
            {
                face.binary_data = new byte[parser.binary_length];

                error = cid_hex_to_binary((face.binary_data), parser.binary_length, parser.data_offset, face);
                if (error != 0)
                {
                    loader.cid_done_loader();
                    return error;
                }

                FT_Stream.FT_Stream_OpenMemory(face.cid_stream, face.binary_data, 0, (uint)parser.binary_length);

                face.cid.data_offset = 0;
            }
            else
            {
                // With binary data the face's own stream is shared, and offsets are counted from
                // the data start the parser found.
                face.cid_stream = face.stream;
                face.cid.data_offset = loader.parser.data_offset;
            }

            // Subroutines are read only after cid_stream and data_offset are settled, since every
            // seek in cid_read_subrs adds cid.data_offset.
            error = cid_read_subrs(face);
            loader.cid_done_loader();
            return error;
        }

        private static int cid_read_subrs(CID_Face face)
        {
            // For each font dict, the method reads num_subrs + 1 offsets, each sd_bytes wide, from
            // the subrmap. It then reads all subroutines as one block and points code[n] into it.
            // Any failure discards every dict's subroutines through cleanupSubrs.
            CID_FaceInfo cid = face.cid;

            /* read the subrmap's offsets and sizes */
            FT_Stream stream = face.cid_stream;
            int error = 0;
            /* now, read each subr dict's private dict */
            int num_dicts = cid.num_dicts;
            uint n, count = 0;
            uint[] offsets = new uint[0];
			
            /* Initialize the subrs array. */
            Utils.Resize<CID_Subrs>(ref face.subrs, num_dicts, delegate { return new CID_Subrs(); });

            /* for each subfont dictionary, read the subrmap and subrs */
            /* we try to allocate all table in a single memory block   */
            /* and setup pointers manually                             */

            int subr_index = 0;
            for (int i = 0; i < num_dicts; i++, subr_index++)
            {
                CID_FaceDict dict = cid.font_dicts[i];
                int lenIV = dict.private_dict.lenIV;
                uint num_subrs = dict.num_subrs;

                // This value is refused because num_subrs + 1 would wrap to zero in the uint
                // arithmetic below.
                if (num_subrs == 0xFFFFFFFFU)
                {
                    cleanupSubrs(face);
                    return FT_Err.Syntax_Error;
                }

                /* reallocate offsets array if needed */
                if (num_subrs + 1 > count)
                {
                    // The offsets buffer grows only when needed and is rounded up to a multiple of
                    // 4 entries. For example, num_subrs 5 needs 6 slots, which become 8, and a
                    // later dict needing 7 reuses them. If the new count is not larger than the
                    // old one, the size calculation has wrapped, and the input is rejected.
                    uint new_count = (uint)Calc.FT_PAD_CEIL((int)(num_subrs + 1), 4);
                    if (new_count <= count)
                    {
                        cleanupSubrs(face);
                        return FT_Err.Syntax_Error;
                    }

                    Utils.Resize<uint>(ref offsets, (int)new_count);
                    count = new_count;
                }

                /* now get the offsets for the charstrigs */
                error = FT_Stream.FT_Stream_Seek(stream, cid.data_offset + dict.subrmap_offset);
                if (error != 0)
                {
                    cleanupSubrs(face);
                    return error;
                }

                // The frame covers all num_subrs + 1 entries, because the final offset marks the
                // end of the last subroutine.
                error = FT_Stream.FT_Stream_EnterFrame(stream, (int)(num_subrs + 1) * dict.sd_bytes);
                if (error != 0)
                {
                    cleanupSubrs(face);
                    return error;
                }

                int p = stream.cursor;

                for (n = 0; n <= num_subrs; n++)
                    offsets[n] = (uint)CID_Parser.cid_get_offset(stream.data, ref p, (byte)dict.sd_bytes);

                FT_Stream.FT_Stream_ExitFrame(stream);

                /* offset sanity checks */
                for (n = 1; n <= num_subrs; n++)
                {
                    // Offsets must not decrease, so every difference below, including the total
                    // size, is non-negative.
                    if (offsets[n - 1] > offsets[n])
                    {
                        cleanupSubrs(face);
                        return FT_Err.Syntax_Error;
                    }
                }
				
				/* now, compute the size of subrs charstrings,         */
				/* allocate them, and copy them in the arrays          */
                uint subr_size = offsets[num_subrs] - offsets[0];

                Utils.Resize<ArrayOffset<byte>>(ref face.subrs[subr_index].code, (int)num_subrs + 1);
				face.subrs[subr_index].code[0] = new ArrayOffset<byte>(new byte[subr_size], 0);
                
				error = FT_Stream.FT_Stream_Seek(stream, cid.data_offset + offsets[0]);
				if (error != 0)
				{
					cleanupSubrs(face);
					return error;
				}

                error = FT_Stream.FT_Stream_Read(stream, face.subrs[subr_index].code[0].buffer, face.subrs[subr_index].code[0].offset, (int)subr_size);
				if (error != 0)
				{
					cleanupSubrs(face);
					return error;
				}

				/* set-up pointers */
                for (n = 1; n <= num_subrs; n++)
                {
                    uint subr_offset = offsets[n] - offsets[n - 1];
                    // Each entry points into the shared buffer at the previous start plus that
                    // subroutine's length. With the offsets 100, 110 and 130, code[0] is at 0,
                    // code[1] at 10 and code[2] at 30, so code[num_subrs] marks the end of the
                    // buffer.
                    face.subrs[subr_index].code[n] = new ArrayOffset<byte>(face.subrs[subr_index].code[0].buffer, face.subrs[subr_index].code[n - 1].offset + (int)subr_offset);
                }

                /* decrypt subrs charstrings between `offsets' and */
                /* `offsets[num_subrs]'                            */
                if (lenIV >= 0)
                {
                    for (n = 0; n < num_subrs; n++)
                    {
                        uint charstring_len = offsets[n + 1] - offsets[n];
                        PSAux_Service.t1_decrypt(face.subrs[subr_index].code[n].buffer, face.subrs[subr_index].code[n].offset, (int)charstring_len, 4330);
                    }
                }

                face.subrs[subr_index].num_subrs = num_subrs;
            }

			return error;
        }

        private static int cid_hex_to_binary(byte[] data, int data_len, uint offset, CID_Face face)
        {
            // Decoding reads from face.stream starting at the given offset. The input is read in
            // chunks of up to 256 bytes, and two hex digits are packed into each output byte until
            // data_len bytes are written or a '>' is met.
            FT_Stream stream = face.stream;

            int error = FT_Stream.FT_Stream_Seek(stream, offset);
            if (error != 0)
                return error;

            int d = 0;
            byte[] cur = new byte[256];
            int p = 0;
            int limit = 0;

            bool upper_nibble = true;
            bool done = false;
            while (d < data_len)
            {
                // When the chunk is used up, the next one is read. limit is the number of bytes
                // actually read, which is smaller than 256 near the end of the stream. If the
                // stream ends before data_len bytes have been produced, the result is
                // Syntax_Error.
                if (p >= limit)
                {
                    int s = FT_Stream.FT_Stream_Pos(stream);

                    uint size = (uint)(stream.size - s);
                    if (size == 0)
                        return FT_Err.Syntax_Error;

                    error = FT_Stream.FT_Stream_Read(stream, cur, 0, (int)Math.Min((uint)256, size));
                    if (error != 0)
                        return error;

                    p = 0;
                    limit = p + FT_Stream.FT_Stream_Pos(stream) - s;
                }

                byte c;

                if (ByteUtils.ft_isdigit(cur[p]))
                    c = (byte)(cur[p] - '0');
                else if (cur[p] >= 'a' && cur[p] <= 'f')
                    c = (byte)(cur[p] - 'a' + 0xA);
                else if (cur[p] >= 'A' && cur[p] <= 'F')
                    c = (byte)(cur[p] - 'A' + 0xA);
                else if (cur[p] == ' ' || cur[p] == '\t' || cur[p] == '\r' ||cur[p] == '\n' || cur[p] == '\f' || cur[p] == '\0')
                {
                    p++;
                    continue;
                }
                else if (cur[p] == '>')
                {
                    // '>' counts as a zero digit and ends decoding, so a trailing "4>" stores
                    // 0x40. The rest of data stays as allocated.
                    c = 0;
                    done = true;
                }
                else
                {
                    error = FT_Err.Syntax_Error;
                    return error;
                }

                // The first digit goes into the high nibble and the second is added to it: "4A"
                // gives 0x40 and then 0x4A, and only then does d advance.
                if (upper_nibble)
                    data[d] = (byte)(c << 4);
                else
                {
                    data[d] = (byte)((data[d]) + c);
                    d++;
                }

                upper_nibble = !upper_nibble;
                if (done) 
                    break;

                p++;
            }

            return 0;
        }

        private static void cleanupSubrs(CID_Face face)
        {
            CID_FaceInfo cid = face.cid;
			// This relies on subrs having been sized to num_dicts. Each dict's shared buffer is
			// dropped through code[0], and all the arrays are then emptied.
			if (face.subrs.Length != 0)
			{
                int num_dicts = cid.num_dicts;
				for (int n = 0; n < num_dicts; n++)
				{
					if (face.subrs[n].code.Length != 0) 
						face.subrs[n].code[0].buffer = null;

					face.subrs[n].code = new ArrayOffset<byte>[0];
				}

				face.subrs = new CID_Subrs[0];
			}
        }
    }

    class CID_FaceInfo
	{
		public string cid_font_name;
        public int cid_version;
		public int cid_font_type;
		public string registry;
		public string ordering;
		public int supplement;
		public uint uid_base;
        /// <summary>
        /// Set by a parser callback from a value that the callback converts to UInt32 with the
        /// invariant culture.
        /// </summary>
        public uint cidmap_offset;
		public int fd_bytes;
		public int gd_bytes;
		public uint cid_count;

        public PS_FontInfo font_info = new PS_FontInfo();   /* font info dictionary */
		public FT_BBox font_bbox = new FT_BBox();		/* font bounding box    */
		
		public int num_dicts;
        /// <summary>
        /// num_dicts gives the count used when subroutines are read; cid_read_subrs indexes this
        /// array from 0 up to num_dicts - 1.
        /// </summary>
        public CID_FaceDict[] font_dicts = new CID_FaceDict[0];  /* font dicts */
		/// <summary>
		/// Base offset within cid_stream: 0 for decoded hex data, otherwise the parser's data
		/// start. Both subrmap offsets and subroutine offsets are added to it.
		/// </summary>
		public uint data_offset;

        public CID_FaceInfo()
		{
 		}

        /// <summary>
        /// Each Parse* callback casts obj to the target type and stores val. Numeric fields go
        /// through Convert with the invariant culture, so they parse the same way on every locale,
        /// and the index argument is ignored.
        /// </summary>
        public static void ParseCidFontName(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.cid_font_name = (string)val;
        }

        public static void ParseCidVersion(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.cid_version = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseCidFontType(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.cid_font_type = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseRegistry(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.registry = (string)val;
        }

        public static void ParseOrdering(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.ordering = (string)val;
        }

        public static void ParseSupplement(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.supplement = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseUidBase(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.uid_base = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseCidMapOffset(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.cidmap_offset = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseFdBytes(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.fd_bytes = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseGdBytes(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.gd_bytes = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseCidCount(object obj, int index, object val)
        {
            CID_FaceInfo faceInfo = (CID_FaceInfo)obj;
            faceInfo.cid_count = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }
	}

    class CID_FaceDict
    {
		public uint len_buildchar;

		public int forcebold_threshold;
		public int stroke_width;
		public int expansion_factor;

		public byte paint_type;
		public byte font_type;
		
		/// <summary>
		/// Number of subroutines in this dict. cid_read_subrs reads one more offset than this and
		/// rejects 0xFFFFFFFF.
		/// </summary>
		public uint num_subrs;
		/// <summary>
		/// Position of this dict's offset table, relative to the face's cid.data_offset.
		/// </summary>
		public uint subrmap_offset;
		/// <summary>
		/// Width in bytes of each entry in the offset table. It is passed to cid_get_offset and
		/// sets the frame size num_subrs + 1 times this value.
		/// </summary>
		public int sd_bytes;

		/// <summary>
		/// Its lenIV decides whether cid_read_subrs decrypts this dict's subroutines.
		/// </summary>
		public PS_Private private_dict = new PS_Private();

		public FT_Matrix font_matrix = new FT_Matrix();
		public FT_Vector font_offset = new FT_Vector();
        
        public CID_FaceDict()
		{
		}

        /// <summary>
        /// The value is converted to Int32 and then cast to byte.
        /// </summary>
        public static void ParsePaintType(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.paint_type = (byte)Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseFontType(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.font_type = (byte)Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value is converted with the invariant culture into an unsigned offset, which is
        /// later added to cid.data_offset.
        /// </summary>
        public static void ParseSubrMapOffset(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.subrmap_offset = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseSdBytes(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.sd_bytes = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseNumSubrs(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.num_subrs = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseLenBuildChar(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.len_buildchar = Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseForceBoldThreshold(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.forcebold_threshold = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void ParseStrokeWidth(object obj, int index, object val)
        {
            CID_FaceDict faceDict = (CID_FaceDict)obj;
            faceDict.stroke_width = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
