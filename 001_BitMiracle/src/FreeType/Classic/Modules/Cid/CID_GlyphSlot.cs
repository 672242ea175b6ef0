/*
 * Loads one CID-keyed glyph into a glyph slot as an outline and fills in its metrics. The
 * constructor attaches the PostScript hinter's Type 1 hint functions when they are available.
 * cid_slot_load_glyph sets up a T1_Decoder through the PSAux service, with cid_load_glyph as its
 * callback. It calls cid_load_glyph for the requested index, then applies the font dict's matrix
 * and offset, scales by the size's x_scale/y_scale, and derives the metrics. cid_load_glyph finds
 * the charstring either through the incremental interface or through the CIDMap in the face
 * stream, selects that glyph's font dict, and decrypts and parses the charstring.
 */
using System;

using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.PSAux;
using BitMiracle.FreeType.Classic.Modules.PSHinter;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cid
{
    class CID_GlyphSlot : FT_GlyphSlot
    {
        private const int FT_LOAD_NO_SCALE = 1;
        private const int FT_LOAD_NO_HINTING = 2;
        private const int FT_LOAD_VERTICAL_LAYOUT = 16;
        private const int FT_LOAD_NO_RECURSE = 1024;

        /// <summary>
        /// Outline flag bits; after a load, only the OWNER bit of the previous flags is kept before
        /// REVERSE_FILL is added.
        /// </summary>
        private const int FT_OUTLINE_OWNER = 1;
        private const int FT_OUTLINE_REVERSE_FILL = 4;
        private const int FT_OUTLINE_HIGH_PRECISION = 256;

        /// <summary>
        /// 16.16 scales copied from the size metrics at the start of every load; they are used to
        /// scale points and advances when NO_SCALE is clear.
        /// </summary>
        public int x_scale;
        public int y_scale;

        /// <summary>
        /// Installs the hinter's Type 1 hint functions only when the face has a hinter interface
        /// and the library has a module named pshinter; otherwise glyph_hints is left as the base
        /// class set it.
        /// </summary>
        public CID_GlyphSlot(FT_Driver driver, FT_Face face)
            : base(driver, face)
        {
            CID_Face cidFace = (CID_Face)face;
            PSHinter_Interface pshinter = (PSHinter_Interface)cidFace.pshinter;
            if (pshinter != null)
            {
                FT_Module module = FT_Library.FT_Get_Module(cidFace.driver.library, "pshinter");
                if (module != null)
                {
                    T1_Hints_Funcs funcs = pshinter.get_t1_funcs(module);
                    impl.glyph_hints = funcs;
                }
            }
        }

        /// <summary>
        /// Returns 0 or an error code. The decoder must be initialized before cid_load_glyph runs.
        /// Its font matrix and offset are copied out before done is called, because the transform
        /// is applied afterwards.
        /// </summary>
        public static int cid_slot_load_glyph(FT_GlyphSlot cidglyph, FT_Size cidsize, long glyph_index, int load_flags)
        {
            CID_GlyphSlot glyph = (CID_GlyphSlot)cidglyph;
            T1_Decoder decoder = new T1_Decoder();
            CID_Face face = (CID_Face)cidglyph.Face;
            PSAux_Service psaux = (PSAux_Service)face.psaux;
            FT_Matrix font_matrix = new FT_Matrix();
            FT_Vector font_offset = new FT_Vector();

            if (glyph_index >= face.GlyphCount)
                return FT_Err.Invalid_Argument;

            // A no-recurse load reports raw font-unit values, so both scaling and hinting are
            // switched off.
            if ((load_flags & FT_LOAD_NO_RECURSE) != 0)
                load_flags |= FT_LOAD_NO_SCALE | FT_LOAD_NO_HINTING;

            glyph.x_scale = cidsize.Metrics.HorizontalScale;
            glyph.y_scale = cidsize.Metrics.VerticalScale;

            cidglyph.Outline.ResetPoints();
            cidglyph.Outline.ResetContours();

            // True only when NO_SCALE and NO_HINTING are both clear; for example, flags 0 gives
            // true and flags 2 gives false.
            bool hinting = (load_flags & FT_LOAD_NO_SCALE) == 0 && (load_flags & FT_LOAD_NO_HINTING) == 0;

            cidglyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_OUTLINE;

            // No glyph names are passed, and cid_load_glyph is handed to the decoder as its
            // glyph-loading callback.
            int error = psaux.t1_decoder_funcs.init(decoder, cidglyph.Face, cidsize, cidglyph, new string[0], null, hinting,
                Utils.FT_LOAD_TARGET_MODE((FT_LOAD_TARGET)load_flags), new T1_Decoder_Callback(cid_load_glyph));
            if (error != 0)
                return error;

            decoder.builder.no_recurse = (load_flags & FT_LOAD_NO_RECURSE) != 0;

            error = cid_load_glyph(decoder, (uint)glyph_index);
            if (error != 0)
                return error;

            font_matrix.Assign(decoder.font_matrix);
            font_offset.Assign(decoder.font_offset);

            psaux.t1_decoder_funcs.done(decoder);

            cidglyph.Outline.Flags &= FT_OUTLINE_OWNER;
            cidglyph.Outline.Flags |= FT_OUTLINE_REVERSE_FILL;

            if ((load_flags & FT_LOAD_NO_RECURSE) != 0)
            {
                /* for composite glyphs, return only left side bearing and advance width */
                cidglyph.Metrics.HoriBearingX = Calc.FIXED_TO_INT(decoder.builder.left_bearing.X);
                cidglyph.Metrics.HoriAdvance = Calc.FIXED_TO_INT(decoder.builder.advance.X);

                // The outline is not transformed on this path; the matrix and offset are recorded
                // on the slot, and glyph_transformed is set instead.
                FT_GlyphSlot_Internal internals = cidglyph.impl;
                internals.glyph_matrix.Assign(font_matrix);
                internals.glyph_delta.Assign(font_offset);
                internals.glyph_transformed = true;
            }
            else
            {
                FT_Glyph_Metrics metrics = cidglyph.Metrics;
                FT_Vector advance = new FT_Vector();

                /* copy the advance width */
                metrics.HoriAdvance = Calc.FIXED_TO_INT(decoder.builder.advance.X);
                cidglyph.LinearHoriAdvance = Calc.FIXED_TO_INT(decoder.builder.advance.X);
                cidglyph.impl.glyph_transformed = false;

                /* make up vertical ones */
                metrics.VerticalAdvance = (face.cid.font_bbox.YMax - face.cid.font_bbox.YMin) >> 16;
                cidglyph.LinearVerticalAdvance = metrics.VerticalAdvance;

                cidglyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_OUTLINE;

                // Sizes under 24 pixels per em are flagged for high-precision rendering.
                if (cidsize.Metrics.VerticalPixelsPerEm < 24)
                    cidglyph.Outline.Flags |= FT_OUTLINE_HIGH_PRECISION;

                /* apply the font matrix */
                cidglyph.Outline.FT_Outline_Transform(font_matrix);
                cidglyph.Outline.FT_Outline_Translate(font_offset.X, font_offset.Y);

                // The advances go through the same font matrix as the outline, one axis at a time,
                // so they match the transformed points.
                advance.X = metrics.HoriAdvance;
                advance.Y = 0;
                Utils.FT_Vector_Transform(advance, font_matrix);
                metrics.HoriAdvance = advance.X + font_offset.X;

                advance.X = 0;
                advance.Y = metrics.VerticalAdvance;
                Utils.FT_Vector_Transform(advance, font_matrix);
                metrics.VerticalAdvance = advance.Y + font_offset.Y;

                if ((load_flags & FT_LOAD_NO_SCALE) == 0)
                {
                    FT_Outline cur = decoder.builder.baseOutline;
                    int x_scale = glyph.x_scale;
                    int y_scale = glyph.y_scale;

                    /* scale the outline unless the hinter already did it */
                    if (!hinting || decoder.builder.hints_funcs == null)
                    {
                        for (int n = 0; n < cur.PointCount; n++)
                        {
                            cur.points[n].X = Calc.FT_MulFix(cur.points[n].X, x_scale);
                            cur.points[n].Y = Calc.FT_MulFix(cur.points[n].Y, y_scale);
                        }
                    }

                    /* then scale the metrics */
                    metrics.HoriAdvance = Calc.FT_MulFix(metrics.HoriAdvance, x_scale);
                    metrics.VerticalAdvance = Calc.FT_MulFix(metrics.VerticalAdvance, y_scale);
                }

                /* compute the other metrics */
                FT_BBox cbox = cidglyph.Outline.FT_Outline_Get_CBox();

                metrics.Width = cbox.XMax - cbox.XMin;
                metrics.Height = cbox.YMax - cbox.YMin;

                metrics.HoriBearingX = cbox.XMin;
                metrics.HoriBearingY = cbox.YMax;

                if ((load_flags & FT_LOAD_VERTICAL_LAYOUT) != 0)
                    FT_Glyph_Metrics.ft_synthesize_vertical_metrics(metrics, metrics.VerticalAdvance);
            }

            return error;
        }

        /// <summary>
        /// Finds the charstring for glyph_index, configures the decoder from that glyph's font
        /// dict, and parses the charstring into decoder.builder.
        /// </summary>
        private static int cid_load_glyph(T1_Decoder decoder, uint glyph_index)
        {
            CID_Face face = (CID_Face)decoder.builder.face;
            CID_FaceInfo cid = face.cid;
            FT_Stream stream = face.cid_stream;
            int error = 0;
            byte[] charstring = null;
            int glyph_length = 0;
            uint fd_select;
            FT_Incremental_Interface inc = face.internal_face.incremental_interface;

            // The incremental data block begins with fd_bytes bytes of dict index, followed by the
            // charstring, which is copied out before the block is freed.
            if (inc != null)
            {
                /* the glyph data comes from the incremental interface */
                FT_Data glyph_data = new FT_Data();
                error = inc.funcs.get_glyph_data(inc.obj, glyph_index, glyph_data);
                if (error != 0)
                    return error;

                int p = 0;
                fd_select = (uint)CID_Parser.cid_get_offset(glyph_data.pointer, ref p, (byte)cid.fd_bytes);

                if (glyph_data.length != 0)
                {
                    glyph_length = glyph_data.length - cid.fd_bytes;
                    charstring = new byte[glyph_length];
                    Utils.memcpy<byte>(charstring, 0, glyph_data.pointer.buffer, glyph_data.pointer.offset + cid.fd_bytes, glyph_length);
                }

                inc.funcs.free_glyph_data(inc.obj, glyph_data);
            }
            else
            {
                /* read the CID font dict index and charstring offset from the CIDMap */
                uint entry_len = (uint)(cid.fd_bytes + cid.gd_bytes);

                // Each CIDMap entry is an fd_bytes dict index followed by a gd_bytes data offset.
                // The frame spans two entries because a glyph ends where the next entry's offset
                // begins. For example, fd_bytes 1 and gd_bytes 4 give 5-byte entries, so glyph 10
                // is read at cidmap_offset + 50 with a 10-byte frame.
                error = FT_Stream.FT_Stream_Seek(stream, cid.data_offset + cid.cidmap_offset + glyph_index * entry_len);
                if (error != 0)
                    return error;

                error = FT_Stream.FT_Stream_EnterFrame(stream, 2 * (int)entry_len);
                if (error != 0)
                    return error;

                int p = stream.cursor;
                fd_select = (uint)CID_Parser.cid_get_offset(stream.data, ref p, (byte)cid.fd_bytes);
                int start_offset = CID_Parser.cid_get_offset(stream.data, ref p, (byte)cid.gd_bytes);
                p += cid.fd_bytes;
                int end_offset = CID_Parser.cid_get_offset(stream.data, ref p, (byte)cid.gd_bytes);
                FT_Stream.FT_Stream_ExitFrame(stream);

                // The dict index and offset range are checked before anything is allocated or
                // read.
                if (fd_select >= (uint)cid.num_dicts)
                    return FT_Err.Invalid_Offset;

                if (start_offset < 0 || end_offset < start_offset ||
                    (long)cid.data_offset + end_offset > (long)stream.size)
                    return FT_Err.Invalid_Offset;

                glyph_length = end_offset - start_offset;

                // An empty glyph returns success without configuring the decoder, so the outline
                // stays empty.
                if (glyph_length == 0)
                    return error;

                charstring = new byte[glyph_length];
                error = FT_Stream.FT_Stream_ReadAt(stream, (uint)((int)cid.data_offset + start_offset), charstring, 0, glyph_length);
                if (error != 0)
                    return error;
            }

            /* set up subrs */
            CID_Subrs cid_subrs = face.subrs[(int)fd_select];
            decoder.num_subrs = cid_subrs.num_subrs;
            decoder.subrs_len = new int[0];
            decoder.subrs = Utils.Copy<ArrayOffset<byte>>(cid_subrs.code);

            /* set up font matrix */
            CID_FaceDict dict = cid.font_dicts[(int)fd_select];
            decoder.font_matrix.Assign(dict.font_matrix);
            decoder.font_offset.Assign(dict.font_offset);
            decoder.lenIV = dict.private_dict.lenIV;

            /* decode the charstring */
            int cs_offset = decoder.lenIV >= 0 ? decoder.lenIV : 0;

            if (glyph_length < cs_offset)
                return FT_Err.Invalid_Offset;

            if (decoder.lenIV >= 0)
                PSAux_Service.t1_decrypt(charstring, 0, glyph_length, 4330);

            error = decoder.funcs.parse_charstrings(decoder, charstring, cs_offset, (uint)(glyph_length - cs_offset));

            /* let the incremental interface adjust the metrics */
            if (error == 0 && inc != null && inc.funcs.get_glyph_metrics != null)
            {
                FT_Incremental_Metrics metrics = new FT_Incremental_Metrics();
                metrics.bearing_x = Calc.FIXED_TO_INT(decoder.builder.left_bearing.X);
                metrics.bearing_y = 0;
                metrics.advance = Calc.FIXED_TO_INT(decoder.builder.advance.X);
                metrics.advance_v = Calc.FIXED_TO_INT(decoder.builder.advance.Y);

                error = inc.funcs.get_glyph_metrics(inc.obj, glyph_index, false, metrics);

                decoder.builder.left_bearing.X = Calc.INT_TO_FIXED(metrics.bearing_x);
                decoder.builder.advance.X = Calc.INT_TO_FIXED(metrics.advance);
                decoder.builder.advance.Y = Calc.INT_TO_FIXED(metrics.advance_v);
            }

            return error;
        }
    }
}
