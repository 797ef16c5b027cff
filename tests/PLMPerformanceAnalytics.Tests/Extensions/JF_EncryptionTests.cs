/*
 * Checks that the encryption helper round-trips text and tells encrypted text apart from plain
 * text.
 */
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Extensions;

public class JF_EncryptionTests
{
	[Fact]
	public void Encrypt_IsRecognisedAndDecryptsBack()
	{
		string encrypted = JF_Encryption.Encrypt( "Sécret pass" );

		Assert.NotEqual( "Sécret pass", encrypted );
		Assert.True( JF_Encryption.IsEncrypted( encrypted ) );
		// EncryptAuto leaves text that is already encrypted unchanged.
		Assert.Equal( encrypted, JF_Encryption.EncryptAuto( encrypted ) );
		Assert.Equal( "Sécret pass", JF_Encryption.DecryptIfEncrypted( encrypted, null ) );
	}

	/// <summary>
	/// Text with the marker prefix but an invalid or empty payload counts as plain and comes back
	/// unchanged.
	/// </summary>
	[Theory]
	[InlineData( "plain" )]
	[InlineData( "ENC:no base64!" )]
	[InlineData( "ENC:" )]
	public void PlainText_IsNotEncryptedAndStaysAsItIs( string text )
	{
		Assert.False( JF_Encryption.IsEncrypted( text ) );
		Assert.Equal( text, JF_Encryption.DecryptIfEncrypted( text ) );
	}
}
