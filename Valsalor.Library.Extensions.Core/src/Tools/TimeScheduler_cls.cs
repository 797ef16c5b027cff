using System.Text.RegularExpressions;

namespace VALSALOR.Tools;

/// <summary>
/// Decides from a schedule string whether a job is due now.
/// <para>
/// The schedule is a list of rules in square brackets, separated by blanks or line breaks, e.g.
/// <c>[TRW=20] [WD=1-7 TS=00:00-00:00]</c>. A rule holds blank-separated KEY=VALUE items (keys
/// are case-insensitive):
/// <list type="bullet">
/// <item><c>WD=1-5,7</c> weekdays, 1 = Monday ... 7 = Sunday, as ranges and comma lists; all days
/// when missing.</item>
/// <item><c>TS=08:00-18:00</c> a time window. An end at or before the begin runs past midnight,
/// so <c>00:00-00:00</c> is the whole day. The job starts once when a window occurrence opens and,
/// with TRW, again whenever TRW minutes have passed since the previous start.</item>
/// <item><c>TS=08:00</c> a start time. The job is due once per occurrence, as long as no more than
/// T1_Offset has passed since it.</item>
/// <item><c>TRW=20</c> repeat wait in minutes. In a rule with TS it is that window's; in a rule
/// without TS it applies to every window.</item>
/// </list>
/// Only rules with TS are windows or start times; a schedule without any is one whole-day window
/// on every day. Other keys (e.g. TWW, or xReBoot where the leading x switches the item off) are
/// settings for the job client and are not part of this check. An empty schedule is always due;
/// a schedule that cannot be read is never due.
/// </para>
/// </summary>
public class TimeScheduler_cls
{
	private static readonly Regex ruleRegex = new( @"\[([^\[\]]*)\]", RegexOptions.Compiled );
	private static readonly Regex timeRegex = new( @"^(\d{1,2}):(\d{2})$", RegexOptions.Compiled );

	public TimeScheduler_cls( string name )
	{
		Name = name;
	}

	public string Name { get; }

	/// <summary>
	/// True when the schedule makes a job due at tp_C, given its previous start tp_P (both clock
	/// times of the same zone). T1_Offset is how late a start time may still be caught;
	/// Nr_L1_Loops is how many days back the search for the current occurrence of a rule goes;
	/// Nr_L2_Loops is the most rules that are evaluated.
	/// </summary>
	public bool ScheduleString_Valid_by_Time( DateTime tp_C, DateTime tp_P, string ScheduleString, TimeSpan T1_Offset, int Nr_L1_Loops, int Nr_L2_Loops )
	{
		if ( string.IsNullOrWhiteSpace( ScheduleString ) )
			return true;

		if ( !TryParse( ScheduleString, out List<Rule> rules, out TimeSpan? defaultRepeatWait ) )
			return false;

		if ( rules.Count == 0 )
			rules.Add( new Rule( AllDays(), TimeSpan.Zero, TimeSpan.FromDays( 1 ), null ) );

		return rules.Take( Nr_L2_Loops ).Any( rule => IsDue( rule, tp_C, tp_P, T1_Offset, Nr_L1_Loops, defaultRepeatWait ) );
	}

	/// <summary>
	/// Length zero means a start time rather than a window.
	/// </summary>
	private sealed record Rule( bool[] Days, TimeSpan Begin, TimeSpan Length, TimeSpan? RepeatWait );

	private static bool IsDue( Rule rule, DateTime tp_C, DateTime tp_P, TimeSpan t1Offset, int nrOfDays, TimeSpan? defaultRepeatWait )
	{
		// Only the latest occurrence that has begun matters: an earlier one ended before it began.
		for ( int day = 0; day < nrOfDays; day++ )
		{
			DateTime begin = tp_C.Date.AddDays( -day ) + rule.Begin;

			if ( begin > tp_C || !rule.Days[ IsoDayOfWeek( begin ) ] )
				continue;

			if ( rule.Length == TimeSpan.Zero )
				return tp_P < begin && tp_C - begin <= t1Offset;

			if ( tp_C >= begin + rule.Length )
				return false;

			TimeSpan? repeatWait = rule.RepeatWait ?? defaultRepeatWait;

			return tp_P < begin || ( repeatWait != null && tp_C - tp_P >= repeatWait.Value );
		}

		return false;
	}

	private static int IsoDayOfWeek( DateTime dateTime ) => ( (int)dateTime.DayOfWeek + 6 ) % 7 + 1;

	private static bool[] AllDays() => [ false, true, true, true, true, true, true, true ];

	private static bool TryParse( string schedule, out List<Rule> rules, out TimeSpan? defaultRepeatWait )
	{
		rules = [];
		defaultRepeatWait = null;

		if ( !string.IsNullOrWhiteSpace( ruleRegex.Replace( schedule, "" ) ) )
			return false;

		foreach ( Match match in ruleRegex.Matches( schedule ) )
		{
			bool[] days = AllDays();
			string? timeSpec = null;
			TimeSpan? repeatWait = null;

			foreach ( string item in match.Groups[ 1 ].Value.Split( (char[]?)null, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] keyValue = item.Split( '=', 2 );

				if ( keyValue.Length != 2 )
					return false;

				switch ( keyValue[ 0 ].ToUpperInvariant() )
				{
					case "WD":
						if ( !TryParseDays( keyValue[ 1 ], out days ) )
							return false;
						break;
					case "TS":
						timeSpec = keyValue[ 1 ];
						break;
					case "TRW":
						if ( !int.TryParse( keyValue[ 1 ], out int minutes ) || minutes < 0 )
							return false;
						repeatWait = TimeSpan.FromMinutes( minutes );
						break;
				}
			}

			if ( timeSpec == null )
			{
				defaultRepeatWait = repeatWait ?? defaultRepeatWait;

				continue;
			}

			string[] times = timeSpec.Split( '-' );

			if ( times.Length > 2 || !TryParseTime( times[ 0 ], out TimeSpan begin ) )
				return false;

			TimeSpan length = TimeSpan.Zero;

			if ( times.Length == 2 )
			{
				if ( !TryParseTime( times[ 1 ], out TimeSpan end ) )
					return false;

				length = end > begin ? end - begin : end - begin + TimeSpan.FromDays( 1 );
			}

			rules.Add( new Rule( days, begin, length, repeatWait ) );
		}

		return true;
	}

	/// <summary>
	/// hh:mm from 00:00 to 24:00.
	/// </summary>
	private static bool TryParseTime( string text, out TimeSpan time )
	{
		time = TimeSpan.Zero;
		Match match = timeRegex.Match( text );

		if ( !match.Success )
			return false;

		int hours = int.Parse( match.Groups[ 1 ].Value );
		int minutes = int.Parse( match.Groups[ 2 ].Value );

		if ( minutes > 59 || hours > 24 || ( hours == 24 && minutes > 0 ) )
			return false;

		time = new TimeSpan( hours, minutes, 0 );

		return true;
	}

	private static bool TryParseDays( string text, out bool[] days )
	{
		days = new bool[ 8 ];

		foreach ( string part in text.Split( ',' ) )
		{
			string[] range = part.Split( '-' );

			if ( range.Length > 2
				|| !int.TryParse( range[ 0 ], out int first )
				|| !int.TryParse( range[ ^1 ], out int last )
				|| first < 1 || last > 7 || first > last )
				return false;

			for ( int day = first; day <= last; day++ )
				days[ day ] = true;
		}

		return true;
	}
}
