/*
 * Chainable StringBuilder helpers that each return the same builder; the line helpers check only
 * the last character to decide on a line break.
 */
using System.Text;

namespace Valsalor.Library.Extensions.Core;

public static class StringBuilderExtensionsPortable
{
	public static StringBuilder RemoveLastOccurrenceOf( this StringBuilder stringBuilder, char charToRemove )
	{
		for ( int i = stringBuilder.Length - 1; i >= 0; i-- )
			if ( stringBuilder[ i ] == charToRemove )
			{
				stringBuilder.Remove( i, 1 );

				break;
			}

		return stringBuilder;
	}

	/// <summary>
	/// An empty builder counts as being on an empty line, and text ending in "\r\n" also ends in
	/// '\n', so neither gets a break.
	/// </summary>
	public static StringBuilder EnsureEmptyLine( this StringBuilder stringBuilder )
	{
		int length = stringBuilder.Length;

		if ( ( length > 0 ) && ( stringBuilder[ length - 1 ] != '\n' ) )
			stringBuilder.AppendLine();

		return stringBuilder;
	}

	public static StringBuilder AppendOnEmptyLine( this StringBuilder stringBuilder, string? appendText )
	{
		return EnsureEmptyLine( stringBuilder ).Append( appendText );
	}

	public static StringBuilder AppendLineOnEmptyLine( this StringBuilder stringBuilder, string? appendText )
	{
		return AppendOnEmptyLine( stringBuilder, appendText ).AppendLine();
	}

	/// <summary>
	/// The delimiter goes only between existing content and new text, e.g. "a" plus ", " and "b"
	/// gives "a, b".
	/// </summary>
	public static StringBuilder AppendWithDelimiter( this StringBuilder stringBuilder, string? delimiterIfNotEmpty, string? appendText )
	{
		if ( stringBuilder.Length > 0 )
			stringBuilder.Append( delimiterIfNotEmpty );

		return stringBuilder.Append( appendText );
	}
}
