using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// Constructs an object stream.
    /// </summary>
    /// <remarks>See PDF 32000-1:2008, 7.5.7 Object Streams.</remarks>
    internal class ObjectStreamBuilder
    {
        /// <summary>
        /// The stream dictionary.
        /// </summary>
        private readonly PdfStreamImpl m_dictionaryStream;

        /// <summary>
        /// The collection of objects.
        /// </summary>
        private readonly Dictionary<int, ObjectInfo> m_infos = new Dictionary<int, ObjectInfo>();

        /// <summary>
        /// Offset of the first object.
        /// </summary>
        private int m_offsetForFirstObject;

        /// <summary>
        /// Intermediate stream for objects.
        /// </summary>
        private Stream m_intermediateStream;

        /// <summary>
        /// The stream registers this builder with its stream object, so the object stream's content
        /// is produced by this builder rather than taken from the source stream.
        /// </summary>
        public ObjectStreamBuilder(Stream stream)
        {
            m_dictionaryStream = PdfStreamImpl.FromStream(stream);
            m_dictionaryStream.SetObjectStream(this);
        }

        /// <summary>
        /// Gets ID of the stream dictionary.
        /// </summary>
        public int StreamId => m_dictionaryStream.ID;

        public void RegisterUsing(ICore provider)
        {
            provider.Register(m_dictionaryStream);
        }

        public int AddObject(PdfObjectImpl obj, SaveContext context)
        {
            if (m_intermediateStream == null)
                m_intermediateStream = context.Provider.CreateStream(0);

            // Offsets are keyed by the mapped number, so adding two objects that map to the same
            // number makes the dictionary Add throw.
            int id = context.Mapper(obj.ID);

            // The offset is relative to the start of the object data, which the header later
            // prefixes; the First entry accounts for that shift.
            long offset = m_intermediateStream.Position;

            // Context settings are swapped for the write and put back afterwards; if obj.Write
            // throws, they stay switched to the intermediate stream.
            Stream originalStream = context.Stream;
            context.Stream = m_intermediateStream;
            Encryptor originalEncryptor = context.Encryptor;
            context.Encryptor = null;     // objects from object streams must be never encrypted
            bool originalWithFormatting = context.WithFormatting;
            context.WithFormatting = false;

            obj.Write(context);
            // The trailing space separates this object from the next one written into the same
            // data.
            StreamUtils.WriteAscii(context.Stream, " ");

            context.Stream = originalStream;
            context.Encryptor = originalEncryptor;
            context.WithFormatting = originalWithFormatting;

            m_infos.Add(id, new ObjectInfo(id, offset));
            // The returned value is the object's index within this stream; it counts every object
            // added so far, so the first call returns 0.
            return m_infos.Count - 1;
        }

        public void Write(SaveContext context)
        {
            prepareForWrite(context.Provider);
            context.WriteObject(m_dictionaryStream);
        }

        /// <summary>
        /// Prepares to write the constructed object stream.
        /// </summary>
        private void prepareForWrite(ICore provider)
        {
            // The header of "number offset" pairs is written first, then the collected object data
            // is copied after it.
            Stream stream = provider.CreateStream(0);
            SaveContext context = new SaveContext();
            context.Stream = stream;
            bool first = true;
            // Pairs are written in the order of the dictionary's values, which must match the
            // order of the indices handed out by AddObject.
            foreach (ObjectInfo info in m_infos.Values)
            {
                if (!first)
                    stream.WriteByte((byte)' ');

                PdfNumberImpl addend = new PdfIntNumberImpl(info.Number);
                addend.Write(context);

                stream.WriteByte((byte)' ');

                PdfNumberImpl offset = new PdfIntNumberImpl(info.Offset);
                offset.Write(context);

                first = false;
            }

            // A space ends the header, so an object that starts with a digit is not read as part
            // of the last offset: for pairs "12 0 15 40" First is 11.
            stream.WriteByte((byte)' ');
            m_offsetForFirstObject = (int)stream.Position;

            StreamUtils.WriteTo(provider.GetCopyBuffer(), m_intermediateStream, stream);

            m_dictionaryStream.AddName("Type", "ObjStm");
            m_dictionaryStream.AddNumber("N", m_infos.Count);
            m_dictionaryStream.AddNumber("First", m_offsetForFirstObject);

            // Filter.None is passed here, so the stream content is set without compression by this
            // call.
            m_dictionaryStream.SetStream(provider, stream, Filter.None);
        }
    }
}
