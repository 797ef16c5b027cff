namespace VALSALOR.PlmJobManager.JobServer.ClientCommunication;

/// <summary>
/// What a <see cref="TransportPaket_cls"/> carries.
/// </summary>
public enum PaketTyp
{
    OK,
    Error,
    Command,
    NotificationMessage,
    HostInfo,
    Job,
    JobResult,
    KeepAliveMessage,
    ServerProvidedResourcesUpdate
}

/// <summary>
/// The commands of the job server / job client conversation.
/// </summary>
public enum Command
{
    None,
    OK,
    END,
    CMD_HostInfoRequest,
    GetNextAvailableJobResult,
    JobResultsNotAvailable
}

/// <summary>
/// The kind of a file carried in a packet.
/// </summary>
public enum FileType
{
    Other,
    JobPackage,
    MeasureResult,
    ServerProvidedResourcesArchive
}
