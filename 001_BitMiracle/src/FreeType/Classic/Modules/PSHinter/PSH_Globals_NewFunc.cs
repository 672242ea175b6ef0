/*
 * Delegate signature that builds a PSH_Globals object from a PS_Private dictionary.
 */
using BitMiracle.FreeType.Classic.Modules.Type1;

namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate PSH_Globals PSH_Globals_NewFunc(PS_Private private_dict);
}
