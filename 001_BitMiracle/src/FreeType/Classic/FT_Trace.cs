using System;

namespace BitMiracle.FreeType.Classic
{
	/* FreeType 2 trace component list. */
	/*************************************************************************/
	/*************************************************************************/
	/*****                                                               *****/
	/*****           L I S T   O F   T R A C E D   C O M P O N E N T S   *****/
	/*****                                                               *****/
	/*************************************************************************/
	/*************************************************************************/

	internal enum FT_Trace
	{
		/// <summary>
		/// Values are implicit and sequential from zero, so inserting or removing a member
		/// renumbers every member after it.
		/// </summary>
		trace_any,
		trace_calc,   /* calculations        (ftcalc.c)   */
		trace_memory, /* memory manager      (ftobjs.c)   */
		trace_stream, /* stream manager      (ftstream.c) */
		trace_io,
		trace_list, /* list management     (ftlist.c)   */
		trace_init, /* initialization      (ftinit.c)   */

		trace_objs,    /* base objects        (ftobjs.c)   */
		trace_outline, /* outline management  (ftoutln.c)  */
		trace_glyph,
		trace_gloader, /* glyph loader        (ftgloadr.c) */
		trace_raster,  /* monochrome rasterer (ftraster.c) */
		trace_smooth,  /* anti-aliasing raster(ftgrays.c)  */

		trace_mm,      /* MM driver base      (ftmmgr.c)   */
		trace_raccess, /* resource fork accessor (ftrfork.c) */

		trace_synth,

		trace_cache,   /* cache objects       (ftcbasic.c) */

		trace_sfdriver, /* scalable font drivers */
		trace_sfobjs,

		trace_ttcmap, /* truetype tables     (tt*.c)      */
		trace_ttkern,
		trace_ttload,
		trace_ttmtx,
		trace_ttpost,
		trace_ttsbit,
		trace_ttbdf,

		trace_ttdriver,
		trace_ttgload,  /* truetype glyph loader (ttgload.c) */
		trace_ttinterp, /* TrueType bytecode interpreter */
		trace_ttobjs,
		trace_ttpload,  /* TrueType data/program loader (ttpload.c) */

		trace_ttgxvar, /* TrueType GX var (ttgxvar.c) */

		trace_t1afm,
		trace_t1driver,
		trace_t1gload, /* Type 1 glyph loader (t1gload.c)      */
		trace_t1hint,  /* Type 1 hinter (t1hint.c)             */
		trace_t1load,  /* Type 1 data/program loader (t1load.c) */
		trace_t1objs,
		trace_t1parse,  /* Type 1 token parser (t1parse.c)      */
		trace_t1decode, /* Type 1 decoder (t1decode.c)          */

		trace_psobjs, /* postscript helper module (psobjs.c)  */
		trace_psconv,
		trace_pshrec,  /* pshinter recorder (pshrec.c)         */
		trace_pshalgo1,
		trace_pshalgo2,

		trace_cffdriver,
		trace_cffgload, /* CFF glyph loader (cffgload.c)          */
		trace_cffload,
		trace_cffobjs,
		trace_cffparse, /* CFF token parser (cffparse.c)          */

		trace_t42, /* Type 42 font data/program loader (t42load.c) */

		trace_cidafm,
		trace_ciddriver,
		trace_cidgload, /* CID glyph loader (cidgload.c)         */
		trace_cidload,
		trace_cidobjs,
		trace_cidparse, /* CID token parser (cidparse.c)         */

		trace_winfnt,   /* Windows FONT/FNT font driver (winfnt.c) */
		trace_pcfdriver,
		trace_pcfread,
		trace_bdfdriver,
		trace_bdflib,

		trace_pfr, /* PFR files reader (pfrsbit.c, pfrload.c) */

		trace_otvmodule,
		trace_otvcommon,
		trace_otvbase,
		trace_otvgdef,
		trace_otvgpos,
		trace_otvgsub,
		trace_otvjstf,
		trace_otvmath,

		trace_gxvmodule,
		trace_gxvcommon,
		trace_gxvfeat,
		trace_gxvmort,
		trace_gxvmorx,
		trace_gxvbsln,
		trace_gxvjust,
		trace_gxvkern,
		trace_gxvopbd,
		trace_gxvtrak,
		trace_gxvprop,
		trace_gxvlcar,

		trace_afmodule,
		trace_afhints,
		trace_afcjk, // the auto-fitter
		trace_aflatin,
		trace_aflatin2, // the auto-fitter
		trace_afwarp,

		/// <summary>
		/// Keep this last: its value equals the number of categories before it, which makes it
		/// usable as a count or array length.
		/// </summary>
		trace_count /* this must be last! */
	}
}
