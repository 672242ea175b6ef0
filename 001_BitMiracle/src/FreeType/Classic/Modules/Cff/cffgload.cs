/*
 * Loads a single glyph from a CFF-based face into a glyph slot. It either takes an embedded bitmap
 * strike or decodes the Type 2 charstring into an outline, then fills in the slot's metrics.
 * CFF_FontRecDict is the record that dictionary-parsing callbacks fill with top-level and
 * per-subfont values such as the font matrix, units per em and CID data.
 * CFF_GlyphSlot.cff_slot_load checks the index, tries a bitmap, and picks the font matrix and
 * scale. It then calls BuildGlyph, which runs the CFF_Decoder over the charstring, and finally
 * transforms, scales and measures the result. The decoder object is shared between BuildGlyph and
 * cff_slot_load, so the builder's bearing, advance and width stay readable after decoding.
 */
using System;

using BitMiracle.FreeType.Classic.Libraries;
using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.Sfnt;
using BitMiracle.FreeType.Classic.Modules.PSHinter;
using BitMiracle.FreeType.Classic.Modules.TrueType;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cff
{
    /// <summary>
    /// Per-dictionary record for a CFF font; one is read as the top font's dictionary and one per
    /// subfont when the font has subfonts, and cff_slot_load compares their units_per_em and takes
    /// their font_matrix and font_offset.
    /// </summary>
    class CFF_FontRecDict
    {
        /// <summary>
        /// Entries that hold string references or offsets are stored unsigned; numeric entries that
        /// can be negative, such as angles and positions, stay signed.
        /// </summary>
        public uint version;
        public uint notice;
        public uint copyright;
        public uint full_name;
        public uint family_name;
        public uint weight;

        public bool is_fixed_pitch;
        public int italic_angle;
        public int underline_position;
        public int underline_thickness;
        public int paint_type;
        public int charstring_type;
        /// <summary>
        /// Unlike the scalar fields, these start as fresh objects, so readers can Assign from them
        /// without a null check.
        /// </summary>
        public FT_Matrix font_matrix = new FT_Matrix();
        public FT_Vector font_offset = new FT_Vector();
        public bool has_font_matrix;
        /// <summary>
        /// cff_slot_load compares this value between the top font and the chosen subfont to decide
        /// whether the glyph scale must be adjusted.
        /// </summary>
        public uint units_per_em;
        public uint unique_id;
        public FT_BBox font_bbox = new FT_BBox();
        public int stroke_width;
        public uint charset_offset;
        public uint encoding_offset;
        public uint charstrings_offset;
        public uint private_offset;
        public uint private_size;
        
        /* these should only be used for CID-keyed fonts */
        public int synthetic_base;
        public uint embedded_postscript;

        /* these are specific to CID-keyed fonts */
        public uint cid_registry;
        public uint cid_ordering;
        public int cid_supplement;

        public int cid_font_version;
        public int cid_font_revision;
        public int cid_font_type;
        public uint cid_count;
        public uint cid_uid_base;
        public uint cid_fd_array_offset;
        public uint cid_fd_select_offset;
        public uint cid_font_name;


        /// <summary>
        /// Every Parse method shares the (object, int) shape so it can serve as a generic callback;
        /// the object is cast back to CFF_FontRecDict, and passing any other type throws
        /// InvalidCastException.
        /// </summary>
        public static void ParseVersion(object obj, int val) 
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            // The uint cast reinterprets negative operands rather than rejecting them, e.g. -1
            // becomes 0xFFFFFFFF.
            dict.version = (uint)val;
        }

        public static void ParseNotice(object obj, int val) 
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.notice = (uint)val;
        }

        public static void ParseCopyright(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.copyright = (uint)val;
        }

        public static void ParseFullName(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.full_name = (uint)val;
        }

        public static void ParseFamilyName(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.family_name = (uint)val;
        }

        public static void ParseWeight(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.weight = (uint)val;
        }

        public static void ParseEmbeddedPostscript(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.embedded_postscript = (uint)val;
        }

        public static void ParseCidFontName(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_font_name = (uint)val;
        }

        public static void ParseIsFixedPitch(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            // Any nonzero operand counts as true, e.g. 1 or 2 both set fixed pitch.
            dict.is_fixed_pitch = (val == 0 ? false : true);
        }

        public static void ParseItalicAngle(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            // Kept signed because a negative operand is a valid value here.
            dict.italic_angle = val;
        }

        public static void ParseUnderlinePosition(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.underline_position = val;
        }

        public static void ParseUnderlineThickness(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.underline_thickness = val;
        }

        public static void ParsePaintType(object obj, int val) 
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.paint_type = val;
        }

        public static void ParseCharstringType(object obj, int val) 
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.charstring_type = val;
        }

        public static void ParseUniqueId(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.unique_id = (uint)val;
        }

        public static void ParseStrokeWidth(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.stroke_width = val;
        }

        public static void ParseCharsetOffset(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.charset_offset = (uint)val;
        }

        public static void ParseEncodingOffset(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.encoding_offset = (uint)val;
        }

        public static void ParseCharstringsOffset(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.charstrings_offset = (uint)val;
        }

        public static void ParseSyntheticBase(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.synthetic_base = val;
        }

        public static void ParseCidFontVersion(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_font_version = val;
        }

        public static void ParseCidFontRevision(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_font_revision = val;
        }

        public static void ParseCidFontType(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_font_type = val;
        }

        public static void ParseCidCount(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_count = (uint)val;
        }

        public static void ParseCidUidBase(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_uid_base = (uint)val;
        }

        public static void ParseCidFdArrayOffset(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_fd_array_offset = (uint)val;
        }
        
        public static void ParseCidFdSelectOffset(object obj, int val)
        {
            CFF_FontRecDict dict = (CFF_FontRecDict)obj;
            dict.cid_fd_select_offset = (uint)val;
        }
    }


    /*************************************************************************/
    /*************************************************************************/
    /*************************************************************************/
    /**** ****/
    /**** CFF GLYPH SLOT ****/
    /**** ****/
    /*************************************************************************/
    /*************************************************************************/
    /*************************************************************************/

    class CFF_GlyphSlot : FT_GlyphSlot
    {
        /// <summary>
        /// Horizontal and vertical scale factors in 16.16 fixed point, reset on each load; 0x10000
        /// is 1.0.
        /// </summary>
        public int x_scale;
        public int y_scale;

        /// <summary>
        /// Construction fails with a FreeTypeException if slot initialization reports a nonzero
        /// error.
        /// </summary>
        public CFF_GlyphSlot(FT_Driver driver, FT_Face face) : 
            base(driver, face)
        {
            int error = cff_slot_init(this);
            if (error != 0)
                throw new FreeTypeException(error);
        }



        /*************************************************************************/
        /**                                                                     **/
        /** Slot initialization                                                 **/
        /**                                                                     **/
        private static int cff_slot_init(FT_GlyphSlot slot)
        {
            // The face's extra data must hold the CFF_Font, so the slot can only be built for a
            // face loaded with that data attached.
            TT_Face face = (TT_Face)slot.Face;
            CFF_Font cff = (CFF_Font)face.extra.data;
            PSHinter_Interface pshinter = cff.pshinter;

            // Hint functions are attached only when the font carries a hinter interface and the
            // library also has a module registered as "pshinter"; otherwise glyph_hints is left
            // unchanged and loading proceeds without them.
            if (pshinter != null)
            {
                FT_Module module = FT_Library.FT_Get_Module(slot.Face.driver.library, "pshinter");

                if (module != null)
                {
                    T2_Hints_Funcs funcs = pshinter.get_t2_funcs.Invoke(module);
                    slot.impl.glyph_hints = funcs;
                }
            }

            return 0;
        }


        /*************************************************************************/
        /**                                                                     **/
        /** Slot loading                                                        **/
        /**                                                                     **/
        public static int cff_slot_load(CFF_GlyphSlot glyph, CFF_Size size, 
            uint glyph_index, int load_flags)
        {
            // Loads one glyph: maps the index, tries an embedded bitmap, otherwise decodes the
            // outline through BuildGlyph and then transforms, scales and measures it. It returns 0
            // on success or an FT_Err code.
            TT_Face face = (TT_Face)glyph.Face;
            CFF_Font cff = (CFF_Font)face.extra.data;

            /* check whether we've got a CFF CID-keyed font loaded in an Adobe */
            /* Chinese, Japanese, or Korean character collection font         */
            if (cff.top_font.font_dict.cid_registry != 0xFFFF && cff.charset.cids != null)
            {
                // Index 0 skips translation and is used as glyph 0 directly.
                if (glyph_index != 0)
                {
                    /* we need to translate the character index passed to */
                    /* FT_Load_Glyph into a GID by looking in the CID     */
                    /* charset table                                      */
                    glyph_index = CFF_Charset.cff_charset_cid_to_gindex(cff.charset, glyph_index);

                    // A CID that the charset maps to no glyph yields 0 from the lookup and is
                    // rejected rather than silently loading glyph 0.
                    if (glyph_index == 0)
                        return FT_Err.Invalid_Argument;
                }
            }
            else if (glyph_index >= cff.num_glyphs)
                return FT_Err.Invalid_Argument;

            // Without recursion the glyph is delivered in font units, so scaling and hinting are
            // forced off as well.
            if ((load_flags & (int)FT_LOAD.FT_LOAD_NO_RECURSE) != 0)
                load_flags |= (int)FT_LOAD.FT_LOAD_NO_SCALE | (int)FT_LOAD.FT_LOAD_NO_HINTING;

            // With no size object the scale stays at 1.0, so coordinates remain in font units.
            glyph.x_scale = 0x10000;
            glyph.y_scale = 0x10000;
            if (size != null)
            {
                glyph.x_scale = size.Metrics.HorizontalScale;
                glyph.y_scale = size.Metrics.VerticalScale;
            }

            /* try to load embedded bitmap if any              */
            /*                                                 */
            /* XXX: The convention should be emphasized in     */
            /*      the documents because it can be confusing. */
            if (size != null)
            {
                TT_Face ttface = (TT_Face)size.Face;
                SFNT_Interface sfnt = (SFNT_Interface)ttface.sfnt;
                FT_Stream stream = ttface.stream;

                // A bitmap is tried only when a strike is selected (strike_index other than
                // 0xFFFFFFFF), the sfnt interface can load EBLC data and the caller did not ask
                // for NO_BITMAP.
                if (size.strike_index != 0xFFFFFFFF && sfnt.load_eblc != null && (load_flags & (int)FT_LOAD.FT_LOAD_NO_BITMAP) == 0)
                {
                    TT_SBit_Metrics metrics = new TT_SBit_Metrics();

                    int error1 = sfnt.load_sbit_image.Invoke(face, size.strike_index, glyph_index, 
                        (uint)load_flags, stream, glyph.Bitmap, metrics);
                    if (error1 == 0)
                    {
                        // A bitmap glyph carries no outline, so any points and contours from an
                        // earlier load are cleared.
                        glyph.Outline.ResetPoints();
                        glyph.Outline.ResetContours();
                        
                        // Strike metrics are whole pixels; shifting left by 6 gives 26.6 fixed
                        // point, e.g. a width of 12 pixels becomes 768.
                        glyph.Metrics.Width = (int)(metrics.width << 6);
                        glyph.Metrics.Height = (int)(metrics.height << 6);

                        glyph.Metrics.HoriBearingX = (int)(metrics.horiBearingX << 6);
                        glyph.Metrics.HoriBearingY = (int)(metrics.horiBearingY << 6);
                        glyph.Metrics.HoriAdvance = (int)(metrics.horiAdvance << 6);

                        glyph.Metrics.VerticalBearingX = (int)(metrics.vertBearingX << 6);
                        glyph.Metrics.VerticalBearingY = (int)(metrics.vertBearingY << 6);
                        glyph.Metrics.VerticalAdvance = (int)(metrics.vertAdvance << 6);

                        glyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_BITMAP;
                        // The bitmap origin follows the requested layout: vertical bearings for
                        // vertical layout, horizontal bearings otherwise.
                        if ((load_flags & (int)FT_LOAD.FT_LOAD_VERTICAL_LAYOUT) != 0)
                        {
                            glyph.BitmapLeft = metrics.vertBearingX;
                            glyph.BitmapTop = metrics.vertBearingY;
                        }
                        else
                        {
                            glyph.BitmapLeft = metrics.horiBearingX;
                            glyph.BitmapTop = metrics.horiBearingY;
                        }

                        // A successful bitmap ends the load here; if the bitmap load fails,
                        // control falls through to outline decoding.
                        return error1;
                    }
                }
            }

            // If the caller accepts only bitmaps and none was produced above, there is nothing
            // more to try.
            if ((load_flags & (int)FT_LOAD.FT_LOAD_SBITS_ONLY) != 0)
                return FT_Err.Invalid_Argument;

            FT_Matrix font_matrix = new FT_Matrix();
            FT_Vector font_offset = new FT_Vector();
            // Becomes true when the scale was rescaled for a units-per-em mismatch; that forces
            // outline scaling later even under NO_SCALE.
            bool matrix_valid = false;
                
            if (cff.num_subfonts != 0)
            {
                /***********************************************/
                /*                                             */
                /* If this is a CID font, we need to scale the */
                /* font matrix with respect to the CID factor  */
                /* in order to get correctly oriented glyphs.  */
                /*                                             */
                byte fd_index = CFF_FDSelect.cff_fd_select_get(cff.fd_select, glyph_index);
                // An out-of-range subfont index is clamped to the last subfont, e.g. with 3
                // subfonts an index of 5 becomes 2.
                if (fd_index >= cff.num_subfonts)
                    fd_index = (byte)(cff.num_subfonts - 1);
                /* little sanity check here */

                int top_upm = (int)cff.top_font.font_dict.units_per_em;
                int sub_upm = (int)cff.subfonts[fd_index].font_dict.units_per_em;

                font_matrix.Assign(cff.subfonts[fd_index].font_dict.font_matrix);
                font_offset.Assign(cff.subfonts[fd_index].font_dict.font_offset);

                // The scale is multiplied by top_upm/sub_upm, e.g. with a scale of 0x10000, top
                // 1000 and sub 2048 the new scale is 65536*1000/2048 = 32000.
                if (top_upm != sub_upm)
                {
                    glyph.x_scale = Calc.FT_MulDiv(glyph.x_scale, top_upm, sub_upm);
                    glyph.y_scale = Calc.FT_MulDiv(glyph.y_scale, top_upm, sub_upm);

                    matrix_valid = true;
                }
            }
            else
            {
                // Fonts without subfonts take their transform from the top dictionary alone.
                font_matrix.Assign(cff.top_font.font_dict.font_matrix);
                font_offset.Assign(cff.top_font.font_dict.font_offset);
            }

            // The outline is emptied so the builder starts from zero points and contours.
            glyph.Outline.ResetPoints();
            glyph.Outline.ResetContours();

            /* by convention */
            bool hinting = ((load_flags & (int)FT_LOAD.FT_LOAD_NO_SCALE) == 0 && (load_flags & (int)FT_LOAD.FT_LOAD_NO_HINTING) == 0);

            /* now load the glyph outline if necessary */
            glyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_OUTLINE;
            // Created here rather than inside BuildGlyph so the builder's bearing, advance and
            // glyph_width can be read after decoding.
            CFF_Decoder decoder = new CFF_Decoder();
            int error = BuildGlyph(glyph, decoder, cff, size, face, glyph_index, hinting, load_flags);

            // With an incremental interface, the decoded metrics are offered to its callback,
            // which may replace them.
            if (error == 0 && face.internal_face.incremental_interface != null)
            {
                FT_Incremental_FuncsRec incremental_interface = face.internal_face.incremental_interface.funcs;

                if (incremental_interface.get_glyph_metrics != null)
                {
                    FT_Incremental_Metrics ins_metrics = new FT_Incremental_Metrics();
                    
                    ins_metrics.bearing_x = decoder.builder.left_bearing.X;
                    // The vertical bearing is always passed as 0; only the horizontal bearing and
                    // both advances come from the builder.
                    ins_metrics.bearing_y = 0;
                    ins_metrics.advance = decoder.builder.advance.X;
                    ins_metrics.advance_v = decoder.builder.advance.Y;

                    // The callback's result replaces the build result, so a failure here makes the
                    // whole load fail.
                    error = incremental_interface.get_glyph_metrics.Invoke(
                        face.internal_face.incremental_interface.obj,
                        glyph_index, false, ins_metrics);                        

                    // Whatever the callback left in the metrics record is written back into the
                    // builder and used for the final metrics.
                    decoder.builder.left_bearing.X = ins_metrics.bearing_x;
                    decoder.builder.advance.X = ins_metrics.advance;
                    decoder.builder.advance.Y = ins_metrics.advance_v;
                }
            }

            if (error == 0)
            {
                // NO_RECURSE returns unscaled, untransformed data; the font matrix and offset are
                // stored on the slot with glyph_transformed set instead of being applied to the
                // outline.
                if ((load_flags & (int)FT_LOAD.FT_LOAD_NO_RECURSE) != 0)
                {
                    FT_Glyph_Metrics metrics = glyph.Metrics;

                    metrics.HoriBearingX = decoder.builder.left_bearing.X;
                    metrics.HoriAdvance = decoder.glyph_width;

                    FT_GlyphSlot_Internal impl = glyph.impl;

                    /* save new glyph tansform */
                    impl.glyph_matrix.Assign(font_matrix);
                    impl.glyph_delta.Assign(font_offset);
                    impl.glyph_transformed = true;
                }
                else
                {
                    FT_Glyph_Metrics metrics = glyph.Metrics;

                    // The decoded width is in font units here; it is scaled further down only when
                    // scaling applies.
                    metrics.HoriAdvance = decoder.glyph_width;
                    glyph.LinearHoriAdvance = decoder.glyph_width;
                    glyph.impl.glyph_transformed = false;

                    /* Set the vertical advance to a reasonable value */
                    bool has_vertical_info = face.vertical_info && face.vertical.GetNumberOfVMetrics() > 0;
                    if (has_vertical_info)
                    {
                        short topSideBearing;
                        int advanceHeight;
                        ((SFNT_Interface)face.sfnt).get_metrics.Invoke(face, true, glyph_index,
                            out topSideBearing, out advanceHeight);

                        metrics.VerticalBearingY = topSideBearing;
                        metrics.VerticalAdvance = advanceHeight;
                    }
                    else
                    {
                        // Without vertical metrics, the advance falls back to ascender minus
                        // descender, e.g. 800 - (-200) = 1000 font units.
                        if (face.os2.version != 0xFFFFU)  /* font has 'OS/2' table */
                            metrics.VerticalAdvance = ((int)face.os2.sTypoAscender - face.os2.sTypoDescender);
                        else
                            metrics.VerticalAdvance = (face.horizontal.Ascender - face.horizontal.Descender);
                    }

                    glyph.LinearVerticalAdvance = metrics.VerticalAdvance;
                    glyph.Format = FT_Glyph_Format.FT_GLYPH_FORMAT_OUTLINE;

                    FT_Outline outline = glyph.Outline;
                    outline.Flags = 0;

                    // Small sizes below 24 pixels per em ask the rasterizer for higher precision.
                    if (size != null && size.Metrics.VerticalPixelsPerEm < 24)
                        outline.Flags |= (int)FT_OUTLINE.FT_OUTLINE_HIGH_PRECISION;

                    // Reverse fill is set for every outline built here, whatever the size.
                    outline.Flags |= (int)FT_OUTLINE.FT_OUTLINE_REVERSE_FILL;

                    /* apply the font matrix, if any */
                    if (!(font_matrix.XX == 0x10000 && font_matrix.YY == 0x10000 && 
                        font_matrix.XY == 0 && font_matrix.YX == 0))
                    {
                        // The transform is skipped when the matrix is the 16.16 identity (XX = YY
                        // = 0x10000, XY = YX = 0).
                        outline.FT_Outline_Transform(font_matrix);
                    }

                    if (font_offset.X != 0 || font_offset.Y != 0)
                        outline.FT_Outline_Translate(font_offset.X, font_offset.Y);

                    // Advances are transformed as vectors with the same matrix, then shifted by
                    // the font offset, so they stay consistent with the transformed outline.
                    FT_Vector v = new FT_Vector();
                    
                    v.X = metrics.HoriAdvance;
                    v.Y = 0;
                    Utils.FT_Vector_Transform(v, font_matrix);
                    metrics.HoriAdvance = v.X + font_offset.X;

                    v.X = 0;
                    v.Y = metrics.VerticalAdvance;
                    Utils.FT_Vector_Transform(v, font_matrix);
                    metrics.VerticalAdvance = v.Y + font_offset.Y;

                    // Scaling happens unless NO_SCALE was requested, but a units-per-em correction
                    // is applied even then so subfont glyphs match the top font's units.
                    if ((load_flags & (int)FT_LOAD.FT_LOAD_NO_SCALE) == 0 || matrix_valid)
                    {
                        /* scale the outline and the metrics */
                        FT_Outline cur = glyph.Outline;
                        int x_scale = glyph.x_scale;
                        int y_scale = glyph.y_scale;

                        /* scale the outline points now if not hinting */
                        if (!hinting || decoder.builder.hints_funcs == null)
                        {
                            // FT_MulFix multiplies by a 16.16 factor, e.g. a coordinate of 500
                            // with scale 0x8000 (0.5) becomes 250; this pass is skipped when
                            // hinting is on and hint functions exist.
                            for (int n = 0; n < cur.PointCount; n++)
                            {
                                cur.points[n].X = Calc.FT_MulFix(cur.points[n].X, x_scale);
                                cur.points[n].Y = Calc.FT_MulFix(cur.points[n].Y, y_scale);
                            }
                        }

                        /* scale the metrics */
                        metrics.HoriAdvance = Calc.FT_MulFix(metrics.HoriAdvance, x_scale);
                        // Metrics are always scaled here, independent of the hinting choice that
                        // governs the point loop.
                        metrics.VerticalAdvance = Calc.FT_MulFix(metrics.VerticalAdvance, y_scale);
                    }

                    /* compute the other metrics */
                    FT_BBox cbox = glyph.Outline.FT_Outline_Get_CBox();

                    // Size and bearings come from the control box of the final outline, so they
                    // reflect transform and scaling already applied.
                    metrics.Width = cbox.XMax - cbox.XMin;
                    metrics.Height = cbox.YMax - cbox.YMin;

                    metrics.HoriBearingX = cbox.XMin;
                    metrics.HoriBearingY = cbox.YMax;

                    // With vertical info the bearing centres the glyph on the vertical axis, e.g.
                    // bearing 64 and advance 640 give 64 - 320 = -256.
                    if (has_vertical_info)
                        metrics.VerticalBearingX = metrics.HoriBearingX - metrics.HoriAdvance / 2;
                    else
                    {
                        // Without vertical info, vertical metrics are synthesized only when the
                        // caller asked for vertical layout.
                        if ((load_flags & (int)FT_LOAD.FT_LOAD_VERTICAL_LAYOUT) != 0)
                            FT_Glyph_Metrics.ft_synthesize_vertical_metrics(metrics, metrics.VerticalAdvance);
                    }
                }
            }

            // Returns 0 on success, otherwise the first error from building or from the
            // incremental callback.
            return error;
        }


        /*************************************************************************/
        /**                                                                     **/
        /**                                                                     **/
        /**   Glyph decomposition                                               **/
        /**                                                                     **/
        private static int BuildGlyph(CFF_GlyphSlot glyph, CFF_Decoder decoder,
            CFF_Font cff, CFF_Size size, TT_Face face, uint glyph_index, bool hinting, 
            int load_flags)
        {
            // Runs the charstring decoder for one glyph: it sets up the decoder, fetches the
            // glyph's charstring bytes, decodes them into the slot's outline and records where the
            // charstring lives; the decoder state stays available to the caller.
            CFF_Decoder.cff_decoder_init(decoder, face, size, glyph, hinting, 
                Utils.FT_LOAD_TARGET_MODE((FT_LOAD_TARGET)load_flags));

            // An advance-only request lets the decoder stop once the width is known.
            if ((load_flags & (int)FT_LOAD.FT_LOAD_ADVANCE_ONLY) != 0)
                decoder.width_only = true;

            // Tells the builder whether the request asked not to recurse.
            decoder.builder.no_recurse = (load_flags & (int)FT_LOAD.FT_LOAD_NO_RECURSE) != 0;

            /* now get load the unscaled outline */
            ArrayOffset<byte> charstring = new ArrayOffset<byte>();
            uint charstringLength;
            // Charstring bytes are obtained here and must be released with cff_free_glyph_data
            // once decoding is done.
            int error = CFF_Font.cff_get_glyph_data(face, glyph_index,
                charstring, out charstringLength);

            if (error != 0)
                return error;

            // Preparation takes the glyph index and must run before parsing; its failure returns
            // before any bytes are decoded.
            error = CFF_Decoder.cff_decoder_prepare(decoder, size, glyph_index);
            if (error != 0)
                return error;

            error = CFF_Decoder.cff_decoder_parse_charstrings(decoder, charstring, charstringLength);
            // The data is released before the parse result is checked, so it is freed on both
            // success and failure.
            CFF_Font.cff_free_glyph_data(face, charstring, charstringLength);
            if (error != 0)
                return error;

            /* save new glyph tables */
            if (face.internal_face.incremental_interface != null)
            {
                // Incrementally loaded glyphs get an empty control_data and zero length rather
                // than a pointer into the charstrings index.
                glyph.control_data = new ArrayOffset<byte>();
                glyph.control_len = 0;
            }
            else
            {
                CFF_Index csIndex = cff.charstrings_index;
                // Without offsets the index has no table to point into, and control_data keeps
                // whatever value it already held.
                if (csIndex.offsets != null)
                {
                    // CFF INDEX offsets count from the byte before the object data, so the first
                    // object has offset 1; subtracting 1 gives the position in the data buffer.
                    glyph.control_data = new ArrayOffset<byte>(csIndex.bytes.buffer,
                        csIndex.bytes.offset + (int)csIndex.offsets[(int)glyph_index] - 1);

                    glyph.control_len = (int)charstringLength;
                }
            }

            /* Now get the pending hints, if any */
            if (error == 0)
                CFF_Builder.cff_builder_done(decoder.builder);

            // Pending hints are finalized through cff_builder_done only on success; the error code
            // is passed through unchanged.
            return error;
        }
    }
}
