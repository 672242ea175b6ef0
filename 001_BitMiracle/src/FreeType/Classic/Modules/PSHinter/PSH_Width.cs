/*
 * Plain holder of three integer width values: org, cur and fit.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal class PSH_Width
    {
        public int org;
        public int cur;
        public int fit;
    }
}
