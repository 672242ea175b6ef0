/*
 * Extends ICore with document-level services: output version control, form, info, annotation and
 * colour space factories, fonts and encodings, and navigation views. It also covers pages, the
 * logical structure tree and optional-content layers. Code that holds one IDocument reaches both
 * object storage and these higher-level managers through a single reference.
 */
using System.Collections.Generic;
using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Annotations;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Layers;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal interface IDocument : ICore
    {
        string Id { get; }
        SaveOptionsImpl SaveOptions { get; }
        bool AutoCreateUriActions { get; }
        AcroFormImpl AcroForm { get; }
        InfoImpl Info { get; }
        AnnotationFactory AnnotationFactory { get; }
        ColorSpaceFactory ColorSpaceFactory { get; }

        /// <summary>
        /// GetOutputFormat reports the PDF version to write, and EnsureVersionIs lets code that
        /// uses a feature raise it to a given version.
        /// </summary>
        PdfVersion GetOutputFormat();
        void EnsureVersionIs(PdfVersion version);

        FontsManager GetFontsManager();
        CharacterEncodingManager GetEncodingsManager();
        FontImpl GetUniversalFont();
        ControlTextOptions CreateTextOptions();

        DocumentViewImpl GetDestinationFor(PdfObjectImpl destinationObject);
        DocumentViewImpl CreateView(PageImpl page);
        DocumentViewImpl CreateRemoteView(int pageIndex);
        void RemoveWidget(WidgetImpl widget);
        ImageFramesImpl OpenStreamWithImage(Stream stream);

        /// <summary>
        /// Pages are reachable by index, by their dictionary, or as a sequence of dictionaries, and
        /// GetPageIndex maps a page back to its position.
        /// </summary>
        int GetPageIndex(PageImpl page);
        PageImpl GetPage(int index);
        List<PdfDictionaryImpl> FindPageObjects();
        IEnumerable<PdfDictionaryImpl> GetPageDictionaries();
        PageImpl GetPageForDictionary(PdfDictionaryImpl pageDict);

        /// <summary>
        /// Structure elements are addressed by parent tree index, the number a page stores under
        /// StructParents or an annotation under StructParent.
        /// </summary>
        PdfObjectImpl GetStructureElement(int parentTreeIndex);
        void RemoveStructureElement(int parentTreeIndex);

        LayersConfiguration GetDefaultLayersConfig();
        LayerImpl GetLayerWithName(string name);
    }
}
