namespace VALSALOR.PlmJobManager.JobServer.ClientCommunication;

/// <summary>
/// The job client's description of itself, sent on <see cref="Command.CMD_HostInfoRequest"/>.
/// </summary>
public class HostInfo_cls
{
    public enum ClientMode
    {
        LIVE,
        LOCAL_TEST,
        DEMO,
        RANDOM_WAIT,
        TEST_WAIT,
        JmWantsDiag,
        IsDiag,
        IsTest
    }

    public string HostName { get; set; } = "";
    public string HostDnsName { get; set; } = "";
    public ClientMode JobClientMode { get; set; }

    /// <summary>
    /// <see cref="TimeZoneInfo.ToSerializedString"/> of the client's zone.
    /// </summary>
    public string JobClientTimeZoneSerialized { get; set; } = "";

    /// <summary>
    /// The client's zone; the server's local zone when the client sent none.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public TimeZoneInfo JobClientTimeZoneInfo =>
        string.IsNullOrEmpty(JobClientTimeZoneSerialized) ? TimeZoneInfo.Local : TimeZoneInfo.FromSerializedString(JobClientTimeZoneSerialized);

    [System.Text.Json.Serialization.JsonIgnore]
    public string JobClientTimeZoneId => JobClientTimeZoneInfo.Id;

    public DateTime? ServerProvidedResourcesCurrentVersionTimestamp { get; set; }
    public ExecutingJobInfo_cls[] ExecutingJobsCurrent { get; set; } = [];
    public ExecutingJobInfo_cls[] WaitingForExecutionJobsCurrent { get; set; } = [];

    public override string ToString() =>
        $"{HostName} ({HostDnsName}), mode {JobClientMode}, {ExecutingJobsCurrent.Length} executing, {WaitingForExecutionJobsCurrent.Length} waiting";
}
