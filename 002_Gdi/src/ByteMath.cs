//! \brief Utility methods of dealing with pixel operations.


internal static class ByteMath
{
    #region Methods

    // Multiply two bytes.
    // This function assumes the two bytes are 0-0xff inclusive.
    public static int MultiplyByte(int first, int second)
    {
        int t = first * second;
        // This approximates (first * second) / 255 with shifts. For example, 255 * 255 gives 255
        // and 128 * 128 gives 64.
        return t + 1 + (t >> 8) >> 8;
    }

    #endregion
}
