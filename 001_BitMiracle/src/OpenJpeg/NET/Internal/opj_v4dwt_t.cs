/*
 * Runs an inverse lifting wavelet transform on four float signals at once, with each WaveletItem
 * holding one sample from each signal. First, opj_v4dwt_interleave_h or opj_v4dwt_interleave_v
 * copies the low-band samples into wavelet slots cas, cas+2, … and the high-band samples into the
 * slots of the other parity. opj_v4dwt_decode then rescales both bands in place and runs four
 * lifting passes over them. All three methods read sn, dn and cas, so these must be set before
 * filling.
 */
namespace BitMiracle.OpenJpeg.NET.Internal
{
	internal class opj_v4dwt_t
	{
		public class WaveletItem
		{
			public float First;
			public float Second;
			public float Third;
			public float Fourth;
		}

		private const float opj_dwt_alpha = 1.5861343f;
		private const float opj_dwt_beta = 0.052980117f;
		private const float opj_dwt_gamma = -0.8829111f;
		private const float opj_dwt_delta = -0.44350687f;
		private const float opj_K = 1.2301741f;
		private const float opj_c13318 = 1.6257324f;
		
		/// <summary>
		/// Must hold at least sn + dn non-null items; lanes an interleave does not write keep
		/// whatever they held before.
		/// </summary>
		public opj_v4dwt_t.WaveletItem[] wavelet;
		public int dn; // number of elements in high pass band
		public int sn; // number of elements in low pass band
		public int cas; // 0 = start on even coord, 1 = start on odd coord

		public void opj_v4dwt_decode()
		{
			int a, b;
			if (cas == 0)
			{
				// With no high sample and at most one low sample, nothing is lifted or even
				// scaled.
				if (!((dn > 0) || (sn > 1)))
				{
					return;
				}
				// a is the slot of the first low-band sample and b the slot of the first high-band
				// sample.
				a = 0;
				b = 1;
			}
			else
			{
				if (!((sn > 0) || (dn > 1)))
				{
					return;
				}
				a = 1;
				b = 0;
			}

			opj_v4dwt_decode_step1(a, sn, opj_K);
			opj_v4dwt_decode_step1(b, dn, opj_c13318);
			
			// Each pass updates one parity from the other parity's freshly updated values, so the
			// order delta, gamma, beta, alpha matters; the min counts targets that have a
			// right-hand neighbour.
			opj_v4dwt_decode_step2(b, a + 1, sn, opj_intmath.opj_int_min(sn, dn - a), opj_dwt_delta);
			opj_v4dwt_decode_step2(a, b + 1, dn, opj_intmath.opj_int_min(dn, sn - b), opj_dwt_gamma);
			opj_v4dwt_decode_step2(b, a + 1, sn, opj_intmath.opj_int_min(sn, dn - a), opj_dwt_beta);
			opj_v4dwt_decode_step2(a, b + 1, dn, opj_intmath.opj_int_min(dn, sn - b), opj_dwt_alpha);
		}

	    public void opj_v4dwt_interleave_h(float[] a, int startIndex, int x, int size)
		{
			// Local copies, because the loop switches to the high band on its second pass.
			var cas = this.cas;
			var sn = this.sn;
			for (int k = 0; k < 2; ++k)
			{
				// The fast path needs every fourth-lane read startIndex+i+3x to stay below size,
				// and startIndex, cas and x to be multiples of 16; cas is 1 on the second pass, so
				// the high band always takes the slow path.
				if (sn + 3 * x < size && (startIndex & (16 - 1)) == 0 && (cas & (16 - 1)) == 0 && (x & (16 - 1)) == 0)
				{
					for (var i = 0; i < sn; i++)
					{
						var a_pos = startIndex + i;
						var wavelet_pos = cas + i * 2;
						var item = wavelet[wavelet_pos];
						item.First = a[a_pos];
						a_pos += x;
						item.Second = a[a_pos];
						a_pos += x;
						item.Third = a[a_pos];
						a_pos += x;
						item.Fourth = a[a_pos];
					}
				}
				else
				{
					var wIndex = cas;
					var i = 0;
					while (i < sn)
					{
						var j = i;
						var w = wIndex + i * 2;
						var item = wavelet[w];
						item.First = a[startIndex + j];
						j += x;

						// Here x is the stride between the four rows, and lanes whose offset
						// reaches size stay unwritten.
						if (j < size)
						{
							item.Second = a[startIndex + j];
							j += x;

							if (j < size)
							{
								item.Third = a[startIndex + j];
								j += x;

								if (j < size)
								{
									item.Fourth = a[startIndex + j];
								}
							}
						}

						i++;
					}
				}

				cas = 1 - cas;
				// The high band follows the sn low samples in a, so the remaining size shrinks by
				// sn.
				startIndex += sn;
				size -= sn;
				sn = dn;
			}
		}

