// Stand-in for the managed FreeType port's FT_Outline and FT_Outline_Funcs (namespace
// BitMiracle.FreeType.Classic): the outline in a libfreetype6 glyph slot, walked by FreeType's
// FT_Outline_Decompose, which calls back into the managed functions.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.FreeType.Classic
{
    public delegate int FT_Outline_MoveToFunc(FT_Vector to, object user);

    public delegate int FT_Outline_LineToFunc(FT_Vector to, object user);

    public delegate int FT_Outline_ConicToFunc(FT_Vector control, FT_Vector to, object user);

    public delegate int FT_Outline_CubicToFunc(FT_Vector control1, FT_Vector control2, FT_Vector to, object user);

    /// <summary>
    /// The functions FT_Outline_Decompose calls for each contour start, line, quadratic and cubic
    /// arc. A nonzero return stops the walk, and FT_Outline_Decompose returns that value. Points
    /// are shifted left by shift bits and then moved by delta.
    /// </summary>
    public partial class FT_Outline_Funcs
    {
        public FT_Outline_Funcs(FT_Outline_MoveToFunc moveTo, FT_Outline_LineToFunc lineTo,
            FT_Outline_ConicToFunc conicTo, FT_Outline_CubicToFunc cubicTo, int shift, int delta)
        {
            MoveTo = moveTo;
            LineTo = lineTo;
            ConicTo = conicTo;
            CubicTo = cubicTo;
            Shift = shift;
            Delta = delta;
        }

        public FT_Outline_MoveToFunc MoveTo { get; }

        public FT_Outline_LineToFunc LineTo { get; }

        public FT_Outline_ConicToFunc ConicTo { get; }

        public FT_Outline_CubicToFunc CubicTo { get; }

        public int Shift { get; }

        public int Delta { get; }
    }

    public partial class FT_Outline
    {
        private readonly FT_Face m_face;
        private readonly IntPtr m_slot;

        internal FT_Outline(FT_Face face, IntPtr slot)
        {
            m_face = face;
            m_slot = slot;
        }

        /// <summary>
        /// Walks the outline, calling the functions for each segment in turn. Returns 0, FreeType's
        /// error code, or the first nonzero value a function returned. An exception thrown by a
        /// function stops the walk and is thrown again here.
        /// </summary>
        public int FT_Outline_Decompose(FT_Outline_Funcs funcs, object user)
        {
            m_face.checkOpen();

            Exception failure = null;
            FreeTypeNative.MoveToFunc moveTo = delegate(ref NativeVector to, IntPtr u)
            {
                FT_Vector t = toVector(to);
                return call(ref failure, () => funcs.MoveTo(t, user));
            };
            FreeTypeNative.MoveToFunc lineTo = delegate(ref NativeVector to, IntPtr u)
            {
                FT_Vector t = toVector(to);
                return call(ref failure, () => funcs.LineTo(t, user));
            };
            FreeTypeNative.ConicToFunc conicTo = delegate(ref NativeVector control, ref NativeVector to, IntPtr u)
            {
                FT_Vector c = toVector(control);
                FT_Vector t = toVector(to);
                return call(ref failure, () => funcs.ConicTo(c, t, user));
            };
            FreeTypeNative.CubicToFunc cubicTo = delegate(ref NativeVector control1, ref NativeVector control2,
                ref NativeVector to, IntPtr u)
            {
                FT_Vector c1 = toVector(control1);
                FT_Vector c2 = toVector(control2);
                FT_Vector t = toVector(to);
                return call(ref failure, () => funcs.CubicTo(c1, c2, t, user));
            };

            NativeOutlineFuncs native = new NativeOutlineFuncs();
            native.move_to = Marshal.GetFunctionPointerForDelegate(moveTo);
            native.line_to = Marshal.GetFunctionPointerForDelegate(lineTo);
            native.conic_to = Marshal.GetFunctionPointerForDelegate(conicTo);
            native.cubic_to = Marshal.GetFunctionPointerForDelegate(cubicTo);
            native.shift = funcs.Shift;
            native.delta = funcs.Delta;

            IntPtr outline = m_slot + (int)Marshal.OffsetOf(typeof(NativeGlyphSlotRec), "outline");
            int error = FreeTypeNative.FT_Outline_Decompose(outline, ref native, IntPtr.Zero);

            GC.KeepAlive(moveTo);
            GC.KeepAlive(lineTo);
            GC.KeepAlive(conicTo);
            GC.KeepAlive(cubicTo);

            if (failure != null)
                throw failure;

            return error;
        }

        private static FT_Vector toVector(NativeVector v)
        {
            return new FT_Vector((int)v.x, (int)v.y);
        }

        /// <summary>
        /// Runs a managed function for FreeType. An exception must not cross the native frames, so
        /// it is kept and the walk is stopped with a nonzero value.
        /// </summary>
        private static int call(ref Exception failure, Func<int> function)
        {
            try
            {
                return function();
            }
            catch (Exception e)
            {
                failure = e;
                return -1;
            }
        }
    }
}
