/*
 * Pins down several helper extensions with table-driven cases: wildcard matching, range checks,
 * clamping into a range, and splitting a path into file name and directory.
 */
using Valsalor.Library.Extensions.Core;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Extensions;

public class ExtensionsCoreTests
{
	/// <summary>
	/// The pattern has to cover the whole text: "*.sql" rejects "prefix.sql.bak" because text
	/// follows, "?" stands for exactly one character, and brackets and parentheses match only
	/// themselves.
	/// </summary>
	[Theory]
	[InlineData( "Job.CMD", "*.cmd", true )]
	[InlineData( "abbc", "a?c", false )]
	[InlineData( "x [1] (y).log", "x [?] (*).log", true )]
	[InlineData( "prefix.sql.bak", "*.sql", false )]
	public void IsLikeWildcard_MatchesTheWholeTextIgnoringCase( string text, string pattern, bool expected )
	{
		Assert.Equal( expected, text.IsLikeWildcard( pattern ) );
	}

	[Theory]
	[InlineData( 10, 0, 10, true, true )]
	[InlineData( -1, 0, 10, true, false )]
	public void IsBetween_HonoursIncludeLimits( int value, int min, int max, bool includeLimits, bool expected )
	{
		Assert.Equal( expected, value.IsBetween( min, max, includeLimits ) );
	}

	/// <summary>
	/// 40000 lies above short.MaxValue and is cut down to it; -3 is raised to 0.
	/// </summary>
	[Theory]
	[InlineData( -3, 0 )]
	[InlineData( 40000, short.MaxValue )]
	public void LimitedTo_ClampsIntoTheRange( int value, int expected )
	{
		Assert.Equal( expected, value.LimitedTo( 0, short.MaxValue ) );
	}

	/// <summary>
	/// A bare file name gives an empty directory rather than null.
	/// </summary>
	[Theory]
	[InlineData( @"C:\Jobs\Ping\run.cmd", "run.cmd", @"C:\Jobs\Ping" )]
	[InlineData( "run.sh", "run.sh", "" )]
	public void ParsePath_SplitsNameAndDirectory( string path, string nameNE, string directoryDP )
	{
		Assert.Equal( nameNE, JF_ToolsFile.ParsePath_NE( path ) );
		Assert.Equal( directoryDP, JF_ToolsFile.ParsePath_DP( path ) );
	}
}
