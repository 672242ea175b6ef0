/*
 * Lists internal PatternImpl objects and exposes them as a public PdfCollection<PdfPattern>
 * through MappingUtils.MapList. MapList is given PdfPattern.ToPublic and ToInternal to convert
 * items, and a weak reference field for the public wrapper.
 */
using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class PatternCollection : List<PatternImpl>
    {
        private WeakReference m_public;

        public PdfCollection<PdfPattern> Public
        {
            get
            {
                return MappingUtils.MapList(
                    this as List<PatternImpl>,
                    PdfPattern.ToPublic,
                    PdfPattern.ToInternal,
                    impl => { return new PdfCollection<PdfPattern>(impl); },
                    ref m_public);
            }
        }
    }
}
