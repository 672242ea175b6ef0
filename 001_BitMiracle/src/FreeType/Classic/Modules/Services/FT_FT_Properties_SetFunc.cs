namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Set a driver/module-specific property to a given value.
    //
    // @Input:
    //   module ::
    //     A handle to the module whose property is to be set.
    //
    //   property_name ::
    //     The name of the property to set.
    //
    //   value ::
    //     The value to be set.
    //
    // @Return:
    //   FreeType error code. 0 means success.
    //
    internal delegate int FT_Properties_SetFunc(FT_Module module, string property_name, object value);
}
