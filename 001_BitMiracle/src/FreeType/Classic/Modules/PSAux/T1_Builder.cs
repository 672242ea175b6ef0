using BitMiracle.FreeType.Classic.Modules.Base;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    /// <summary>
    /// Collects a Type 1 glyph's points and contours into the glyph loader's current outline. It
    /// also tracks the pen position, left bearing, advance and path state.
    /// </summary>
    internal class T1_Builder
    {
        public FT_Vector left_bearing = new FT_Vector();
        public FT_Vector advance = new FT_Vector();
        public FT_Face face;
        public FT_GlyphSlot glyph;
        public FT_GlyphLoader loader;
        public FT_Outline baseOutline;
        public FT_Outline current;
        public T1_Builder_Funcs funcs = new T1_Builder_Funcs();
        public int pos_x;
        public int pos_y;
        public T1_ParseState parse_state;
        public bool load_points;
        public bool no_recurse;
        public bool metrics_only;
        public object hints_funcs; /* hinter-specific */
        public object hints_globals; /* hinter-specific */

        public T1_Builder()
        {
        }

        public static readonly T1_Builder_Funcs t1_builder_funcs = new T1_Builder_Funcs(
            t1_builder_init,
            t1_builder_done,
            t1_builder_check_points,
            t1_builder_add_point,
            t1_builder_add_point1,
            t1_builder_add_contour,
            t1_builder_start_point,
            t1_builder_close_contour);

        /// <summary>
        /// Resets the builder for a new glyph. With a null glyph, the loader, outline and hint
        /// fields are not touched; only the parse state, position and metrics are reset.
        /// </summary>
        public static void t1_builder_init(T1_Builder builder,
            FT_Face face,
            FT_Size size,
            FT_GlyphSlot glyph,
            bool hinting)
        {
            // Starting from T1_Parse_Start makes the first start_point call open a contour.
            builder.parse_state = T1_ParseState.T1_Parse_Start;
            builder.load_points = true;

            builder.face = face;
            builder.glyph = glyph;
            if (glyph != null)
            {
                FT_GlyphLoader loader = glyph.impl.loader;

                builder.loader = loader;
                builder.baseOutline = loader.GetBaseGlyph().outline;
                builder.current = loader.GetCurrentGlyph().outline;

                // The loader is rewound so the new glyph starts from an empty outline.
                FT_GlyphLoader.FT_GlyphLoader_Rewind(loader);

                builder.hints_globals = size.Impl;
                builder.hints_funcs = null;

                // hints_funcs stays null unless hinting is requested.
                if (hinting)
                {
                    builder.hints_funcs = glyph.impl.glyph_hints;
                }
            }

            builder.pos_x = 0;
            builder.pos_y = 0;

            builder.left_bearing.X = 0;
            builder.left_bearing.Y = 0;
            builder.advance.X = 0;
            builder.advance.Y = 0;

            // Callers reach the builder operations through this shared table.
            builder.funcs = t1_builder_funcs;
        }

        /// <summary>
        /// Copies the base outline into the glyph slot. With no glyph, nothing is copied.
        /// </summary>
        public static void t1_builder_done(T1_Builder builder)
        {
            FT_GlyphSlot glyph = builder.glyph;
            if (glyph != null)
                glyph.Outline.Assign(builder.baseOutline);
        }

        public static int t1_builder_check_points(T1_Builder builder, int count)
        {
            // Asks for room for count points and no contours; a nonzero result means the room was
            // not obtained.
            return FT_GlyphLoader.FT_GLYPHLOADER_CHECK_POINTS(builder.loader, (short)count, 0);
        }

        /* eventually, we would use `ft_glyphloader_...'           */
        /* in replacement to the following functions.  We need that */
        /* to implement variation fonts properly (which don't well  */
        /* with our current FT_GlyphLoad abstraction in that they   */
        /* lose the the original point coordinates)                 */

        /* this function can be used to "append" multiple paths     */
        /* into the same outline, which is needed is some cases.    */
        /* Note however that the "points" and "tags" arrays must be */
        /* allocated ans reallocated by the client.                 */
        public static void t1_builder_add_point(T1_Builder builder, int x, int y, byte flag)
        {
            // x and y are 16.16 fixed values stored as integers. A nonzero flag gives an on-curve
            // point, zero gives a cubic control point. When load_points is false, only the count
            // grows, so points are counted without being stored.
            FT_Outline outline = builder.current;

            /* if you change this if(), don't forget to change code in  */
            /* function `t1_builder_add_point1' that handles the case  */
            /* when this condition is fulfilled on the first point     */
            /* encountered, in order to avoid code duplication :)      */
            if (builder.load_points)
            {
                // If no room is obtained, the point is dropped and the count is not advanced.
                if (t1_builder_check_points(builder, 1) != 0)
                    return;

                // The point is written at index PointCount before the count is raised, so it fills
                // the slot just reserved.
                outline.points[outline.PointCount].X = Calc.FIXED_TO_INT(x);
                outline.points[outline.PointCount].Y = Calc.FIXED_TO_INT(y);
                outline.tags[outline.PointCount] = (byte)(flag != 0 ? FT_Outline.FT_CURVE_TAG_ON : FT_Outline.FT_CURVE_TAG_CUBIC);
            }

            outline.IncrementPointCount();
        }

        /// <summary>
        /// Adds one on-curve point after reserving space, and returns the error to the caller.
        /// </summary>
        public static int t1_builder_add_point1(T1_Builder builder, int x, int y)
        {
            int error;

            error = t1_builder_check_points(builder, 1);
            if (error == 0)
                t1_builder_add_point(builder, x, y, 1);

            return error;
        }

        public static int t1_builder_add_contour(T1_Builder builder)
        {
            FT_Outline outline = builder.current;
            // current is null when init was given no glyph.
            if (outline == null)
            {
                FreeTypeDebug.FT_ERROR("t1_builder_add_contour: no outline to add points to\n");
                return (int)FT_Err.Invalid_File_Format;
            }

            /* this function can be called even if `load_points == FALSE' */
            if (!builder.load_points)
            {
                // Without point storage, only the contour count is kept.
                outline.IncrementContourCount();
                return 0;
            }

            // Reserves one contour slot and no points.
            int error = FT_GlyphLoader.FT_GLYPHLOADER_CHECK_POINTS(builder.loader, 0, 1);
            if (error == 0)
            {
                /* We must not include the last point in the path if it  */
                /* is located on the first point.                        */
                if (outline.ContourCount > 0)
                {
                    // The previous contour ends at the last point added so far. Example: with 5
                    // points, contour 0 ends at index 4.
                    outline.SetContour((short)(outline.ContourCount - 1), (short)(outline.PointCount - 1));
                }

                outline.IncrementContourCount();
            }

            return error;
        }

        /// <summary>
        /// Opens a contour at (x, y) only when no path is open; otherwise it returns 0 and adds
        /// nothing.
        /// </summary>
        public static int t1_builder_start_point(T1_Builder builder, int x, int y)
        {
            int error = (int)FT_Err.Invalid_File_Format;

            if (builder.parse_state == T1_ParseState.T1_Parse_Have_Path)
                error = 0;
            else
            {
                builder.parse_state = T1_ParseState.T1_Parse_Have_Path;
                error = t1_builder_add_contour(builder);
                if (error == 0)
                    error = t1_builder_add_point1(builder, x, y);
            }

            return error;
        }

        /// <summary>
        /// Finishes the last contour. It drops the contour if it got no points, removes a closing
        /// on-curve point that repeats the first, and records the end index.
        /// </summary>
        public static void t1_builder_close_contour(T1_Builder builder)
        {
            FT_Outline outline = builder.current;
            short _first;
            int _last;

            if (outline == null)
                return;

            // _first is one past the previous contour's end, or 0 for the first contour. Example:
            // a previous end of 7 gives 8.
            _first = outline.ContourCount <= 1 ? (short)0 : (short)(outline.GetContourAt(outline.ContourCount - 2) + 1);

            /* in malformed fonts it can happen that a contour was started */
            /* but no points were added                                    */
            if (outline.ContourCount > 0 && _first >= outline.PointCount)
            {
                outline.DecrementContourCount();
                return;
            }

            /* we need to check whether the last point is on the same      */
            /* position than the first one.  If so, we can "remove" it.   */
            /* It is not sure that all renderers super-impose the last     */
            /* point over the first one as they should do..                */
            if (outline.PointCount > 1)
            {
                FT_Vector p1 = outline.points[_first];
                FT_Vector p2 = outline.points[outline.PointCount - 1];

                if (p1.X == p2.X && p1.Y == p2.Y)
                {
                    // Only an on-curve duplicate is removed; an off-curve point at the same place
                    // still shapes the curve.
                    if (outline.tags[outline.PointCount - 1] == FT_Outline.FT_CURVE_TAG_ON)
                    {
                        outline.DecrementPointCount();
                    }
                }
            }

            if (outline.ContourCount > 0)
            {
                _last = outline.PointCount - 1;
                // A contour left with a single point is removed together with that point.
                if (_first == _last)
                {
                    outline.DecrementContourCount();
                    outline.DecrementPointCount();
                }
                else
                {
                    outline.SetContour((short)(outline.ContourCount - 1), (short)(outline.PointCount - 1));
                }
            }
        }
    }
}
