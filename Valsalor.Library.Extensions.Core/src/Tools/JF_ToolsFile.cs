using System.Globalization;

namespace VALSALOR.Tools;

/// <summary>
/// File name, path and date text helpers. Paths may use '\' or '/' as separator on any system.
/// </summary>
public static class JF_ToolsFile
{
	public enum DateTimeFormat2_enum
	{
		/// <summary>yyyy-MM-dd HH:mm:ss</summary>
		dateTime3333,
		/// <summary>dd.MM.yyyy</summary>
		EE_DateTimeFormat_DDMMYYYY,
		/// <summary>yyyy.MM.dd HH:mm:ss</summary>
		EE_DateTimeFormat_YYYYMMDDHMS,
		/// <summary>dd.MM.yyyy HH:mm:ss</summary>
		EE_DateTimeFormat_DDMMYYYYHMS
	}

	public enum DateTimeFormat_enum
	{
		/// <summary>yyyyMMdd_HHmmss</summary>
		F_YYYYMMDDHHmmss2,
		/// <summary>yyyy_MM_dd_HH_mm_ss</summary>
		YYYY_MM_DD_HH_MM_SS
	}

	/// <summary>
	/// The "never" date: a date that is not set, or an action that never happened.
	/// </summary>
	public static readonly DateTime JF_DateReset = new( 1900, 1, 1 );

	private static readonly char[] separators = [ '\\', '/' ];

	/// <summary>
	/// Formats the date; null gives "". With emptyIfReset the "never" date
	/// (<see cref="JF_DateReset"/> or earlier) gives "" too.
	/// </summary>
	public static string DateTimeFormat( DateTime? dateTime, DateTimeFormat2_enum format, bool emptyIfReset )
	{
		if ( dateTime == null || ( emptyIfReset && dateTime.Value <= JF_DateReset ) )
			return "";

		string pattern = format switch
		{
			DateTimeFormat2_enum.EE_DateTimeFormat_DDMMYYYY => "dd.MM.yyyy",
			DateTimeFormat2_enum.EE_DateTimeFormat_YYYYMMDDHMS => "yyyy.MM.dd HH:mm:ss",
			DateTimeFormat2_enum.EE_DateTimeFormat_DDMMYYYYHMS => "dd.MM.yyyy HH:mm:ss",
			_ => "yyyy-MM-dd HH:mm:ss"
		};

		return dateTime.Value.ToString( pattern, CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// A date for use inside a file name (no characters a file system forbids).
	/// </summary>
	public static string DateTimeForFileExtend( DateTime dateTime, DateTimeFormat_enum format )
	{
		string pattern = format == DateTimeFormat_enum.YYYY_MM_DD_HH_MM_SS ? "yyyy_MM_dd_HH_mm_ss" : "yyyyMMdd_HHmmss";

		return dateTime.ToString( pattern, CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// The file name with extension: the part after the last separator.
	/// </summary>
	public static string ParsePath_NE( string pathDPNE )
	{
		return pathDPNE[ ( pathDPNE.LastIndexOfAny( separators ) + 1 ).. ];
	}

	/// <summary>
	/// The directory: the part before the last separator ("" when there is none).
	/// </summary>
	public static string ParsePath_DP( string pathDPNE )
	{
		int index = pathDPNE.LastIndexOfAny( separators );

		return index < 0 ? "" : pathDPNE[ ..index ];
	}

	/// <summary>
	/// The file name without extension.
	/// </summary>
	public static string ParsePath_N( string pathDPNE )
	{
		string nameNE = ParsePath_NE( pathDPNE );
		int dot = nameNE.LastIndexOf( '.' );

		return dot <= 0 ? nameNE : nameNE[ ..dot ];
	}

	/// <summary>
	/// The path one level up (a trailing separator does not count as a level), with or without a
	/// trailing separator.
	/// </summary>
	public static string ParsePath_DPMinus1( string path, bool withTrailingSeparator )
	{
		string parent = ParsePath_DP( path.TrimEnd( separators ) );

		return withTrailingSeparator ? parent + Path.DirectorySeparatorChar : parent;
	}

	/// <summary>
	/// Full path of the first file of that name below the folder; "" when there is none or the
	/// folder does not exist. Folders that cannot be read are skipped.
	/// </summary>
	public static string FileFindFirstFileInSubDir( string rootDP, string fileNE, SearchOption searchOption )
	{
		if ( !Directory.Exists( rootDP ) )
			return "";

		var options = new EnumerationOptions { IgnoreInaccessible = true, RecurseSubdirectories = searchOption == SearchOption.AllDirectories };

		return Directory.EnumerateFiles( rootDP, fileNE, options ).FirstOrDefault() ?? "";
	}

	/// <summary>
	/// Replaces every character that Windows forbids in a file name (control characters and
	/// \ / : * ? " &lt; &gt; |) with the replacement.
	/// </summary>
	public static string FileNameRemoveForbiddenChars( string fileName, string replacement )
	{
		var result = new System.Text.StringBuilder( fileName.Length );

		foreach ( char c in fileName )
		{
			if ( c < ' ' || "\\/:*?\"<>|".Contains( c ) )
				result.Append( replacement );
			else
				result.Append( c );
		}

		return result.ToString();
	}
}
