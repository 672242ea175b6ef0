// Stand-in for the managed FreeType port's FT_Vector and FT_Matrix (namespace
// BitMiracle.FreeType.Classic): a 2D vector of 26.6 or font-unit coordinates and a 2x2 matrix of
// 16.16 values, as the port passes them around.
namespace BitMiracle.FreeType.Classic
{
    public partial class FT_Vector
    {
        public FT_Vector()
        {
        }

        public FT_Vector(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public partial class FT_Matrix
    {
        public int XX { get; set; }

        public int XY { get; set; }

        public int YX { get; set; }

        public int YY { get; set; }
    }
}
