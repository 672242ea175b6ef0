/*
 * Implements the driver objects for CID-keyed Type 1 fonts: a size object that sets up and
 * rescales PostScript hinter globals, a container for subroutine code, and the driver that creates
 * faces, sizes and glyph slots and answers service queries by name. The driver class table sends
 * glyph loading to CID_GlyphSlot and size requests to cid_size_request. The size constructor and
 * the request handler both get the hinter's global functions through one shared helper, so globals
 * are built and scaled only when the face has a pshinter interface and the library has a
 * "pshinter" module.
 */
using System;

using BitMiracle.FreeType.Classic.Modules.PSHinter;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cid
{
    // The size object.

    class CID_Size : FT_Size
    {
        /// <summary>
        /// When hinter functions are available, builds hinter globals from the private dictionary
        /// of the font dictionary chosen by face_index and stores them in Impl; otherwise this
        /// constructor does not assign Impl.
        /// </summary>
        public CID_Size(FT_Face face) :
            base (face)
        {
            PSH_Globals_Funcs funcs = cid_size_get_globals_funcs(this);
            if (funcs != null)
            {
                CID_Face cidface = (CID_Face)face;
                // A face_index outside the bounds of font_dicts throws IndexOutOfRangeException.
                CID_FaceDict dict = cidface.cid.font_dicts[face.face_index];
                PS_Private priv = dict.private_dict;
                PSH_Globals globals = funcs.create(priv);
                Impl = globals;
            }
        }

        /// <summary>
        /// Computes the size metrics from the request first, because the hinter is then given the
        /// new horizontal and vertical scales with zero deltas; the result is 0 on every path.
        /// </summary>
        public static int cid_size_request(FT_Size size, FT_Size_Request req)
        {
            size.Face.FT_Request_Metrics(req);
            PSH_Globals_Funcs funcs = cid_size_get_globals_funcs((CID_Size)size);
            // Impl is read as PSH_Globals only under the same condition under which the
            // constructor stored it there.
            if (funcs != null)
                funcs.set_scale((PSH_Globals)size.Impl, size.Metrics.HorizontalScale,
                    size.Metrics.VerticalScale, 0, 0);
            return 0;
        }

        /// <summary>
        /// Returns null unless the "pshinter" module, the face's pshinter interface and its
        /// get_globals_funcs delegate are all present.
        /// </summary>
        private static PSH_Globals_Funcs cid_size_get_globals_funcs(CID_Size size)
        {
            CID_Face face = (CID_Face)size.Face;
            PSHinter_Interface pshinter = (PSHinter_Interface)face.pshinter;
            FT_Module module_ = FT_Library.FT_Get_Module(size.Face.driver.library, "pshinter");
            return module_ != null && pshinter != null && pshinter.get_globals_funcs != null
                ? pshinter.get_globals_funcs(module_)
                : null;
        }
    };

    //
    // PostScript CID subrs support
    //

    class CID_Subrs
    {
        public uint num_subrs;
        /// <summary>
        /// Starts as an empty array, so code that reads it before it is filled sees zero entries
        /// rather than null.
        /// </summary>
        public ArrayOffset<byte>[] code = new ArrayOffset<byte>[0];
    };

    // The CID driver object.

    class T1CID_Driver : FT_Driver
    {
        private static readonly FT_Service_PsFontName cid_service_ps_name =
            new FT_Service_PsFontName(cid_get_postscript_name);

        private static readonly FT_Service_PsInfo cid_service_ps_info =
            new FT_Service_PsInfo(cid_ps_get_font_info, cid_ps_get_font_extra, null, null, null);

        private static readonly FT_Service_CID cid_service_cid_info =
            new FT_Service_CID(cid_get_ros, cid_get_is_cid, cid_get_cid_from_glyph_index);

        private static readonly FT_Driver_Class t1cid_driver_class =
            new FT_Driver_Class(CID_GlyphSlot.cid_slot_load_glyph, null, null, null, CID_Size.cid_size_request, null);

        /// <summary>
        /// Lookup matches the requested name against these entries; the final null entry ends the
        /// list, and the driver-name entry carries a plain string instead of a service object.
        /// </summary>
        private static readonly FT_ServiceDesc[] cid_services =
        {
            new FT_ServiceDesc("xf86-driver-name", "CID Type 1"),
            new FT_ServiceDesc("postscript-font-name", cid_service_ps_name),
            new FT_ServiceDesc("postscript-info", cid_service_ps_info),
            new FT_ServiceDesc("CID", cid_service_cid_info),
            new FT_ServiceDesc(null, null)
        };

        /// <summary>
        /// The size argument passed to the base is sizeof(int) * 320, that is 4 * 320 = 1280.
        /// </summary>
        public T1CID_Driver(FT_Library lib)
            : base (lib, t1cid_driver_class, sizeof(int) * 320)
        {
        }

        public override string Name { get { return "t1cid"; } }

        public override object GetInterface(string name)
        {
            return FT_ServiceDesc.ft_service_list_lookup(cid_services, name);
        }

        public override FT_Face CreateFace(FT_Stream stream, int face_index, int num_params, FT_Parameter[] parameters)
        {
            return new CID_Face(this, stream, face_index, num_params, parameters);
        }

        public override FT_Size CreateSize(FT_Face face)
        {
            return new CID_Size(face);
        }

        public override FT_GlyphSlot CreateSlot(FT_Face face)
        {
            return new CID_GlyphSlot(this, face);
        }

        /// <summary>
        /// A leading '/' is stripped, so "/Example" is returned as "Example"; a null name is
        /// returned as null.
        /// </summary>
        private static string cid_get_postscript_name(FT_Face f)
        {
            CID_Face face = (CID_Face)f;
            string cid_font_name = face.cid.cid_font_name;
            if (cid_font_name != null && cid_font_name[0] == '/')
                cid_font_name = cid_font_name.Substring(1);

            return cid_font_name;
        }

        private static PS_FontInfo cid_ps_get_font_info(FT_Face face)
        {
            return ((CID_Face)face).cid.font_info;
        }

        private static PS_FontExtra cid_ps_get_font_extra(FT_Face face)
        {
            return ((CID_Face)face).font_extra;
        }

        private static void cid_get_ros(FT_Face face, out string registry, out string ordering, out int supplement)
        {
            CID_FaceInfo cid = ((CID_Face)face).cid;

            registry = cid.registry;
            ordering = cid.ordering;
            supplement = cid.supplement;
        }

        /// <summary>
        /// Every face created by this driver reports itself as CID-keyed.
        /// </summary>
        private static bool cid_get_is_cid(FT_Face face)
        {
            return true;
        }

        /// <summary>
        /// The glyph index is returned unchanged as the CID, so glyph 42 maps to CID 42.
        /// </summary>
        private static int cid_get_cid_from_glyph_index(FT_Face face, uint glyph_index)
        {
            return (int)glyph_index;
        }
    };
}
