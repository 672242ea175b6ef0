/*
 * Reads an FDF stream into a private core: loads every object listed in its xref, locates the
 * trailer, then follows /Root to the /FDF dictionary and its /Fields array. All loaded objects are
 * then copied into the caller's core with new IDs, references are rewritten to the new IDs, and
 * the field dictionaries are returned. A missing trailer, /Root or /FDF throws
 * CannotParseFdfException; a missing /Fields returns an empty array and copies nothing. Dispose
 * releases the private core.
 */
using System;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fdf
{
	internal class FdfReader : IDisposable
	{
		private static readonly LogWrapper Log = new LogWrapper("FdfReader");

		private FdfCore m_core;
		private PdfParserImpl m_parser;

		public void Dispose()
		{
			if (m_core != null)
			{
				m_core.Dispose();
				m_core = null;
			}
		}

		public PdfDictionaryImpl[] Parse(ICore core, System.IO.Stream fdfData)
		{
			// The stream has to be seekable, since its Length and Position are used below.
			if (fdfData == null || fdfData.Length == 0)
				throw new PdfException("Can't read the stream. Stream is null or empty.");

			// Parser and private core report problems through the caller's error handler.
			m_parser = new PdfParserImpl(fdfData, core.OnError);
			m_core = new FdfCore(m_parser, core.OnError);
			PdfDictionaryImpl trailer = parseObjects(core, fdfData);
			PdfDictionaryImpl root = m_core.GetDictionary(trailer["Root"]);
			if (root == null)
			{
				Log.Warn("FDF document trailer doesn't contain required /Root entry.");
				throw new CannotParseFdfException("Unexpected FDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
			}

			PdfDictionaryImpl fdf = m_core.GetDictionary(root["FDF"]);
			if (fdf == null)
			{
				Log.Warn("FDF document catalog doesn't contain required /FDF entry.");
				throw new CannotParseFdfException("Unexpected FDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
			}

			PdfArrayImpl fields = m_core.GetArray(fdf["Fields"]);
			if (fields == null)
			{
				// This is not an issue. /Fields entry is optional.
				return new PdfDictionaryImpl[0];
			}

			// Objects are copied into the caller's core before the field dictionaries are read and
			// returned.
			appendObjectsTo(core);
			return parseFields(fields);
		}

		private PdfDictionaryImpl parseObjects(ICore core, System.IO.Stream fdfData)
		{
			// Only the last 1024 bytes or fewer are searched: a 300-byte stream is read whole from
			// position 0, while a 5000-byte stream is read from byte 3976 to its end.
			byte[] buffer = new byte[Math.Min(fdfData.Length, 1024)];
			fdfData.Position = fdfData.Length - buffer.Length;
			fdfData.Read(buffer, 0, buffer.Length);

			// 1024 is enough to found trailer near the end.
			long trailerOffset = Utils.IndexOf(buffer, StringBytes.Trailer, buffer.Length, true);
			// The search runs backwards through the tail, so the last trailer keyword in it is the
			// one used.
			if (trailerOffset < 0)
			{
				Log.Warn("Trailer not found in the FDF document.");
				throw new CannotParseFdfException("Unexpected FDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
			}

			// Each used xref entry is built from its offset and stored under its number; streams
			// are prepared against the private core so their data can be read later.
			var seeker = new TopDownParser(m_parser);
			XRefSection xref = seeker.Parse(core);
			XRefSection.EntryProcessor processor = (i, entry) =>
			{
				PdfObjectImpl obj = ObjectBuilder.CreateObject(m_parser, entry.Offset, null);
				if (obj.IsStream)
				{
					PdfStreamImpl stream = (PdfStreamImpl)obj;
					stream.PrepareStream(m_core);
				}

				m_core.AddObject(i, obj);
			};

			xref.ForEachUsedEntry(processor);

			// Turns the buffer-relative hit into a file offset: for a 5000-byte stream and a hit
			// at 900, the trailer starts at 3976 + 900 = 4876.
			trailerOffset = fdfData.Length - buffer.Length + trailerOffset;
			return ObjectBuilder.CreateTrailer(m_parser, trailerOffset);
		}

		private void appendObjectsTo(ICore dest)
		{
			// Gathers every indirect reference held by the copied objects so they can be
			// renumbered once all new IDs are known.
			IndirectObjects links = new IndirectObjects(false);
			var mapping = new System.Collections.Generic.Dictionary<int, int>();
			
			m_core.ForEachObject(obj =>
			{
				obj.GetIndirectReferences(links);
				int oldId = obj.ID;
				// Register gives the object its ID in the destination core, which is read back
				// below to build the old-to-new ID map.
				obj.SetId(-1);
				dest.Register(obj);

				if (obj.IsStream)
				{
					var stream = obj as PdfStreamImpl;
					// Stream data is moved from the private core to the destination so it stays
					// readable after this reader is disposed.
					stream.MigrateStream(m_core, dest);
				}

				mapping.Add(oldId, obj.ID);
			});

			// fix IDs for references
			foreach (var reference in links.Objects)
			{
				int newId;
				mapping.TryGetValue(reference.ID, out newId);
				reference.SetId(newId);
			}
		}

		private PdfDictionaryImpl[] parseFields(PdfArrayImpl fields)
		{
			var result = new PdfDictionaryImpl[fields.Count];
			for (int i = 0; i < fields.Count; i++)
				result[i] = m_core.GetDictionary(fields[i]);

			return result;
		}
	}
}
