/*
 * Encrypts a string with Rijndael in CBC mode, using a 16-byte key that PBKDF2
 * (Rfc2898DeriveBytes) derives from a password and the fixed salt. The result is Base64 of the
 * ciphertext followed by the random IV, and it is paired with a SHA-1 digest string taken over the
 * salt text, that Base64 text and the IV text. ExtractEncryptedData splits the trailing 16 bytes
 * back off as the IV, recomputes the same digest, and decrypts only when the digests match. Both
 * public methods catch every exception and report failure as null.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public static class CryptoHelper
{
    /// <summary>
    /// Created on the first ComputeHash call and reused by all later calls.
    /// </summary>
    private static SHA1 _sha;

    /// <summary>
    /// Serves as the derived key size in bytes and as the IV length cut from the end of packed
    /// data; the second use relies on Rijndael's default 128-bit block.
    /// </summary>
    private const int KEY_LENGTH = 16;

	private static readonly byte[] SALT = new byte[]
	{
		0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A,
		0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14,
		0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E,
		0x1F, 0x20
	};

	public static void PackEncryptedData(string input, string password, out string outputData, out string outputSHA)
	{
		byte[] iv = null;

		try
		{
			Encrypt(input, password, out iv, out outputData);
			// The digest input order (salt, Base64 text, IV) must match the one recomputed in
			// ExtractEncryptedData, or no packed data will verify.
			outputSHA = ComputeHash(ConvertBytesToString(SALT) + outputData + ConvertBytesToString(iv));
		}
		catch (Exception)
		{
			outputData = null;
			outputSHA = null;
		}
	}

	public static string ExtractEncryptedData(string inputData, string inputSHA, string password)
	{
		try
		{
			byte[] inputBytes = Convert.FromBase64String(inputData);
			// Input shorter than 16 bytes gives a negative array size; the exception is caught and
			// the method returns null.
			byte[] data = new byte[inputBytes.Length - KEY_LENGTH];
			int i1 = 0;
			int j1 = 0;
			while (i1 < inputBytes.Length - KEY_LENGTH)
			{
				data[j1] = inputBytes[i1];
				i1++;
				j1++;
			}

			byte[] iv = new byte[KEY_LENGTH];
			int i2 = inputBytes.Length - KEY_LENGTH;
			int j2 = 0;
			while (i2 < inputBytes.Length)
			{
				iv[j2] = inputBytes[i2];
				i2++;
				j2++;
			}

			// The digest covers the Base64 string exactly as received, so it must be passed
			// unchanged from PackEncryptedData.
			string originalSHA = ComputeHash(ConvertBytesToString(SALT) + inputData + ConvertBytesToString(iv));
			if (MatchHashes(originalSHA, inputSHA))
			{
				return Decrypt(data, iv, password);
			}
			else
			{
				return null;
			}
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static void Encrypt(string input, string password, out byte[] iv, out string output)
	{
		byte[] inputBytes = Encoding.UTF8.GetBytes(input);
		// The same password and salt always derive the same key, which lets Decrypt rebuild it
		// without storing it.
		byte[] key = new Rfc2898DeriveBytes(password, SALT).GetBytes(KEY_LENGTH);

		using (RijndaelManaged rm = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
		{
			// rm.IV is the random IV generated for this instance, and it is appended to the output
			// so decryption can reuse it.
			using (ICryptoTransform encryptor = rm.CreateEncryptor(key, rm.IV))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(inputBytes, 0, inputBytes.Length);
						cryptoStream.FlushFinalBlock();
						cryptoStream.Close();
						memoryStream.Close();

						iv = rm.IV;
						// Layout is ciphertext then IV: a 5-byte input pads to one 16-byte block,
						// plus the 16-byte IV gives 32 bytes, which is 44 Base64 characters.
						byte[] ivAndOutput = new byte[memoryStream.ToArray().Length + iv.Length];
						memoryStream.ToArray().CopyTo(ivAndOutput, 0);
						iv.CopyTo(ivAndOutput, memoryStream.ToArray().Length);

						output = Convert.ToBase64String(ivAndOutput);
					}
				}
			}
		}
	}

	private static string Decrypt(byte[] input, byte[] iv, string password)
	{
		byte[] key = new Rfc2898DeriveBytes(password, SALT).GetBytes(KEY_LENGTH);

		using (RijndaelManaged rm = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
		{
			using (ICryptoTransform decryptor = rm.CreateDecryptor(key, iv))
			{
				using (MemoryStream memoryStream = new MemoryStream(input))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
					{
						// PKCS7 plaintext is always shorter than its ciphertext, so a buffer of
						// ciphertext length is large enough, and decryptedCount marks how much of
						// it is real.
						byte[] plainBytes = new byte[input.Length];
						int decryptedCount = cryptoStream.ReadAtLeast(plainBytes, plainBytes.Length, false);
						memoryStream.Close();
						cryptoStream.Close();
						return Encoding.UTF8.GetString(plainBytes, 0, decryptedCount).TrimEnd("\0".ToCharArray());
					}
				}
			}
		}
	}

	private static string ConvertBytesToString(byte[] input)
	{
		return Encoding.UTF8.GetString(input);
	}

	private static string ComputeHash(string input)
	{
		byte[] inputBytes = Encoding.UTF8.GetBytes(input);

		if (_sha == null)
			_sha = SHA1.Create();

		byte[] hash = _sha.ComputeHash(inputBytes);

		StringBuilder hashString = new StringBuilder();
		// Each byte is appended as unpadded decimal, so bytes 1 and 23 give "123"; the digest
		// string varies in length.
		foreach (byte b in hash)
			hashString.Append(b);

		return hashString.ToString();
	}

	private static bool MatchHashes(string hashA, string hashB)
	{
		return string.Compare(hashA, hashB) == 0;
	}
}