		public void opj_v4dwt_interleave_v(float[] a, int startIndex, int x, int nb_elts_read)
		{
			var cas = this.cas;

			int i = 0;
			while (i < sn)
			{
				var a_pos = startIndex + i * x;
				var wavelet_pos = cas + i * 2;
				var item = wavelet[wavelet_pos];
				item.First = a[a_pos++];

				// A value of 1, 2 or 3 fills only that many adjacent columns, and any other value
				// fills all four lanes.
				if (nb_elts_read != 1)
				{
					item.Second = a[a_pos++];

					if (nb_elts_read != 2)
					{
						item.Third = a[a_pos++];

						if (nb_elts_read != 3)
						{
							item.Fourth = a[a_pos++];
						}
					}
				}

				i++;
			}

			startIndex += sn * x;
			cas = 1 - cas;

			i = 0;
			while (i < dn)
			{
				var a_pos = startIndex + i * x;
				var wavelet_pos = cas + i * 2;
				var item = wavelet[wavelet_pos];
				item.First = a[a_pos++];

				if (nb_elts_read != 1)
				{
					item.Second = a[a_pos++];

					if (nb_elts_read != 2)
					{
						item.Third= a[a_pos++];

						if (nb_elts_read != 3)
						{
							item.Fourth = a[a_pos++];
						}
					}
				}

			    i++;
			}
		}

		// <summary>
		// Lifting step of inverse wavelet transform on real data.
		// </summary>
		// <param name="startIndex">The start index.</param>
		// <param name="count">The count.</param>
		// <param name="c">The c.</param>
		private void opj_v4dwt_decode_step1(int startIndex, int count, float c)
		{
			for (int i = 0; i < count; i++)
			{
				// Only one parity is touched: slots startIndex, startIndex+2, and so on.
				var index = i * 2 + startIndex;
				var item = wavelet[index];
				item.First *= c;
				item.Second *= c;
				item.Third *= c;
				item.Fourth *= c;
			}
		}

		// <summary>
		// Inverse wavelet transform in 2 steps.
		// </summary>
		// <param name="lIndex">The l_index.</param>
		// <param name="wIndex">The w_index.</param>
		// <param name="k">The k.</param>
		// <param name="m">The m.</param>
		// <param name="c">The c.</param>
		private void opj_v4dwt_decode_step2(int lIndex, int wIndex, int k, int m, float c)
		{
			// On the first target, item and wavelet2 can be the same slot, which counts the left
			// neighbour twice at the edge.
			WaveletItem item = wavelet[lIndex];
			for (int i = 0; i < m; i++)
			{
				float l_w_1 = item.First;
				float l_x_1 = item.Second;
				float l_y_1 = item.Third;
				float l_z_1 = item.Fourth;

				WaveletItem wavelet2 = wavelet[wIndex];
				
				float l_w_0 = wavelet2.First;
				float l_x_0 = wavelet2.Second;
				float l_y_0 = wavelet2.Third;
				float l_z_0 = wavelet2.Fourth;

				WaveletItem wavelet1 = wavelet[wIndex - 1];
				wavelet1.First += (l_w_1 + l_w_0) * c;
				wavelet1.Second += (l_x_1 + l_x_0) * c;
				wavelet1.Third += (l_y_1 + l_y_0) * c;
				wavelet1.Fourth += (l_z_1 + l_z_0) * c;

				item = wavelet2;
				wIndex += 2;
			}

			// Targets past the last right neighbour get twice the last item; for example, with
			// cas=0, sn=3 and dn=2, slot 4 receives 2·delta·w[3].
			if (m < k)
			{
				c += c;
				float l_w_1 = item.First * c;
				float l_x_1 = item.Second * c;
				float l_y_1 = item.Third * c;
				float l_z_1 = item.Fourth * c;

				for (; m < k; m++)
				{
					var wavelet1 = wavelet[wIndex - 1];
					wavelet1.First += l_w_1;
					wavelet1.Second += l_x_1;
					wavelet1.Third += l_y_1;
					wavelet1.Fourth += l_z_1;
					wIndex += 2;
				}
			}
		}
	}
}
