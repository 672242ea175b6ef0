namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    /// <summary>
    /// A token is a slice of block, not a copied string.
    /// </summary>
    internal class T1_Token
    {
        public byte[] block;   /* current font block           */
        public int position;    /* start position of token in block */
        public int length;      /* length of token              */
        public T1_TokenType type;      /* type of token                */
    }
}
