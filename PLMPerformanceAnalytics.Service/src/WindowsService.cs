namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// The log category of the service's gRPC endpoints.
/// </summary>
public class WindowsService
{
}
