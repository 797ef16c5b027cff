using System.Globalization;
using Valsalor.Library.Extensions.Core;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Extensions;

public class ExtensionsCoreTests
{
	[Theory]
	[InlineData( "Job.CMD", "*.cmd", true )]
	[InlineData( "run.sh", "*.ksh", false )]
	[InlineData( "abc", "a?c", true )]
	[InlineData( "abbc", "a?c", false )]
	[InlineData( "x [1] (y).log", "x [?] (*).log", true )]
	[InlineData( "prefix.sql.bak", "*.sql", false )]
	public void IsLikeWildcard_MatchesTheWholeTextIgnoringCase( string text, string pattern, bool expected )
	{
		Assert.Equal( expected, text.IsLikeWildcard( pattern ) );
	}

	[Fact]
	public void PeriodOfTime_KeepsUtcAndShowsClockTimesOfItsZone()
	{
		TimeZoneInfo plusTwo = TimeZoneInfo.CreateCustomTimeZone( "plus2", TimeSpan.FromHours( 2 ), "plus2", "plus2" );
		var period = new PeriodOfTime( new DateTime( 2026, 1, 1, 10, 0, 0 ), new DateTime( 2026, 1, 1, 12, 0, 0 ), plusTwo );

		Assert.Equal( new DateTime( 2026, 1, 1, 8, 0, 0, DateTimeKind.Utc ), period.BeginUtc );
		Assert.Equal( TimeSpan.FromHours( 2 ), period.Duration );
		Assert.Equal( new DateTime( 2026, 1, 1, 8, 0, 0 ), period.ToUtcPeriodOfTime().Begin );
		Assert.True( period.Includes( new DateTime( 2026, 1, 1, 9, 0, 0, DateTimeKind.Utc ) ) );
		Assert.False( period.Includes( new DateTime( 2026, 1, 1, 11, 0, 0, DateTimeKind.Utc ) ) );
		Assert.True( PeriodOfTime.Zero.IsZero );
		Assert.False( period.IsZero );
	}

	private sealed class IgnoreOnCopyAttribute : Attribute;

	private sealed class Copied
	{
		public string Name { get; set; } = "";
		[IgnoreOnCopy] public string Code { get; set; } = "";
		public string ReadOnly => Name;
	}

	[Fact]
	public void CopyPropertiesTo_SkipsPropertiesMarkedIgnoreOnCopy()
	{
		var target = new Copied { Name = "old", Code = "keep" };

		new Copied { Name = "new", Code = "other" }.CopyPropertiesTo( target );

		Assert.Equal( "new", target.Name );
		Assert.Equal( "keep", target.Code );
	}

	[Theory]
	[InlineData( 5, 0, 10, true, true )]
	[InlineData( 10, 0, 10, true, true )]
	[InlineData( 10, 0, 10, false, false )]
	[InlineData( -1, 0, 10, true, false )]
	public void IsBetween_HonoursIncludeLimits( int value, int min, int max, bool includeLimits, bool expected )
	{
		Assert.Equal( expected, value.IsBetween( min, max, includeLimits ) );
	}

	[Theory]
	[InlineData( -3, 0 )]
	[InlineData( 7, 7 )]
	[InlineData( 40000, short.MaxValue )]
	public void LimitedTo_ClampsIntoTheRange( int value, int expected )
	{
		Assert.Equal( expected, value.LimitedTo( 0, short.MaxValue ) );
	}

	[Fact]
	public void TryDeserializeJsonTo_FailsOnTextThatIsNotJsonOfTheType()
	{
		Assert.True( "{\"X\":3}".TryDeserializeJsonTo( out Dictionary<string, int>? parsed ) );
		Assert.Equal( 3, parsed!["X"] );
		Assert.False( "not json".TryDeserializeJsonTo( out Dictionary<string, int>? _ ) );
	}

	[Fact]
	public void UtcDateTime_RoundTripsThroughItsText()
	{
		var value = new UtcDateTime( new DateTime( 2026, 5, 1, 12, 30, 15, 123, DateTimeKind.Utc ) );

		Assert.True( UtcDateTime.TryParse( value.ToString(), out UtcDateTime parsed ) );
		Assert.Equal( value, parsed );
		Assert.Equal( DateTimeKind.Utc, parsed.Value.Kind );
		Assert.False( UtcDateTime.TryParse( "no date", out _ ) );
	}

	[Theory]
	[InlineData( @"C:\Jobs\Ping\run.cmd", "run.cmd", @"C:\Jobs\Ping" )]
	[InlineData( "/srv/jobs/run.sh", "run.sh", "/srv/jobs" )]
	[InlineData( "run.sh", "run.sh", "" )]
	public void ParsePath_SplitsNameAndDirectory( string path, string nameNE, string directoryDP )
	{
		Assert.Equal( nameNE, JF_ToolsFile.ParsePath_NE( path ) );
		Assert.Equal( directoryDP, JF_ToolsFile.ParsePath_DP( path ) );
	}

	[Fact]
	public void FileNameRemoveForbiddenChars_ReplacesEachForbiddenChar()
	{
		Assert.Equal( "a_b_c_d.xml", JF_ToolsFile.FileNameRemoveForbiddenChars( "a/b:c*d.xml", "_" ) );
	}
}
