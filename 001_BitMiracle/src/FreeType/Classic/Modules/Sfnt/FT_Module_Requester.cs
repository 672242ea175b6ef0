namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Return the interface with a given name from a module.
    //
    // @Input ::
    //   module :: The module to query.
    //   name   :: The name of the requested interface.
    //
    internal delegate object FT_Module_Requester(FT_Module module, string name);
}
