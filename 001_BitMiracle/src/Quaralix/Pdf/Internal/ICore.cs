/*
 * Core services shared by PDF object code: streams created from a capacity, bytes, a file or
 * another stream, and a registry of indirect objects keyed by object number. It also resolves
 * objects into typed dictionaries, arrays, numbers, names, strings, booleans and streams. Stream
 * decoders and decoded streams can be kept, and errors are reported through OnError. Callers
 * register an object before it is looked up by number, and they mark it as modified after changing
 * it.
 */
using System;
using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal interface ICore : IDisposable
    {
        IPdfStreamProvider StreamProvider { get; }

        byte[] GetCopyBuffer();
        Stream CreateStream(int capacity);
        Stream CreateStream(byte[] bytes);
        Stream CreateStream(string fileName);
        Stream CreateStream(Stream stream);

        /// <summary>
        /// Objects are addressed by their PDF object number, the first number of an indirect
        /// reference such as 12 0 R.
        /// </summary>
        bool HasObjectWithNumber(int no);
        PdfObjectImpl GetObject(int no);
        void Register(PdfObjectImpl obj);
        void UnRegister(PdfObjectImpl obj);
        void MarkAsModified(PdfObjectImpl obj);

        PdfObjectImpl GetDirectObject(PdfObjectImpl obj);
        T GetObject<T>(PdfObjectImpl obj) where T : PdfObjectImpl;
        PdfDictionaryImpl GetIndirectDictionary(PdfObjectImpl obj, string name);
        PdfDictionaryImpl GetDictionary(PdfObjectImpl obj);
        PdfDictionaryImpl GetRequiredDictionary(PdfObjectImpl obj);
        PdfStreamImpl CreateAndRegisterStream(Stream contents);
        PdfStreamImpl GetStream(PdfObjectImpl obj);
        /// <summary>
        /// Reads stream data by object number and generation, starting at a byte offset and running
        /// for a given length.
        /// </summary>
        Stream GetStream(int objectNumber, int generation, long streamOffset, int length, bool isMetadata);
        PdfArrayImpl GetArray(PdfObjectImpl obj);
        PdfNumberImpl GetNumber(PdfObjectImpl obj);
        PdfNameImpl GetName(PdfObjectImpl obj);
        PdfStringImpl GetString(PdfObjectImpl obj);
        PdfBooleanImpl GetBool(PdfObjectImpl obj);

        /// <summary>
        /// Decoders and decoded streams are kept per object number, so a later request for the same
        /// stream can reuse them.
        /// </summary>
        StreamDecoder GetStreamDecoder(int objNumber);
        void KeepStreamDecoder(int objNumber, StreamDecoder decoder);
        Stream KeepDecodedStream(Stream decoded);

        void OnError(string message);
    }
}
