/*
 * Groups four cmap class records, named standard, expert, custom and unicode, into one object so
 * they can be handed over together. The constructor with arguments sets each field from its
 * matching parameter, and the empty constructor leaves all four null.
 */
using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_CMap_Classes
    {
        public FT_CMap_Class standard;
        public FT_CMap_Class expert;
        public FT_CMap_Class custom;
        public FT_CMap_Class unicode;

        public T1_CMap_Classes()
        {
        }

        public T1_CMap_Classes(
            FT_CMap_Class _standard, 
            FT_CMap_Class _expert,
            FT_CMap_Class _custom,
            FT_CMap_Class _unicode)
        {
            this.standard = _standard;
            this.expert = _expert;
            this.custom = _custom;
            this.unicode = _unicode;
        }
    }
}
