using System.Text.RegularExpressions;

namespace VALSALOR.Tools;

public static class StringWildcardExtensions
{
	/// <summary>
	/// Case-insensitive match of the whole text against a pattern in which '*' stands for any
	/// run of characters and '?' for exactly one; every other character stands for itself.
	/// </summary>
	public static bool IsLikeWildcard( this string text, string pattern )
	{
		string regex = "^" + Regex.Escape( pattern ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$";

		return Regex.IsMatch( text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant );
	}
}
