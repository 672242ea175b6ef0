/*
 * Auto-hints glyph outlines for the CJK script on each enabled axis, horizontal and vertical.
 * Segments come from the Latin routine and get a fresh round flag. Opposite segments are then
 * paired into stems or serifs, grouped into edges sorted by font position, and matched against the
 * script's blue zones. af_cjk_hints_init must run first, since it copies the axis scales into the
 * hints and chooses snapping and stem-adjust flags from the render mode. af_cjk_hints_apply then
 * detects features on both axes before hinting either one; per axis it places edges, moves their
 * points, interpolates the remaining points and writes the result back to the outline.
 * AF_AxisHints holds the growable segment and edge arrays that every step reads and rewrites.
 */
using System;

using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
    #region AF_AxisHints

    /// <summary>
    /// Per-axis working storage. Each array is allocated with spare slots: the num_ fields count
    /// the live entries and the max_ fields record the allocated length.
    /// </summary>
    internal class AF_AxisHints
    {
        /// <summary>
        /// Only the first num_segments entries are live; entries past that index are spare slots
        /// handed out by af_axis_hints_new_segment.
        /// </summary>
        public AF_Segment[] segments = new AF_Segment[0];
        public int num_segments;
        public int max_segments;

        /// <summary>
        /// Kept sorted by fpos by af_axis_hints_new_edge, so the hinting passes can walk edges in
        /// order of position and interpolate between neighbours.
        /// </summary>
        public AF_Edge[] edges = new AF_Edge[0];
        public int num_edges;
        public int max_edges;

        /// <summary>
        /// Decides which of two equal-fpos edges comes first, which segments start a link search,
        /// and which edges are compared with top/right blue zones.
        /// </summary>
        public AF_Direction major_dir;

        /// <summary>
        /// Compares by array position: it scans indices 0..secondIndex for first. Found below
        /// secondIndex gives FirstIsLess, found at secondIndex gives Equal, and not found in that
        /// range gives FirstIsGreater. Example: first at index 2 with secondIndex 5 gives
        /// FirstIsLess.
        /// </summary>
        public ComparisonResult CompareSegments(AF_Segment first, int secondIndex)
        {
            for (int i = 0; i <= secondIndex; ++i)
            {
                if (segments[i] == first)
                    return (i < secondIndex) ? ComparisonResult.FirstIsLess : ComparisonResult.Equal;
            }

            return ComparisonResult.FirstIsGreater;
        }

        /// <summary>
        /// Linear search by reference over the live edges; returns -1 when the edge is not among
        /// them.
        /// </summary>
        public int IndexOfEdge(AF_Edge edge)
        {
            for (int i = 0; i < num_edges; ++i)
            {
                if (edges[i] == edge)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Inserts a new edge at its sorted place by fpos and returns it through aedge. When the
        /// array is full, capacity grows to old + old/4 + 4, so 0 goes to 4, 4 to 9 and 9 to 15.
        /// The result is always AF_Err_Ok.
        /// </summary>
        public static int af_axis_hints_new_edge(AF_AxisHints axis, int fpos, AF_Direction dir, out AF_Edge aedge)
        {
            int n;

            if (axis.num_edges >= axis.max_edges)
            {
                int old_max = axis.max_edges;
                int new_max = old_max + (old_max >> 2) + 4;
                Utils.Resize(ref axis.edges, new_max, () => new AF_Edge());
                axis.max_edges = new_max;
            }

            // Walks down from the end and shifts each later edge up one slot. An equal-fpos edge
            // stops the walk only when dir is the major direction, so a major-direction edge goes
            // after existing equal ones and any other edge goes before them.
            for (n = axis.num_edges; n > 0; n--)
            {
                if (axis.edges[n - 1].fpos < fpos)
                    break;

                if (axis.edges[n - 1].fpos == fpos && dir == axis.major_dir)
                    break;

                axis.edges[n] = axis.edges[n - 1];
            }

            axis.num_edges++;
            // The slot at n still holds a reference that was copied one slot higher, so a fresh
            // object goes here instead of overwriting the moved edge.
            axis.edges[n] = new AF_Edge();
            // fpos is stored as a short, so positions outside the short range are truncated.
            axis.edges[n].fpos = (short)fpos;
            axis.edges[n].dir = dir;
            aedge = axis.edges[n];

            return (int)AF_Error_e.AF_Err_Ok;
        }

        /// <summary>
        /// Hands out the next spare slot after growing the array the same way as edges. The object
        /// already in that slot is not reset here, so the caller must set every field it relies on.
        /// </summary>
        public static int af_axis_hints_new_segment(AF_AxisHints axis, out AF_Segment segment)
        {
            if (axis.num_segments >= axis.max_segments)
            {
                int old_max = axis.max_segments;
                int new_max = old_max + (old_max >> 2) + 4;
                Utils.Resize(ref axis.segments, new_max, () => new AF_Segment());
                axis.max_segments = new_max;
            }

            segment = axis.segments[axis.num_segments++];
            return (int)AF_Error_e.AF_Err_Ok;
        }
    }

    #endregion

    #region AF_CJKBlue

    /// <summary>
    /// Blue zone of the CJK metrics. flags is tested for ACTIVE, TOP and RIGHT when edges are
    /// matched; reference and shoot each give an org in font units and a fit position.
    /// </summary>
    internal class AF_CJKBlue
    {
        public uint flags;
        public AF_Width reference = new AF_Width();
        public AF_Width shoot = new AF_Width();
    }

    #endregion

    #region AF_CJKHints

    internal static class AF_CJKHints
    {
        /// <summary>
        /// OR'd into the scaler flags by af_cjk_hints_init for every render mode.
        /// </summary>
        private const uint AF_SCALER_FLAG_NO_ADVANCE = 4;

        /// <summary>
        /// Runs the Latin segment finder and then replaces its round flag. A segment counts as
        /// round only if no two consecutive points from first to last both lack AF_FLAG_EDGE. A
        /// single-point segment (first == last) never enters the loop and stays not round.
        /// </summary>
        private static int af_cjk_hints_compute_segments(AF_GlyphHints hints, AF_Dimension dim)
        {
            int error = AF_LatinHints.af_latin_hints_compute_segments(hints, dim);
            if (error != (int)AF_Error_e.AF_Err_Ok)
                return error;

            AF_AxisHints axis = hints.axis[(int)dim];

            for (int i = 0; i < axis.num_segments; i++)
            {
                AF_Segment seg = axis.segments[i];
                AF_Point pt = seg.first;
                AF_Point last = seg.last;
                AF_Flags f1 = (AF_Flags)(pt.flags & (uint)AF_Flags.AF_FLAG_EDGE);
                AF_Flags f2;

                // Clearing first means only the walk below can set the flag, whatever the Latin
                // pass decided.
                seg.flags &= unchecked((byte)~AF_EdgeFlags.AF_EDGE_ROUND);

                for (; pt != last; f1 = f2)
                {
                    pt = pt.next;
                    f2 = (AF_Flags)(pt.flags & (uint)AF_Flags.AF_FLAG_EDGE);

                    // Two neighbouring points without the edge flag mean a straight run, so the
                    // walk stops and the segment keeps the flag cleared.
                    if (f1 == AF_Flags.AF_FLAG_NONE && f2 == AF_Flags.AF_FLAG_NONE)
                        break;

                    // Reaching last without finding such a pair marks the segment round.
                    if (pt == last)
                        seg.flags |= (byte)AF_EdgeFlags.AF_EDGE_ROUND;
                }
            }

            return (int)AF_Error_e.AF_Err_Ok;
        }

        /// <summary>
        /// Pairs each segment with an opposite-direction segment to form stems. Pairs judged to be
        /// serifs are then demoted to serif links, and one-sided links are resolved, with
        /// num_linked counting incoming links. This must run after segments exist and before
        /// af_cjk_hints_compute_edges, which reads link and serif.
        /// </summary>
        private static void af_cjk_hints_link_segments(AF_GlyphHints hints, AF_Dimension dim)
        {
            AF_AxisHints axis = hints.axis[(int)dim];
            AF_Direction major_dir = axis.major_dir;
            int len_threshold = AF_LatinMetrics.AF_LATIN_CONSTANT(hints.metrics, 8);
            int dist_threshold = ((int)dim == (int)AF_Dimension.AF_DIMENSION_HORZ
                                     ? hints.x_scale
                                     : hints.y_scale);

            // Turns three pixels (3 * 64 in 26.6) into font units with the axis scale. Example:
            // scale 0x8000 (one half) gives 192 * 65536 / 32768 = 384 font units.
            dist_threshold = Calc.FT_DivFix(64 * 3, dist_threshold);
            for (int i1 = 0; i1 < axis.num_segments; i1++)
            {
                AF_Segment seg1 = axis.segments[i1];

                // Searches start only from multi-point segments in the major direction. The
                // opposite segment must have the opposite direction (the directions sum to zero)
                // and a position at or beyond seg1.
                if (seg1.first == seg1.last || seg1.dir != major_dir)
                    continue;

                for (int i2 = 0; i2 < axis.num_segments; i2++)
                {
                    if (i2 == i1)
                        continue;

                    AF_Segment seg2 = axis.segments[i2];
                    if ((int)seg1.dir + (int)seg2.dir != 0)
                        continue;

                    int pos1 = seg1.pos;
                    int pos2 = seg2.pos;
                    int dist = pos2 - pos1;
                    if (dist < 0)
                        continue;

                    int min = seg1.min_coord;
                    int max = seg1.max_coord;
                    if (min < seg2.min_coord)
                        min = seg2.min_coord;

                    if (max > seg2.max_coord)
                        max = seg2.max_coord;

                    // len is the overlap of the two coordinate ranges; pairs whose overlap is
                    // below len_threshold are ignored.
                    int len = max - min;

                    if (len >= len_threshold)
                    {
                        // A new candidate wins when it is under 9/8 of the current score and is
                        // either under 7/8 of it or overlaps more. Example: with score 100, dist
                        // 110 gives 880 < 900 but not 880 < 700, so it replaces the link only if
                        // len is larger. Both segments of the pair are updated the same way.
                        if (dist * 8 < seg1.score * 9 &&
                           (dist * 8 < seg1.score * 7 || seg1.len < len))
                        {
                            seg1.score = dist;
                            seg1.len = len;
                            seg1.link = seg2;
                        }

                        if (dist * 8 < seg2.score * 9 &&
                            (dist * 8 < seg2.score * 7 || seg2.len < len))
                        {
                            seg2.score = dist;
                            seg2.len = len;
                            seg2.link = seg1;
                        }
                    }
                }
            }

            for (int i1 = 0; i1 < axis.num_segments; i1++)
            {
                AF_Segment seg1 = axis.segments[i1];
                AF_Segment link1 = seg1.link;
                // Second pass: only mutual pairs with the partner above seg1 and a score under the
                // three-pixel threshold are tested for serif structure.
                if (link1 == null || link1.link != seg1 || link1.pos <= seg1.pos)
                    continue;

                if (seg1.score >= dist_threshold)
                    continue;

                for (int i2 = 0; i2 < axis.num_segments; i2++)
                {
                    AF_Segment seg2 = axis.segments[i2];
                    // seg2 must lie at or below seg1 and form its own mutual pair whose partner is
                    // at or beyond link1.
                    if (seg2.pos > seg1.pos || seg1 == seg2)
                        continue;

                    AF_Segment link2 = seg2.link;
                    if (link2 == null || link2.link != seg2 || link2.pos < link1.pos)
                        continue;

                    //continue if segments have just one opposite segment in common
                    if (seg1.pos == seg2.pos && link1.pos == link2.pos)
                        continue;

                    // Only a seg2 pair that is wider than seg1's pair but less than four times as
                    // wide is considered.
                    if (seg2.score <= seg1.score || seg1.score * 4 <= seg2.score)
                        continue;

                    // When seg1's overlap is at least three times seg2's, seg2's pair is treated
                    // as serifs. Every segment linked to seg2 becomes a serif of link1, and every
                    // segment linked to link2 becomes a serif of seg1, and their links are
                    // cleared.
                    if (seg1.len >= seg2.len * 3)
                    {
                        for (int i = 0; i < axis.num_segments; i++)
                        {
                            AF_Segment seg = axis.segments[i];
                            AF_Segment link = seg.link;

                            if (link == seg2)
                            {
                                seg.link = null;
                                seg.serif = link1;
                            }
                            else if (link == link2)
                            {
                                seg.link = null;
                                seg.serif = seg1;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise seg1's own pair is dissolved on both sides and the search for
                        // seg1 stops.
                        seg1.link = link1.link = null;
                        break;
                    }
                }
            }

            // now compute the serif segments
            for (int i1 = 0; i1 < axis.num_segments; i1++)
            {
                AF_Segment seg1 = axis.segments[i1];
                AF_Segment link = seg1.link;

                if (link != null)
                {
                    // Counts incoming links before deciding. If the one-sided link is dropped
                    // without a serif, the count is taken back.
                    link.num_linked++;

                    if (link.link != seg1)
                    {
                        seg1.link = null;

                        // A one-sided link is replaced by a serif pointing at the partner's own
                        // partner when that partner's score is under the threshold or seg1's score
                        // is under four times it.
                        if (link.score < dist_threshold || seg1.score < link.score * 4)
                            seg1.serif = link.link;
                        else
                            link.num_linked--;
                    }
                }
            }
        }

        /// <summary>
        /// Groups segments into edges: each segment joins the nearest existing edge of the same
        /// direction within a distance limit, or starts a new edge. It then sets back-pointers,
        /// derives each edge's link or serif from its segments, and marks an edge round when round
        /// segments are at least as many as the others. Reads the link and serif fields that
        /// af_cjk_hints_link_segments set.
        /// </summary>
        private static int af_cjk_hints_compute_edges(AF_GlyphHints hints, AF_Dimension dim)
        {
            AF_AxisHints axis = hints.axis[(int)dim];
            int error = (int)AF_Error_e.AF_Err_Ok;
            AF_CJKAxis cjk = ((AF_CJKMetrics)hints.metrics).axis[(int)dim];

            axis.num_edges = 0;

            int dist_threshold = ((int)dim == (int)AF_Dimension.AF_DIMENSION_HORZ
                                  ? hints.x_scale
                                  : hints.y_scale);

            // stres is the merge distance in font units, capped at a quarter pixel (16 in 26.6).
            // Example: scale 0x10000 and edge_distance_threshold 20 give 20 > 16, so stres becomes
            // FT_DivFix(16, 0x10000) = 16.
            int stres = Calc.FT_MulFix(cjk.edge_distance_threshold, dist_threshold);
            if (stres > 64 / 4)
                stres = Calc.FT_DivFix(64 / 4, dist_threshold);
            else
                stres = cjk.edge_distance_threshold;

            for (int i1 = 0; i1 < axis.num_segments; i1++)
            {
                AF_Segment seg1 = axis.segments[i1];
                AF_Edge found = null;
                int best = 0xFFFF;

                // look for an edge corresponding to the segment
                for (int i2 = 0; i2 < axis.num_edges; i2++)
                {
                    AF_Edge edge = axis.edges[i2];

                    if (edge.dir != seg1.dir)
                        continue;

                    int dist = seg1.pos - edge.fpos;

                    if (dist < 0)
                        dist = -dist;

                    if (dist >= stres)
                        continue;

                    // Strict comparison, so among equally close edges the one met first is kept.
                    if (dist >= best)
                        continue;

                    {
                        AF_Segment link1 = seg1.link;
                        // A linked segment may only join an edge if the link of every linked
                        // segment already in that edge lies within stres of its own link; the
                        // first link that fails ends the walk.
                        if (link1 != null)
                        {
                            AF_Segment seg2 = edge.first;
                            int dist2 = 0;

                            do
                            {
                                AF_Segment link2 = seg2.link;
                                if (link2 != null)
                                {
                                    dist2 = AF_Segment.AF_SEGMENT_DIST(link1, link2);
                                    if (dist2 >= stres)
                                        break;
                                }

                                seg2 = seg2.edge_next;
                            } while (seg2 != edge.first);

                            // This continue resumes the edge search loop, rejecting this candidate
                            // edge.
                            if (dist2 >= stres)
                                continue;
                        }
                    }

                    best = dist;
                    found = edge;
                }

                if (found == null)
                {
                    AF_Edge edge;

                    // Insertion keeps the edges sorted, so indices of existing edges can shift
                    // while this loop runs. Later lookups go through the array, not saved indices.
                    error = AF_AxisHints.af_axis_hints_new_edge(axis, seg1.pos, seg1.dir, out edge);
                    if (error != 0)
                        return error;

                    // Clear resets the fields before setup. pos and opos start at the scaled
                    // position, and the hinting passes later move pos.
                    edge.Clear();
                    edge.first = seg1;
                    edge.last = seg1;
                    edge.fpos = seg1.pos;
                    edge.opos = edge.pos = Calc.FT_MulFix(seg1.pos, dist_threshold);
                    // Each edge's segments form a circular list through edge_next, so a single
                    // segment points at itself.
                    seg1.edge_next = seg1;
                    edge.dir = seg1.dir;
                }
                else
                {
                    seg1.edge_next = found.first;
                    // Appends seg1 to the end of the found edge's ring and keeps the ring closed
                    // back to first.
                    found.last.edge_next = seg1;
                    found.last = seg1;
                }
            }

            for (int i1 = 0; i1 < axis.num_edges; i1++)
            {
                AF_Edge edge1 = axis.edges[i1];
                AF_Segment seg = edge1.first;

                if (seg != null)
                {
                    do
                    {
                        // Back-pointers let the next loop find the edge of a linked or serif
                        // segment.
                        seg.edge = edge1;
                        seg = seg.edge_next;
                    } while (seg != edge1.first);
                }
            }

            for (int i1 = 0; i1 < axis.num_edges; i1++)
            {
                AF_Edge edge1 = axis.edges[i1];
                int n_rounds = 0;
                int n_segs = 0;

                AF_Segment seg = edge1.first;
                do
                {
                    if ((seg.flags & (byte)AF_EdgeFlags.AF_EDGE_ROUND) != 0)
                        ++n_rounds;
                    else
                        ++n_segs;

                    // A serif that belongs to this same edge is ignored.
                    bool has_serif = seg.serif != null && seg.serif.edge != edge1;

                    if (seg.link != null || has_serif)
                    {
                        AF_Edge edge2 = edge1.link;
                        AF_Segment seg2 = seg.link;

                        if (has_serif)
                        {
                            seg2 = seg.serif;
                            edge2 = edge1.serif;
                        }

                        if (edge2 != null)
                        {
                            // If the segment pair is closer than the edge already chosen as link
                            // or serif, the segment partner's edge replaces it. Otherwise the
                            // earlier choice stays.
                            uint edge_dist = (uint)Math.Abs(edge1.fpos - edge2.fpos);

                            int seg_dist = AF_Segment.AF_SEGMENT_DIST(seg, seg2);
                            if (seg_dist < edge_dist)
                                edge2 = seg2.edge;
                        }
                        else
                            edge2 = seg2.edge;

                        if (has_serif)
                        {
                            edge1.serif = edge2;
                            edge2.flags |= (byte)AF_EdgeFlags.AF_EDGE_SERIF;
                        }
                        else
                            edge1.link = edge2;
                    }

                    seg = seg.edge_next;
                } while (seg != edge1.first);

                edge1.flags = 0;

                if (n_rounds > 0 && n_rounds >= n_segs)
                    edge1.flags |= (int)AF_EdgeFlags.AF_EDGE_ROUND;

                // An edge keeps a serif only when it has no stem link.
                if (edge1.serif != null && edge1.link != null)
                    edge1.serif = null;
            }

            return error;
        }

        /// <summary>
        /// Runs the feature steps in their required order: segments, then links, then edges.
        /// Linking and edge building are skipped if segment building fails, and that error is
        /// returned.
        /// </summary>
        private static int af_cjk_hints_detect_features(AF_GlyphHints hints, AF_Dimension dim)
        {
            int error = af_cjk_hints_compute_segments(hints, dim);

            if (error == (int)AF_Error_e.AF_Err_Ok)
            {
                af_cjk_hints_link_segments(hints, dim);
                error = af_cjk_hints_compute_edges(hints, dim);
            }
            return error;
        }

        /// <summary>
        /// Gives each edge the closest blue reference or overshoot within a fit threshold. Edges
        /// with no match keep whatever blue_edge they already had.
        /// </summary>
        private static void af_cjk_hints_compute_blue_edges(AF_GlyphHints hints, AF_CJKMetrics metrics,
                                                            AF_Dimension dim)
        {
            AF_AxisHints axis = hints.axis[(int)dim];
            AF_CJKAxis cjk = metrics.axis[(int)dim];
            int scale = cjk.scale;
            // The threshold is units_per_em / 40 scaled to 26.6, at most half a pixel (32).
            // Example: 1000 units per em at a scale of 1.024 gives 25 * 1.024, about 26.
            int fit_threshold = Calc.FT_MulFix((int)metrics.units_per_em / 40, scale);
            if (fit_threshold > 64 / 2)
                fit_threshold = 64 / 2;

            for (int i1 = 0; i1 < axis.num_edges; i1++)
            {
                AF_Edge edge1 = axis.edges[i1];
                AF_Width best_blue = null;
                int best_dist = fit_threshold; // initial Threshold
                uint i2 = 0;
                while (i2 < cjk.blue_count)
                {
                    AF_CJKBlue blue = cjk.blues[i2];

                    if ((blue.flags & AF_CJKBlueFlags.ACTIVE) == 0)
                    {
                        i2++;
                        continue;
                    }

                    bool is_top_right = ((blue.flags & AF_CJKBlueFlags.TOP) != 0 ||
                                         (blue.flags & AF_CJKBlueFlags.RIGHT) != 0);
                    bool is_major_dir = edge1.dir == axis.major_dir;

                    // compare only edges whose direction matches the side of the blue zone
                    if (is_top_right ^ is_major_dir)
                    {
                        int dist;
                        AF_Width compare;

                        // Uses whichever of reference or shoot is nearer to the edge in font
                        // units, then scales that distance to 26.6 before comparing.
                        if (Calc.FT_ABS(edge1.fpos - blue.reference.org) >
                           Calc.FT_ABS(edge1.fpos - blue.shoot.org))
                        {
                            compare = blue.shoot;
                        }
                        else
                        {
                            compare = blue.reference;
                        }

                        dist = Calc.FT_ABS(edge1.fpos - compare.org);
                        dist = Calc.FT_MulFix(dist, scale);

                        // Strict comparison, so the first zone at the smallest distance wins.
                        if (dist < best_dist)
                        {
                            best_dist = dist;
                            best_blue = compare;
                        }
                    }

                    i2++;
                }

                if (best_blue != null)
                    edge1.blue_edge = best_blue;
            }
        }

        /// <summary>
        /// Prepares hints for one glyph size. It copies each axis's scale and delta from the
        /// metrics and derives flags from the render mode. Mono turns on horizontal and vertical
        /// snapping, stem adjust and mono. LCD gives horizontal snap and stem adjust, LCD_V gives
        /// vertical snap and stem adjust, light gives none, and other modes give only stem adjust.
        /// Always returns AF_Err_Ok.
        /// </summary>
        public static int af_cjk_hints_init(AF_GlyphHints hints, AF_ScriptMetrics m)
        {
            AF_CJKMetrics metrics = (AF_CJKMetrics)m;

            AF_GlyphHints.af_glyph_hints_rescale(hints, metrics);

            hints.x_scale = metrics.axis[(int)AF_Dimension.AF_DIMENSION_HORZ].scale;
            hints.x_delta = metrics.axis[(int)AF_Dimension.AF_DIMENSION_HORZ].delta;

            hints.y_scale = metrics.axis[(int)AF_Dimension.AF_DIMENSION_VERT].scale;
            hints.y_delta = metrics.axis[(int)AF_Dimension.AF_DIMENSION_VERT].delta;

            FT_Render_Mode mode = metrics.scaler.render_mode;

            uint scaler_flags = hints.scaler_flags;
            uint other_flags = 0;

            if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO || mode == FT_Render_Mode.FT_RENDER_MODE_LCD)
                other_flags |= (uint)AF_LatinFlags.AF_LATIN_HINTS_HORZ_SNAP;

            if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO || mode == FT_Render_Mode.FT_RENDER_MODE_LCD_V)
                other_flags |= (uint)AF_LatinFlags.AF_LATIN_HINTS_VERT_SNAP;

            if (mode != FT_Render_Mode.FT_RENDER_MODE_LIGHT)
                other_flags |= (uint)AF_LatinFlags.AF_LATIN_HINTS_STEM_ADJUST;

            if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO)
                other_flags |= (uint)AF_LatinFlags.AF_LATIN_HINTS_MONO;

            // Existing scaler flags are kept; only this bit is added.
            scaler_flags |= AF_SCALER_FLAG_NO_ADVANCE;

            hints.scaler_flags = scaler_flags;
            hints.other_flags = other_flags;

            return (int)AF_Error_e.AF_Err_Ok;
        }

        /// <summary>
        /// Pulls a width toward the nearest standard width within 98 units (26.6). anchor2 is that
        /// standard width, or the width itself when none is that close. The width is replaced by
        /// anchor2 if it lies on anchor2's side of the rounded anchor2, within 48. Example:
        /// standard 70 and width 80 give anchor1 = 64; 80 &lt; 64 + 48, so the result is 70.
        /// </summary>
        private static int af_cjk_snap_width(AF_Width[] widths, int count, int width)
        {
            int anchor = 98;
            int anchor2 = width;
            int anchor1;

            for (int i = 0; i < count; i++)
            {
                int w = widths[i].cur;
                int dist = width - w;

                if (dist < 0)
                    dist = -dist;

                if (dist < anchor)
                {
                    anchor = dist;
                    anchor2 = w;
                }
            }

            anchor1 = Calc.FT_PIX_ROUND(anchor2);

            if (width < anchor2)
            {
                if (width > anchor1 - 48)
                    width = anchor2;
            }
            else
            {
                if (width < anchor1 + 48)
                    width = anchor2;
            }

            return width;
        }

        /// <summary>
        /// Adjusts a 26.6 stem width while keeping its sign. Without stem adjust it returns the
        /// input. Without snapping on this axis it quantizes lightly, and with snapping it snaps to
        /// standard widths and then to whole pixels.
        /// </summary>
        private static int af_cjk_compute_stem_width(AF_GlyphHints hints, AF_Dimension dim, int width)
        {
            AF_CJKMetrics metrics = (AF_CJKMetrics)hints.metrics;
            AF_CJKAxis cjk = metrics.axis[(int)dim];

            int dist = width;
            int sign = 0;
            bool is_vert = dim == AF_Dimension.AF_DIMENSION_VERT;

            if (!AF_LatinHints.AF_LATIN_HINTS_DO_STEM_ADJUST(hints))
                return width;

            if (dist < 0)
            {
                dist = -width;
                sign = 1;
            }

            if ((is_vert && !AF_LatinHints.AF_LATIN_HINTS_DO_VERT_SNAP(hints)) ||
                 (!is_vert && !AF_LatinHints.AF_LATIN_HINTS_DO_HORZ_SNAP(hints)))
            {
                // smooth hinting process: very lightly quantize the stem width
                // leave the widths of standard stems alone.
                if (cjk.width_count != 0
                     && Calc.FT_ABS(dist - cjk.widths[0].cur) < 40)
                {
                    dist = cjk.widths[0].cur;

                    if (dist < 48)
                        dist = 48;

                    if (sign != 0)
                        dist = -dist;

                    return dist;
                }

                // Thin stems move halfway toward 54, for example 30 becomes 42.
                if (dist < 54)
                    dist += (54 - dist) / 2;

                else if (dist < 3 * 64)
                {
                    // Under three pixels the fraction of a pixel is kept, or raised. Fractions
                    // 10–21 become 10 and 42–53 become 54; other fractions are kept. Example: 110
                    // is 64 + 46 and becomes 64 + 54 = 118. Widths of three pixels or more are
                    // unchanged.
                    int delta = dist & 63;

                    dist &= -64;

                    if (delta < 10)
                        dist += delta;

                    else if (delta < 22)
                        dist += 10;

                    else if (delta < 42)
                        dist += delta;

                    else if (delta < 54)
                        dist += 54;

                    else
                        dist += delta;
                }
            }
            else
            {
                dist = af_cjk_snap_width(cjk.widths, (int)cjk.width_count, dist);

                if (is_vert)
                {
                    // Vertical snapping: at least one pixel, otherwise add 16 and floor to a
                    // pixel, so 100 becomes 64 and 112 becomes 128.
                    if (dist < 64)
                        dist = 64;
                    else
                        dist = (dist + 64 / 4) & ~(64 - 1);
                }
                else
                {
                    if (AF_LatinHints.AF_LATIN_HINTS_DO_MONO(hints))
                    {
                        // monochrome horizontal hinting: snap widths to integer pixels
                        // with a different threshold.
                        if (dist < 64)
                            dist = 64;
                        else
                            dist = (dist + 64 / 2) & ~(64 - 1);
                    }
                    else
                    {
                        //for too small widths, move halfway towards one pixel
                        if (dist < 48)
                            dist = (dist + 64) >> 1;

                        else if (dist < 2 * 64)
                            dist = (dist + 22) & ~(64 - 1);

                        else
                            dist = (dist + 64 / 2) & ~(64 - 1);
                    }
                }
            }

            if (sign != 0)
                dist = -dist;

            return dist;
        }

        /// <summary>
        /// Places stem_edge at base_edge's hinted position plus the adjusted original distance, so
        /// the stem keeps its side of the base edge.
        /// </summary>
        private static void af_cjk_align_linked_edge(AF_GlyphHints hints, AF_Dimension dim,
                                                     AF_Edge base_edge, AF_Edge stem_edge)
        {
            int dist = stem_edge.opos - base_edge.opos;
            dist = af_cjk_compute_stem_width(hints, dim, dist);
            stem_edge.pos = base_edge.pos + dist;
        }

        /// <summary>
        /// Moves the serif edge by the same amount its base edge moved, keeping their original
        /// offset.
        /// </summary>
        private static void af_cjk_align_serif_edge(AF_Edge baseEdge, AF_Edge serif)
        {
            serif.pos = baseEdge.pos + (serif.opos - baseEdge.opos);
        }

        /// <summary>
        /// Shifts the stem start by delta and writes both edge positions, giving the lower original
        /// edge the start. When stem adjust is off, delta is clamped to ±14 first. The clamped
        /// delta is returned, and af_cjk_hint_edges reuses it as the anchor shift for later stems.
        /// </summary>
        private static int af_hint_normal_stem_complete(AF_GlyphHints hints, AF_Edge edge, AF_Edge edge2,
                                                        int delta, int cur_pos1, int cur_len)
        {
            if (!AF_LatinHints.AF_LATIN_HINTS_DO_STEM_ADJUST(hints))
            {
                if (delta > 14)
                    delta = 14;

                else if (delta < -14)
                    delta = -14;
            }

            cur_pos1 += delta;

            if (edge.opos < edge2.opos)
            {
                edge.pos = cur_pos1;
                edge2.pos = cur_pos1 + cur_len;
            }
            else
            {
                edge.pos = cur_pos1 + cur_len;
                edge2.pos = cur_pos1;
            }

            return delta;
        }

        /// <summary>
        /// Centres the adjusted stem on the original midpoint plus anchor, then picks a shift that
        /// puts one end on a pixel boundary. Without stem adjust the drift threshold is smaller (49
        /// to 61, depending on axis and on whether both edges are round), which allows fewer
        /// shifts.
        /// </summary>
        private static int af_hint_normal_stem(AF_GlyphHints hints, AF_Edge edge, AF_Edge edge2,
                                               int anchor, AF_Dimension dim)
        {
            int anchor_drift_threshold = 64;

            if (!AF_LatinHints.AF_LATIN_HINTS_DO_STEM_ADJUST(hints))
            {
                // strengthen the stem hinting a little for very small font sizes.
                if ((edge.flags & (uint)AF_EdgeFlags.AF_EDGE_ROUND) != 0 &&
                     (edge2.flags & (uint)AF_EdgeFlags.AF_EDGE_ROUND) != 0)
                {
                    if (dim == AF_Dimension.AF_DIMENSION_VERT)
                        anchor_drift_threshold = 55;

                    else
                        anchor_drift_threshold = 49;
                }
                else
                {
                    if (dim == AF_Dimension.AF_DIMENSION_VERT)
                        anchor_drift_threshold = 61;

                    else
                        anchor_drift_threshold = 59;
                }
            }

            // measure the original AF_Edge distance.
            int dist = edge2.opos - edge.opos;

            //now snap to pixel grid
            int dist_normal = af_cjk_compute_stem_width(hints, dim, dist);
            // delta1 and delta2 are the fractional parts of the two ends; the compensated values
            // are the distances up to the next pixel line, so a delta of 0 gives 64.
            int pos = (edge.opos + edge2.opos) / 2 + anchor;
            int cur_pos1 = pos - dist_normal / 2;
            int cur_pos2 = cur_pos1 + dist_normal;
            int delta1 = cur_pos1 - Calc.FT_PIX_FLOOR(cur_pos1);
            int delta2 = cur_pos2 - Calc.FT_PIX_FLOOR(cur_pos2);
            int delta1_compensated = 64 - delta1;
            int delta2_compensated = 64 - delta2;

            //ZERO_DELTA_STEM_ADJUSTMENT
            int ret = 0;

            // An end already on a pixel line needs no shift.
            if (delta1 == 0 || delta2 == 0)
            {
                /*
                  * Note: Overshooting bottom zone is often caused by one of originally
                  *       very thin stems (made by two nearby segments on the same
                  *       direction), that are adjusted to zero-width for reasonably small
                  *       font sizes.
                  * Hint: You'll see exciting effects by changing '0' in the following
                  *       function call into other values.
                  */
                return af_hint_normal_stem_complete(hints, edge, edge2, 0, cur_pos1, dist_normal);
            }

            // Narrow stems: if a pixel line falls inside the stem (delta2 < dist_normal), move up
            // by delta1_compensated when that is no more than delta2, or else down by delta2.
            // Example: 100..140 gives delta1 36, compensated 28 and delta2 12, so the shift is -12
            // and the stem becomes 88..128.
            if (dist_normal <= anchor_drift_threshold)
            {
                //ZERO_DELTA_STEM_ADJUSTMENT
                //small stem width

                if (delta2 < dist_normal)
                {
                    if (delta1_compensated <= delta2) // snap to grid line
                        ret = delta1_compensated;

                    else
                        ret = -delta2;
                }

                return af_hint_normal_stem_complete(hints, edge, edge2, ret, cur_pos1, dist_normal);
            }

            //ASYMMETRICAL_STEM_ADJUSTMENT
            {
                //Asymmetrical stem adjustment, based on the relative distance
                //of both edges to a pixel border.

                if (anchor_drift_threshold < 64)
                {
                    // With a reduced threshold, any end this far from a pixel line leaves the stem
                    // unshifted.
                    if (delta1 >= anchor_drift_threshold ||
                        delta1_compensated >= anchor_drift_threshold ||
                        delta2 >= anchor_drift_threshold ||
                        delta2_compensated >= anchor_drift_threshold)
                    {
                        return af_hint_normal_stem_complete(hints, edge, edge2, ret, cur_pos1, dist_normal);
                    }
                }

                // reminder is the width's pixel fraction. When it is under a half, both ends must
                // lie further than reminder from the lines they would move toward, or the stem
                // stays as is.
                int reminder = dist_normal & 63;
                if (reminder < 32)
                {
                    if (!(delta1_compensated > reminder && delta2 > reminder))
                        return af_hint_normal_stem_complete(hints, edge, edge2, ret, cur_pos1, dist_normal);
                }
                else
                    reminder = 64 - anchor_drift_threshold;

                // For each end, one of two shifts is kept, and the one with the smaller magnitude
                // wins. Example: threshold 64, width 90 (reminder 26), start 100 (compensated 28)
                // and end 190 (delta2 62) give shifts 2 and 2, so the stem moves to 102..192.
                delta1 = anchor_drift_threshold - delta1_compensated;
                delta1_compensated = delta1_compensated - reminder;
                delta2_compensated = anchor_drift_threshold - delta2;
                delta2 = delta2 - reminder;

                if (delta1 <= delta1_compensated)
                    delta1_compensated = -delta1;

                if (delta2 <= delta2_compensated)
                    delta2_compensated = -delta2;

                if (Calc.FT_ABS(delta1_compensated) <= Calc.FT_ABS(delta2_compensated))
                    ret = delta1_compensated;
                else
                    ret = delta2_compensated;

                return af_hint_normal_stem_complete(hints, edge, edge2, ret, cur_pos1, dist_normal);
            }
        }

        /// <summary>
        /// Places every edge of one axis. Blue-zone edges and their stem partners go first, then
        /// remaining stems in order, then three-stem symmetry, then serifs. Last, other unplaced
        /// edges get positions from placed neighbours. AF_EDGE_DONE marks placed edges. Positions
        /// of unplaced edges still hold their scaled original values.
        /// </summary>
        private static void af_cjk_hint_edges(AF_GlyphHints hints, AF_Dimension dim)
        {
            AF_AxisHints axis = hints.axis[(int)dim];
            AF_Edge anchor = null;
            int delta = 0;
            int skipped = 0;
            bool has_last_stem = false;
            int last_stem_pos = 0;

            //we begin by aligning all stems relative to the blue zone
            for (int i = 0; i < axis.num_edges; i++)
            {
                AF_Edge edge = axis.edges[i];
                if ((edge.flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                    continue;

                AF_Width blue = edge.blue_edge;
                AF_Edge edge1 = null;
                AF_Edge edge2 = edge.link;

                // Either the edge or its link may carry the blue zone; the blue one is snapped to
                // the zone's fit position and its partner follows as a stem.
                if (blue != null)
                    edge1 = edge;

                else if (edge2 != null && edge2.blue_edge != null)
                {
                    blue = edge2.blue_edge;
                    edge1 = edge2;
                    edge2 = edge;
                }

                if (edge1 == null)
                    continue;

                edge1.pos = blue.fit;
                edge1.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;

                if (edge2 != null && edge2.blue_edge == null)
                {
                    af_cjk_align_linked_edge(hints, dim, edge1, edge2);
                    edge2.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                }

                // The first edge placed here becomes the anchor, which stops horizontal stems from
                // computing their own shift below.
                if (anchor == null)
                    anchor = edge;
            }

            // now we align all stem edges
            for (int i = 0; i < axis.num_edges; i++)
            {
                AF_Edge edge = axis.edges[i];

                if ((edge.flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                    continue;

                AF_Edge edge2 = edge.link;

                // Unlinked edges are counted so the serif and interpolation passes run only when
                // needed.
                if (edge2 == null)
                {
                    skipped++;
                    continue;
                }

                // Also check alignment of the linked edge. It could be possible
                // that it was skipped in a previous loop iteration because it is
                // located close to a blue edge.
                if (has_last_stem && (edge.pos < last_stem_pos + 64 || edge2.pos < last_stem_pos + 64))
                {
                    skipped++;
                    continue;
                }

                if (edge2.blue_edge != null)
                {
                    af_cjk_align_linked_edge(hints, dim, edge2, edge);
                    edge.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                    continue;
                }

                // A partner with a lower index was visited earlier in this loop, so this edge only
                // follows it at the adjusted stem width.
                if (axis.IndexOfEdge(edge2) < axis.IndexOfEdge(edge))
                {
                    af_cjk_align_linked_edge(hints, dim, edge2, edge);
                    edge.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                    has_last_stem = true;
                    last_stem_pos = edge.pos;
                    continue;
                }

                // The first horizontal stem with no anchor chooses its own grid shift, and that
                // shift is reused as the anchor offset for every later stem on this axis.
                if (dim != AF_Dimension.AF_DIMENSION_VERT && anchor == null)
                    delta = af_hint_normal_stem(hints, edge, edge2, 0, AF_Dimension.AF_DIMENSION_HORZ);

                else
                    af_hint_normal_stem(hints, edge, edge2, delta, dim);

                anchor = edge;
                edge.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                edge2.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                has_last_stem = true;
                last_stem_pos = edge2.pos;
            }

            int edge_count = axis.num_edges;

            // make sure that lowercase m's maintain their symmetry.

            if ((int)dim == (int)AF_Dimension.AF_DIMENSION_HORZ &&
                 (edge_count == 6 || edge_count == 12))
            {
                AF_Edge edge, edge1, edge2;

                if (edge_count == 6)
                {
                    edge = axis.edges[0];
                    edge1 = axis.edges[2];
                    edge2 = axis.edges[4];
                }
                else
                {
                    edge = axis.edges[1];
                    edge1 = axis.edges[5];
                    edge2 = axis.edges[9];
                }

                int dist1 = edge1.opos - edge.opos;
                int dist2 = edge2.opos - edge1.opos;
                int delta1 = (dist1 - dist2 < 0 ? -(dist1 - dist2) : (dist1 - dist2)); // Math.Abs

                if (edge.link == axis.edges[axis.IndexOfEdge(edge) + 1] &&
                     edge1.link == axis.edges[axis.IndexOfEdge(edge1) + 1] &&
                     edge2.link == axis.edges[axis.IndexOfEdge(edge2) + 1] &&
                     delta1 < 8)
                {
                    delta = edge2.pos - (2 * edge1.pos - edge.pos);
                    edge2.pos -= delta;

                    if (edge2.link != null)
                        edge2.link.pos -= delta;

                    if (edge_count == 12)
                    {
                        // With 12 edges the edges at indices 8 and 11 move by the same delta.
                        axis.edges[8].pos -= delta;
                        axis.edges[11].pos -= delta;
                    }

                    edge2.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;

                    if (edge2.link != null)
                        edge2.link.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                }
            }

            if (skipped == 0)
                return;

            // now align the serifs
            for (int i = 0; i < axis.num_edges; i++)
            {
                AF_Edge edge = axis.edges[i];

                if ((edge.flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                    continue;

                if (edge.serif != null)
                {
                    af_cjk_align_serif_edge(edge.serif, edge);
                    edge.flags |= (int)AF_EdgeFlags.AF_EDGE_DONE;
                    skipped--;
                }
            }

            if (skipped == 0)
                return;

            // Each edge still unplaced is taken from the nearest placed edges on either side by
            // original position. One neighbour keeps the original offset from it, and two
            // neighbours interpolate linearly. This loop marks nothing done, so only edges placed
            // in earlier passes serve as neighbours. An edge with no placed neighbour keeps its
            // position.
            for (int i = 0; i < axis.num_edges; i++)
            {
                AF_Edge edge = axis.edges[i];

                if ((edge.flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                    continue;

                int before = i;
                while (--before >= 0)
                {
                    if ((axis.edges[before].flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                        break;
                }

                int after = i;
                while (++after < axis.num_edges)
                {
                    if ((axis.edges[after].flags & (uint)AF_EdgeFlags.AF_EDGE_DONE) != 0)
                        break;
                }

                if (before >= 0 || after < axis.num_edges)
                {
                    if (before < 0)
                    {
                        AF_Edge after_edge = axis.edges[after];
                        af_cjk_align_serif_edge(after_edge, edge);
                    }
                    else if (after >= axis.num_edges)
                    {
                        AF_Edge before_edge = axis.edges[before];
                        af_cjk_align_serif_edge(before_edge, edge);
                    }
                    else
                    {
                        AF_Edge before_edge = axis.edges[before];
                        AF_Edge after_edge = axis.edges[after];

                        if (after_edge.fpos == before_edge.fpos)
                            edge.pos = before_edge.pos;

                        else
                        {
                            // Example: before fpos 100 at pos 128, after fpos 300 at pos 320, and
                            // edge fpos 200 give 128 + 100 * 192 / 200 = 224.
                            edge.pos = before_edge.pos +
                                        Calc.FT_MulDiv(edge.fpos - before_edge.fpos,
                                                        after_edge.pos - before_edge.pos,
                                                        after_edge.fpos - before_edge.fpos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each edge's hinted position to the points of all segments in the edge and marks
        /// them touched on this axis. With snapping on, points take edge.pos directly; otherwise
        /// they move by the edge's shift pos - opos. Each segment's points are walked through next
        /// from first to last.
        /// </summary>
        private static void af_cjk_align_edge_points(AF_GlyphHints hints, AF_Dimension dim)
        {
            AF_AxisHints axis = hints.axis[(int)dim];
            bool do_snapping = (((int)dim == (int)AF_Dimension.AF_DIMENSION_HORZ
                                   && AF_LatinHints.AF_LATIN_HINTS_DO_HORZ_SNAP(hints))
                                 || (dim == AF_Dimension.AF_DIMENSION_VERT
                                     && AF_LatinHints.AF_LATIN_HINTS_DO_VERT_SNAP(hints)));

            for (int i = 0; i < axis.num_edges; i++)
            {
                AF_Edge edge = axis.edges[i];
                AF_Segment seg = edge.first;

                if (do_snapping)
                {
                    do
                    {
                        AF_Point point = seg.first;
                        for (; ; )
                        {
                            if (dim == AF_Dimension.AF_DIMENSION_HORZ)
                            {
                                point.x = edge.pos;
                                point.flags |= (int)AF_Flags.AF_FLAG_TOUCH_X;
                            }
                            else
                            {
                                point.y = edge.pos;
                                point.flags |= (int)AF_Flags.AF_FLAG_TOUCH_Y;
                            }

                            if (point == seg.last)
                                break;

                            point = point.next;
                        }

                        seg = seg.edge_next;
                    } while (seg != edge.first);
                }
                else
                {
                    int delta = edge.pos - edge.opos;

                    do
                    {
                        AF_Point point = seg.first;
                        for (; ; )
                        {
                            if (dim == AF_Dimension.AF_DIMENSION_HORZ)
                            {
                                point.x += delta;
                                point.flags |= (int)AF_Flags.AF_FLAG_TOUCH_X;
                            }
                            else
                            {
                                point.y += delta;
                                point.flags |= (int)AF_Flags.AF_FLAG_TOUCH_Y;
                            }

                            if (point == seg.last)
                                break;

                            point = point.next;
                        }

                        seg = seg.edge_next;
                    } while (seg != edge.first);
                }
            }
        }

        /// <summary>
        /// Hints one outline. It loads the outline into the hints and then detects features and
        /// blue edges on each enabled axis. Next it places edges and points per axis, and last it
        /// saves the points back to the outline. A failed load or feature step returns early,
        /// before the save.
        /// </summary>
        public static void af_cjk_hints_apply(AF_GlyphHints hints, FT_Outline outline, AF_ScriptMetrics m)
        {
            AF_CJKMetrics metrics = (AF_CJKMetrics)m;
            int error = AF_GlyphHints.af_glyph_hints_reload(hints, outline);
            if (error != 0)
                return;

            if (hints.AF_HINTS_DO_HORIZONTAL())
            {
                error = af_cjk_hints_detect_features(hints, AF_Dimension.AF_DIMENSION_HORZ);
                if (error != 0)
                    return;

                af_cjk_hints_compute_blue_edges(hints, metrics, AF_Dimension.AF_DIMENSION_HORZ);
            }

            if (hints.AF_HINTS_DO_VERTICAL())
            {
                error = af_cjk_hints_detect_features(hints, AF_Dimension.AF_DIMENSION_VERT);
                if (error != 0)
                    return;
                af_cjk_hints_compute_blue_edges(hints, metrics, AF_Dimension.AF_DIMENSION_VERT);
            }

            // Both axes finish feature detection before either is hinted; strong and weak point
            // alignment need the edge points already touched.
            for (int dim = 0; dim < 2; dim++)
            {
                if ((dim == (int)AF_Dimension.AF_DIMENSION_HORZ && hints.AF_HINTS_DO_HORIZONTAL()) ||
                     (dim == (int)AF_Dimension.AF_DIMENSION_VERT && hints.AF_HINTS_DO_VERTICAL()))
                {
                    af_cjk_hint_edges(hints, (AF_Dimension)dim);
                    af_cjk_align_edge_points(hints, (AF_Dimension)dim);
                    AF_GlyphHints.af_glyph_hints_align_strong_points(hints, (AF_Dimension)dim);
                    AF_GlyphHints.af_glyph_hints_align_weak_points(hints, (AF_Dimension)dim);
                }
            }

            AF_GlyphHints.af_glyph_hints_save(hints, outline);
        }

        /// <summary>
        /// Code point ranges handled by this script class; the list ends with an all-zero pair.
        /// </summary>
        private static readonly AF_Script_UniRange[] af_cjk_uniranges = 
        {
          new AF_Script_UniRange(0x1100, 0x11FF), 
          new AF_Script_UniRange(0x2E80, 0x2EFF), 
          new AF_Script_UniRange(0x2F00, 0x2FDF), 
          new AF_Script_UniRange(0x2FF0, 0x2FFF), 
          new AF_Script_UniRange(0x3000, 0x303F), 
          new AF_Script_UniRange(0x3040, 0x309F), 
          new AF_Script_UniRange(0x30A0, 0x30FF), 
          new AF_Script_UniRange(0x3100, 0x312F), 
          new AF_Script_UniRange(0x3130, 0x318F), 
          new AF_Script_UniRange(0x3190, 0x319F), 
          new AF_Script_UniRange(0x31A0, 0x31BF), 
          new AF_Script_UniRange(0x31C0, 0x31EF), 
          new AF_Script_UniRange(0x31F0, 0x31FF), 
          new AF_Script_UniRange(0x3200, 0x32FF), 
          new AF_Script_UniRange(0x3300, 0x33FF), 
          new AF_Script_UniRange(0x3400, 0x4DBF), 
          new AF_Script_UniRange(0x4DC0, 0x4DFF), 
          new AF_Script_UniRange(0x4E00, 0x9FFF), 
          new AF_Script_UniRange(0xA960, 0xA97F), 
          new AF_Script_UniRange(0xAC00, 0xD7AF), 
          new AF_Script_UniRange(0xD7B0, 0xD7FF), 
          new AF_Script_UniRange(0xF900, 0xFAFF), 
          new AF_Script_UniRange(0xFE10, 0xFE1F), 
          new AF_Script_UniRange(0xFE30, 0xFE4F), 
          new AF_Script_UniRange(0xFF00, 0xFFEF), 
          new AF_Script_UniRange(0x1B000, 0x1B0FF), 
          new AF_Script_UniRange(0x1D300, 0x1D35F), 
          new AF_Script_UniRange(0x1F200, 0x1F2FF), 
          new AF_Script_UniRange(0x20000, 0x2A6DF), 
          new AF_Script_UniRange(0x2A700, 0x2B73F), 
          new AF_Script_UniRange(0x2B740, 0x2B81F), 
          new AF_Script_UniRange(0x2F800, 0x2FA1F), 
          new AF_Script_UniRange(0, 0)
        };

        /// <summary>
        /// Registers the CJK script: its identifier, the ranges above, the metrics create, init and
        /// scale functions from AF_CJKMetrics, and the hints init and apply functions defined here.
        /// </summary>
        public static readonly AF_ScriptClass af_cjk_script_class = new AF_ScriptClass
        (
          AF_Script.AF_SCRIPT_CJK, 
          af_cjk_uniranges, 
          30000U, 
          new AF_Script_CreateMetricsFunc(AF_CJKMetrics.af_cjk_metrics_create),
          new AF_Script_InitMetricsFunc(AF_CJKMetrics.af_cjk_metrics_init),
          new AF_Script_ScaleMetricsFunc(AF_CJKMetrics.af_cjk_metrics_scale),
          null, 
          new AF_Script_InitHintsFunc(af_cjk_hints_init),
          new AF_Script_ApplyHintsFunc(af_cjk_hints_apply)
        );
    }

    #endregion
}
