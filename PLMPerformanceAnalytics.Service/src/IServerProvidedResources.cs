namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// The archive of resources the server hands to its job clients.
/// </summary>
public interface IServerProvidedResources
{
    Task<(bool ArchiveExists, FileInfo? FileInfo, DateTime VersionTimestamp)> Get(string messagePrefix);

    DateTime GetVersionTimestamp(DateTime? dateTime);
}
