using System.Globalization;

namespace Valsalor.Library.Extensions.Core;

/// <summary>
/// Calendar arithmetic and display formats of date/time values (current culture).
/// </summary>
public static class ClientDateTimeExtensions
{
	/// <summary>
	/// The last tick of the value's day (23:59:59.9999999), same kind.
	/// </summary>
	public static DateTime AsEndOfDayDateTime( this DateTime value ) => value.Date.AddDays( 1 ).AddTicks( -1 );

	public static DateTime AddWeeks( this DateTime value, int weeks ) => value.AddDays( 7 * weeks );

	/// <summary>
	/// The start of the week holding the value; the week starts on the current culture's first day of the week.
	/// </summary>
	public static DateTime FirstDayOfWeek( this DateTime value )
	{
		int offset = ( 7 + ( value.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek ) ) % 7;
		return value.Date.AddDays( -offset );
	}

	public static DateTime LastDayOfWeek( this DateTime value ) => value.FirstDayOfWeek().AddDays( 6 );

	public static DateTime FirstDayOfMonth( this DateTime value ) => new DateTime( value.Year, value.Month, 1, 0, 0, 0, value.Kind );

	public static DateTime LastDayOfMonth( this DateTime value ) => value.FirstDayOfMonth().AddMonths( 1 ).AddDays( -1 );

	public static DateTime FirstDayOfYear( this DateTime value ) => new DateTime( value.Year, 1, 1, 0, 0, 0, value.Kind );

	public static DateTime LastDayOfYear( this DateTime value ) => new DateTime( value.Year, 12, 31, 0, 0, 0, value.Kind );

	public static DateTime ToUnspecifiedDateTimeKind( this DateTime value ) => DateTime.SpecifyKind( value, DateTimeKind.Unspecified );

	public static DateTime ToUtcDateTimeKind( this DateTime value ) => DateTime.SpecifyKind( value, DateTimeKind.Utc );

	/// <summary>
	/// The start of the current day in the time zone.
	/// </summary>
	public static DateTime GetToday( this TimeZoneInfo timeZoneInfo ) => TimeZoneInfo.ConvertTimeFromUtc( DateTime.UtcNow, timeZoneInfo ).Date;

	/// <summary>
	/// Abbreviated weekday and short date, e.g. "Sun 12/13/2026".
	/// </summary>
	public static string FormatAsShortDateWithWeekday( this DateTime value ) => value.ToString( "ddd ", CultureInfo.CurrentCulture ) + value.ToString( "d", CultureInfo.CurrentCulture );

	public static string FormatAsShortTime( this DateTime value ) => value.ToString( "t", CultureInfo.CurrentCulture );

	public static string FormatAsShortDateWithWeekdayAndTime( this DateTime value ) => value.FormatAsShortDateWithWeekday() + " " + value.FormatAsShortTime();
}

/// <summary>
/// Small helpers on values, types, exceptions, file names and collections.
/// </summary>
public static class ClientObjectExtensions
{
	public static bool EqualsAnyOf<T>( this T value, params T[] candidates ) => candidates.Any( candidate => EqualityComparer<T>.Default.Equals( value, candidate ) );

	/// <summary>
	/// True for types that can hold null: reference types and Nullable&lt;T&gt;.
	/// </summary>
	public static bool IsNullable( this Type type ) => !type.IsValueType || Nullable.GetUnderlyingType( type ) != null;

	/// <summary>
	/// The exception and all exceptions nested in it (inner exceptions, the inner exceptions of an AggregateException),
	/// depth first.
	/// </summary>
	public static IEnumerable<Exception> EnumerateNestedExceptions( this Exception exception )
	{
		yield return exception;
		IEnumerable<Exception> nested = exception is AggregateException aggregate
			? aggregate.InnerExceptions
			: exception.InnerException is { } inner ? [inner] : [];
		foreach ( Exception child in nested )
			foreach ( Exception descendant in child.EnumerateNestedExceptions() )
				yield return descendant;
	}

	/// <summary>
	/// The text with every character that is not allowed in a file name replaced by "_".
	/// </summary>
	public static string ToValidFileName( this string text ) => VALSALOR.Tools.JF_ToolsFile.FileNameRemoveForbiddenChars( text, "_" );

	public static void AddRange<T>( this ICollection<T> collection, IEnumerable<T> items )
	{
		foreach ( T item in items )
			collection.Add( item );
	}

	public static void RemoveRange<T>( this ICollection<T> collection, IEnumerable<T> items )
	{
		foreach ( T item in items.ToList() )
			collection.Remove( item );
	}

	public static bool None<T>( this IEnumerable<T> source, Func<T, bool> predicate ) => !source.Any( predicate );
}
