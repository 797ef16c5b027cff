using System.Globalization;

namespace VALSALOR.Tools;

public static class JF_ToolsSql
{
	/// <summary>
	/// The date as SQL Server reads it whatever the session's language and date format:
	/// ISO 8601 "yyyy-MM-ddTHH:mm:ss.fff", without quotes.
	/// </summary>
	public static string DateTimeForSqlServer( DateTime dateTime )
	{
		return dateTime.ToString( "yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture );
	}
}
