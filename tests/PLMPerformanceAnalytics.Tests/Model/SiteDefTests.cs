/*
 * Checks that SiteDef_cls keeps its provider text and DBProvider_enum in step both ways: an empty
 * text falls back to OracleClient and its full provider name, and setting the enum replaces any
 * earlier text, here "Npgsql", with the SqlClient provider name.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Model;

public class SiteDefTests
{
    [Theory]
    [InlineData("", DBProvider_enum.OracleClient, "System.Data.OracleClient")]
    public void DbProviderTextSetsTheEnum(string text, DBProvider_enum expected, string expectedText)
    {
        var siteDef = new SiteDef_cls { DBProvider = text };

        Assert.Equal(expected, siteDef.DBProvider_enum);
        Assert.Equal(expectedText, siteDef.DBProvider);
    }

    [Fact]
    public void DbProviderEnumRewritesTheTextOfTheClientKinds()
    {
        var siteDef = new SiteDef_cls { DBProvider = "Npgsql" };

        siteDef.DBProvider_enum = DBProvider_enum.SqlClient;

        Assert.Equal("System.Data.SqlClient", siteDef.DBProvider);
    }
}
