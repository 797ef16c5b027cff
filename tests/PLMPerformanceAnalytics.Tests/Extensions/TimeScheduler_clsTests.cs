/*
 * Drives ScheduleString_Valid_by_Time with a schedule string, the current time and the previous
 * start, and asks whether the job is due; the offset and both loop counts stay fixed across all
 * cases.
 */
using System.Globalization;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Extensions;

public class TimeScheduler_clsTests
{
	/// <summary>
	/// Under this schedule a previous start ten minutes before now is not yet due.
	/// </summary>
	private const string JobClientDefault = "[TRW=20] [TWW=30]\r\n[WD=1-7 TS=00:00-00:00]\r\n[WD=1-7 xReBoot=05:30-05:32]";

	// 2026-12-14 is a Monday. Parameters as the job generator passes them.
	[Theory]
	[InlineData( "", "2026-12-14 10:00", "2026-12-14 09:59", true )]
	[InlineData( JobClientDefault, "2026-12-14 10:00", "2026-12-14 09:50", false )]
	[InlineData( "[WD=1-5 TS=08:00-18:00]", "2026-12-14 10:00", "2026-12-14 08:05", false )]
	[InlineData( "[TRW=60] [WD=1-5 TS=08:00-18:00 TRW=15]", "2026-12-14 10:00", "2026-12-14 09:45", true )]
	[InlineData( "[WD=1 TS=22:00-02:00]", "2026-12-15 01:00", "2026-12-14 12:00", true )]
	[InlineData( "[WD=1 TS=22:00-02:00]", "2026-12-16 01:00", "2026-12-14 12:00", false )]
	[InlineData( "[WD=1,3 TS=08:00]", "2026-12-14 08:05", "2026-12-11 08:00", true )]
	[InlineData( "[WD=1,3 TS=08:00]", "2026-12-14 08:15", "2026-12-11 08:00", false )]
	[InlineData( "[WD=1,3 TS=08:00]", "2026-12-14 08:05", "2026-12-14 08:01", false )]
	[InlineData( "[WD=8 TS=08:00-09:00]", "2026-12-14 08:30", "2026-12-11 08:00", false )]
	[InlineData( "WD=1-7 TS=00:00-00:00", "2026-12-14 08:30", "2026-12-11 08:00", false )]
	public void ScheduleString_Valid_by_Time_TellsWhetherTheJobIsDue( string schedule, string now, string previousStart, bool expected )
	{
		// In these cases an empty schedule is due; the unbracketed string and weekday 8 are not;
		// the overnight slot on day 1 covers 01:00 of the following day but not of the day after.
		var scheduler = new TimeScheduler_cls( "test" );

		bool due = scheduler.ScheduleString_Valid_by_Time(
			tp_C: DateTime.Parse( now, CultureInfo.InvariantCulture ),
			tp_P: DateTime.Parse( previousStart, CultureInfo.InvariantCulture ),
			ScheduleString: schedule,
			T1_Offset: TimeSpan.FromMinutes( 10 ),
			Nr_L1_Loops: 30,
			Nr_L2_Loops: 60 );

		Assert.Equal( expected, due );
	}
}
