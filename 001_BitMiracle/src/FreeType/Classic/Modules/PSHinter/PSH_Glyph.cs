/*
 * Runs the per-glyph stages of PostScript hinting over an outline, one axis at a time.
 * psh_glyph_init links each contour's points into a circular doubly linked list and flags
 * off-curve and smooth points from their in and out directions. It then loads axis 0, marks
 * inflections and builds one hint table per dimension. For each dimension, psh_glyph_load_points
 * copies that axis into org_u and the other axis into org_v; the extrema, strong-point and
 * interpolation routines then set cur_u and point flags, and psh_glyph_save_points writes cur_u
 * back into the outline. Later stages read the hint links and the strong and fitted flags that
 * earlier stages leave on the points.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal class PSH_Glyph
    {
        /// <summary>
        /// Marks as inflex the runs of points where the turning direction of a contour changes
        /// sign. It works on org_u/org_v, so the points must already be loaded. Contours with fewer
        /// than 4 points are skipped. Coincident points (zero-length segments) are stepped over, so
        /// every orientation is taken between nonzero vectors.
        /// </summary>
        public static void psh_glyph_compute_inflections(PSH_Glyph glyph)
        {
            for (uint contour_index = 0; contour_index < glyph.contours.Length; contour_index++)
            {
                int first_dir = 0, last_dir = 0;
                bool found = false;

                if (glyph.contours[contour_index].count < 4)
                    continue;

                PSH_Point first = glyph.contours[contour_index].start;
                PSH_Point start = first;
                PSH_Point next = start;

                // First, find the first point that differs from the start point
                int u_diff = 0;
                int v_diff = 0;
                bool noContour = false;

                do
                {
                    next = next.next;
                    // Wrapping back to first means every point of the contour sits at the same
                    // position, so there is no direction to measure.
                    if (next == first)
                    {
                        noContour = true; /*ignore empty contours */
                        break;
                    }

                    u_diff = next.org_u - start.org_u;
                    v_diff = next.org_v - start.org_v;
                }
                while (u_diff == 0 && v_diff == 0);

                if (noContour)
                    continue;

                // extend the segment start backwards while the orientation is undefined
                int out_x = 0;
                int out_y = 0;
                PSH_Point prev = start;

                // Moves start backwards over coincident points and over collinear corners until
                // the corner has a nonzero orientation. That orientation becomes first_dir, the
                // reference sign for the walk below.
                do
                {
                    do
                    {
                        start = prev;
                        prev = prev.prev;
                        if (prev == first)
                        {
                            noContour = true;
                            break;
                        }

                        out_x = start.org_u - prev.org_u;
                        out_y = start.org_v - prev.org_v;
                    }
                    while (out_x == 0 && out_y == 0);

                    if (noContour)
                        break;

                    first_dir = Calc.ft_corner_orientation(u_diff, v_diff,
                                                           out_x, out_y);
                }
                while (first_dir == 0);

                if (noContour)
                    continue;

                // The walk below begins at this corner and sets found when it comes back to it.
                first = start;

                // u_diff/v_diff now hold the vector from prev to start. Each step below measures
                // the orientation between the last kept vector and the next nonzero segment.
                u_diff = out_x;
                v_diff = out_y;

                do
                {
                    // Pick next point s.t. next != start
                    PSH_Point point = next;

                    do
                    {
                        do
                        {
                            // Shift points
                            next = point;
                            point = point.next;

                            if (point == first)
                                found = true;

                            out_x = point.org_u - next.org_u;
                            out_y = point.org_v - next.org_v;
                        }
                        while (out_x == 0 && out_y == 0);

                        // Collinear segments give orientation 0 and are absorbed, so last_dir is
                        // nonzero whenever this loop ends.
                        last_dir = Calc.ft_corner_orientation(u_diff, v_diff,
                                                              out_x, out_y);
                    }
                    while (last_dir == 0);

                    // Both directions are nonzero, so the XOR is negative only when their signs
                    // differ; for example, 1 ^ -1 = -2. Every point from start through next,
                    // inclusive, is then marked inflex.
                    if ((last_dir ^ first_dir) < 0)
                    {
                        do
                        {
                            start.psh_point_set_inflex();
                            start = start.next;
                        }
                        while (start != next);

                        start.psh_point_set_inflex();
                    }

                    // Slides the window forward so the corner just measured becomes the reference
                    // for the next comparison.
                    start = next;
                    next = point;
                    first_dir = last_dir;
                    u_diff = out_x;
                    v_diff = out_y;
                }
                while (!found);
            }
        }

        /// <summary>
        /// Classifies a vector as horizontal or vertical only when it lies within atan(1/12) of
        /// that axis; any other vector stays PSH_DIR_NONE, and the sign carries the direction. For
        /// example, (100, 5) gives 5*12 = 60 &lt; 100, so RIGHT; (-100, 5) gives -RIGHT; (10, 10)
        /// fails both tests and stays NONE.
        /// </summary>
        public static int psh_compute_dir(int dx, int dy)
        {
            int dir = PshDirection.PSH_DIR_NONE;

            int adx = dx >= 0 ? dx : -dx;
            int ady = dy >= 0 ? dy : -dy;

            // atan(1/12)   equals 4.7 degrees
            // atan(12/1)   equals 84.3 degrees
            if (ady * 12 < adx) // 12 * dy < dx
                dir = dx >= 0 ? PshDirection.PSH_DIR_RIGHT : -PshDirection.PSH_DIR_RIGHT;
            else if (adx * 12 < ady) // 12 * dx < dy
                dir = dy >= 0 ? PshDirection.PSH_DIR_UP : -PshDirection.PSH_DIR_UP;

            return (sbyte)dir;
        }

        /// <summary>
        /// Fills org_u/org_v from the outline for one pass. Dimension 0 takes u from X and v from
        /// Y; any other value swaps them, so later stages always work on u. flags2 and hint are
        /// cleared because they hold per-dimension results. glyph.outline must already be set, and
        /// outline.points is indexed with the same n as points.
        /// </summary>
        public static void psh_glyph_load_points(PSH_Glyph glyph, int dimension)
        {
            for (int n = 0; n < glyph.points.Length; n++)
            {
                PSH_Point point = glyph.points[n];

                point.flags2 = 0;
                point.hint = null;

                FT_Vector FTpoint = glyph.outline.points[n];
                if (dimension == 0)
                {
                    point.org_u = FTpoint.X;
                    point.org_v = FTpoint.Y;
                }
                else
                {
                    point.org_u = FTpoint.Y;
                    point.org_v = FTpoint.X;
                }
            }
        }

        /// <summary>
        /// Writes the hinted cur_u back to the axis chosen by dimension and leaves the other
        /// coordinate untouched. It also ORs tag bit 32 (dimension 0) or 64 (any other dimension)
        /// into each strong point's outline tag.
        /// </summary>
        public static void psh_glyph_save_points(PSH_Glyph glyph, int dimension)
        {
            for (int n = 0; n < glyph.points.Length; n++)
            {
                PSH_Point point = glyph.points[n];

                if (dimension == 0)
                    glyph.outline.points[n].X = point.cur_u;
                else
                    glyph.outline.points[n].Y = point.cur_u;

                // We also set the "strong" flag of each point here, in
                // order to speed up theintepolation step later
                // since it will avoid un-necessary calls to
                // "psh_hint_table_locate"
                if (point.psh_point_is_strong())
                {
                    glyph.outline.tags[n] |= (byte)((dimension == 0) ? 32 : 64);
                }
            }
        }

        /// <summary>
        /// Must run before any per-dimension stage. It allocates and links points and contours,
        /// computes directions and flags, then loads dimension 0 and computes inflections from
        /// those coordinates. It returns the first nonzero error from the two hint-table
        /// initializations, or else the second table's result.
        /// </summary>
        public static int psh_glyph_init(PSH_Glyph glyph, FT_Outline outline, PS_Hints ps_hints, PSH_Globals globals)
        {
            glyph.points = new PSH_Point[outline.PointCount];
            Utils.Initialize(glyph.points, () => { return new PSH_Point(); });

            for (int n = 0; n < glyph.points.Length; n++)
                glyph.points[n].index = n;

            glyph.contours = new PSH_Contour[outline.ContourCount];
            Utils.Initialize(glyph.contours, () => { return new PSH_Contour(); });

            int first_point = 0;
            for (int n = 0; n < glyph.contours.Length; n++)
            {
                // GetContourAt gives the index of a contour's last point, so +1 makes an exclusive
                // end. For example, contours ending at 3 and 7 cover points 0..3 and 4..7, each
                // with count 4.
                int last_point = outline.GetContourAt(n) + 1;
                int count = last_point - first_point;

                glyph.contours[n].start = glyph.points[first_point];
                glyph.contours[n].count = (uint)count;

                if (count > 0)
                {
                    int idx = first_point;

                    // Closes the ring. The first point's prev is the contour's last point, and
                    // after the loop the last point's next is the first, so walks around a contour
                    // stay inside it. A single-point contour links to itself in both directions.
                    glyph.points[idx].prev = glyph.points[last_point - 1];
                    glyph.points[idx].contour = glyph.contours[n];

                    while (count > 1)
                    {
                        glyph.points[idx].next = glyph.points[idx + 1];
                        glyph.points[idx + 1].prev = glyph.points[idx];
                        idx++;
                        glyph.points[idx].contour = glyph.contours[n];
                        --count;
                    }

                    glyph.points[idx].next = glyph.points[first_point];
                }

                first_point = last_point;
            }

            for (int n = 0; n < glyph.points.Length; n++)
            {
                PSH_Point psPoint = glyph.points[n];

                // Off-curve points get PSH_POINT_OFF by assignment, which replaces any flags
                // already set. On-curve points keep their flags.
                if ((outline.tags[n] & FT.FT_CURVE_TAG_ON) == 0)
                    psPoint.flags = PshFlag.PSH_POINT_OFF;

                // Directions come from the raw outline X/Y, not from org_u/org_v, so dir_in and
                // dir_out do not depend on which dimension is loaded later.
                int u_in = outline.points[n].X - outline.points[psPoint.prev.index].X;
                int v_in = outline.points[n].Y - outline.points[psPoint.prev.index].Y;
                psPoint.dir_in = (sbyte)psh_compute_dir(u_in, v_in);

                int u_out = outline.points[psPoint.next.index].X - outline.points[n].X;
                int v_out = outline.points[psPoint.next.index].Y - outline.points[n].Y;
                psPoint.dir_out = (sbyte)psh_compute_dir(u_out, v_out);

                // detect smooth points
                //
                // a point is smooth when it is not an extremum
                // (i.e. prev->dir_out == next->dir_in) and
                // when the "in" and "out" direction of the point are the same
                // (i.e. point->dir_in == point->dir_out)
                //
                // or when the point is really an extremum, but is also very flat
                // (e.g. bald 'i' stem ends in the Ahem font)
                if ((psPoint.flags & PshFlag.PSH_POINT_OFF) != 0)
                {
                    // don't handle off-points specially here
                    psPoint.flags |= PshFlag.PSH_POINT_SMOOTH;
                }
                else if (psPoint.dir_in == psPoint.dir_out)
                {
                    // An on-curve point with equal in and out directions is smooth when that
                    // direction is horizontal or vertical. When both directions are NONE, it is
                    // smooth only if ft_corner_is_flat accepts the corner. On-curve points whose
                    // directions differ are never flagged smooth here.
                    if (psPoint.dir_out != PshDirection.PSH_DIR_NONE ||
                        Calc.ft_corner_is_flat(u_in, v_in, u_out, v_out))
                    {
                        psPoint.flags |= PshFlag.PSH_POINT_SMOOTH;
                    }
                }
            }

            // Stored before psh_glyph_load_points, which reads glyph.outline.
            glyph.outline = outline;
            glyph.globals = globals;

            psh_glyph_load_points(glyph, 0);
            // Inflections are computed once, on dimension 0 coordinates.
            psh_glyph_compute_inflections(glyph);
            // hint_tables[0] and [1] are filled from ps_hints.dimension[0] and [1]. A failure in
            // the first returns without touching the second.
            int error = PSH_Hint_Table.psh_hint_table_init(glyph.hint_tables[0],
                                                           ps_hints.dimension[0].hints, ps_hints.dimension[0].masks,
                                                           ps_hints.dimension[0].counters);

            if (error != 0)
                return error;

            return PSH_Hint_Table.psh_hint_table_init(glyph.hint_tables[1],
                                                           ps_hints.dimension[1].hints, ps_hints.dimension[1].masks,
                                                           ps_hints.dimension[1].counters);
        }

        /// <summary>
        /// Marks runs of points that are local extrema of org_u along each contour. It then gives
        /// each extremum a positive or negative flag from how org_v changes around it. It reads the
        /// loaded coordinates, so its flags belong to the current dimension.
        /// </summary>
        public static void psh_glyph_compute_extrema(PSH_Glyph glyph)
        {
            for (int n = 0; n < glyph.contours.Length; n++)
            {
                if (glyph.contours[n].count == 0)
                    continue;

                PSH_Point first = glyph.contours[n].start;
                PSH_Point prev, start, next;

                // search for first point that is not an `edge' point
                // there is at least one, otherwise the countour wouldn't exist
                prev = first;
                bool redo = false;
                bool found = false;
                do
                {
                    prev = prev.prev;
                    if (prev == first) // all points on contour are `edge' points
                    {
                        redo = true;
                        break;
                    }
                }
                while (prev.org_u == first.org_u);

                if (redo)
                    continue;

                // prev now has a different u from the run starting at first, which the min/max
                // tests below rely on.
                first = prev.next;
                start = first;
                next = first;

                while (true)
                {
                    // Advances next past every point with the same u as start, so start..next
                    // spans one flat run. Reaching first again ends the contour.
                    do
                    {
                        next = next.next;
                        if (next == first)
                        {
                            found = true;
                            break;
                        }
                    }
                    while (next.org_u == start.org_u);

                    if (found)
                        break;

                    // A run whose neighbours are both lower in u is a maximum; with prev above,
                    // the run is a minimum when next is also above. Every point from start up to,
                    // but not including, next is marked extremum. For example, with u values 5, 8,
                    // 8, 3, the two 8s are marked.
                    if (prev.org_u < start.org_u)
                    {
                        if (next.org_u < start.org_u)
                        {
                            do
                            {
                                start.psh_point_set_extremum();
                                start = start.next;
                            }
                            while (start != next);
                        }
                    }
                    else
                    {
                        // mininum
                        if (next.org_u > start.org_u)
                        {
                            do
                            {
                                start.psh_point_set_extremum();
                                start = start.next;
                            }
                            while (start != next);
                        }
                    }
                    // next.prev is the last point of the run just handled, so its u differs from
                    // the new start's u.
                    prev = next.prev;
                    start = next;
                } /* while */
            }  // for(n = 0 ....

            foreach (PSH_Point point in glyph.points)
            {
                // For non-extremum points, min and max stay equal to point, so neither test below
                // can hold and no sign is set.
                PSH_Point min = point;
                PSH_Point max = point;

                if (point.psh_point_is_extremum())
                {
                    bool exit = false;

                    // Finds the nearest points before and after with a different v. If every point
                    // of the contour has the same v, the point gets no sign.
                    do
                    {
                        min = min.prev;
                        if (min == point)
                        {
                            exit = true;
                            break;
                        }
                    } while (min.org_v == point.org_v);

                    if (exit)
                        continue;

                    do
                    {
                        max = max.next;
                        if (max == point)
                        {
                            exit = true;
                            break;
                        }
                    } while (max.org_v == point.org_v);

                    if (exit)
                        continue;
                }

                // really an extremum ?
                if (min.org_v < point.org_v && max.org_v > point.org_v)
                {
                    point.psh_point_set_positive();
                }
                else if (min.org_v > point.org_v && max.org_v < point.org_v)
                {
                    point.psh_point_set_negative();
                }
            }
        }

        /// <summary>
        /// Runs the hint table's strong-point search over each range of points governed by a hint
        /// mask, with that mask active. Afterwards, every point that ended up with a hint is
        /// flagged strong.
        /// </summary>
        public static void psh_glyph_find_strong_points(PSH_Glyph glyph, int dimension)
        {
            PSH_Hint_Table table = glyph.hint_tables[dimension];
            PS_Mask[] mask = table.hint_masks.masks;
            uint num_masks = table.hint_masks.num_masks;
            uint pnn = 0;
            int first = 0;
            // dim is 1 for dimension 0 and 2 otherwise, and is passed on to the table's
            // strong-point search.
            int dim = dimension == 0 ? 1 : 2;

            PSH_Dimension globals = glyph.globals.dimension[dimension];
            int stdw = globals.scale_mult;
            // threshold is 32 divided by the 16.16 scale, capped at 30. With scale_mult 0x10000 it
            // is 32, capped to 30; with 0x20000 it is 16.
            int threshold = Calc.FT_DivFix(32, stdw);

            if (threshold > 30)
                threshold = 30;

            if (num_masks > 1 && glyph.points.Length != 0)
            {
                // With several masks, mask k covers the points from mask k-1's end_point up to its
                // own end_point, each clamped to the point count. Mask 0's end only sets where the
                // first range begins. Empty or reversed ranges are skipped.
                first = (int)(mask[pnn].end_point > glyph.points.Length ? (uint)glyph.points.Length : mask[pnn].end_point);
                pnn++;

                for (; num_masks > 1; num_masks--, pnn++)
                {
                    int last = (int)(mask[pnn].end_point > glyph.points.Length ?
                        (uint)glyph.points.Length : mask[pnn].end_point);
                    int count = last - first;

                    if (count > 0)
                    {
                        PSH_Hint_Table.psh_hint_table_activate_mask(table, mask[pnn]);
                        PSH_Hint_Table.psh_hint_table_find_strong_points(table, glyph.points, first, (uint)count, threshold, dim);
                    }
                    first = last;
                }
            }
            // The loop counts num_masks down to 1, so this block runs for a single mask and also
            // after the multi-mask pass, scanning all points with mask 0 active. With zero masks,
            // or with several masks and no points, nothing is searched.
            if (num_masks == 1)
            {
                int last = glyph.points.Length;
                PSH_Hint_Table.psh_hint_table_activate_mask(table, mask[0]);
                PSH_Hint_Table.psh_hint_table_find_strong_points(table, glyph.points, 0, (uint)last, threshold, dim);
            }

            foreach (PSH_Point point in glyph.points)
            {
                if (point.hint != null && !point.psh_point_is_strong())
                    point.psh_point_set_strong();
            }
        }

        /// <summary>
        /// Places every point that has a hint relative to that hint's scaled position. Edge-min
        /// points go to cur_pos and edge-max points to cur_pos + cur_len. Other points are placed
        /// proportionally inside the hint, or shifted by the global scale outside it. Each such
        /// point is then flagged fitted.
        /// </summary>
        public static void psh_glyph_interpolate_strong_points(PSH_Glyph glyph, int dimension)
        {
            PSH_Dimension globals = glyph.globals.dimension[dimension];
            int stdw = globals.scale_mult;

            // first, copy the scaled coordinates of the strong points
            // into the 'cur_u' fields
            foreach (PSH_Point point in glyph.points)
            {
                PSH_Hint h = point.hint;
                if (h != null)
                {
                    if (point.psh_point_is_edge_min())
                        point.cur_u = h.cur_pos;
                    else if (point.psh_point_is_edge_max())
                        point.cur_u = h.cur_pos + h.cur_len;
                    else
                    {
                        // For example, with org_pos 100, org_len 50, cur_pos 200 and cur_len 60,
                        // org_u 125 gives delta 25 and 200 + 25*60/50 = 230. With stdw 0x10000,
                        // org_u 160 gives 200 + 60 + 10 = 270.
                        int delta = point.org_u - h.org_pos;
                        if (delta <= 0)
                        {
                            point.cur_u = h.cur_pos + Calc.FT_MulFix(delta, stdw);
                        }
                        else if (delta >= h.org_len)
                        {
                            point.cur_u = h.cur_pos + h.cur_len + Calc.FT_MulFix(delta - h.org_len, stdw);
                        }
                        else
                        {
                            point.cur_u = h.cur_pos + Calc.FT_MulDiv(delta, h.cur_len, h.org_len);
                        }
                    }
                    point.psh_point_set_fitted();
                }
            }
        }

        /// <summary>
        /// Sorts the strong points once and passes them to the helper, which positions the
        /// non-strong points between them.
        /// </summary>
        public static void psh_glyph_interpolate_normal_points(PSH_Glyph glyph, int dimension)
        {
            SortedStrongPoints sortedStrongs = new SortedStrongPoints(glyph.points);
            interpolateNormalPoints(glyph, dimension, sortedStrongs);
        }

        /// <summary>
        /// Interpolates points that earlier stages left unfitted, along each contour between
        /// consecutive fitted points, using org_u order so the result does not depend on contour
        /// direction. Contours with fewer than two fitted points are shifted as a whole instead.
        /// </summary>
        public static void psh_glyph_interpolate_other_points(PSH_Glyph glyph, int dimension)
        {
            PSH_Dimension globals = glyph.globals.dimension[dimension];
            int scale = globals.scale_mult;
            int delta = globals.scale_delta;

            for (int n = 0; n < glyph.contours.Length; n++)
            {
                PSH_Point point = glyph.contours[n].start;
                uint strongCount = 0;
                PSH_Point last = null;
                PSH_Point end = point;

                // Counts the fitted points and keeps in last the first one met from the contour's
                // start.
                for (int i = 0; i < glyph.contours[n].count; i++)
                {
                    if (point.psh_point_is_fitted())
                    {
                        if (last == null)
                        {
                            // record first fitted point
                            last = point;
                        }

                        strongCount++;
                    } /* is strong */
                    point = point.next;
                } /* for each concerned point */

                // With no fitted point, every point moves to org_u*scale + scale_delta. With one,
                // delta is chosen so that point keeps its cur_u and the rest shift by the same
                // offset. For example, with scale 2.0, org 100 and cur 210, delta = 10 and a point
                // at org 50 lands at 110.
                if (strongCount < 2)
                {
                    if (strongCount == 1)
                    {
                        // Special case: only 1 strong point on the contour,
                        // simply apply a delta-shift to all points
                        delta = last.cur_u - Calc.FT_MulFix(last.org_u, scale);
                    }

                    // this only happens in very special cases, e.g.
                    // a "tag" on an otherwise empty glyph, like "'" or ",",
                    // and nothing needs to be done anyway :-)
                    PSH_Point point2 = end;
                    for (int i = 0; i < glyph.contours[n].count; i++)
                    {
                        if (point2 != last)
                            point2.cur_u = Calc.FT_MulFix(point2.org_u, scale) + delta;

                        point2 = point2.next;
                    }

                    continue;
                }

                // Starting from the first fitted point, each round skips forward over fitted
                // points, then over unfitted ones to the next fitted point, and fills the gap. The
                // loop ends once the walk returns to first.
                PSH_Point first = last;
                PSH_Point next;
                do
                {
                    bool exit = false;

                    // find next non-fitted point
                    next = last.next;
                    while (true)
                    {
                        if (next == first)
                        {
                            exit = true;
                            break;
                        }

                        if (!next.psh_point_is_fitted())
                            break;

                        last = next;
                        next = next.next;
                    }

                    if (exit)
                        break;

                    // find next fitted point
                    while (true)
                    {
                        // At least two points are fitted, so this search stops at the latest when
                        // it reaches first.
                        next = next.next;
                        if (next.psh_point_is_fitted())
                            break;
                    }

                    // Now interpolate all points between 'last' and 'next'
                    int org_a, org_len;
                    int cur_a, cur_len;

                    // Assigning 'x1' and 'x2' accordingly is necessary
                    // to ensure symmetrical behaviour
                    if (last.org_u <= next.org_u)
                    {
                        org_a = last.org_u;
                        cur_a = last.cur_u;
                        org_len = next.org_u - org_a;
                        cur_len = next.cur_u - cur_a;
                    }
                    else
                    {
                        org_a = next.org_u;
                        cur_a = next.cur_u;
                        org_len = last.org_u - org_a;
                        cur_len = last.cur_u - cur_a;
                    }

                    // scale2 is the 16.16 ratio of hinted span to original span, and 1.0 when both
                    // fitted ends share org_u. For example, ends at org 100/300 with cur 200/420
                    // give scale2 = 220/200 = 1.1, so a point at org 150 lands at 200 + 55 = 255.
                    int scale2 = 0x10000;
                    if (org_len > 0)
                        scale2 = Calc.FT_DivFix(cur_len, org_len);

                    PSH_Point point2 = last.next;
                    while (point2 != next)
                    {
                        int cur_u;
                        int org_u = point2.org_u;
                        int org_delta = org_u - org_a;

                        // Points outside the span between the two ends are extrapolated from the
                        // end they lie beyond, using the global scale instead of scale2.
                        if (org_delta <= 0)
                        {
                            cur_u = cur_a + Calc.FT_MulFix(org_delta, scale);
                        }
                        else if (org_delta >= org_len)
                        {
                            cur_u = cur_a + cur_len + Calc.FT_MulFix(org_delta - org_len, scale);
                        }
                        else
                        {
                            cur_u = cur_a + Calc.FT_MulFix(org_delta, scale2);
                        }

                        // These points get a cur_u but are not flagged fitted.
                        point2.cur_u = cur_u;
                        point2 = point2.next;
                    }  // while

                    last = next;
                } while (next != first);
            } // for  (n = 0 ...
        }

        /// <summary>
        /// Positions each non-strong point from the strong points nearest to it in org_u. A smooth
        /// point is only handled when it runs straight through a horizontal or vertical direction
        /// and is an extremum or inflection. Other smooth points are left for
        /// psh_glyph_interpolate_other_points. Every point handled here is flagged fitted.
        /// </summary>
        private static void interpolateNormalPoints(PSH_Glyph glyph, int dimension, SortedStrongPoints sortedStrongs)
        {
            // With no strong points there is nothing to interpolate from, so every cur_u is left
            // as it is.
            if (sortedStrongs.Empty)
                return;

            PSH_Dimension globals = glyph.globals.dimension[dimension];
            int stdw = globals.scale_mult;

            foreach (PSH_Point point in glyph.points)
            {
                if (point.psh_point_is_strong())
                    continue;

                if (point.psh_point_is_smooth())
                {
                    // only untouched "smooth" points go through this code
                    //
                    // touched smooth points are those that were part
                    // of a near-horizontal or -vertical segment, or those
                    // that were directly interpolated / shifted when their
                    // contour contained only two strong points
                    //
                    if (point.dir_in == PshDirection.PSH_DIR_NONE || point.dir_in != point.dir_out)
                        continue;

                    if (!point.psh_point_is_extremum() &&
                        !point.psh_point_is_inflex())
                    {
                        continue;
                    }

                    // We reset the 'smooth' flag to ensure that this point
                    // is interpolated by the code below instead of the
                    // 'psh_glyph_interpolate_other_points' function
                    point.flags &= ~PshFlag.PSH_POINT_SMOOTH;
                }

                // find nearest strong point below point
                PSH_Point next = sortedStrongs.FindSmallerNeighbour(point);
                if (next == null)
                {
                    // point is situated before the first strong point
                    // that means we will extrapolate its position from it
                    PSH_Point base_point = sortedStrongs.GetMinimum();

                    // extrapolate from minimum strong point
                    point.cur_u = base_point.cur_u + Calc.FT_MulFix(point.org_u - base_point.org_u, stdw);
                }
                else
                {
                    PSH_Point prev = sortedStrongs.FindGreaterNeighbour(point);
                    if (prev == null)
                    {
                        PSH_Point base_point = sortedStrongs.GetMaximum();

                        // extrapolate from maximum strong point
                        point.cur_u = base_point.cur_u + Calc.FT_MulFix(point.org_u - base_point.org_u, stdw);
                    }
                    else
                    {
                        // Interpolate from both sides, depending on positions
                        //
                        int u = point.org_u;
                        // The equality checks copy a neighbour's cur_u directly; otherwise the
                        // point is interpolated linearly. For example, with next at org 100 cur
                        // 200, prev at org 300 cur 420 and u 150, the result is 200 + 50*220/200 =
                        // 255.
                        if (u == next.org_u)
                        {
                            point.cur_u = next.cur_u;
                        }
                        else if (u == prev.org_u)
                        {
                            point.cur_u = prev.cur_u;
                        }
                        else
                        {
                            point.cur_u = next.cur_u + Calc.FT_MulDiv(u - next.org_u, prev.cur_u - next.cur_u, prev.org_u - next.org_u);
                        }
                    }
                }
                point.psh_point_set_fitted();
            }
        }

        /// <summary>
        /// Per-point state, one entry per outline point in outline order; sized in psh_glyph_init.
        /// </summary>
        public PSH_Point[] points = new PSH_Point[0];
        /// <summary>
        /// One record per outline contour, giving the start of its ring and its point count.
        /// </summary>
        public PSH_Contour[] contours = new PSH_Contour[0];
        /// <summary>
        /// Hint tables indexed by dimension, filled in psh_glyph_init and read by
        /// psh_glyph_find_strong_points.
        /// </summary>
        public PSH_Hint_Table[] hint_tables = new PSH_Hint_Table[2] { new PSH_Hint_Table(), new PSH_Hint_Table() };
        /// <summary>
        /// Source of coordinates for psh_glyph_load_points and destination for
        /// psh_glyph_save_points.
        /// </summary>
        public FT_Outline outline;
        /// <summary>
        /// Supplies the per-dimension scale_mult and scale_delta used for extrapolation and
        /// thresholds.
        /// </summary>
        public PSH_Globals globals;
        public bool do_horz_hints;
        public bool do_vert_hints;
        public bool do_horz_snapping;
        public bool do_vert_snapping;
        public bool do_stem_adjust;
    }
}
