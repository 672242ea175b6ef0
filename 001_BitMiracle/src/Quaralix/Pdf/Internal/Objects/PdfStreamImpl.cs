/*
 * Models a PDF stream object: a dictionary whose entries describe a body held in m_stream. That
 * body is either loaded lazily from the source file at m_streamOffset or supplied by a caller.
 * PrepareStream pulls the raw bytes from the ICore provider when needed, and decodeStream runs the
 * Filter chain and caches the resulting StreamDecoder by object ID in the provider. SetStream and
 * ShallowAssign clear that cache, so a stale decoded body is not reused. On save, Write either
 * re-encodes the body (decoding, Flate-compressing or encrypting it into a temporary stream) or
 * copies it as is, and keeps the Length entry matching the bytes written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	internal class PdfStreamImpl : PdfDictionaryImpl
	{
		private static readonly LogWrapper Log = new LogWrapper("PdfStreamImpl");

		/// <summary>
		/// Body bytes as stored, still encoded by their filters; null until PrepareStream loads
		/// them or a setter assigns them.
		/// </summary>
		private Stream m_stream;
		/// <summary>
		/// Offset of the body in the source file. -1 means no body was ever assigned, and 0 is set
		/// when a caller supplies a stream. PrepareStream reads from the provider only when this is
		/// non-negative and m_stream is null.
		/// </summary>
		private long m_streamOffset;
		/// <summary>
		/// When set, prepareToWrite skips compressStream, so the existing filters and encoding are
		/// written unchanged.
		/// </summary>
		private bool m_doNotChangeCompressionUponWrite;
		private bool m_isMetadata;
		private ObjectStreamBuilder m_objectStream;

		/// <summary>
		/// Creates new empty stream
		/// </summary>
		/// <remarks>
		/// <para>Previously this object was a PdfDictionary descendant. So this function was called PdfStream(). 
		/// This behaviour was too confused.
		/// </para>
		/// <para>Perfomance penalty in comparison with PdfDictionary class is very small
		/// because PdfStream constructor does not allocate a buffer for stream data.
		/// </para>
		/// </remarks>
		public PdfStreamImpl()
			: this(-1)
		{
			// A new empty stream starts with Length 0, so its dictionary is complete before any
			// body is set.
			AddNumber(KnownNames.Length, 0);
		}

		public PdfStreamImpl(long streamOffset)
		{
			m_streamOffset = streamOffset;
		}

		/// <summary>
		/// Stream objects cannot be stored inside object streams, so this is false whatever the
		/// base flag says.
		/// </summary>
		public override bool MayBeUsedInObjectStreams
		{
			get { return false; }
		}

		public override ObjectStreamBuilder ObjectStream
		{
			get { return m_objectStream; }
		}

		public override bool IsStream
		{
			get { return true; }
		}

		public bool IsMetadata
		{
			get { return m_isMetadata; }
			set { m_isMetadata = value; }
		}

		///<summary>
		/// Creates new stream from given stream
		/// </summary>
		/// <param name="stream">source stream</param>
		/// <returns>New PDF stream</returns>
		/// <remarks>
		/// <para>Previously this method was a PdfStream constructor.
		/// This behaviour was too confused!
		/// </para>
		/// </remarks>
		public static PdfStreamImpl FromStream(Stream stream)
		{
			// Passing a null provider to SetStream works here because SetStream uses the provider
			// only when ID > 0, and a freshly created object has ID -1.
			PdfStreamImpl result = new PdfStreamImpl(-1);
			result.AddNumber(KnownNames.Length, 0);
			result.SetStream(null, stream, Filter.None);
			return result;
		}

		public void SetDoNotChangeCompressionUponWrite(bool doNotChange)
		{
			m_doNotChangeCompressionUponWrite = doNotChange;
			SetModified();
		}

		public bool IsEqualTo(PdfStreamImpl otherStream, ICore provider, ICore otherProvider)
		{
			// Both bodies are loaded first and then compared byte for byte as stored, not decoded.
			PrepareStream(provider);
			otherStream.PrepareStream(otherProvider);
			return StreamUtils.StreamsAreEqual(m_stream, otherStream.m_stream);
		}

		/// <summary>
		/// Calculates hashcode from stream bytes.
		/// </summary>
		/// <param name="provider">The PDF core.</param>
		/// <returns>
		/// The hash code.
		/// </returns>
		/// <remarks>
		/// Note 1: This function not clone a stream.
		/// Note 2: This function may modify stream (changes filters and decode params).
		/// Because of this fact it is not used in IndirectReferenceEqualityComparer class.
		/// Otherwise <see cref="GetHashCode"/> function can't be redeclared here.
		/// </remarks>
		public override int CalculateHashCode(ICore provider)
		{
			// Combines the dictionary hash with every decoded byte using the 17/23 multiply-add
			// scheme. For a dictionary hash h and body bytes {1,2}, the result is
			// ((17*23+h)*23+1)*23+2, with int overflow wrapping in the default unchecked context.
			int hash = 17;
			hash = hash * 23 + base.CalculateHashCode(provider);

			// Decoding may cache a StreamDecoder in the provider. Reading here moves that stream's
			// position, which decodeStream rewinds to 0 the next time the cached decoder is used.
			Stream stream = GetDecodedStream(provider);

			byte[] buffer = new byte[1024 * 2];
            int bytesRead;
            while((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < bytesRead; ++i)
				{
                    byte b = buffer[i];
                    hash = hash * 23 + b;
				}
			}

			return hash;
		}

		public Stream GetDecodedStream(ICore provider)
		{
			// Returns the decoder output when a Filter entry exists, otherwise the raw body. When
			// there is no body at all, an empty provider stream is returned instead of null.
			PrepareStream(provider);

			StreamDecoder sd = decodeStream(provider);
			if (sd != null)
				return sd.Stream;

			if (m_stream == null)
			{
				return provider.CreateStream(0);
			}

			return m_stream;
		}

		/// <summary>
		/// Returns a decoded copy of this stream.
		/// </summary>
		/// <param name="provider">PDF core provider.</param>
		/// <param name="decodeParams">If not <see langword="null"/> will contain DecodeParams for the stream.</param>
		/// <returns>A decoded copy of this stream</returns>
		public PdfStreamImpl GetDecodedCopy(ICore provider, out PdfDictionaryImpl decodeParams)
		{
			PrepareStream(provider);

			StreamDecoder sd = decodeStream(provider);

			Stream streamToUse;
			List<PdfNameImpl> filters;
			List<PdfObjectImpl> decodeParmsList;
			// When a decoder ran, the copy takes its Filter and DecodeParms from the decoder's
			// lists; otherwise it keeps this stream's own lists.
			if (sd != null)
			{
				streamToUse = sd.Stream;
				filters = sd.Filters;
				decodeParmsList = sd.DecodeParams;
			}
			else
			{
				streamToUse = m_stream ?? provider.CreateStream(0);
				filters = getFilterList(provider);
				decodeParmsList = getDecodeParamsList(provider);
			}

			// The stream is rewound before being wrapped. The copy references this same Stream
			// instance rather than duplicating its bytes.
			streamToUse.Position = 0;
			PdfStreamImpl res = PdfStreamImpl.FromStream(streamToUse);
			res.setFilterValue(filters);
			res.setDecodeParmsValue(decodeParmsList);

			// Only the first DecodeParms entry is reported, and only when it is a dictionary. A
			// PdfNullImpl placeholder or an empty list gives null.
			if (decodeParmsList.Count > 0 && decodeParmsList[0].IsDictionary)
				decodeParams = (PdfDictionaryImpl)decodeParmsList[0];
			else
				decodeParams = null;

			return res;
		}

		public void SetStream(ICore provider, Stream stream, PdfObjectImpl filter)
		{
			// Replaces the body and resets Length to the new byte count. A null stream sets the
			// offset to -1 and Length to 0. The old Filter entry is always removed, and
			// DecodeParms is removed too when no filter is given.
			m_stream = stream;
			if (stream == null)
			{
				m_streamOffset = -1;
				AddNumber(KnownNames.Length, 0);
			}
			else
			{
				m_streamOffset = 0;
				AddNumber(KnownNames.Length, m_stream.Length);
			}

			RemoveItem(KnownNames.Filter);
			if (filter == null)
				RemoveItem(KnownNames.DecodeParms);
			else
				Add(KnownNames.Filter, filter);

			// Clears any cached decoder for this object, so later reads decode the new body rather
			// than the old one. The provider must be non-null whenever ID > 0.
			if (ID > 0)
				provider.KeepStreamDecoder(ID, null);

			SetModified();
		}

		public Stream SetExpandableStream(ICore provider, Stream stream)
		{
			if (stream is StreamPortionWrapper)
			{
				// Some codec's implementations can't work with StreamPortion instances.
				// I don't want to have a lot of checking code for such streams (overhead while check).
				// So I just create new stream and copy portion into it.
				Stream newStream = provider.CreateStream((int)stream.Length);
				StreamUtils.WriteTo(provider.GetCopyBuffer(), stream, newStream);
				stream = newStream;
			}

			SetStream(provider, stream, null);
			// Returns m_stream, which is the new copy rather than the argument when a stream
			// portion was copied.
			return m_stream;
		}

		public void SetStream(ICore provider, Stream stream, Filter filter)
		{
			// Filter.None means no Filter entry. Any other value becomes a name built from
			// filter.ToString() without escape processing.
			if (filter == Filter.None)
				SetStream(provider, stream, null);
			else
				SetStream(provider, stream, PdfNameImpl.CreateFromRawValue(filter.ToString()));
		}

		public void SetObjectStream(ObjectStreamBuilder stream)
		{
			m_objectStream = stream;
			SetModified();
		}

		public void ShallowAssign(ICore provider, PdfStreamImpl obj)
		{
			// Dictionary entries are copied first, and then the body is shared. The other stream
			// is loaded so its m_stream is populated, and both objects then reference the same
			// Stream instance.
			ShallowAssign(obj);

			obj.PrepareStream(provider);
			m_stream = obj.m_stream;
			m_streamOffset = obj.m_streamOffset;
			m_doNotChangeCompressionUponWrite = obj.m_doNotChangeCompressionUponWrite;
			if (ID > 0)
				provider.KeepStreamDecoder(ID, null);

			SetModified();
		}

		public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
		{
			// The body is loaded from the source provider and its bytes are copied into a stream
			// owned by the target provider, so the clone does not share storage with this object.
			// Unlike the other object types, copiedObjects must not be null here.
			PrepareStream(copiedObjects.Source);

			Stream newStream = copiedObjects.TargetProvider.CreateStream(m_stream != null ? (int)m_stream.Length : 0);
			if (m_stream != null)
				StreamUtils.WriteTo(copiedObjects.Source.GetCopyBuffer(), m_stream, newStream);
			PdfStreamImpl obj = PdfStreamImpl.FromStream(newStream);
			// Registering the clone before Assign lets any reference back to this object, met
			// while copying entries, map to the clone.
			if (Indirect)
				copiedObjects.Add(ID, obj);

			// Assign copies this object's dictionary entries onto the clone. The two fields set
			// after it are not dictionary entries, so they are copied by hand.
			obj.Assign(this, copiedObjects);
			obj.m_doNotChangeCompressionUponWrite = m_doNotChangeCompressionUponWrite;
			obj.m_isMetadata = m_isMetadata;

			SetModified();
			return obj;
		}

		/// <summary>
		/// Each filter name is mapped through KnownFilters.FromString. A missing Filter entry gives
		/// an empty list and therefore false.
		/// </summary>
		public bool ContainsFilter(ICore provider, Filter filter)
		{
			List<PdfNameImpl> filters = getFilterList(provider);
			foreach (PdfNameImpl filterName in filters)
			{
				Filter fl = KnownFilters.FromString(filterName.Value);
				if (fl == filter)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gives Filter.None when there is no Filter entry. For an array of filters, the first
		/// element is used.
		/// </summary>
		public Filter GetFirstFilter(ICore provider)
		{
			List<PdfNameImpl> filters = getFilterList(provider);
			if (filters.Count == 0)
				return Filter.None;

			return KnownFilters.FromString(filters[0].Value);
		}

		/// <summary>
		/// Writes this object to specified save context.
		/// </summary>
		/// <param name="context">The save context.</param>
		public override void Write(SaveContext context)
		{
			// For WriteUnEncrypted streams the encryptor is saved and cleared, so prepareToWrite
			// produces plain bytes. It is restored right after the body is prepared.
			Encryptor currentEncryptor = context.Encryptor;

			if (WriteUnEncrypted)
				context.Encryptor = null;

			// A negative offset means no body was ever assigned, so an empty body is used.
			if (m_streamOffset < 0)
			{
				// it is new stream on new memory
				m_stream = context.Provider.CreateStream(0);
			}

			Stream streamToWrite = prepareToWrite(context);
			context.Encryptor = currentEncryptor;
			// A non-null result already holds the framed body (possibly compressed or encrypted),
			// and Length has been updated, so the dictionary is written first and the result is
			// copied after it.
			if (streamToWrite != null)
			{
				base.Write(context);
				StreamUtils.WriteTo(context.Provider.GetCopyBuffer(), streamToWrite, context.Stream);
				streamToWrite = null;
			}
			else
			{
				// It is just large stream
				bool wasPreparedAlready = m_stream != null;
				// When no re-encoding is needed, the body is copied unchanged. If it had to be
				// loaded only for this write, it is released afterwards, which returns the object
				// to its lazily loaded state.
				if (!wasPreparedAlready)
					PrepareStream(context.Provider);

				// Length is written as part of the dictionary, so it is corrected to the body size
				// before base.Write.
				updateStreamLength(context, (int)m_stream.Length);
				base.Write(context);
				writeStream(context.Provider, m_stream, context.Stream, null);

				if (!wasPreparedAlready)
					m_stream = null;
			}
		}

		public void MigrateStream(ICore provider, ICore destProvider)
		{
			// Copies the current body into a stream created by destProvider and switches to that
			// stream. m_stream must already be loaded.
			Stream destStream = destProvider.CreateStream((int)m_stream.Length);
			StreamUtils.WriteTo(provider.GetCopyBuffer(), m_stream, destStream);
			m_stream = destStream;
		}

		/// <summary>
		/// Prepares internal stream to be read from.
		/// </summary>
		/// <remarks>
		/// After the operation m_stream field will not be <see langword="null"/>
		/// </remarks>
		public void PrepareStream(ICore provider)
		{
			// Does nothing when the body is already present or when there is no file body. The
			// length comes from the Length entry, which may be indirect and is resolved through
			// the provider.
			if (m_stream != null || m_streamOffset < 0)
				return;

			int length = getStreamLength(provider);
			m_stream = provider.GetStream(
				ID,
				Generation,
				m_streamOffset,
				length,
				IsMetadata);
		}

		/// <summary>
		/// Frames the body with the stream and endstream keywords. It returns only the body byte
		/// count, measured from output.Length before and after writing, so the encrypted size is
		/// what gets counted.
		/// </summary>
		private static int writeStream(ICore provider, Stream stream, Stream output, Encryptor encryptor)
		{
			output.Write(StringBytes.StreamWithNewLines, 0, StringBytes.StreamWithNewLines.Length);
			long before = output.Length;
            int bytesWritten;
            
			if (encryptor != null)
			{
				byte[] encryptedStream = encryptor.EncryptStream(stream.ToArray(), 0, (int)stream.Length);
				output.Write(encryptedStream, 0, encryptedStream.Length);
			}
			else
            {
				StreamUtils.WriteTo(provider.GetCopyBuffer(), stream, output);
			}

            bytesWritten = (int)(output.Length - before);
			output.Write(StringBytes.EndStreamWithNewLines, 0, StringBytes.EndStreamWithNewLines.Length);
			return bytesWritten;
		}

		private StreamDecoder decodeStream(ICore provider)
		{
			// Every stream has Length property. But compressed stream always has Filter property. 
			// So we don't check length property here.
			PdfObjectImpl filter = this[KnownNames.Filter];
			if (filter == null)
				return null;

			// Decoders are cached by object ID in the provider. A cached decoder is rewound to 0
			// and reused, so repeated reads do not decode the body again.
			StreamDecoder sd = provider.GetStreamDecoder(ID);
			if (sd != null)
			{
				sd.Stream.Position = 0;
				return sd;
			}

			// Decodes from m_stream, which every caller loads through PrepareStream first.
			sd = new StreamDecoder(provider, m_stream);
			sd.Filters = getFilterList(provider);
			sd.DecodeParams = getDecodeParamsList(provider);

			try
			{
				sd.Decode();
			}
			catch(Exception e)
			{
				// A decode failure is logged and reported through provider.OnError. It is then
				// replaced by an empty decoder with no filters, so callers see an empty decoded
				// body instead of an exception. This empty result is cached too.
				string message = string.Format(CultureInfo.InvariantCulture, "Failed to decode stream {0}", GetIdString());
				Log.Error(this, message, e);
				provider.OnError(message);

				// Do nothing. Return empty stream.
				sd = new StreamDecoder(provider, provider.CreateStream(0));
				sd.Filters = new List<PdfNameImpl>();
				sd.DecodeParams = new List<PdfObjectImpl>();
			}

			provider.KeepStreamDecoder(ID, sd);

			return sd;
		}

		/// <summary>
		/// A missing or non-numeric Length gives 0 with a warning. The long value is narrowed to
		/// int by the cast.
		/// </summary>
		private int getStreamLength(ICore provider)
		{
			const int DefaultLength = 0;

			int length = DefaultLength;
			PdfObjectImpl obj = this[KnownNames.Length];
			if (obj == null)
			{
				Log.Warn(this, "Missing required Length entry.");
				return length;
			}

			PdfNumberImpl len = provider.GetNumber(obj);
			if (len == null)
				Log.Warn(this, "Length entry is not a number object.");
			else
				length = (int)len.IntValue;

			return length;
		}

		/// <summary>
		/// Filter may be a single name or an array of names, either of which may be indirect, and a
		/// name is checked before an array. Any other form, or a non-name array element, throws
		/// UnexpectedStructureException.
		/// </summary>
		private List<PdfNameImpl> getFilterList(ICore provider)
		{
			List<PdfNameImpl> result = new List<PdfNameImpl>();
			PdfObjectImpl filterObj = this[KnownNames.Filter];
			if (filterObj == null)
				return result;

			PdfNameImpl nm = provider.GetName(filterObj);
			PdfArrayImpl filterArr = provider.GetArray(filterObj);

			if (nm == null && filterArr == null)
				throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

			if (nm != null)
			{
				result.Add(nm);
				return result;
			}

			for (int i = 0; i < filterArr.Count; ++i)
			{
				nm = provider.GetName(filterArr[i]);
				if (nm == null)
					throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

				result.Add(nm);
			}

			return result;
		}

		/// <summary>
		/// A missing or null DecodeParms gives an empty list, and a single dictionary that is not a
		/// stream gives one item. An array gives one entry per element, keeping PdfNullImpl
		/// placeholders so that positions line up with the filter list.
		/// </summary>
		private List<PdfObjectImpl> getDecodeParamsList(ICore provider)
		{
			List<PdfObjectImpl> result = new List<PdfObjectImpl>();
			PdfObjectImpl decodeParms = this[KnownNames.DecodeParms];
			if (decodeParms == null || decodeParms.IsNull)
				return result;

			PdfObjectImpl obj = provider.GetDirectObject(decodeParms);
			if (obj == null || obj.IsNull)
				return result;

			if (obj.IsDictionary && !obj.IsStream)
			{
				result.Add(obj);
			}
			else if (obj.IsArray)
			{
				PdfArrayImpl arr = (PdfArrayImpl)obj;
				for (int i = 0; i < arr.Count; i++)
				{
					PdfObjectImpl item = provider.GetDirectObject(arr[i]);
					if (item == null || item.IsNull)
					{
						result.Add(new PdfNullImpl());
					}
					else if (item.IsDictionary)
					{
						result.Add(item);
					}
					else
					{
						Log.Warn(item, "A parameter dictionary must be null, dictionary or array object.");
						throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
					}
				}
			}
			else
			{
				Log.Warn(obj, "A parameter dictionary must be null, dictionary or array object.");
				throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
			}

			return result;
		}

		/// <summary>
		/// Zero filters remove the entry, one filter is stored as a bare name, and more are stored
		/// as an array, so two filters give a two-element array.
		/// </summary>
		private void setFilterValue(List<PdfNameImpl> filters)
		{
			if (filters.Count == 0)
			{
				RemoveItem(KnownNames.Filter);
			}
			else if (filters.Count == 1)
			{
				Add(KnownNames.Filter, filters[0]);
			}
			else
			{
				PdfArrayImpl arr = new PdfArrayImpl();
				foreach (PdfNameImpl filterName in filters)
					arr.Add(filterName);

				Add(KnownNames.Filter, arr);
			}
		}

		private void setDecodeParmsValue(List<PdfObjectImpl> decodeParams)
		{
            // The DP key is dropped, so afterwards only DecodeParms describes the parameters.
            RemoveItem(KnownNames.DP);
			if (decodeParams.Count == 0)
			{
				RemoveItem(KnownNames.DecodeParms);
			}
			else if (decodeParams.Count == 1)
			{
				Add(KnownNames.DecodeParms, decodeParams[0]);
			}
			else
			{
				PdfArrayImpl arrDecodeParms = new PdfArrayImpl();
				foreach (PdfObjectImpl decodeParmValue in decodeParams)
					arrDecodeParms.Add(decodeParmValue);

				Add(KnownNames.DecodeParms, arrDecodeParms);
			}
		}

		/// <summary>
		/// The new filter goes first because it is the last encoding applied, so it must be decoded
		/// first. When parameters exist, an empty dictionary is inserted at position 0 so each
		/// parameter entry still matches its filter; with no existing parameters, none are added.
		/// </summary>
		private void addFilter(ICore provider, Filter filter)
		{
			if (filter == Filter.None)
				return;

			List<PdfNameImpl> filters = getFilterList(provider);
			List<PdfObjectImpl> decodeParams = getDecodeParamsList(provider);

			PdfNameImpl filterName = PdfNameImpl.CreateFromName(filter.ToString());
			filters.Insert(0, filterName);

			if (decodeParams.Count != 0)
				decodeParams.Insert(0, new PdfDictionaryImpl());

			setFilterValue(filters);
			setDecodeParmsValue(decodeParams);
		}

		/// <summary>
		/// Returns null to signal that the body can be copied as is, with no compression change and
		/// no encryption. Otherwise it writes a framed, possibly encrypted body into a new stream
		/// and sets Length to that body's byte count.
		/// </summary>
		private Stream prepareToWrite(SaveContext context)
		{
			bool compressIsApplied = false;
			if (!m_doNotChangeCompressionUponWrite)
				compressIsApplied = compressStream(context);

			if (!compressIsApplied && context.Encryptor == null)
			{
				// There isn't any resources for adittional allocation.
				// So write stream as is
				return null;
			}

			// The per-object key is built from the object number in the output file, mapped from
			// ID, together with the generation.
			if (context.Encryptor != null && ID > 0)
			{
				int id = context.Mapper(ID);
				context.Encryptor.InitEncryptionKey(id, Generation, false);
			}

			PrepareStream(context.Provider);
			Stream target = context.Provider.CreateStream(0);
			int length = writeStream(context.Provider, m_stream, target, context.Encryptor);

			updateStreamLength(context, length);
			return target;
		}

		private void updateStreamLength(SaveContext context, int streamLength)
		{
			PdfNumberImpl len = context.Provider.GetNumber(this[KnownNames.Length]);
			if (len == null || len.IntValue != streamLength)
				AddNumber(KnownNames.Length, streamLength);
		}

		/// <summary>
		/// With PdfCompression.None, a filtered body is replaced by its decoded form and the
		/// decoder's filter lists. With Flate, the body is deflated and FlateDecode is prepended,
		/// unless compressionCouldBeApplied refuses. The method returns true only when m_stream was
		/// replaced.
		/// </summary>
		private bool compressStream(SaveContext context)
		{
			if (context.Compression == PdfCompression.None)
			{
				PrepareStream(context.Provider);
				StreamDecoder sd = decodeStream(context.Provider);
				if (sd != null)
				{
					m_stream = sd.Stream;
					setFilterValue(sd.Filters);
					setDecodeParmsValue(sd.DecodeParams);
					return true;
				}
			}
			else if (context.Compression == PdfCompression.Flate && compressionCouldBeApplied(context.Provider, context.Compression))
			{
				PrepareStream(context.Provider);
				Stream compressed = context.Provider.CreateStream(0);
				FlateCodec.Encode(m_stream, compressed);
				m_stream = compressed;
				addFilter(context.Provider, Filter.FlateDecode);
				return true;
			}

			return false;
		}

		private bool compressionCouldBeApplied(ICore provider, PdfCompression compression)
		{
			if (compression != PdfCompression.Flate)
				return false;

			// A body that already uses one of these codecs, including Flate itself or Crypt, is
			// left as it is, so a FlateDecode body is not deflated a second time.
			Filter[] forbiddenFilters = new Filter[]
			{
				Filter.CCITTFaxDecode,
				Filter.DCTDecode,
				Filter.FlateDecode,
				Filter.JBIG2Decode,
				Filter.JPXDecode,
				Filter.LZWDecode,
				Filter.Crypt
			};

			foreach (Filter nm in forbiddenFilters)
			{
				if (ContainsFilter(provider, nm))
					return false;
			}

			return true;
		}
	}
}
