using System.Globalization;

namespace Valsalor.Library.Extensions.Core;

/// <summary>
/// A span from Begin to End, held as UTC and shown in a time zone. Begin and End are clock times
/// in that zone; BeginUtc and EndUtc the same instants in UTC. The default value is
/// <see cref="Zero"/>.
/// </summary>
public readonly record struct PeriodOfTime
{
	private readonly TimeZoneInfo? timeZoneInfo;
	private readonly DateTime beginUtc;
	private readonly DateTime endUtc;

	/// <summary>
	/// A UTC begin or end is taken as it is; any other is a clock time in the time zone.
	/// </summary>
	public PeriodOfTime( DateTime begin, DateTime end, TimeZoneInfo timeZoneInfo )
	{
		this.timeZoneInfo = timeZoneInfo;
		beginUtc = ToUtc( begin, timeZoneInfo );
		endUtc = ToUtc( end, timeZoneInfo );
	}

	public static PeriodOfTime Zero => default;

	/// <summary>
	/// A UTC period from two UTC instants.
	/// </summary>
	public static PeriodOfTime From( DateTime beginUtc, DateTime endUtc ) => new( beginUtc, endUtc, TimeZoneInfo.Utc );

	/// <summary>
	/// A UTC period from two dates written in the culture's format.
	/// </summary>
	public static PeriodOfTime From( string begin, string end, CultureInfo cultureInfo )
	{
		return From( DateTime.Parse( begin, cultureInfo, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal ),
			DateTime.Parse( end, cultureInfo, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal ) );
	}

	public TimeZoneInfo TimeZoneInfo => timeZoneInfo ?? TimeZoneInfo.Utc;

	public DateTime BeginUtc => DateTime.SpecifyKind( beginUtc, DateTimeKind.Utc );

	public DateTime EndUtc => DateTime.SpecifyKind( endUtc, DateTimeKind.Utc );

	public DateTime Begin => TimeZoneInfo.ConvertTimeFromUtc( BeginUtc, TimeZoneInfo );

	public DateTime End => TimeZoneInfo.ConvertTimeFromUtc( EndUtc, TimeZoneInfo );

	public TimeSpan Duration => EndUtc - BeginUtc;

	public bool IsZero => Duration == TimeSpan.Zero;

	/// <summary>
	/// True when the instant lies in [BeginUtc, EndUtc]; a non-UTC instant is converted first.
	/// </summary>
	public bool Includes( DateTime dateTime )
	{
		DateTime utc = ToUtc( dateTime, TimeZoneInfo );

		return utc >= BeginUtc && utc <= EndUtc;
	}

	public PeriodOfTime ToUtcPeriodOfTime() => ToTimeZonePeriodOfTime( TimeZoneInfo.Utc );

	public PeriodOfTime ToTimeZonePeriodOfTime( TimeZoneInfo targetTimeZoneInfo ) => new( BeginUtc, EndUtc, targetTimeZoneInfo );

	public override string ToString() => $"{Begin:yyyy-MM-dd HH:mm:ss} - {End:yyyy-MM-dd HH:mm:ss} ({TimeZoneInfo.Id})";

	private static DateTime ToUtc( DateTime dateTime, TimeZoneInfo timeZoneInfo )
	{
		return dateTime.Kind == DateTimeKind.Utc
			? dateTime
			: TimeZoneInfo.ConvertTimeToUtc( DateTime.SpecifyKind( dateTime, DateTimeKind.Unspecified ), timeZoneInfo );
	}
}
