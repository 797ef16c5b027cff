/*
 * Stores one ping measurement, keyed by series id and timestamp id. Raw columns hold counts,
 * millisecond statistics, address bytes and a route hash. Properties marked [NotMapped] derive
 * values from them: a loss percentage, TimeSpans cached on first read, IPAddress objects and a
 * trimmed route. Negative or invalid inputs become null rather than throwing.
 */
using System.Net;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("PingResults", Schema = "Data")]
public class PingResult
{
    private DateTime? measureTimestampUtc;

    public PingResult() { }

    public PingResult(Guid metricSerieId, long measureTimestampId)
    {
        MetricSerieId = metricSerieId;
        MeasureTimestampId = measureTimestampId;
    }

    [NotMapped]
    public (Guid MetricSerieId, long MeasureTimestampId) Key => (MetricSerieId, MeasureTimestampId);

    [Key, Column(Order = 0)]
    public Guid MetricSerieId { get; init; }
    
    [Key, Column(Order = 1)]
    public long MeasureTimestampId { get; init; }

    [NotMapped]
    public DateTime MeasureTimestampUtc => measureTimestampUtc ??= MeasureTimestampId.ToDateTime(DateTimeKind.Utc);

    public short SentCount { get; set; }

    public short ReceivedCount { get; set; }

    [NotMapped]
    public int LostCount => SentCount - ReceivedCount;

    /// <summary>
    /// With SentCount 4 and ReceivedCount 3, this gives 100 / 4 × 1 = 25. With SentCount 0 it
    /// returns 0 and avoids a division by zero.
    /// </summary>
    [NotMapped]
    public float LostPercent => SentCount > 0 ? (100f / SentCount) * LostCount : 0;

    private TimeSpan? minimumRoundTrip;

    [NotMapped]
    public TimeSpan? MinimumRoundTrip => minimumRoundTrip ??= MinimumRoundTripMilliseconds.HasValue ? TimeSpan.FromMilliseconds(MinimumRoundTripMilliseconds.Value) : null;

    private TimeSpan? maximumRoundTrip;
    
    [NotMapped]
    public TimeSpan? MaximumRoundTrip => maximumRoundTrip ??= MaximumRoundTripMilliseconds.HasValue ? TimeSpan.FromMilliseconds(MaximumRoundTripMilliseconds.Value) : null;

    private TimeSpan? averageRoundTrip;
    
    [NotMapped]
    public TimeSpan? AverageRoundTrip => averageRoundTrip ??= AverageRoundTripMilliseconds.HasValue ? TimeSpan.FromMilliseconds(AverageRoundTripMilliseconds.Value) : null;

    private TimeSpan? standardDeviation;
    
    [NotMapped]
    public TimeSpan? StandardDeviation => standardDeviation ??= StandardDeviationMilliseconds.HasValue ? TimeSpan.FromMilliseconds(StandardDeviationMilliseconds.Value) : null;

    private short? minimumRoundTripMilliseconds;

    public short? MinimumRoundTripMilliseconds
    {
        get => minimumRoundTripMilliseconds;
        // Negative values become null, so -5 is stored as null, and null stays null. The float
        // setters below also turn NaN into null, because NaN >= 0 is false.
        set => minimumRoundTripMilliseconds = value is >= 0 ? value : null;
    }

    private short? maximumRoundTripMilliseconds;

    public short? MaximumRoundTripMilliseconds
    {
        get => maximumRoundTripMilliseconds;
        set => maximumRoundTripMilliseconds = value is >= 0 ? value : null;
    }

    private float? averageRoundTripMilliseconds;

    public float? AverageRoundTripMilliseconds
    {
        get => averageRoundTripMilliseconds;
        set => averageRoundTripMilliseconds = value is >= 0 ? value : null;
    }

    private float? standardDeviationMilliseconds;

    public float? StandardDeviationMilliseconds
    {
        get => standardDeviationMilliseconds;
        set => standardDeviationMilliseconds = value is >= 0 ? value : null;
    }

    public int? PayloadSizeBytes { get; set; }

    public byte[]? SourceIpAddressBytes
    {
        // Gives 4 bytes for IPv4 or 16 for IPv6. It is null when no address is set.
        get => SourceIpAddress?.GetAddressBytes();
        set => SourceIpAddress = GetIpAddress(value);
    }

    [NotMapped]
    public string? SourceIpAddressString
    {
        get => SourceIpAddress?.ToString();
        set
        {
            // A string that does not parse, null included, leaves the address null.
            SourceIpAddress = IPAddress.TryParse(value, out var ipAddress) ? ipAddress : null;
        }
    }

    [NotMapped]
    public IPAddress? SourceIpAddress { get; set; }

    public byte[]? DestinationIpAddressBytes
    {
        get => DestinationIpAddress?.GetAddressBytes();
        set => DestinationIpAddress = GetIpAddress(value);
    }

    [NotMapped]
    public string? DestinationIpAddressString
    {
        get => DestinationIpAddress?.ToString();
        set
        {
            DestinationIpAddress = IPAddress.TryParse(value, out var ipAddress) ? ipAddress : null;
        }
    }

    [NotMapped]
    public IPAddress? DestinationIpAddress { get; set; }

    /// <summary>
    /// Turns byte input into an address. A byte array of a length IPAddress rejects makes its
    /// constructor throw, and this returns null instead.
    /// </summary>
    private IPAddress? GetIpAddress(byte[]? ipAddressBytes)
    {
        if (ipAddressBytes == null)
        {
            return null;
        }

        try
        {
            return new IPAddress(ipAddressBytes);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public byte? HopCount { get; set; }

    public byte[]? RouteHash { get; set; }

    private string? route;

    [NotMapped]
    public string Route
    {
        // Always returns a string, trimmed, with a null route read as "".
        get => (route ?? "").Trim();
        set { route = value; }
    }

    /// <summary>
    /// True only when both the hash and a non-blank trimmed route are present.
    /// </summary>
    [NotMapped]
    public bool HasRoute => RouteHash != null && !string.IsNullOrEmpty(Route);

    public override string ToString()
    {
        return $"{MeasureTimestampUtc} (UTC) - {SentCount} Pings with average roundtrip time of  {AverageRoundTrip}.";
    }
}
