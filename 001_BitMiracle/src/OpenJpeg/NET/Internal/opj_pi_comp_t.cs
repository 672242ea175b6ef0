/*
 * Per-component data: sampling steps dx and dy, plus a resolution count and array.
 */
namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class opj_pi_comp_t
    {
        public uint dx;
        public uint dy;
        public uint numresolutions;
        public opj_pi_resolution_t[] resolutions;

        public opj_pi_comp_t()
        {
        }
    }
}
