using System;
using System.Security.Cryptography;
using System.Text;

namespace Beltabex.WebSocket
{
	/// <summary>
	/// Opens the documents the web page sends encrypted: Base64 of a 16-byte IV followed by the
	/// AES-256-CBC (PKCS7) ciphertext, keyed by the SHA-256 of the passphrase.
	/// </summary>
	public static class DeCrypter
	{
		private const string PASSPHRASE = "YOUR-DECRYPTER-PASSPHRASE";

		public static string Decrypt(string encryptedText)
		{
			var data = Convert.FromBase64String(encryptedText);
			using (var sha = SHA256.Create())
			using (var aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(PASSPHRASE));
				var iv = new byte[16];
				Array.Copy(data, iv, 16);
				aes.IV = iv;
				using (var decryptor = aes.CreateDecryptor())
				{
					var clear = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
					return Encoding.UTF8.GetString(clear);
				}
			}
		}
	}
}
