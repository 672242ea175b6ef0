using System;
using System.Diagnostics;

namespace BitMiracle.FreeType.Classic.Internal
{
    /// <summary>
    /// Trace levels are all zero unless changed, so FT_TRACE prints nothing by default.
    /// </summary>
    internal static class FreeTypeDebug
    {
        [Conditional("DEBUG")]
        public static void ft_debug_init()
        {
            for (int i = 0; i < ft_trace_levels.Length; i++)
                ft_trace_levels[i] = 0;
        }

        /*************************************************************************
        *
        * <Function>
        *    FT_ERROR
        *
        * <Description>
        *    This function is used to print _always_, that is, even in non-debug 
        *    modes.  It is always active.  It must _only_ be used to print
        *    error messages.
        */
        public static void FT_ERROR(string format, params object[] args)
        {
            Console.Write(format, args);
        }

        /*************************************************************************
        *
        * <Function>
        *    FT_TRACE
        *
        * <Description>
        *    This function is used for tracing.  It is only active in debug
        *    builds and prints when the component's trace level is at least
        *    the given level.
        *
        */
        [Conditional("DEBUG")]
        public static void FT_TRACE(FT_Trace component, int level, string format, params object[] args)
        {
            // The component value must be below 89, the size of ft_trace_levels, or the indexing
            // throws.
            if (ft_trace_levels[(int)component] >= level)
                Console.Write(format, args);
        }

        private static int[] ft_trace_levels = new int[89];
    }
}
