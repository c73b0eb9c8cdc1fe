/*
 * Encrypts and decrypts strings with a password, routing every call through the DES implementation
 * set in the static constructor. Encrypt derives a key from the password and a fresh random IV,
 * writes the IV ahead of the ciphertext and Base64-encodes both. Decrypt reads the IV back to
 * derive the same key. Empty text or password yields an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TaldaRio
{
	/// <summary> Standard symmetric encryption/decryption. </summary>
	public static class Cipher
	{
		private static IAlgorithm Impl;

		static Cipher()
		{
			Impl = new DESAlgoImpl();
		}

		public static string Encrypt(string plainText, string privateKey)
		{
			return Impl.Encrypt(plainText, privateKey);
		}

		public static string Decrypt(string cipherText, string privateKey)
		{
			return Impl.Decrypt(cipherText, privateKey);
		}

		/// <summary>
		/// Decrypt returns an empty string both for empty input and after any exception, so false
		/// covers bad Base64, a failed decryption and empty text alike.
		/// </summary>
		public static bool TryDecrypt(string cipherText, string privateKey, out string plainText)
		{
			plainText = Decrypt(cipherText, privateKey);
			return !string.IsNullOrEmpty(plainText);
		}

		#region Encryption Algorithms

		public interface IAlgorithm
		{
			string Encrypt(string plainText, string privateKey);
			string Decrypt(string cipherText, string privateKey);
		}

		public class DESAlgoImpl : IAlgorithm
		{
			/// <summary>
			/// Both sides must use the same iteration count; changing it makes keys for earlier
			/// ciphertexts derive differently, so those fail to decrypt.
			/// </summary>
			public const int ITERS = 1000;

			public string Encrypt(string plainText, string privateKey)
			{
				if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(privateKey))
					return string.Empty;

				var cryptProvider = new DESCryptoServiceProvider();

				// initialize generator
				cryptProvider.GenerateIV();

				// obtain private key
				var passwordGenerator = new Rfc2898DeriveBytes(privateKey, cryptProvider.IV, ITERS);
				// 8 bytes is the DES key size. The IV doubles as the PBKDF2 salt, so Decrypt can
				// rebuild the key from the stored IV alone.
				byte[] key = passwordGenerator.GetBytes(8);

				// stream object for memory writing
				using (var memWriter = new MemoryStream())
				using (var crypter = new CryptoStream(memWriter, cryptProvider.CreateEncryptor(key, cryptProvider.IV), CryptoStreamMode.Write)) // stream object for crypt operations
                {
					// first write init vector to the stream
					memWriter.Write(cryptProvider.IV, 0, cryptProvider.IV.Length);

					var plainBytes = Encoding.UTF8.GetBytes(plainText);
					crypter.Write(plainBytes, 0, plainBytes.Length);
					// Writes the padded last block; without it ToArray would miss the tail of the
					// ciphertext.
					crypter.FlushFinalBlock();

					// return buffer as base64 encoded string
					return Convert.ToBase64String(memWriter.ToArray());
				}
			}

			public string Decrypt(string cipherText, string privateKey)
			{
				if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(privateKey))
					return string.Empty;

				try
				{
					// decode base64 string
					byte[] cipherBytes = Convert.FromBase64String(cipherText);

					// stream object for memory reading
					using (var memReader = new MemoryStream(cipherBytes))
					{
						var cryptProvider = new DESCryptoServiceProvider();

						// first read init vector bytes
						var iv = new byte[8];
						// Reads the 8-byte IV that Encrypt put first, which leaves the stream on
						// the ciphertext for the CryptoStream to read.
						memReader.Read(iv, 0, iv.Length);

						// obtain private key
						var passwordGenerator = new Rfc2898DeriveBytes(privateKey, iv, ITERS);
						byte[] key = passwordGenerator.GetBytes(8);

						using (var crypter = new CryptoStream(memReader, cryptProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read)) // stream object for crypt operations
						using (var reader = new StreamReader(crypter))
							return reader.ReadToEnd();
					}
				}
				catch(Exception e)
				{
					PSLog.W(CommonLogCategories.Core, true).Invoke(PSLog.Format("Failed to decrypt string {0}", e));
					return string.Empty;
				}
			}
		}

		#endregion
	}
}
