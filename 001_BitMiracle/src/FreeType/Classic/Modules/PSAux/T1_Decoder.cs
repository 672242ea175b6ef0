/*
 * Turns the bytes of a Type 1 charstring into glyph outline points, stem hints and metrics.
 * t1_decoder_init binds a decoder to a face, size and slot, and t1_decoder_done tears down its
 * builder afterwards. t1_decoder_parse_charstrings sits between them and runs a stack machine.
 * Numbers go onto a 16.16 fixed-point operand stack, and each operator takes its arguments from
 * the top to move the current point, feed T1_Builder or record hints. callsubr and return move
 * between zones, and callothersubr runs flex, hint changes, multiple-master blending and
 * arithmetic, handing results back through pop. seac builds an accented glyph by loading two other
 * glyphs through parse_callback.
 */
using System;
using T_Byte4 = System.UInt32;
using FT_Byte = System.Byte;
using FT_Int = System.Int32;
using FT_UInt = System.UInt32;
using FT_Fixed = System.Int32;
using FT_Error = System.Int32;
using FT_Pos = System.Int32;
using FT_Short = System.Int16;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Utilities;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.PSHinter;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    /// <summary>
    /// Holds the state for decoding one glyph: the operand stack, the zone stack, the builder that
    /// collects points, and the font data the operators read, such as subroutines, glyph names and
    /// blend weights.
    /// </summary>
    internal class T1_Decoder
    {
        /// <summary>
        /// Fills zones and flex_vectors with fresh objects, because parsing writes fields of
        /// zones[n] directly and would hit null elements otherwise.
        /// </summary>
        public T1_Decoder()
        {
            Utils.Initialize<T1_Decoder_Zone>(zones, delegate() { return new T1_Decoder_Zone(); });
            Utils.Initialize<FT_Vector>(flex_vectors, delegate() { return new FT_Vector(); });
        }

        /// <summary>
        /// Capacity of the operand stack. A push when the depth has reached this value ends the
        /// parse with Syntax_Error, and stack is sized to match.
        /// </summary>
        private const int MAX_OPERANDS = 256;
        /// <summary>
        /// Deepest allowed subroutine nesting. zones has one more slot for the top-level
        /// charstring, so the deepest callsubr uses zones[16].
        /// </summary>
        private const int T1_MAX_SUBRS_CALLS = 16;

        /// <summary>
        /// Shared delegate table. t1_decoder_init stores it in the funcs field of every decoder it
        /// sets up.
        /// </summary>
        public static readonly T1_Decoder_Funcs t1_decoder_funcs = new T1_Decoder_Funcs(
            new T1_Decoder_Init(t1_decoder_init),
            new T1_Decoder_Done(t1_decoder_done),
            new T1_Decoder_Parse_Charstrings(t1_decoder_parse_charstrings));

        /// <summary>
        /// Number of operands on the stack, which is also the index of the next free slot. Parsing
        /// resets it to 0 and writes its local copy back after each push or operator.
        /// </summary>
        public int topIndex;
        /// <summary>
        /// Operands are 16.16 fixed-point values. The exception is a large integer waiting for div,
        /// which stays a plain integer, as do the numbers that follow it.
        /// </summary>
        public int[] stack = new int[256];   /* operand stack */

        public T1_Decoder_Zone zone;        /* current T1_Decoder_Zone         */
        /// <summary>
        /// Entry 0 describes the charstring being decoded and entries 1 to 16 the nested subroutine
        /// calls. Each zone's length is an absolute end index into its block, not a byte count.
        /// </summary>
        public T1_Decoder_Zone[] zones = new T1_Decoder_Zone[16 + 1];  /* 16 nested subrs calls + base */
        public T1_Builder builder = new T1_Builder();

        public FT_Service_PsCMaps psnames;          /* for seac */
        /// <summary>
        /// Indexed by glyph number when seac looks for a component by name. An empty array makes
        /// seac fail unless the face has an incremental interface.
        /// </summary>
        public string[] glyph_names = new string[0];
        public FT_UInt num_glyphs;

        /// <summary>
        /// Count of leading bytes skipped at the start of each subroutine. It applies only when
        /// subrs_len is empty, and a negative value skips nothing.
        /// </summary>
        public int lenIV;               /* internal for sub routine calls   */
        /// <summary>
        /// Each entry gives a buffer and a start offset. When subrs_len is empty, the next entry's
        /// offset marks where a subroutine ends.
        /// </summary>
        public ArrayOffset<FT_Byte>[] subrs = new ArrayOffset<FT_Byte>[0]; /* array of pointers */
        public int[] subrs_len = new int[0];          /* array of subrs length (optional) */
        /// <summary>
        /// callsubr accepts subroutine numbers from 0 to num_subrs - 1.
        /// </summary>
        public FT_UInt num_subrs;
        /// <summary>
        /// Scratch array for othersubrs 19, 24 and 25, with len_buildchar as the bound on every
        /// index. When present it is cleared to zero at the start of every parse.
        /// </summary>
        public int[] buildchar;
        public FT_UInt len_buildchar;

        /// <summary>
        /// Nonzero from othersubr 1 until setcurrentpoint. While it is set, the moveto operators
        /// only shift the current point and leave parse_state untouched.
        /// </summary>
        public int flex_state;
        /// <summary>
        /// Counts othersubr 2 calls in the current flex. Othersubr 0 accepts the flex only when the
        /// count is exactly 7.
        /// </summary>
        public int num_flex_vectors;
        public FT_Vector[] flex_vectors = new FT_Vector[7];

        public FT_Matrix font_matrix = new FT_Matrix();
        public FT_Vector font_offset = new FT_Vector();

        /// <summary>
        /// Multiple-master data giving num_designs and weight_vector. When it is null, othersubrs
        /// 14 to 19, 24 and 25 are rejected.
        /// </summary>
        public PS_Blend blend;
        /// <summary>
        /// True while seac is loading one of its component glyphs, so any seac met inside that
        /// component is rejected as nested.
        /// </summary>
        public bool seac;

        /// <summary>
        /// Handed to the hinter when the outline is finished at endchar.
        /// </summary>
        public FT_Render_Mode hint_mode;

        /// <summary>
        /// Loads a glyph by index. seac goes through it for both the base and the accent component.
        /// </summary>
        public T1_Decoder_Callback parse_callback;
        public T1_Decoder_Funcs funcs;

        /// <summary>
        /// Binds the decoder to a face, size and slot. If the PostScript cmaps service is missing,
        /// it returns Unimplemented_Feature before changing anything. It does not set subrs,
        /// subrs_len, lenIV, buildchar, len_buildchar or the font matrix fields, and parsing reads
        /// those as they stand.
        /// </summary>
        public static FT_Error t1_decoder_init(T1_Decoder decoder, FT_Face face, FT_Size size,
            FT_GlyphSlot slot, string[] glyph_names, PS_Blend blend, bool hinting, FT_Render_Mode hint_mode,
            T1_Decoder_Callback parse_callback)
        {
            FT_Service_PsCMaps psnames = (FT_Service_PsCMaps)face.FT_FACE_FIND_GLOBAL_SERVICE("postscript-cmaps");
            if (psnames == null)
            {
                FreeTypeDebug.FT_ERROR("t1_decoder_init: the `psnames' module is not available\n");
                return (FT_Error)FT_Err.Unimplemented_Feature;
            }
            decoder.psnames = psnames;

            // The builder gets the face, size, slot and hinting flag. Parsing later reads its
            // hints_funcs and treats null as no hinting.
            T1_Builder.t1_builder_init(decoder.builder, face, size, slot, hinting);

            decoder.num_glyphs = (FT_UInt)face.GlyphCount;
            decoder.glyph_names = glyph_names;
            decoder.hint_mode = hint_mode;
            decoder.blend = blend;
            decoder.parse_callback = parse_callback;
            decoder.funcs = t1_decoder_funcs;

            return (FT_Error)FT_Err.Ok;
        }

        /// <summary>
        /// Only the builder is torn down; the decoder's own fields keep their values.
        /// </summary>
        public static void t1_decoder_done(T1_Decoder decoder)
        {
            T1_Builder.t1_builder_done(decoder.builder);
        }

        /// <summary>
        /// Maps a standard character code to a glyph index. The standard encoding turns the code
        /// into a glyph name, then glyph_names is scanned for the first equal entry, skipping null
        /// names. It returns -1 for codes outside 0 to 255 or when no glyph carries that name.
        /// </summary>
        private static int t1_lookup_glyph_by_stdcharcode(T1_Decoder decoder, int charcode)
        {
            /* @charcode is an *standard* character code, we assume ASCII here */
            if (charcode < 0 || charcode > 255)
                return -1;

            FT_Service_PsCMaps psnames = decoder.psnames;
            // Two-step lookup: the encoding table gives a string index, and adobe_std_strings
            // turns that index into the glyph name.
            string glyph_name = psnames.adobe_std_strings(psnames.adobe_std_encoding[charcode]);
            
            /* let's do a simple linear search; we assume that there are */
            /* less glyphs than character codes                         */
            for (int n = 0; n < (int)decoder.num_glyphs; n++)
            {
                string s = decoder.glyph_names[n];
                if (s != null && s == glyph_name)
                    return n;
            }

            return -1;
        }

        /// <summary>
        /// Builds an accented glyph from base character bchar and accent achar. asb, adx and ady
        /// are 16.16 values, and the current left bearing is added to adx first. The accent then
        /// lands at (adx - asb, ady). With no_recurse set, it only records two subglyphs; otherwise
        /// both outlines are decoded into the builder.
        /// </summary>
        private static FT_Error t1operator_seac(T1_Decoder decoder, FT_Pos asb, FT_Pos adx, FT_Pos ady,
            int bchar, int achar)
        {
            // Only one level of seac is allowed; a seac inside a component would recurse again.
            if (decoder.seac)
            {
                FreeTypeDebug.FT_ERROR("t1operator_seac: invalid nested seac\n");
                return (FT_Error)FT_Err.Syntax_Error;
            }

            // hsbw and sbw already end a metrics-only parse, so reaching seac in that mode is
            // treated as malformed.
            if (decoder.builder.metrics_only)
            {
                FreeTypeDebug.FT_ERROR("t1operator_seac: unexpected seac\n");
                return (FT_Error)FT_Err.Syntax_Error;
            }

            /* seac weirdness */
            adx += decoder.builder.left_bearing.X;

            /* `glyph_names' is empty for CID fonts which do not */
            /* include an encoding                               */
            T1_Face face = (T1_Face)decoder.builder.face;
            if (decoder.glyph_names.Length == 0
                    && face.internal_face.incremental_interface == null)
            {
                FreeTypeDebug.FT_ERROR("t1operator_seac: glyph names table not available in this font\n");
                return (FT_Error)FT_Err.Syntax_Error;
            }

            int bchar_index, achar_index;
            // With an incremental interface the arguments are taken as glyph indices as they are,
            // and no name lookup happens.
            if (face.internal_face.incremental_interface != null)
            {
                /* for incremental interface `bchar' and `achar'   */
                /* contain the glyph indices                       */
                bchar_index = bchar;
                achar_index = achar;
            }
            else
            {
                bchar_index = t1_lookup_glyph_by_stdcharcode(decoder, bchar);
                achar_index = t1_lookup_glyph_by_stdcharcode(decoder, achar);
            }

            // This also rejects negative indices passed through unchanged by the incremental
            // branch.
            if (bchar_index < 0 || achar_index < 0)
            {
                FreeTypeDebug.FT_ERROR("t1operator_seac: invalid seac character code arguments\n");
                return (FT_Error)FT_Err.Syntax_Error;
            }

            /* if we are trying to load a composite glyph, do not load the */
            /* accent character and return the array of subglyphs          */
            if (decoder.builder.no_recurse)
            {
                FT_GlyphSlot glyph = decoder.builder.glyph;
                FT_GlyphLoader loader = glyph.impl.loader;

                // Room for two subglyphs is made in the loader before either of them is written.
                FT_Error error = FT_GlyphLoader.FT_GlyphLoader_CheckSubGlyphs(loader, 2);
                if (error != (FT_Error)FT_Err.Ok)
                    return error;

                FT_SubGlyph subg = loader.GetCurrentGlyph().subglyphs[0];
                subg.index = bchar_index;
                // The base glyph sits at the origin and supplies the composite's metrics, while
                // the accent only carries an x/y offset.
                subg.flags = FreeTypeConstants.FT_SUBGLYPH_FLAG_USE_MY_METRICS | FreeTypeConstants.FT_SUBGLYPH_FLAG_ARGS_ARE_XY_VALUES;
                subg.arg1 = 0;
                subg.arg2 = 0;
                FT_SubGlyph subg1 = loader.GetCurrentGlyph().subglyphs[1];
                subg1.index = achar_index;
                subg1.flags = FreeTypeConstants.FT_SUBGLYPH_FLAG_ARGS_ARE_XY_VALUES;
                // The accent offset is converted from 16.16 fixed point to integer arguments.
                subg1.arg1 = Calc.FIXED_TO_INT(adx - asb);
                subg1.arg2 = Calc.FIXED_TO_INT(ady);

                /* set up remaining glyph fields */
                glyph.num_subglyphs = 2;
                // The slot's subglyphs are taken from the loader's base glyph, and its format and
                // count mark it as a two-part composite.
                glyph.subglyphs.Assign(loader.GetBaseGlyph().subglyphs);
                glyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_COMPOSITE;
                loader.GetCurrentGlyph().num_subglyphs = 2;

                return error;
            }
            else
            {
                // Both components are decoded through parse_callback. The accent's points are
                // shifted through builder.pos_x and pos_y, which hsbw and sbw add to the starting
                // point.
                FT_GlyphLoader.FT_GlyphLoader_Prepare(decoder.builder.loader);

                /* First load `bchar' in builder */
                decoder.seac = true;
                FT_Error error = t1_decoder_parse_glyph(decoder, (FT_UInt)bchar_index);
                decoder.seac = false;
                if (error != 0)
                    return error;

                /* Save the left bearing and advance from the base glyph */
                /* because they may be altered by the execution of the   */
                /* accent glyph.                                         */
                FT_Vector lbearing = new FT_Vector(decoder.builder.left_bearing);
                FT_Vector advance = new FT_Vector(decoder.builder.advance);

                /* Now load `achar' on top of */
                decoder.builder.left_bearing.X = 0;
                decoder.builder.left_bearing.Y = 0;

                // The accent's starting point moves by (adx - asb, ady), which places every one of
                // its points relative to the base glyph.
                decoder.builder.pos_x = adx - asb;
                decoder.builder.pos_y = ady;

                decoder.seac = true;
                error = t1_decoder_parse_glyph(decoder, (FT_UInt)achar_index);
                decoder.seac = false;
                if (error != 0)
                    return error;

                /* restore the left side bearing and advance, reset the position */
                decoder.builder.left_bearing.Assign(lbearing);
                decoder.builder.advance.Assign(advance);
                decoder.builder.pos_x = 0;
                decoder.builder.pos_y = 0;

                return error;
            }
        }

        /* load a glyph */
        private static FT_Error t1_decoder_parse_glyph(T1_Decoder decoder, FT_UInt glyph)
        {
            // Passes the request to the callback given at init; seac uses it to decode its
            // component glyphs.
            return decoder.parse_callback(decoder, glyph);
        }

        /**************************************************************************
     *
     * Decodes a Type 1 charstring.
     *
     */
        private static FT_Error t1_decoder_parse_charstrings(T1_Decoder decoder,
                                 FT_Byte[] charstring_base, int offset,
                                 FT_UInt charstring_len)
        {
            // A fresh seed is drawn for othersubr 28 on every call, so its values differ between
            // parses. Zero is replaced because the seed update multiplies by the seed and would
            // then stay at zero.
            Random r = new Random();
            int seed = r.Next();    /* seed for the `random' othersubr */
            if (seed == 0)
                seed = 29572;

            /* set default width */
            decoder.topIndex = 0;

            /* begin Type1 decoder zone */
            decoder.zone = decoder.zones[0];

            // The loop reads one token per pass from the current zone. Numbers are pushed,
            // operators take their arguments from the top of the stack, and ip and limit switch
            // whenever callsubr or return changes zone. Decoding stops at endchar, at seac, at
            // hsbw or sbw in metrics-only mode, on any error, or when the current zone runs out of
            // bytes.
            T1_Builder type1 = decoder.builder;
            // parse_state starts at T1_Parse_Start. Outside flex, a moveto fails until hsbw or sbw
            // has advanced it.
            type1.parse_state = T1_ParseState.T1_Parse_Start;

            if (decoder.buildchar != null && decoder.len_buildchar != 0)
            {
                for (int i = 0; i < (int)decoder.len_buildchar; i++)
                    decoder.buildchar[i] = 0;
            }

            // i1 is the index of the current zone: 0 for the charstring itself, raised by callsubr
            // and lowered by return.
            int i1 = 0;

            // The end index is offset + charstring_len, so bytes are read from offset up to, but
            // not including, that end. For example, offset 4 and length 10 decode bytes 4 to 13.
            decoder.zones[i1].block = charstring_base;
            decoder.zones[i1].length = offset + (int)charstring_len;
            decoder.zones[i1].currentPosition = offset;

            int ip = decoder.zones[i1].currentPosition;
            int limit = decoder.zones[i1].length;
            int last_error = 0;

            // start_point and prev_advance_y hold the x and y of the running current point,
            // starting at the builder position. prev_advance_x keeps the side-bearing x set by
            // hsbw, which vertical stem hints need.
            int start_point = type1.pos_x;
            FT_Pos prev_advance_x = type1.pos_x;
            FT_Pos prev_advance_y = type1.pos_y;

            // With no hinter, stem operators still take their arguments but record nothing.
            T1_Hints_Funcs hinter = (T1_Hints_Funcs)type1.hints_funcs;
            if (hinter != null)
                hinter.open(hinter.hints);

            // Set after a 32-bit number beyond ±32000 and cleared by div. While it is set, numbers
            // are pushed as plain integers instead of 16.16, so div can form their quotient.
            bool large_int = false;
            // known_othersubr_result_cnt counts results that a built-in othersubr already left on
            // the stack for the following pops. othersubr_result_cnt counts the arguments of an
            // unknown othersubr that pops can still bring back.
            int known_othersubr_result_cnt = 0;
            int othersubr_result_cnt = 0;

            while (ip < limit)
            {
                // Local copy of the stack depth. Operators change it and store it back to
                // decoder.topIndex.
                int topIndex = decoder.topIndex;
                T1_Operator op = T1_Operator.op_none;
                int v = 0;

                /* First of all, decompress operator or value */
                FT_Byte s = decoder.zones[i1].block[ip];
                ip++;

                // Bytes 0 to 31 are operators, with 12 starting a two-byte escape. Byte 255 starts
                // a 32-bit number, and 32 to 254 are compact integers.
                switch (s)
                {
                    case 1:
                        op = T1_Operator.op_hstem;
                        break;
                    case 3:
                        op = T1_Operator.op_vstem;
                        break;
                    case 4:
                        op = T1_Operator.op_vmoveto;
                        break;
                    case 5:
                        op = T1_Operator.op_rlineto;
                        break;
                    case 6:
                        op = T1_Operator.op_hlineto;
                        break;
                    case 7:
                        op = T1_Operator.op_vlineto;
                        break;
                    case 8:
                        op = T1_Operator.op_rrcurveto;
                        break;
                    case 9:
                        op = T1_Operator.op_closepath;
                        break;
                    case 10:
                        op = T1_Operator.op_callsubr;
                        break;
                    case 11:
                        op = T1_Operator.op_return;
                        break;
                    case 13:
                        op = T1_Operator.op_hsbw;
                        break;
                    case 14:
                        op = T1_Operator.op_endchar;
                        break;
                    case 15:
                        op = T1_Operator.op_unknown15;
                        break;
                    case 21:
                        op = T1_Operator.op_rmoveto;
                        break;
                    case 22:
                        op = T1_Operator.op_hmoveto;
                        break;
                    case 30:
                        op = T1_Operator.op_vhcurveto;
                        break;
                    case 31:
                        op = T1_Operator.op_hvcurveto;
                        break;

                    case 12:
                        // An escape byte needs its second byte inside the current zone.
                        if (ip >= limit)
                        {
                            FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid escape (12+EOF)\n");
                            return (FT_Error)FT_Err.Syntax_Error;
                        }

                        FT_Byte escaped = decoder.zones[i1].block[ip];
                        ip++;
                        switch (escaped)
                        {
                            case 0:
                                op = T1_Operator.op_dotsection;
                                break;
                            case 1:
                                op = T1_Operator.op_vstem3;
                                break;
                            case 2:
                                op = T1_Operator.op_hstem3;
                                break;
                            case 6:
                                op = T1_Operator.op_seac;
                                break;
                            case 7:
                                op = T1_Operator.op_sbw;
                                break;
                            case 12:
                                op = T1_Operator.op_div;
                                break;
                            case 16:
                                op = T1_Operator.op_callothersubr;
                                break;
                            case 17:
                                op = T1_Operator.op_pop;
                                break;
                            case 33:
                                op = T1_Operator.op_setcurrentpoint;
                                break;
                            default:
                                FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid escape (12+{0:D})\n",
                                    decoder.zones[i1].block[ip - 1]);
                                return (FT_Error)FT_Err.Syntax_Error;
                        }
                        break;

                    // A big-endian signed 32-bit integer follows in the next four bytes. For
                    // example, 00 01 86 A0 gives 100000.
                    case 255:
                        if (ip + 4 > limit)
                        {
                            FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unexpected EOF in integer\n");
                            return (FT_Error)FT_Err.Syntax_Error;
                        }

                        v = (decoder.zones[i1].block[ip] << 24) |
                            (decoder.zones[i1].block[ip + 1] << 16) |
                            (decoder.zones[i1].block[ip + 2] << 8) |
                            decoder.zones[i1].block[ip + 3];
                        ip += 4;

                        /* values > 32000 or < -32000 must be followed by a */
                        /* `div' operator                                   */
                        if (v > 32000 || v < -32000)
                        {
                            // A second large value before div is reported but still pushed
                            // unshifted, and large_int stays set.
                            if (large_int)
                                FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: no `div' after large integer\n");
                            else
                                large_int = true;
                        }
                        else
                        {
                            // A small value becomes 16.16 fixed point unless a large integer is
                            // waiting for div. In that case it stays a plain integer so both div
                            // operands use the same scale.
                            if (!large_int)
                                v <<= 16;
                        }
                        break;

                    default:
                        // The one-byte form maps 32 to 246 onto -107 to 107. For example, 139
                        // gives 0 and 246 gives 107.
                        if (s >= 32)
                        {
                            if (s < 247)
                            {
                                v = s - 139;
                            }
                            else
                            {
                                // Two-byte forms read one more byte. Lead bytes 247 to 250 give
                                // 108 to 1131, and 251 to 254 give -108 to -1131. For example, 247
                                // followed by 10 gives 118.
                                ip++;
                                if (ip > limit)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unexpected EOF in integer\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                if (s < 251)
                                    v = ((s - 247) << 8) + decoder.zones[i1].block[ip - 1] + 108;
                                else
                                    v = -(((s - 251) << 8) + decoder.zones[i1].block[ip - 1] + 108);
                            }

                            // The result is shifted to 16.16, so 118 becomes 0x00760000.
                            if (!large_int)
                                v <<= 16;
                        }
                        else
                        {
                            FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid byte ({0:D})\n", s);
                            return (FT_Error)FT_Err.Syntax_Error;
                        }
                        break;
                }

                // The arguments of an unknown othersubr can only be fetched by the pops right
                // after it, possibly across callsubr and return. Any other operator drops the
                // pending count.
                if (othersubr_result_cnt > 0
                    && op != T1_Operator.op_none
                    && op != T1_Operator.op_callsubr
                    && op != T1_Operator.op_pop
                    && op != T1_Operator.op_return)
                {
                    othersubr_result_cnt = 0;
                }

                // A large integer has to be consumed by div next. Any other operator reports it
                // and clears the flag, leaving the raw value on the stack.
                if (large_int && !(op == T1_Operator.op_none || op == T1_Operator.op_div))
                {
                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: no `div' after large integer\n");

                    large_int = false;
                }

                /* Push value on stack, or process operator */

                if (op == T1_Operator.op_none)
                {
                    // Numbers are pushed here. Overflowing the 256-slot stack ends the parse.
                    if (topIndex >= MAX_OPERANDS)
                    {
                        FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: stack overflow\n");
                        return (FT_Error)FT_Err.Syntax_Error;
                    }

                    decoder.stack[topIndex] = v;
                    topIndex++;

                    decoder.topIndex = topIndex;
                }
                else if (op == T1_Operator.op_callothersubr)
                {
                    // The stack holds arg1 ... argN N othersubr#, and both trailing values are
                    // read as integers with Fix2Int.
                    if (topIndex < 2)
                        return (FT_Error)FT_Err.Stack_Underflow;

                    topIndex -= 2;

                    int subr_no = Fix2Int(decoder.stack[topIndex + 1]);
                    int arg_cnt = Fix2Int(decoder.stack[topIndex]);

                    // From here topIndex points at the first argument, which is where every
                    // built-in othersubr writes its results.
                    if (arg_cnt > topIndex)
                        return (FT_Error)FT_Err.Stack_Underflow;

                    topIndex -= arg_cnt;

                    known_othersubr_result_cnt = 0;
                    othersubr_result_cnt = 0;

                    bool unexpected_othersubr = false;

                    switch (subr_no)
                    {
                        case 0:         /* end flex feature */
                            if (arg_cnt != 3)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                // Ending a flex needs an active flex and exactly seven othersubr 2
                                // calls.
                                if (decoder.flex_state == 0 || decoder.num_flex_vectors != 7)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unexpected flex end\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                // The current point comes back as two results. The charstring pops
                                // them and passes them to setcurrentpoint to finish the flex.
                                decoder.stack[topIndex] = start_point;
                                decoder.stack[topIndex + 1] = prev_advance_y;
                                known_othersubr_result_cnt = 2;
                            }
                            break;

                        case 1:         /* start flex feature */
                            if (arg_cnt != 0)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                // The builder's start point is set at the current point, then room
                                // is checked for the six points flex adds.
                                decoder.flex_state = 1;
                                decoder.num_flex_vectors = 0;

                                last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                                if (last_error != 0)
                                    return last_error;

                                last_error = T1_Builder.t1_builder_check_points(type1, 6);
                                if (last_error != 0)
                                    return last_error;
                            }
                            break;

                        case 2:         /* add flex vectors */
                            if (arg_cnt != 0)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                if (decoder.flex_state == 0)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: missing flex start\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                /* note that we should not add a point for index 0 */
                                int idx = decoder.num_flex_vectors++;
                                // Calls 1 to 6 add the points of two curves, and calls 3 and 6 are
                                // their on-curve ends. Calls past the seventh only raise the
                                // counter, which then fails the count check at othersubr 0.
                                if (idx > 0 && idx < 7)
                                {
                                    T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y,
                                        (FT_Byte)((idx == 3 || idx == 6) ? 1 : 0));
                                }
                            }
                            break;

                        case 3:         /* change hints */
                            // Tells the hinter the point count at which the hint set changes. The
                            // argument stays in place as the one result for the following pop.
                            if (arg_cnt != 1)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                known_othersubr_result_cnt = 1;

                                if (hinter != null)
                                    hinter.reset(hinter.hints, (uint)type1.current.PointCount);
                            }
                            break;

                        // Counter-control othersubrs empty the whole stack, not just their
                        // arguments, and return nothing.
                        case 12:
                        case 13:
                            /* counter control hints, clear stack */
                            topIndex = 0;
                            break;

                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                            {
                                /* multiple masters */

                                PS_Blend blend = decoder.blend;

                                if (blend == null)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unexpected multiple masters operator\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                // Results per call: 14 gives 1, 15 gives 2, 16 gives 3, 17 gives 4
                                // and 18 gives 6.
                                uint num_points = (uint)(subr_no - 13 + (subr_no == 18 ? 1 : 0));
                                // Every result needs one value per master. For example, othersubr
                                // 15 with 2 masters takes exactly 4 arguments.
                                if (arg_cnt != (int)(num_points * blend.num_designs))
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: incorrect number of multiple masters arguments\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                /* We only have a0, a1-a0, a2-a0 ... ak-a0, so we compute */
                                /*   a0 + (a1-a0)*w1 + (a2-a0)*w2 ... + (ak-a0)*wk         */

                                int delta = topIndex + (int)num_points;
                                // The first num_points arguments are the first master's values,
                                // and each result's deltas follow as a group. For example, with 2
                                // results and 2 masters, [a0, b0, a1-a0, b1-b0] becomes [a0 +
                                // (a1-a0)*w1, b0 + (b1-b0)*w1], with results written over the
                                // leading slots.
                                int idx = topIndex;

                                for (uint nn = 0; nn < num_points; nn++)
                                {
                                    int sum = decoder.stack[idx];

                                    for (uint mm = 1; mm < blend.num_designs; mm++)
                                    {
                                        int value = decoder.stack[delta];
                                        // FT_MulFix multiplies two 16.16 values, so the weighted
                                        // delta stays in fixed point.
                                        sum += Calc.FT_MulFix(value, blend.weight_vector[mm]);
                                        delta++;
                                    }
                                    decoder.stack[idx] = sum;
                                    idx++;
                                }

                                known_othersubr_result_cnt = (int)num_points;
                                break;
                            }

                        case 19:
                            {
                                /* <idx> 1 19 callothersubr                             */
                                /* => replace elements starting from index cvi( <idx> ) */
                                /*    of BuildCharArray with WeightVector               */

                                PS_Blend blend = decoder.blend;

                                if (arg_cnt != 1 || blend == null)
                                {
                                    unexpected_othersubr = true;
                                }
                                else
                                {
                                    // Copies every weight into buildchar starting at idx. The call
                                    // is rejected if the copy would run past len_buildchar, and
                                    // the bound is checked in long so a large idx cannot wrap.
                                    int idx = Fix2Int(decoder.stack[topIndex]);

                                    if (idx < 0 ||
                                        idx + (long)blend.num_designs > decoder.len_buildchar)
                                        unexpected_othersubr = true;
                                    else
                                        Utils.memcpy(decoder.buildchar, idx, blend.weight_vector, 0, (int)blend.num_designs);
                                }
                                break;
                            }

                        case 20:        /* add */
                            if (arg_cnt != 2)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                // The arithmetic othersubrs overwrite their first argument with
                                // the result and return one value.
                                decoder.stack[topIndex] += decoder.stack[topIndex + 1];
                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        case 21:        /* sub */
                            if (arg_cnt != 2)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                decoder.stack[topIndex] -= decoder.stack[topIndex + 1];
                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        case 22:        /* mul */
                            if (arg_cnt != 2)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                decoder.stack[topIndex] = Calc.FT_MulFix(decoder.stack[topIndex],
                                    decoder.stack[topIndex + 1]);
                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        case 23:        /* div */
                            // A zero divisor is rejected as an invalid othersubr instead of being
                            // divided.
                            if (arg_cnt != 2 || decoder.stack[topIndex + 1] == 0)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                decoder.stack[topIndex] = Calc.FT_DivFix(decoder.stack[topIndex],
                                    decoder.stack[topIndex + 1]);
                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        case 24:        /* put: BuildCharArray[idx] = a */
                            {
                                PS_Blend blend = decoder.blend;

                                if (arg_cnt != 2 || blend == null)
                                {
                                    unexpected_othersubr = true;
                                }
                                else
                                {
                                    // Arguments are ordered value, then index, so stack[topIndex]
                                    // is stored at buildchar[index]. Nothing is returned.
                                    int idx = Fix2Int(decoder.stack[topIndex + 1]);

                                    if (idx < 0 || !(idx < (int)decoder.len_buildchar))
                                        unexpected_othersubr = true;
                                    else
                                        decoder.buildchar[idx] = decoder.stack[topIndex];
                                }
                                break;
                            }

                        case 25:        /* get: push BuildCharArray[idx] */
                            {
                                PS_Blend blend = decoder.blend;

                                if (arg_cnt != 1 || blend == null)
                                {
                                    unexpected_othersubr = true;
                                }
                                else
                                {
                                    // The index is replaced by the stored value, which becomes the
                                    // single result.
                                    int idx = Fix2Int(decoder.stack[topIndex]);

                                    if (idx < 0 || !(idx < (int)decoder.len_buildchar))
                                    {
                                        unexpected_othersubr = true;
                                    }
                                    else
                                    {
                                        decoder.stack[topIndex] = decoder.buildchar[idx];
                                        known_othersubr_result_cnt = 1;
                                    }
                                }
                                break;
                            }

                        case 27:        /* ifelse: a <= b ? c : d */
                            if (arg_cnt != 4)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                // With arguments s1 s2 v1 v2, the result is s2 when v1 > v2 and s1
                                // otherwise. s1 already sits in the result slot, so only one
                                // branch has to write.
                                if (decoder.stack[topIndex + 2] > decoder.stack[topIndex + 3])
                                    decoder.stack[topIndex] = decoder.stack[topIndex + 1];

                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        case 28:        /* random: generate a random number */
                            if (arg_cnt != 0)
                            {
                                unexpected_othersubr = true;
                            }
                            else
                            {
                                // The current seed is pushed as the result, raised by one if it is
                                // 0x8000 or more. The next seed is seed * (1.0 - seed) in 16.16
                                // arithmetic, and a zero is replaced so the sequence keeps going.
                                FT_Int rand = seed;
                                if (rand >= 0x8000)
                                    rand++;

                                decoder.stack[topIndex] = rand;

                                seed = Calc.FT_MulFix(seed, 65536 - seed);
                                if (seed == 0)
                                    seed += 10355;

                                known_othersubr_result_cnt = 1;
                            }
                            break;

                        default:
                            // Unknown othersubrs are tolerated. Nothing is computed, and the
                            // arguments stay just above topIndex so up to arg_cnt following pops
                            // return them unchanged.
                            if (arg_cnt >= 0 && subr_no >= 0)
                            {
                                FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unknown othersubr [{0:D} {1:D}], wish me luck\n",
                                    arg_cnt, subr_no);
                                othersubr_result_cnt = arg_cnt;
                            }
                            else
                            {
                                unexpected_othersubr = true;
                            }
                            break;
                    }

                    // The parse ends on a wrong argument count or out-of-range value for a known
                    // othersubr, or on negative numbers for an unknown one.
                    if (unexpected_othersubr)
                    {
                        FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid othersubr [{0:D} {1:D}]\n",
                            arg_cnt, subr_no);
                        return (FT_Error)FT_Err.Syntax_Error;
                    }

                    // Only built-in results become visible here; arguments of unknown othersubrs
                    // wait for pops.
                    topIndex += known_othersubr_result_cnt;
                    decoder.topIndex = topIndex;
                }
                else
                {
                    /* we have a real operator */
                    int args = t1_args_count[(int)op];
                    // Each operator's argument count comes from t1_args_count. After topIndex
                    // drops by that count, it points to the first argument.
                    if (topIndex < args)
                        return (FT_Error)FT_Err.Stack_Underflow;

                    topIndex -= args;

                    switch (op)
                    {
                        case T1_Operator.op_endchar:
                            // endchar finishes the glyph even inside a subroutine. The open
                            // contour is closed, hints are applied, the outline is added to the
                            // slot, and decoding stops.
                            T1_Builder.t1_builder_close_contour(type1);

                            if (hinter != null)
                            {
                                if (hinter.close(hinter.hints, (uint)type1.current.PointCount) != 0)
                                    return (FT_Error)FT_Err.Syntax_Error;

                                /* apply hints to the loaded glyph outline now */
                                hinter.apply(hinter.hints, type1.current,
                                    (PSH_Globals)type1.hints_globals,
                                    decoder.hint_mode);
                            }

                            /* add current outline to the glyph slot */
                            FT_GlyphLoader.FT_GlyphLoader_Add(type1.loader);

                            return (FT_Error)FT_Err.Ok;

                        case T1_Operator.op_hsbw:
                            type1.parse_state = T1_ParseState.T1_Parse_Have_Width;

                            // The bearing is added rather than set, which seac relies on when it
                            // zeroes it before loading the accent. The current point starts at the
                            // side-bearing point, offset by the builder position.
                            type1.left_bearing.X += decoder.stack[topIndex];
                            type1.advance.X = decoder.stack[topIndex + 1];
                            type1.advance.Y = 0;

                            // This x is also kept in prev_advance_x so vertical stems can be
                            // placed relative to the glyph origin.
                            start_point = type1.pos_x + decoder.stack[topIndex];
                            prev_advance_x = start_point;
                            prev_advance_y = type1.pos_y;

                            /* the `metrics_only' indicates that we only want to compute */
                            /* the glyph's metrics (lsb + advance width), not load the   */
                            /* rest of it; so exit immediately                           */
                            if (type1.metrics_only)
                                return (FT_Error)FT_Err.Ok;

                            break;

                        case T1_Operator.op_seac:
                            // seac takes over the rest of the glyph: its result is returned
                            // directly, and no bytes after it are decoded. The two character codes
                            // are converted from 16.16 to integers.
                            return t1operator_seac(decoder,
                                decoder.stack[topIndex],
                                decoder.stack[topIndex + 1],
                                decoder.stack[topIndex + 2],
                                Fix2Int(decoder.stack[topIndex + 3]),
                                Fix2Int(decoder.stack[topIndex + 4]));

                        case T1_Operator.op_sbw:
                            type1.parse_state = T1_ParseState.T1_Parse_Have_Width;

                            // Works like hsbw but adds a vertical bearing and advance, and leaves
                            // prev_advance_x unchanged.
                            type1.left_bearing.X += decoder.stack[topIndex];
                            type1.left_bearing.Y += decoder.stack[topIndex + 1];
                            type1.advance.X = decoder.stack[topIndex + 2];
                            type1.advance.Y = decoder.stack[topIndex + 3];

                            start_point = type1.pos_x + decoder.stack[topIndex];
                            prev_advance_y = type1.pos_y + decoder.stack[topIndex + 1];

                            if (type1.metrics_only)
                                return (FT_Error)FT_Err.Ok;

                            break;

                        // closepath after a path or a moveto closes the contour. Either way the
                        // state goes back to T1_Parse_Have_Width.
                        case T1_Operator.op_closepath:
                            /* if there is no path, `closepath' is a no-op */
                            if (type1.parse_state == T1_ParseState.T1_Parse_Have_Path ||
                                type1.parse_state == T1_ParseState.T1_Parse_Have_Moveto)
                                T1_Builder.t1_builder_close_contour(type1);

                            type1.parse_state = T1_ParseState.T1_Parse_Have_Width;
                            break;

                        case T1_Operator.op_hlineto:
                            // Each line operator sets the builder's start point at the current
                            // point before adding the end point, and returns any builder error at
                            // once.
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            start_point += decoder.stack[topIndex];

                            last_error = T1_Builder.t1_builder_add_point1(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            break;

                        // A move only updates the current point. Outside flex it marks a pending
                        // moveto, and it fails if no width has been set yet.
                        case T1_Operator.op_hmoveto:
                            start_point += decoder.stack[topIndex];

                            if (decoder.flex_state == 0)
                            {
                                if (type1.parse_state == T1_ParseState.T1_Parse_Start)
                                    return (FT_Error)FT_Err.Syntax_Error;

                                type1.parse_state = T1_ParseState.T1_Parse_Have_Moveto;
                            }
                            break;

                        // Each curve checks room for 3 points, then adds two off-curve controls
                        // and an on-curve end. The hvcurveto arguments are dx1, dx2 dy2, dy3.
                        case T1_Operator.op_hvcurveto:
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            last_error = T1_Builder.t1_builder_check_points(type1, 3);
                            if (last_error != 0)
                                return last_error;

                            start_point += decoder.stack[topIndex];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            start_point += decoder.stack[topIndex + 1];
                            prev_advance_y += decoder.stack[topIndex + 2];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            prev_advance_y += decoder.stack[topIndex + 3];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 1);
                            break;

                        case T1_Operator.op_rlineto:
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            start_point += decoder.stack[topIndex];
                            prev_advance_y += decoder.stack[topIndex + 1];

                            last_error = T1_Builder.t1_builder_add_point1(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            break;

                        case T1_Operator.op_rmoveto:
                            start_point += decoder.stack[topIndex];
                            prev_advance_y += decoder.stack[topIndex + 1];

                            if (decoder.flex_state == 0)
                            {
                                if (type1.parse_state == T1_ParseState.T1_Parse_Start)
                                    return (FT_Error)FT_Err.Syntax_Error;

                                type1.parse_state = T1_ParseState.T1_Parse_Have_Moveto;
                            }
                            break;

                        // The arguments are three relative (dx, dy) pairs, each added in turn to
                        // the running point.
                        case T1_Operator.op_rrcurveto:
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            last_error = T1_Builder.t1_builder_check_points(type1, 3);
                            if (last_error != 0)
                                return last_error;

                            start_point += decoder.stack[topIndex];
                            prev_advance_y += decoder.stack[topIndex + 1];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            start_point += decoder.stack[topIndex + 2];
                            prev_advance_y += decoder.stack[topIndex + 3];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            start_point += decoder.stack[topIndex + 4];
                            prev_advance_y += decoder.stack[topIndex + 5];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 1);
                            break;

                        // The vhcurveto arguments are dy1, dx2 dy2, dx3, so the curve leaves
                        // vertically and ends horizontally.
                        case T1_Operator.op_vhcurveto:
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            last_error = T1_Builder.t1_builder_check_points(type1, 3);
                            if (last_error != 0)
                                return last_error;

                            prev_advance_y += decoder.stack[topIndex];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            start_point += decoder.stack[topIndex + 1];
                            prev_advance_y += decoder.stack[topIndex + 2];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 0);

                            start_point += decoder.stack[topIndex + 3];
                            T1_Builder.t1_builder_add_point(type1, start_point, prev_advance_y, 1);
                            break;

                        case T1_Operator.op_vlineto:
                            last_error = T1_Builder.t1_builder_start_point(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            prev_advance_y += decoder.stack[topIndex];

                            last_error = T1_Builder.t1_builder_add_point1(type1, start_point, prev_advance_y);
                            if (last_error != 0)
                                return last_error;

                            break;

                        case T1_Operator.op_vmoveto:
                            prev_advance_y += decoder.stack[topIndex];

                            if (decoder.flex_state == 0)
                            {
                                if (type1.parse_state == T1_ParseState.T1_Parse_Start)
                                    return (FT_Error)FT_Err.Syntax_Error;

                                type1.parse_state = T1_ParseState.T1_Parse_Have_Moveto;
                            }
                            break;

                        case T1_Operator.op_div:
                            // Both operands are either 16.16 values or plain integers following a
                            // large number, so FT_DivFix gives their quotient in 16.16. For
                            // example, 100000 1000 div gives 100.0. The single result is pushed
                            // back, and large_int is cleared.
                            decoder.stack[topIndex] = Calc.FT_DivFix(decoder.stack[topIndex], decoder.stack[topIndex + 1]);
                            topIndex++;

                            large_int = false;
                            break;

                        case T1_Operator.op_callsubr:
                            {
                                // The subroutine number is the top operand, taken as an integer,
                                // and must be below num_subrs.
                                int idx = Fix2Int(decoder.stack[topIndex]);
                                if (idx < 0 || !(idx < (int)decoder.num_subrs))
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid subrs index\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                // While i1 is below 16, zones has room for one more call.
                                if (!(i1 < T1_MAX_SUBRS_CALLS))
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: too many nested subrs\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                /* push current context */
                                decoder.zones[i1].currentPosition = ip;
                                // The caller's read position was just saved in its zone, so return
                                // can resume right after this callsubr.
                                i1++;

                                decoder.zones[i1].block = decoder.subrs[idx].buffer;
                                decoder.zones[i1].currentPosition = decoder.subrs[idx].offset;
                                // length starts at the subroutine's start offset and is then moved
                                // forward to its end index.
                                decoder.zones[i1].length = decoder.zones[i1].currentPosition;

                                if (decoder.subrs_len.Length != 0)
                                {
                                    /* use the subrs length that we've just computed */
                                    decoder.zones[i1].length += decoder.subrs_len[idx];
                                }
                                else
                                {
                                    // Without explicit lengths, the next subroutine's offset marks
                                    // the end, so the last entry cannot be called this way. lenIV
                                    // leading bytes are skipped. For example, offset 100, next
                                    // offset 140 and lenIV 4 give a zone from 104 up to 140.
                                    if (idx + 1 >= decoder.subrs.Length)
                                    {
                                        FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid subrs index\n");
                                        return (FT_Error)FT_Err.Syntax_Error;
                                    }

                                    int delta = decoder.lenIV >= 0 ? decoder.lenIV : 0;
                                    decoder.zones[i1].currentPosition += delta;
                                    decoder.zones[i1].length += delta;

                                    decoder.zones[i1].length += decoder.subrs[idx + 1].offset - decoder.subrs[idx].offset - delta;
                                }

                                // A missing buffer, or an end index past the buffer, ends the
                                // parse before any byte of the subroutine is read.
                                if (decoder.zones[i1].block == null)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invoking empty subrs\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                if (decoder.zones[i1].currentPosition < 0 ||
                                    decoder.zones[i1].length > decoder.zones[i1].block.Length)
                                {
                                    FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: invalid subrs length\n");
                                    return (FT_Error)FT_Err.Syntax_Error;
                                }

                                // The new zone becomes current, and decoding goes on at the
                                // subroutine's first byte.
                                decoder.zone = decoder.zones[i1];
                                ip = decoder.zones[i1].currentPosition;
                                limit = decoder.zones[i1].length;
                            }
                            break;

                        case T1_Operator.op_pop:
                            // After a built-in othersubr, pop leaves the result where it already
                            // is and just counts it off.
                            if (known_othersubr_result_cnt > 0)
                            {
                                known_othersubr_result_cnt--;
                                break;
                            }

                            if (othersubr_result_cnt == 0)
                            {
                                FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: no more operands for othersubr\n");
                                return (FT_Error)FT_Err.Syntax_Error;
                            }

                            // For an unknown othersubr, each pop moves topIndex up over the next
                            // saved argument, so the arguments come back in their original order.
                            othersubr_result_cnt--;
                            topIndex++;     /* `top' points to first element beyond stack  */
                            break;

                        case T1_Operator.op_return:
                            // return at the top level is an error. Otherwise the caller's saved
                            // position and end index are restored.
                            if (i1 <= 0)
                            {
                                FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unexpected return\n");
                                return (FT_Error)FT_Err.Syntax_Error;
                            }

                            /* Restore previous context */
                            i1--;
                            ip = decoder.zones[i1].currentPosition;
                            limit = decoder.zones[i1].length;
                            decoder.zone = decoder.zones[i1];
                            break;

                        case T1_Operator.op_dotsection:
                            break;

                        case T1_Operator.op_hstem:
                            /* record horizontal hint */
                            if (hinter != null)
                            {
                                hinter.stem(hinter.hints, 1, decoder.stack, topIndex);
                            }
                            break;

                        case T1_Operator.op_hstem3:
                            /* record horizontal counter-controlled hints */
                            if (hinter != null)
                                hinter.stem3(hinter.hints, 1, decoder.stack, topIndex);
                            break;

                        case T1_Operator.op_vstem:
                            /* record vertical hint */
                            if (hinter != null)
                            {
                                // Vertical stem positions are relative to the side-bearing point,
                                // so the x saved by hsbw is added before hinting. Horizontal stems
                                // need no such offset.
                                decoder.stack[topIndex] += prev_advance_x;

                                hinter.stem(hinter.hints, 0, decoder.stack, topIndex);
                            }
                            break;

                        case T1_Operator.op_vstem3:
                            /* record vertical counter-controlled hints */
                            if (hinter != null)
                            {
                                // The three stem positions sit at offsets 0, 2 and 4 and each gets
                                // the offset; the widths at 1, 3 and 5 stay as they are.
                                int temp = prev_advance_x;

                                decoder.stack[topIndex] += temp;
                                decoder.stack[topIndex + 2] += temp;
                                decoder.stack[topIndex + 4] += temp;
                                hinter.stem3(hinter.hints, 0, decoder.stack, topIndex);
                            }
                            break;

                        // Sets the current point from two absolute operands, such as the pair
                        // returned by othersubr 0, and leaves flex mode.
                        case T1_Operator.op_setcurrentpoint:
                            /* undocumented operator used to change */
                            /* the current point in a flex feature  */
                            start_point = decoder.stack[topIndex];
                            prev_advance_y = decoder.stack[topIndex + 1];
                            decoder.flex_state = 0;
                            break;

                        // Removes the two operands listed in t1_args_count and does nothing else.
                        case T1_Operator.op_unknown15:
                            /*  An undocumented operator seen in some Type 1 fonts. */
                            break;

                        default:
                            FreeTypeDebug.FT_ERROR("t1_decoder_parse_charstrings: unhandled opcode {0:D}\n", op);
                            return (FT_Error)FT_Err.Syntax_Error;
                    }               /* end of main switch */

                    // The depth is written back after every real operator, including those that
                    // only removed arguments.
                    decoder.topIndex = topIndex;
                }                 /* general operator processing */
            }                   /* while ip < limit */

            // Reached when the current zone runs out without endchar, including a subroutine that
            // ends without return. last_error is 0 here, since every nonzero value was returned at
            // once.
            return last_error;
        }

        /// <summary>
        /// Takes the integer part of a 16.16 value by keeping the high 16 bits as a signed short,
        /// which rounds toward negative infinity. For example, 0x00030000 gives 3, and -1.5
        /// (0xFFFE8000) gives -2.
        /// </summary>
        private static FT_Int Fix2Int(FT_Fixed f)
        {
            return (FT_Short)((uint)f >> 16);
        }

        /// <summary>
        /// Argument counts indexed by (int)op, so the entries have to stay in T1_Operator order.
        /// The -1 for callothersubr is never read, because that operator removes its own variable
        /// number of arguments.
        /// </summary>
        private static readonly FT_Int[] t1_args_count = 
        {
          0, /* none            */
          0, /* endchar         */
          2, /* hsbw            */
          5, /* seac            */
          4, /* sbw             */
          0, /* closepath       */
          1, /* hlineto         */
          1, /* hmoveto         */
          4, /* hvcurveto       */
          2, /* rlineto         */
          2, /* rmoveto         */
          6, /* rrcurveto       */
          4, /* vhcurveto       */
          1, /* vlineto         */
          1, /* vmoveto         */
          0, /* dotsection      */
          2, /* hstem           */
          6, /* hstem3          */
          2, /* vstem           */
          6, /* vstem3          */
          2, /* div             */
          -1,  /* callothersubr */
          1, /* callsubr        */
          0, /* pop             */
          0, /* return          */
          2, /* setcurrentpoint */
          2,  /* unknown15      */
        };
    }
}
