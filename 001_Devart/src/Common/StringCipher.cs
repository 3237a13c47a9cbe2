/*
 * Decrypts byte buffers with one shared SymmetricCipher created on first use. Each plaintext
 * starts with a two-byte little-endian length, which is stripped before the payload is returned as
 * bytes or as an Encoding.Default string.
 */
using System;
using System.Security.Cryptography;

namespace Devart.Common
{
  internal class StringCipher
  {
    private static Devart.Cryptography.SymmetricCipher _CS;
    private static byte[] GetKey()
    {
      // Key placeholder
      byte[] key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      return key;
    }

    public static string DecryptString(byte[] crypt)
    {
      Devart.Cryptography.SymmetricCipher cs = CS;
      byte[] on1 = new byte[crypt.Length];
      cs.Decrypt(crypt, 0, crypt.Length, on1, 0, new byte[8]);
      // Low byte first: bytes 0x05, 0x00 give a length of 5, so bytes 2 to 6 form the payload.
      int length = ((on1[1] << 8) | on1[0]);
      return System.Text.Encoding.Default.GetString(on1, 2, length);
    }

    public static byte[] DecryptBytes(byte[] crypt)
    {
      Devart.Cryptography.SymmetricCipher cs = CS;
      byte[] on1 = new byte[crypt.Length];
      cs.Decrypt(crypt, 0, crypt.Length, on1, 0, new byte[8]);
      int length = ((on1[1] << 8) | on1[0]);
      byte[] on2 = new byte[length];
      Buffer.BlockCopy(on1, 2, on2, 0, length);
      return on2;
    }

    /// <summary>
    /// Writes the full decryption into the caller's decrypt buffer, which must be at least
    /// crypt.Length bytes long.
    /// </summary>
    public static byte[] DecryptBuffer(byte[] crypt, byte[] decrypt, byte[] iv)
    {
      CS.Decrypt(crypt, 0, crypt.Length, decrypt, 0, new byte[8]);
      int length = ((decrypt[1] << 8) | decrypt[0]);
      byte[] b = new byte[length];
      Buffer.BlockCopy(decrypt, 2, b, 0, length);
      return b;
    }

    private static Devart.Cryptography.SymmetricCipher CS
    {
      get
      {
				// Locking on the type makes concurrent first calls create the cipher only once.
				lock (typeof(StringCipher))
				{
					if (_CS != null)
						return _CS;
					_CS = new Devart.Cryptography.SymmetricCipher();
					_CS.Key = GetKey();
					return _CS;
				}
      }
    }

  }
}
