using PLMPerformanceAnalytics.Model.Configuration;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Model;

public class SiteDefTests
{
    [Theory]
    [InlineData("", DBProvider_enum.OracleClient, "System.Data.OracleClient")]
    [InlineData("System.Data.SqlClient", DBProvider_enum.SqlClient, "System.Data.SqlClient")]
    [InlineData("FileSys", DBProvider_enum.FileSys, "FileSys")]
    [InlineData("Npgsql", DBProvider_enum.OtherDBProvider, "Npgsql")]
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

    [Theory]
    [InlineData("TCUA", TCArchitecture_enum.TCUA, "TCUA")]
    [InlineData("", TCArchitecture_enum.NotSet, "NotSet")]
    [InlineData("tcua", TCArchitecture_enum.NotSet, "tcua")]
    public void TcArchitectureTextSetsTheEnum(string text, TCArchitecture_enum expected, string expectedText)
    {
        var siteDef = new SiteDef_cls { TCArchitecture = text };

        Assert.Equal(expected, siteDef.TCArchitecture_enum);
        Assert.Equal(expectedText, siteDef.TCArchitecture);
    }

    [Theory]
    [InlineData("Data Source=db;Password=abc;User Id=u", "", "Data Source=db;Password=**********;User Id=u")]
    [InlineData("Server=db;PASSWORD=x", "", "Server=db;PASSWORD=**********")]
    [InlineData(" ", "db01", "DbServerName:db01 DbInstanceName:PLM")]
    public void DbConnectionInfoMasksThePassword(string connectionString, string serverName, string expected)
    {
        var siteDef = new SiteDef_cls { DBConnectionString = connectionString, DbServerName = serverName, DbInstanceName = "PLM" };

        Assert.Equal(expected, siteDef.DBConnectionInfo);
    }
}
