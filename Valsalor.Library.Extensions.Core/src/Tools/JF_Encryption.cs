using System.Security.Cryptography;
using System.Text;

namespace VALSALOR.Tools;

/// <summary>
/// Encrypts short secrets (passwords, user names) with AES-256-CBC. The result is
/// <see cref="EncryptedPrefix"/> followed by the Base64 cipher text, so encrypted text is
/// recognised and never encrypted twice. The same text and key always give the same result.
/// </summary>
public static class JF_Encryption
{
	public const string EncryptedPrefix = "ENC:";

	/// <summary>
	/// Key and initialisation vector; null everywhere means the built-in default, which the job
	/// clients share to decrypt what the server hands them.
	/// </summary>
	public sealed class KeyAndIV
	{
		public KeyAndIV( byte[] key, byte[] iv )
		{
			Key = key;
			IV = iv;
		}

		public byte[] Key { get; }

		public byte[] IV { get; }

		internal static readonly KeyAndIV Default = new(
			SHA256.HashData( Encoding.UTF8.GetBytes( "PLM Performance Analytics shared secret" ) ),
			MD5.HashData( Encoding.UTF8.GetBytes( "PLM Performance Analytics shared vector" ) ) );
	}

	public static string Encrypt( string text, KeyAndIV? keyAndIV = null )
	{
		using Aes aes = CreateAes( keyAndIV );
		byte[] cipher = aes.EncryptCbc( Encoding.UTF8.GetBytes( text ), aes.IV );

		return EncryptedPrefix + Convert.ToBase64String( cipher );
	}

	/// <summary>
	/// Encrypts the text unless it is empty or encrypted already.
	/// </summary>
	public static string EncryptAuto( string text ) => string.IsNullOrEmpty( text ) || IsEncrypted( text ) ? text : Encrypt( text );

	/// <summary>
	/// True for text of the form <see cref="Encrypt"/> writes: the prefix, then Base64 of whole
	/// AES blocks.
	/// </summary>
	public static bool IsEncrypted( string? text )
	{
		if ( text == null || !text.StartsWith( EncryptedPrefix, StringComparison.Ordinal ) )
			return false;

		Span<byte> buffer = new byte[ text.Length ];

		return Convert.TryFromBase64String( text[ EncryptedPrefix.Length.. ], buffer, out int length )
			&& length > 0 && length % 16 == 0;
	}

	/// <summary>
	/// Plain text is returned as it is. Encrypted text that does not decrypt with the key throws
	/// a CryptographicException.
	/// </summary>
	public static string DecryptIfEncrypted( string text, KeyAndIV? keyAndIV = null )
	{
		if ( !IsEncrypted( text ) )
			return text;

		using Aes aes = CreateAes( keyAndIV );
		byte[] plain = aes.DecryptCbc( Convert.FromBase64String( text[ EncryptedPrefix.Length.. ] ), aes.IV );

		return Encoding.UTF8.GetString( plain );
	}

	private static Aes CreateAes( KeyAndIV? keyAndIV )
	{
		keyAndIV ??= KeyAndIV.Default;
		Aes aes = Aes.Create();
		aes.Key = keyAndIV.Key;
		aes.IV = keyAndIV.IV;

		return aes;
	}
}
