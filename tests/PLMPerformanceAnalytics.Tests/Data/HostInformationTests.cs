using PLMPerformanceAnalytics.Data;

namespace PLMPerformanceAnalytics.Tests.Data;

public class HostInformationTests
{
    /// <summary>The client's local mode asks this of its service host; a machine without a domain name knows itself too.</summary>
    [Fact]
    public void TheMachineNameIsALocalHostName() => Assert.True(HostInformation.IsLocalHostName(Environment.MachineName));
}
