namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// The RC4 stream cipher (crypt filter V2 and the security handler revisions 2 to 4).
	/// Encryption and decryption are the same operation.
	/// </summary>
	internal sealed partial class Rc4Cipher : ICipher
	{
		private readonly byte[] m_state = new byte[256];
		private int m_x;
		private int m_y;

		public void Init(byte[] key, int keyLength)
		{
			for (int i = 0; i < 256; i++)
				m_state[i] = (byte)i;

			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				j = (j + m_state[i] + key[i % keyLength]) & 0xFF;
				byte t = m_state[i];
				m_state[i] = m_state[j];
				m_state[j] = t;
			}

			m_x = 0;
			m_y = 0;
		}

		public byte[] Encrypt(byte[] src, long offset, long len)
		{
			return process(src, offset, len);
		}

		public byte[] Decrypt(byte[] src, long offset, long len)
		{
			return process(src, offset, len);
		}

		/// <summary>
		/// Encrypts or decrypts <paramref name="data"/> in place, going on from the state left by
		/// the previous call.
		/// </summary>
		public void Process(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
				data[i] ^= nextByte();
		}

		private byte[] process(byte[] src, long offset, long len)
		{
			byte[] result = new byte[len];
			for (long i = 0; i < len; i++)
				result[i] = (byte)(src[offset + i] ^ nextByte());

			return result;
		}

		private byte nextByte()
		{
			m_x = (m_x + 1) & 0xFF;
			m_y = (m_y + m_state[m_x]) & 0xFF;
			byte t = m_state[m_x];
			m_state[m_x] = m_state[m_y];
			m_state[m_y] = t;
			return m_state[(m_state[m_x] + m_state[m_y]) & 0xFF];
		}
	}
}
