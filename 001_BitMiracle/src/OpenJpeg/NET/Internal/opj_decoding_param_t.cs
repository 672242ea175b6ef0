namespace BitMiracle.OpenJpeg.NET.Internal
{
    /// <summary>
    /// Example: m_reduce 2 decodes a 1024-pixel-wide image at 256 pixels, since 1024 / 2^2 = 256.
    /// </summary>
    internal class opj_decoding_param_t 
    { 
        /** if != 0, then original dimension divided by 2^(reduce); 
            if == 0 or not used, image is decoded to the full resolution */
        public uint m_reduce; 
        /** if != 0, then only the first "layer" layers are decoded;
            if == 0 or not used, all the quality layers are decoded */
        public uint m_layer;
    }
}
