namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Get the value of a driver/module-specific property.
    //
    // @Input:
    //   module ::
    //     A handle to the module whose property is being queried.
    //
    //   property_name ::
    //     The name of the property to get.
    //
    // @Output:
    //   value ::
    //     The value of the property.
    //
    // @Return:
    //   FreeType error code.  0~means success.
    //
    internal delegate int FT_Properties_GetFunc(FT_Module module, string property_name, ref object value);
}
