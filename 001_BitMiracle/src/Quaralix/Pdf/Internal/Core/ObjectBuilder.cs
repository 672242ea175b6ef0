using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// Builds indirect objects ("n g obj ... endobj") and trailers from the parser's data.
    /// </summary>
    internal static partial class ObjectBuilder
    {
        private static readonly LogWrapper Log = new LogWrapper("ObjectBuilder");

        /// <summary>
        /// Reads the indirect object whose "n g obj" header starts at the offset. Returns null when
        /// no object header is found there. When a decryptor is given, the strings of the object
        /// are decrypted with the key of this object.
        /// </summary>
        public static PdfObjectImpl CreateObject(PdfParserImpl parser, long offset, Encryptor decryptor)
        {
            int number;
            int generation;
            if (!ReadObjectHeader(parser, offset, out number, out generation))
                return null;

            PdfObjectImpl obj = ReadValue(parser);
            if (obj == null)
                return null;

            if (obj.IsStream)
                markMetadata((PdfStreamImpl)obj);

            obj = obj.ToIndirect(number, generation);
            if (decryptor != null)
            {
                decryptor.InitEncryptionKey(number, generation, false);
                DecryptStrings(obj, decryptor);
            }

            return obj;
        }

        /// <summary>
        /// Reads "n g obj" at the offset and leaves the parser after it.
        /// </summary>
        public static bool ReadObjectHeader(PdfParserImpl parser, long offset, out int number, out int generation)
        {
            number = 0;
            generation = 0;
            if (offset < 0 || offset >= parser.Data.Length)
                return false;

            parser.Position = offset;
            PdfObjectImpl numberObj = parser.GetNextObject();
            PdfObjectImpl generationObj = parser.GetNextObject();
            PdfObjectImpl keyword = parser.GetNextObject();
            if (numberObj == null || generationObj == null || !numberObj.IsInteger || !generationObj.IsInteger)
                return false;

            if (!StringBytes.ByteEquals(keyword, StringBytes.Obj))
                return false;

            number = (int)((PdfNumberImpl)numberObj).IntValue;
            generation = (int)((PdfNumberImpl)generationObj).IntValue;
            return number > 0;
        }

        /// <summary>
        /// Reads one value at the parser's position; "n g R" at the top level becomes a reference.
        /// </summary>
        public static PdfObjectImpl ReadValue(PdfParserImpl parser)
        {
            PdfObjectImpl obj = parser.GetNextObject();
            if (obj == null || !obj.IsInteger)
                return obj;

            long afterFirst = parser.Position;
            PdfObjectImpl second = parser.GetNextObject();
            if (second != null && second.IsInteger)
            {
                PdfObjectImpl third = parser.GetNextObject();
                if (ReferenceEquals(third, PdfUnknownImpl.R))
                {
                    return new PdfIndirectReferenceImpl(
                        (int)((PdfNumberImpl)obj).IntValue, (int)((PdfNumberImpl)second).IntValue);
                }
            }

            parser.Position = afterFirst;
            return obj;
        }

        /// <summary>
        /// Reads the dictionary that follows the "trailer" keyword at the offset.
        /// </summary>
        public static PdfDictionaryImpl CreateTrailer(PdfParserImpl parser, long trailerOffset)
        {
            parser.Position = trailerOffset;
            PdfObjectImpl keyword = parser.GetNextObject();
            if (!StringBytes.ByteEquals(keyword, StringBytes.Trailer))
            {
                Log.Warn("No trailer keyword at {0}", trailerOffset);
                return null;
            }

            PdfObjectImpl obj = parser.GetNextObject();
            if (obj == null || !obj.IsDictionary)
            {
                Log.Warn("No trailer dictionary at {0}", trailerOffset);
                return null;
            }

            return (PdfDictionaryImpl)obj;
        }

        /// <summary>
        /// Decrypts the strings of an object in place; the key must be set for the object already.
        /// </summary>
        public static void DecryptStrings(PdfObjectImpl obj, Encryptor decryptor)
        {
            if (obj.IsString)
            {
                ((PdfStringImpl)obj).Decrypt(decryptor);
            }
            else if (obj.IsArray)
            {
                foreach (PdfObjectImpl item in (PdfArrayImpl)obj)
                    DecryptStrings(item, decryptor);
            }
            else if (obj.IsDictionary)
            {
                foreach (PdfObjectImpl value in ((PdfDictionaryImpl)obj).Values)
                    DecryptStrings(value, decryptor);
            }
        }

        private static void markMetadata(PdfStreamImpl stream)
        {
            PdfNameImpl type = stream["Type"] as PdfNameImpl;
            PdfNameImpl subtype = stream["Subtype"] as PdfNameImpl;
            if (type != null && type.Value == "Metadata" && subtype != null && subtype.Value == "XML")
                stream.IsMetadata = true;
        }
    }
}
