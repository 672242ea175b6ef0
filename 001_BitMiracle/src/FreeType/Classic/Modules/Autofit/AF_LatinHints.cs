namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal static class AF_LatinHints
	{
		private const uint AF_HINTS_DO_HORIZONTAL_SNAP = 1;
		private const uint AF_HINTS_DO_VERTICAL_SNAP = 2;
		private const uint AF_HINTS_DO_STEM_ADJUST = 4;
		private const uint AF_HINTS_DO_MONO_HINTING = 8;

		private const int AF_EDGE_NORMAL = 0;
		private const int AF_EDGE_ROUND = 1;
		private const int AF_EDGE_SERIF = 2;
		private const int AF_EDGE_DONE = 4;

		private const int AF_FLAG_CONTROL = 3;

		private const uint AF_LATIN_BLUE_ACTIVE = 1;
		private const uint AF_LATIN_BLUE_TOP = 2;

		private const uint AF_SCALER_FLAG_NO_ADVANCE = 1;

		private const int FT_STYLE_FLAG_ITALIC = 1;

		private const int AF_SEGMENT_DIST_THRESHOLD = 32000;

		public static bool AF_LATIN_HINTS_DO_HORZ_SNAP(AF_GlyphHints hints)
		{
			return hints.AF_HINTS_TEST_OTHER(AF_HINTS_DO_HORIZONTAL_SNAP);
		}

		public static bool AF_LATIN_HINTS_DO_VERT_SNAP(AF_GlyphHints hints)
		{
			return hints.AF_HINTS_TEST_OTHER(AF_HINTS_DO_VERTICAL_SNAP);
		}

		public static bool AF_LATIN_HINTS_DO_STEM_ADJUST(AF_GlyphHints hints)
		{
			return hints.AF_HINTS_TEST_OTHER(AF_HINTS_DO_STEM_ADJUST);
		}

		public static bool AF_LATIN_HINTS_DO_MONO(AF_GlyphHints hints)
		{
			return hints.AF_HINTS_TEST_OTHER(AF_HINTS_DO_MONO_HINTING);
		}

		//  compute all segments in a given glyph dimension
		//
		public static int af_latin_hints_compute_segments(AF_GlyphHints hints,
														  AF_Dimension dim)
		{
			AF_AxisHints axis = hints.axis[(int)dim];
			int error = 0;
			AF_Segment seg = null;

			AF_Segment segmentTemplate = new AF_Segment();
			segmentTemplate.score = AF_SEGMENT_DIST_THRESHOLD;
			segmentTemplate.flags = AF_EDGE_NORMAL;

			AF_Direction major_dir, segment_dir;

			major_dir = (AF_Direction)Calc.FT_ABS((int)axis.major_dir);
			segment_dir = major_dir;

			axis.num_segments = 0;

			// set up (u,v) in each point
			//
			if (dim == AF_Dimension.AF_DIMENSION_HORZ)
			{
				for (int i = 0; i < hints.num_points; i++)
				{
					AF_Point point = hints.points[i];
					point.u = point.fx;
					point.v = point.fy;
				}
			}
			else
			{
				for (int i = 0; i < hints.num_points; i++)
				{
					AF_Point point = hints.points[i];
					point.u = point.fy;
					point.v = point.fx;
				}
			}

			// do each contour separately
			//
			for (int n = 0; n < hints.num_contours; n++)
			{
				int contour = hints.contours[n];
				AF_Point point = hints.points[contour];
				AF_Point last = hints.points[hints.IndexOfPoint(point.prev)];

				int on_edge = 0;
				// The ±32000 sentinels lie beyond any font-unit coordinate, so the first point
				// always sets both bounds.
				int min_pos = 32000;
				int max_pos = -32000;

				if (contour == hints.IndexOfPoint(last))  // singleton point
					continue;

				// extend last to contour boundary
				//
				if (Calc.FT_ABS((int)last.out_dir) == (int)major_dir &&
				    Calc.FT_ABS((int)point.out_dir) == (int)major_dir)
				{
					last = point;

					// move back to the start of the run of points in the major direction
					//
					while (true)
					{
						point = point.prev;
						if (Calc.FT_ABS((int)point.out_dir) != (int)major_dir)
						{
							point = point.next;
							break;
						}

						// Stops a contour made entirely of major-direction points from looping
						// forever.
						if (point == last)
							break;
					}
				}

				last = point;

				// now start processing
				//
				bool isBreak = false;
				while (true)
				{
					if (on_edge > 0)
					{
						int u = point.u;

						if (u < min_pos)
							min_pos = u;

						if (u > max_pos)
							max_pos = u;

						// Leaving the segment's direction, or reaching the start point again,
						// closes the current segment.
						if (point.out_dir != segment_dir || point == last)
						{
							// we are just leaving an edge; record a new segment!
							//
							seg.last = point;

							// note: this will be adjusted after all edges have been collected
							seg.pos = (short)((min_pos + max_pos) >> 1);

							// a segment is round if either its first or last point is a control
							//
							if (((seg.first.flags | point.flags) & AF_FLAG_CONTROL) != 0)
								seg.flags |= AF_EDGE_ROUND;

							// clean-up for next segment
							min_pos = max_pos = point.v;

							u = seg.first.v;
							if (u < min_pos)
								min_pos = u;

							if (u > max_pos)
								max_pos = u;

							seg.min_coord = (short)min_pos;
							seg.max_coord = (short)max_pos;
							seg.height = (short)(seg.max_coord - seg.min_coord);

							on_edge = 0;
							seg = null;
						}
					}

					// we need to process 'last' a second time to record the
					// last segment of a given contour
					//
					if (point == last)
					{
						if (isBreak)
							break;

						isBreak = true;
					}

					// a new segment starts when we are not already on an edge and
					// the point goes in the major direction
					//
					if (on_edge == 0 && Calc.FT_ABS((int)point.out_dir) == (int)major_dir)
					{
						segment_dir = point.out_dir;

						// this is the start of a new segment!
						//
						error = AF_AxisHints.af_axis_hints_new_segment(axis, out seg);
						if (error != 0)
							return error;

						seg.Assign(segmentTemplate);
						seg.dir = segment_dir;

						min_pos = max_pos = point.u;

						seg.first = point;
						seg.last = point;
						on_edge = 1;
					}

					point = point.next;
				}
			}

			// fine, now walk all segments in the current topological dimension
			// in order to compute useful "segment heights"
			//
			for (int n = 0; n < axis.num_segments; n++)
			{
				seg = axis.segments[n];

				AF_Point first = seg.first;
				AF_Point last = seg.last;
				int first_v = first.v;
				int last_v = last.v;

				if (first == last) // singleton?
					continue;

				// The segment height is extended by half of the rise or drop toward each
				// neighbouring point so curved ends count partly as stem length; e.g. a neighbour
				// 20 units further out adds 10.
				if (first_v < last_v)
				{
					AF_Point p = first.prev;
					if (p.v < first_v)
						seg.height = (short)(seg.height + ((first_v - p.v) >> 1));

					p = last.next;
					if (p.v > last_v)
						seg.height = (short)(seg.height + ((p.v - last_v) >> 1));
				}
				else
				{
					// first_v >= last_v
					AF_Point p = first.prev;
					if (p.v > first_v)
						seg.height = (short)(seg.height + ((p.v - first_v) >> 1));

					p = last.next;
					if (p.v < last_v)
						seg.height = (short)(seg.height + ((last_v - p.v) >> 1));
				}
			}

			return error;
		}

		//  check whether two segments are "neighbours", i.e. the left one
		//  is just the previous/parallel segment for the right one. Then
		//  compute "scores" to select the "best" one
		//
		public static void af_latin_hints_link_segments(AF_GlyphHints hints, AF_Dimension dim)
		{
			// len_threshold is forced to at least 1 so it can also be used as a divisor guard: len
			// is never 0 in the score division.
			int len_threshold = AF_LatinMetrics.AF_LATIN_CONSTANT(hints.metrics, 8);
			if (len_threshold == 0)
				len_threshold = 1;

			int dist_threshold = AF_LatinMetrics.AF_LATIN_CONSTANT(hints.metrics, 6000);
			AF_AxisHints axis = hints.axis[(int)dim];

			for (int i1 = 0; i1 < axis.num_segments; i1++)
			{
				AF_Segment seg1 = axis.segments[i1];

				if (seg1.dir != axis.major_dir ||
				    seg1.first == seg1.last)
					continue;

				for (int i2 = 0; i2 < axis.num_segments; i2++)
				{
					AF_Segment seg2 = axis.segments[i2];

					// search forward
					//
					int pos1 = seg1.pos;
					int pos2 = seg2.pos;

					// Only opposite-direction segments lying further along the axis are
					// candidates, so each stem pair is examined once from its lower side.
					if ((int)seg1.dir + (int)seg2.dir == 0 &&
					    pos2 > pos1)
					{
						// compute distance between the two segments
						//
						int min1 = (int)seg1.min_coord;
						int max1 = (int)seg1.max_coord;
						int min2 = (int)seg2.min_coord;
						int max2 = (int)seg2.max_coord;
						int dist = pos2 - pos1;
						int len;

						if (min1 < min2)
							min1 = min2;

						if (max1 > max2)
							max1 = max2;

						len = max1 - min1;
						if (len >= len_threshold)
						{
							// The score prefers close segments with a long overlap; e.g. dist 100,
							// overlap 50 and a scaled constant of 6000 give 100 + 120 = 220.
							int score = dist + dist_threshold / len;

							if (score < seg1.score)
							{
								seg1.score = score;
								seg1.link = seg2;
							}

							if (score < seg2.score)
							{
								seg2.score = score;
								seg2.link = seg1;
							}
						}
					}
				}
			}

			// now compute "serif" segments
			//
			for (int i1 = 0; i1 < axis.num_segments; i1++)
			{
				AF_Segment seg1 = axis.segments[i1];
				AF_Segment link = seg1.link;

				if (link != null)
				{
					// A one-sided link means seg1 is a serif of its link's partner, not a stem
					// side, so the link is turned into a serif reference.
					if (link.link != seg1)
					{
						seg1.link = null;
						seg1.serif = link.link;
					}
				}
			}
		}


		// compute all edges from all hinting segments
		//
		static int af_latin_hints_compute_edges(AF_GlyphHints hints,
												AF_Dimension dim)
		{
			AF_AxisHints axis = hints.axis[(int)dim];
			int error = 0;
			AF_LatinAxis laxis = ((AF_LatinMetrics)hints.metrics).axis[(int)dim];

			axis.num_edges = 0;

			int scale = (int)(dim == 0 ? hints.x_scale : hints.y_scale);

			// a segment is "too short" if its length is less than 0.5 pixels
			//
			int min_len = dim == AF_Dimension.AF_DIMENSION_HORZ
							  ? Calc.FT_DivFix(64, hints.y_scale)
							  : 0;

			int edge_distance_threshold
				= Calc.FT_MulFix(laxis.edge_distance_threshold, scale);

			// Segments merge into one edge only within a quarter pixel, converted back to font
			// units for comparison with fpos.
			if (edge_distance_threshold > 64 / 4)
				edge_distance_threshold = 64 / 4;

			edge_distance_threshold = Calc.FT_DivFix(edge_distance_threshold,
													 scale);

			for (int i = 0; i < axis.num_segments; i++)
			{
				AF_Edge found = null;

				AF_Segment seg = axis.segments[i];
				if (seg.height < min_len)
					continue;

				// A special case for serif edges: If they are smaller than
				// 1.5 pixels we ignore them.
				if (seg.serif != null && 2 * seg.height < 3 * min_len)
					continue;

				// look for an edge corresponding to the segment
				//
				for (int ee = 0; ee < axis.num_edges; ee++)
				{
					AF_Edge edge = axis.edges[ee];

				    int dist = seg.pos - edge.fpos;
					if (dist < 0)
						dist = -dist;

					if (dist < edge_distance_threshold && edge.dir == seg.dir)
					{
						found = edge;
						break;
					}
				}

				if (found == null)
				{
					AF_Edge edge;

					error = AF_AxisHints.af_axis_hints_new_edge(axis, seg.pos, seg.dir, out edge);
					if (error != 0)
						return error;

					edge.Clear();
					edge.first = seg;
					edge.last = seg;
					edge.dir = seg.dir;
					edge.fpos = seg.pos;
					edge.opos = Calc.FT_MulFix(seg.pos, scale);
					edge.pos = edge.opos;

					// start a circular list of segments
					seg.edge_next = seg;
				}
				else
				{
					// insert in circular list of segments
					seg.edge_next = found.first;
					found.last.edge_next = seg;
					found.last = seg;
				}
			}

			// now, compute each edge properly
			for (int e = 0; e < axis.num_edges; e++)
			{
				AF_Edge edge = axis.edges[e];

				AF_Segment seg = edge.first;
				if (seg != null)
				{
					do
					{
						seg.edge = edge;
						seg = seg.edge_next;
					}
					while (seg != edge.first);
				}
			}

			// compute all edge links
			//
			for (int e = 0; e < axis.num_edges; e++)
			{
				AF_Edge edge = axis.edges[e];

				int cnt = 0;
				int maxCnt = 0;

				AF_Segment seg = edge.first;
				do
				{
					// count normal and round segments
					//
					if ((seg.flags & AF_EDGE_ROUND) != 0)
						maxCnt++;
					else
						cnt++;

					bool is_serif = seg.serif != null &&
					                seg.serif.edge != null &&
					                seg.serif.edge != edge;

					if ((seg.link != null && seg.link.edge != null) || is_serif)
					{
						AF_Edge seg_link = edge.link;
						AF_Segment seg_link2 = seg.link;

						if (is_serif)
						{
							seg_link = edge.serif;
							seg_link2 = seg.serif;
						}

						if (seg_link != null)
						{
							// When several segments give different partners, the one whose own
							// distance is shortest wins.
							int dist = edge.fpos - seg_link.fpos;
							if (dist < 0)
								dist = -dist;

							int dist2 = seg.pos - seg_link2.pos;
							if (dist2 < 0)
								dist2 = -dist2;

							if (dist2 < dist)
								seg_link = seg_link2.edge;
						}
						else
							seg_link = seg_link2.edge;

						if (is_serif)
						{
							edge.serif = seg_link;
							seg_link.flags |= AF_EDGE_SERIF;
						}
						else
							edge.link = seg_link;
					}

					seg = seg.edge_next;
				}
				while (seg != edge.first);

				// set appropriate edge flags
				//
				edge.flags = AF_EDGE_NORMAL;
				// An edge counts as round when round segments are at least as many as straight
				// ones; ties go to round.
				if (maxCnt > 0 && maxCnt >= cnt)
					edge.flags |= AF_EDGE_ROUND;

				// an edge with a link is not a serif
				//
				if (edge.serif != null && edge.link != null)
					edge.serif = null;
			}

			return error;
		}

		static int af_latin_hints_detect_features(AF_GlyphHints hints,
												  AF_Dimension dim)
		{
			int error = af_latin_hints_compute_segments(hints, dim);
			if (error == 0)
			{
				af_latin_hints_link_segments(hints, dim);
				error = af_latin_hints_compute_edges(hints, dim);
			}

			return error;
		}

		static void af_latin_hints_compute_blue_edges(AF_GlyphHints hints,
													  AF_LatinMetrics metrics)
		{
			AF_AxisHints axis = hints.axis[(int)AF_Dimension.AF_DIMENSION_VERT];
			AF_LatinAxis latin = metrics.axis[(int)AF_Dimension.AF_DIMENSION_VERT];
			int scale = (int)latin.scale;

			// compute which blue edges are active for this glyph
			//
			for (int edgeNumber = 0; edgeNumber < axis.num_edges; edgeNumber++)
			{
				AF_Edge edge = axis.edges[edgeNumber];
				// The search radius is 1/40 em scaled to pixels, capped at half a pixel.
				int best_dist = Calc.FT_MulFix((int)metrics.units_per_em / 40, scale);
				if (best_dist > 64 / 2)
					best_dist = 64 / 2;

				AF_Width best_blue = null;

				// look for the closest edge that is
				// (1) horizontal
				// (2) aligned to the corresponding blue,
				//	   and that it is located between the reference point
				//	   and the overshoot position
				//
				for (uint n = 0; n < latin.blue_count; n++)
				{
					AF_LatinBlue blue = latin.blues[n];
					if ((blue.flags & AF_LATIN_BLUE_ACTIVE) == 0)
						continue;

					bool isTop = (bool)((blue.flags & AF_LATIN_BLUE_TOP) != 0);
					bool isMajorDir = (bool)(edge.dir == axis.major_dir);

					// if it is a top zone, check for right edges, otherwise left
					//
					if (isTop ^ isMajorDir)
					{
						int dist = edge.fpos - blue.reference.org;
						if (dist < 0)
							dist = -dist;

						dist = Calc.FT_MulFix((int)dist, scale);
						if (dist < best_dist)
						{
							best_dist = dist;
							best_blue = blue.reference;
						}

						// for round edges, also check the overshoot position
						//
						if ((edge.flags & AF_EDGE_ROUND) != 0 && dist != 0)
						{
							bool isUnderRef = edge.fpos < blue.reference.org;
							// The overshoot is tried only when the round edge lies past the
							// reference toward the overshoot side.
							if (isTop ^ isUnderRef)
							{
								dist = edge.fpos - blue.shoot.org;
								if (dist < 0)
									dist = -dist;

								dist = Calc.FT_MulFix(dist, scale);
								if (dist < best_dist)
								{
									best_dist = dist;
									best_blue = blue.shoot;
								}
							}
						}
					}
				}

				if (best_blue != null)
					edge.blue_edge = best_blue;
			}
		}

		// initalize hinting engine
		//
		static int af_latin_hints_init(AF_GlyphHints hints, AF_ScriptMetrics m)
		{
			AF_LatinMetrics metrics = (AF_LatinMetrics)m;
			AF_GlyphHints.af_glyph_hints_rescale(hints, metrics);

			// compute flags depending on render mode, etc...
			//
			hints.x_scale = (int)metrics.axis[0].scale;
			hints.x_delta = (int)metrics.axis[0].delta;
			hints.y_scale = (int)metrics.axis[1].scale;
			hints.y_delta = (int)metrics.axis[1].delta;

			FT_Render_Mode mode = metrics.scaler.render_mode;
			uint scaler_flags;
			uint other_flags = 0;
			FT_Face face = metrics.scaler.face;

			scaler_flags = hints.scaler_flags;

			// we snap the width of vertical stems for the monochrome and
			// horizontal-LCD rendering targets only.
			//
			if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO ||
			    mode == FT_Render_Mode.FT_RENDER_MODE_LCD)
			{
				other_flags |= AF_HINTS_DO_HORIZONTAL_SNAP;
			}

			// we snap the width of horizontal stems for the monochrome and
			// vertical-LCD rendering targets only.
			//
			if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO ||
			    mode == FT_Render_Mode.FT_RENDER_MODE_LCD_V)
			{
				other_flags |= AF_HINTS_DO_VERTICAL_SNAP;
			}

			// We adjust stems to full pixels only if we don't use the `light' mode.
			// 
			if (mode != FT_Render_Mode.FT_RENDER_MODE_LIGHT)
			{
				other_flags |= AF_HINTS_DO_STEM_ADJUST;
			}

			// monochrome rendering target uses hard hinting
			//
			if (mode == FT_Render_Mode.FT_RENDER_MODE_MONO)
			{
				other_flags |= AF_HINTS_DO_MONO_HINTING;
			}

			// Italic and light mode set NO_ADVANCE, so hinting must not change the glyph's advance
			// width.
			if ((mode == FT_Render_Mode.FT_RENDER_MODE_LIGHT) || (face.StyleFlags & FT_STYLE_FLAG_ITALIC) != 0)
			{
				scaler_flags |= AF_SCALER_FLAG_NO_ADVANCE;
			}

			hints.scaler_flags = scaler_flags;
			hints.other_flags = other_flags;

			return 0;
		}

		static int af_latin_snap_width(AF_Width[] widths, int count, int width)
		{
			// The 98-unit search radius means only a standard width within about 1.5 pixels (26.6
			// units) is a candidate; with no candidate, best stays at width and the result equals
			// the input.
			int dist = 98;
			int best = width;

			for (int n = 0; n < count; n++)
			{
				int w = widths[n].cur;
				int dist2 = width - w;
				if (dist2 < 0)
					dist2 = -dist2;

				if (dist2 < dist)
				{
					dist = dist2;
					best = w;
				}
			}

			// The width is replaced by the chosen standard width only if it lies within 48 units
			// (3/4 pixel) of the rounded standard, on the side it was found; e.g. width 70, best
			// 64, snapped 64: 70 < 112, so 64 is returned.
			int delta = width - best;
			int snapped = Calc.FT_PIX_ROUND(best);
			if (delta < 0)
			{
				if (width > snapped - 48)
					width = best;
			}
			else
			{
				if (width < snapped + 48)
					width = best;
			}

			return width;
		}

		/**
		 *  compute the snapped width of a given stem, ignoring very thin ones
		 *  there is a lot of voodoo in this function; changing the hard-coded
		 *  parameters influence the whole hinting process.
		 */
		static int af_latin_compute_stem_width(AF_GlyphHints hints, AF_Dimension dim, int width, AF_Edge_Flags base_flags, AF_Edge_Flags stem_flags)
		{
			AF_LatinMetrics metrics = (AF_LatinMetrics)hints.metrics;
			AF_LatinAxis axis = metrics.axis[(int)dim];

			if (!AF_LATIN_HINTS_DO_STEM_ADJUST(hints) || axis.extra_light)
				return width;

			// Widths are processed as magnitudes with the sign restored before every return, so a
			// stem measured right-to-left or top-to-bottom keeps its direction.
			int dist = width;
			int sign = 0;

			if (dist < 0)
			{
				dist = -width;
				sign = 1;
			}

			bool snapping = ((dim == AF_Dimension.AF_DIMENSION_VERT) && AF_LATIN_HINTS_DO_VERT_SNAP(hints)) ||
			                ((dim != AF_Dimension.AF_DIMENSION_VERT) && AF_LATIN_HINTS_DO_HORZ_SNAP(hints));

			if (!snapping)
			{
				// smooth hinting process: very lightly quantize the stem width
				if ((stem_flags & AF_Edge_Flags.AF_EDGE_SERIF) != 0 && dim == AF_Dimension.AF_DIMENSION_VERT && dist < 3 * 64)
				{
					if (sign != 0)
						dist = -dist;

					return dist;
				}
				if ((base_flags & AF_Edge_Flags.AF_EDGE_ROUND) != 0)
				{
					// Round stems under 80 units become exactly one pixel; straight stems are only
					// raised to a 56-unit minimum.
					if (dist < 80)
						dist = 64;
				}
				else if (dist < 56)
					dist = 56;

				if (axis.width_count != 0)
				{
					/* compare to standard width */

				    int delta = dist - axis.widths[0].cur;
					if (delta < 0)
                        delta = -delta;

					// A width within 40 units of the first standard width takes that width, but
					// never less than 48 units.
					if (delta < 40)
					{
						dist = axis.widths[0].cur;
						if (dist < 48)
							dist = 48;

						if (sign != 0)
							dist = -dist;

						return dist;
					}

					if (dist < 3 * 64)
					{
						// Widths under 3 pixels keep their whole pixels and have the fraction
						// squeezed: fractions below 10/64 stay, 10..31 become 10, 32..53 become
						// 54, 54 and up stay; e.g. 100 = 64 + 36 becomes 64 + 54 = 118.
						delta = (dist & 63);
						dist &= -64;

						if (delta < 10)
							dist += delta;
						else if (delta < 32)
							dist += 10;
						else if (delta < 54)
							dist += 54;
						else
							dist += delta;
					}
					else
						dist = (dist + 32) & ~63;
				}
			}
			else
			{
				// strong hinting process: snap the stem width to integer pixels
				//
				int org_dist = dist;
				dist = af_latin_snap_width(axis.widths, (int)axis.width_count, dist);

				if (dim == AF_Dimension.AF_DIMENSION_VERT)
				{
					/* in the case of vertical hinting, always round */
					/* the stem heights to integer pixels            */

					if (dist >= 64)
						dist = (dist + 16) & ~63;
					else
						dist = 64;
				}
				else
				{
					if (AF_LATIN_HINTS_DO_MONO(hints))
					{
						/* monochrome horizontal hinting: snap widths to integer pixels */
						/* with a different threshold                                   */

						if (dist < 64)
							dist = 64;
						else
							dist = (dist + 32) & ~63;
					}
					else
					{
						// for horizontal anti-aliased hinting, we adopt a more subtle
						// approach: we strengthen small stems, round
						// medium-sized stems, and don't modify large stems
						if (dist < 48)
							dist = (dist + 64) >> 1;
						else if (dist < 128)
						{
							// Restrict rounding of medium-sized stems if the
							// rounded width differs too much from the original one.
							//
							dist = (dist + 22) & ~63;
							int delta = dist - org_dist;
							if (delta < 0)
                                delta = -delta;

							if (delta >= 16)
							{
								dist = org_dist;
								if (dist < 48)
									dist = (dist + 64) >> 1;
							}
						}
						else
							dist = (dist + 32) & ~63;
					}
				}
			}

			if (sign != 0)
				dist = -dist;

			return dist;
		}

		// align one stem edge relative to the previous stem edge
		//
		static void af_latin_align_linked_edge(AF_GlyphHints hints, AF_Dimension dim, AF_Edge base_edge, AF_Edge stem_edge)
		{
			int d = stem_edge.opos - base_edge.opos;
			int fitted_width = af_latin_compute_stem_width(hints, dim, d, (AF_Edge_Flags)base_edge.flags, (AF_Edge_Flags)stem_edge.flags);

			stem_edge.pos = base_edge.pos + fitted_width;
		}

		static void af_latin_align_serif_edge(AF_Edge baseEdge, AF_Edge serif)
		{
			serif.pos = baseEdge.pos + (serif.opos - baseEdge.opos);
		}

		// The main grid-fitting routine.
		//
		static void af_latin_hint_edges(AF_GlyphHints hints, AF_Dimension dim)
		{
			AF_AxisHints axis = (AF_AxisHints)hints.axis[(int)dim];

			int on_edge_nbr = 0;
			AF_Edge anchor = null;

			if (dim == AF_Dimension.AF_DIMENSION_VERT)
			{
				for (int i = 0; i < axis.num_edges; i++)
				{
					AF_Edge edge1 = axis.edges[i];
					if ((edge1.flags & AF_EDGE_DONE) != 0)
						continue;

					AF_Width edge_width = edge1.blue_edge;
					AF_Edge edge2 = null;
					AF_Edge edge_link = edge1.link;

					if (edge_width != null)
					{
						// This edge is aligned to a blue zone.
						//
						edge2 = edge1;
					}
					else if (edge_link != null && edge_link.blue_edge != null)
					{
						// This edge isn't, but its left or right counterpart is.
						//
						edge_width = edge_link.blue_edge;
						edge2 = edge_link;
						edge_link = edge1;
					}

					if (edge2 != null)
					{
						edge2.pos = edge_width.fit;
						edge2.flags |= AF_EDGE_DONE;

						if (edge_link != null && edge_link.blue_edge == null)
						{
							af_latin_align_linked_edge(hints, dim, edge2, edge_link);
							edge_link.flags |= AF_EDGE_DONE;
						}

						if (anchor == null)
							anchor = edge1;
					}
				}
			}

			for (int i = 0; i < axis.num_edges; i++)
			{
				AF_Edge edge = axis.edges[i];
				if ((edge.flags & AF_EDGE_DONE) != 0)
					continue;

				AF_Edge edge_link = edge.link;
				if (edge_link == null)
				{
					on_edge_nbr++;
				}
				else if (edge_link.blue_edge != null)
				{
					af_latin_align_linked_edge(hints, dim, edge_link, edge);
					edge.flags |= AF_EDGE_DONE;
				}
				else if (anchor == null)
				{
					int org_len = edge_link.opos - edge.opos;

					int cur_len = af_latin_compute_stem_width(hints,
															  dim,
															  org_len,
															  (AF_Edge_Flags)edge.flags,
															  (AF_Edge_Flags)edge_link.flags);
					int org_pos;
					int u, v;

					// The candidate centres are offset from the pixel grid: u and v sum to 64, so
					// the two choices are one pixel apart; wider stems favour 38/26 so their edges
					// fall nearer pixel boundaries.
					if (cur_len > 64)
					{
						u = 38;
						v = 26;
					}
					else
					{
						u = 32;
						v = 32;
					}

					if (cur_len < 96)
					{
						// center the small stem on the nearest of two candidate positions
						//
						org_pos = edge.opos + (org_len >> 1);

						int org_center = Calc.FT_PIX_ROUND(org_pos);

						int u_off = org_pos - (org_center - u);
						if (u_off < 0)
							u_off = -u_off;

						int v_off = org_pos - (org_center + v);
						if (v_off < 0)
							v_off = -v_off;

						if (u_off < v_off)
							org_center -= u;
						else
							org_center += v;

						edge.pos = org_center - cur_len / 2;
						edge_link.pos = edge.pos + cur_len;
					}
					else
					{
						edge.pos = Calc.FT_PIX_ROUND(edge.opos);
					}

					anchor = edge;
					edge.flags |= AF_EDGE_DONE;

					af_latin_align_linked_edge(hints, dim, edge, edge_link);
				}
				else // !edge.link.blue_edge && anchor != null
				{
					// Later stems keep their original distance from the anchor, so relative
					// spacing survives fitting.
					int org_pos = (int)(anchor.pos + (edge.opos - anchor.opos));
					int org_len = edge_link.opos - edge.opos;
					int org_center = org_pos + (org_len >> 1);

					int cur_len = af_latin_compute_stem_width(hints,
															  dim,
															  org_len,
															  (AF_Edge_Flags)edge.flags,
															  (AF_Edge_Flags)edge_link.flags);

					// If the partner edge was already placed, only this edge moves, keeping the
					// fitted width measured back from it.
					if ((edge_link.flags & AF_EDGE_DONE) != 0)
					{
						edge.pos = edge_link.pos - cur_len;
					}
					else if (cur_len < 96)
					{
						/*
						 *  When the width is smaller than 3 pixels, we use the
						 *  same algorithm as done previously for small stems.
						 */

						int u;
						int v;
						if (cur_len > 64)
						{
							u = 38;
							v = 26;
						}
						else
						{
							u = 32;
							v = 32;
						}

						int cur_pos1 = Calc.FT_PIX_ROUND(org_center);

						int w_off = org_center - (cur_pos1 - u);
						if (w_off < 0)
							w_off = -w_off;

						int d_off = org_center - (cur_pos1 + v);
						if (d_off < 0)
							d_off = -d_off;

						if (w_off < d_off)
							cur_pos1 -= u;
						else
							cur_pos1 += v;

						edge.pos = cur_pos1 - cur_len / 2;
						edge_link.pos = cur_pos1 + cur_len / 2;
					}
					else
					{
						// This is a stem that is at least 3 pixels wide.  We snap
						// either its left or its right edge to the pixel grid,
						// whichever keeps the stem center closer to the original one.

						int cur_pos1 = Calc.FT_PIX_ROUND(org_pos);
						// Each delta is how far the stem centre would move if the left edge
						// (cur_pos1) or right edge (cur_pos2) were snapped; the smaller move wins.
						int delta1 = cur_pos1 + (cur_len >> 1) - org_center;
						if (delta1 < 0)
							delta1 = -delta1;

						int cur_pos2 = Calc.FT_PIX_ROUND(org_pos + org_len) - cur_len;
						int delta2 = cur_pos2 + (cur_len >> 1) - org_center;
						if (delta2 < 0)
							delta2 = -delta2;

						edge.pos = (delta1 < delta2 ? cur_pos1 : cur_pos2);
						edge_link.pos = edge.pos + cur_len;
					}

					edge .flags |= AF_EDGE_DONE;
					edge_link.flags |= AF_EDGE_DONE;

					// make sure that the edge is not before the previous one
					//
					if (i > 0 && edge.pos < axis.edges[i - 1].pos)
					{
						edge.pos = axis.edges[i - 1].pos;
					}
				}
			}

			// Now, lets see if we have captured enough blue edges
			// to be able to properly align untouched edges between them
			//
			int num_edges = axis.num_edges;
			// Only horizontal hinting with exactly 6 or 12 edges is treated as three evenly spaced
			// stems; edges 0,2,4 or 1,5,9 are taken as their leading edges.
			if ((int)dim == 0 && (num_edges == 6 || num_edges == 12))
			{
				AF_Edge edge1;
				AF_Edge edge2;
				AF_Edge edge3;

				if (num_edges == 6)
				{
					edge1 = axis.edges[0];
					edge2 = axis.edges[2];
					edge3 = axis.edges[4];
				}
				else
				{
					edge1 = axis.edges[1];
					edge2 = axis.edges[5];
					edge3 = axis.edges[9];
				}

				// if the child edges are about the same distance
				// from their respective parents/siblings, then
				// shift the last edge to keep them equally spaced
				//
				int delta1 = edge2.opos - edge1.opos;
				int delta2 = edge3.opos - edge2.opos;
				int d = delta1 - delta2;
				if (d < 0)
					d = -d;

				// When the original gaps differ by under 8 font units, the third stem is shifted
				// by sc so its fitted gap equals the first; e.g. positions 64, 192, 330 give sc =
				// 330 - 320 = 10.
				if (d < 8)
				{
					int sc = edge3.pos - (2 * edge2.pos - edge1.pos);
					edge3.pos = edge3.pos - sc;

					if (edge3.link != null)
						edge3.link.pos = edge3.link.pos - sc;

					if (num_edges == 12)
					{
						// With 12 edges, edges 8 and 11 are shifted by the same amount so the
						// third group keeps its internal spacing.
						axis.edges[8].pos = axis.edges[8].pos - sc;
						axis.edges[11].pos = axis.edges[11].pos - sc;
					}

					edge3.flags |= AF_EDGE_DONE;
					if (edge3.link != null)
						edge3.link.flags |= AF_EDGE_DONE;
				}
			}

			// now, the untouched edges
			if (on_edge_nbr > 0 || anchor == null)
			{
				for (int i = 0; i < axis.num_edges; i++)
				{
					AF_Edge edge = axis.edges[i];
					if ((edge.flags & AF_EDGE_DONE) != 0)
						continue;

					// The default of 1000 guarantees an edge without a serif never takes the serif
					// branch below.
					int dist = 1000;
					if (edge.serif != null)
					{
						dist = (int)(edge.serif.opos - edge.opos);
						if (dist < 0)
							dist = -dist;
					}

					if (dist < 80)
					{
						// This is a secondary serif for which the parent is
						// already aligned properly.
						af_latin_align_serif_edge(edge.serif, edge);
					}
					else if (anchor == null)
					{
						edge.pos = Calc.FT_PIX_ROUND(edge.opos);
						anchor = edge;
						edge.flags |= AF_EDGE_DONE;
					}
					else
					{
						// interpolate between the nearest already aligned edges
						// before and after this one, if there are any

						int before;
						for (before = i - 1; before >= 0; before--)
						{
							if ((axis.edges[before].flags & AF_EDGE_DONE) != 0)
								break;
						}

						int after;
						for (after = i + 1; after < axis.num_edges; after++)
						{
							if ((axis.edges[after].flags & AF_EDGE_DONE) != 0)
								break;
						}

						// Interpolation needs placed edges on both sides; otherwise the edge keeps
						// its offset from the anchor rounded to a half pixel.
						if (before >= 0 &&
						    before < i &&
						    after < axis.num_edges &&
						    after > i)
						{
							AF_Edge before_edge = axis.edges[before];
							AF_Edge after_edge = axis.edges[after];

							// Equal original positions would make the divisor zero, so the edge
							// just takes the earlier edge's position.
							if (after_edge.opos == before_edge.opos)
							{
								edge.pos = before_edge.pos;
							}
							else
							{
								edge.pos = before_edge.pos + Calc.FT_MulDiv((int)(edge.opos - before_edge.opos),
																			(int)(after_edge.pos - before_edge.pos),
																			(int)(after_edge.opos - before_edge.opos));
							}
						}
						else
						{
							edge.pos = anchor.pos + ((edge.opos - anchor.opos + 16) & ~31);
						}
					}

				    edge.flags |= AF_EDGE_DONE;

					// make sure that the edge is after the previous edge
					// and before the next one.
					if (i > 0 && edge.pos < axis.edges[i - 1].pos)
						edge.pos = axis.edges[i - 1].pos;

					// An edge is clamped to the next edge only when that edge is already placed,
					// since unplaced ones have no meaningful pos yet.
					if (i + 1 < axis.num_edges &&
						(axis.edges[i + 1].flags & AF_EDGE_DONE) != 0 &&
					    edge.pos > axis.edges[i + 1].pos)
					{
						edge.pos = axis.edges[i + 1].pos;
					}
				}
			}
		}

		static void af_latin_hints_apply(AF_GlyphHints hints, FT_Outline outline, AF_ScriptMetrics m)
		{
			AF_LatinMetrics metrics = (AF_LatinMetrics)m;
			int error = AF_GlyphHints.af_glyph_hints_reload(hints, outline);
			if (error != 0)
				return;

			if (hints.AF_HINTS_DO_HORIZONTAL())
			{
				error = af_latin_hints_detect_features(hints, AF_Dimension.AF_DIMENSION_HORZ);
				if (error != 0)
					return;
			}

			if (hints.AF_HINTS_DO_VERTICAL())
			{
				error = af_latin_hints_detect_features(hints, AF_Dimension.AF_DIMENSION_VERT);
				if (error != 0)
					return;

				af_latin_hints_compute_blue_edges(hints, metrics);
			}

			// Edges are fitted per axis before points are moved, and edge points, strong points
			// and weak points must be aligned in that order since each step interpolates from the
			// previous one.
			for (int n = 0; n < 2; n++)
			{
				AF_Dimension dim = (AF_Dimension)n;

				if ((dim == AF_Dimension.AF_DIMENSION_HORZ && hints.AF_HINTS_DO_HORIZONTAL()) ||
				    (dim == AF_Dimension.AF_DIMENSION_VERT && hints.AF_HINTS_DO_VERTICAL()))
				{
					af_latin_hint_edges(hints,  dim);
					AF_GlyphHints.af_glyph_hints_align_edge_points(hints, dim);
					AF_GlyphHints.af_glyph_hints_align_strong_points(hints, dim);
					AF_GlyphHints.af_glyph_hints_align_weak_points(hints, dim);
				}
			}

	        AF_GlyphHints.af_glyph_hints_save(hints, outline);
		}

		////////////////////////////////////////////////////////////////
		//
		// AF_ScriptClassRec
		//

		private static readonly AF_Script_UniRange[] af_latin_uniranges = new AF_Script_UniRange[] 
		{
			new AF_Script_UniRange(32 /*first*/,  0x007F /*last*/), // Basic Latin (no control characters)
			new AF_Script_UniRange(0x00A0,  0x00FF), // Latin-1 Supplement (no control characters)
			new AF_Script_UniRange(0x0100,  0x017F), // Latin Extended-A
			new AF_Script_UniRange(0x0180,  0x024F), // Latin Extended-B
			new AF_Script_UniRange(0x0250,  0x02AF), // IPA Extensions
			new AF_Script_UniRange(0x02B0,  0x02FF), // Spacing Modifier Letters
			new AF_Script_UniRange(0x0300,  0x036F), // Combining Diacritical Marks
			new AF_Script_UniRange(0x0370,  0x03FF), // Greek and Coptic
			new AF_Script_UniRange(0x0400,  0x04FF), // Cyrillic
			new AF_Script_UniRange(0x0500,  0x052F), // Cyrillic Supplement
			new AF_Script_UniRange(0x1D00,  0x1D7F), // Phonetic Extensions
			new AF_Script_UniRange(0x1D80,  0x1DBF), // Phonetic Extensions Supplement
			new AF_Script_UniRange(0x1DC0,  0x1DFF), // Combining Diacritical Marks Supplement
			new AF_Script_UniRange(0x1E00,  0x1EFF), // Latin Extended Additional
			new AF_Script_UniRange(0x1F00,  0x1FFF), // Greek Extended
			new AF_Script_UniRange(0x2000,  0x206F), // General Punctuation
			new AF_Script_UniRange(0x2070,  0x209F), // Superscripts and Subscripts
			new AF_Script_UniRange(0x20A0,  0x20CF), // Currency Symbols
			new AF_Script_UniRange(0x2150,  0x218F), // Number Forms
			new AF_Script_UniRange(0x2460,  0x24FF), // Enclosed Alphanumerics
			new AF_Script_UniRange(0x2C60,  0x2C7F), // Latin Extended-C
			new AF_Script_UniRange(0x2DE0,  0x2DFF), // Cyrillic Extended-A
			new AF_Script_UniRange(0x2E00,  0x2E7F), // Supplemental Punctuation
			new AF_Script_UniRange(0xA640,  0xA69F), // Cyrillic Extended-B
			new AF_Script_UniRange(0xA720,  0xA7FF), // Latin Extended-D
			new AF_Script_UniRange(0xFB00,  0xFB06), // Alphab. Present. Forms (Latin Ligs)
			new AF_Script_UniRange(0x1D400,  0x1D7FF), // Mathematical Alphanumeric Symbols
			new AF_Script_UniRange(0x1F100,  0x1F1FF), // Enclosed Alphanumeric Supplement
			new AF_Script_UniRange(0, 0)
		};

		public static readonly AF_ScriptClass af_latin_script_class =
			new AF_ScriptClass(AF_Script.AF_SCRIPT_LATIN,
							   af_latin_uniranges,

							   'o' /*standard_charname*/,

							   AF_LatinMetrics.af_latin_metrics_create,
							   AF_LatinMetrics.af_latin_metrics_init,
							   AF_LatinMetrics.af_latin_metrics_scale,
							   null,

							   af_latin_hints_init,
							   af_latin_hints_apply);
	}
}
