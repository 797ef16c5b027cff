/*
 * Defines the records written to and read from an export: a header describing the source and the
 * export run, lookup records for time zones, routes and job clients, and ExportMetric rows.
 * FromMetricWithPingResult packs a Metric and an optional PingResult into positional float and int
 * arrays plus Base62 strings, with -1 standing for missing values. The read-only Ping properties
 * unpack those same positions and turn negatives back into null. Time zones, routes and job
 * clients are referred to by their Index numbers rather than repeated in each row.
 */
using System.Text.Json.Serialization;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Data.Export;

public class ExportTypes
{
    public record ExportHeader
    {
        /// <summary>
        /// Initializers run when a header is constructed, so server, database, user, host and
        /// ExportDate describe the moment of creation; missing connection options yield empty
        /// strings.
        /// </summary>
        private string _sourceDatabaseServer = Session.StaticConnectionOptions?.DatabaseServer ?? ""; 
        private string _sourceDatabaseName = Session.StaticConnectionOptions?.DatabaseName ?? "";
        private DateTimeOffset _exportDate = DateTimeOffset.Now; 
        private string _exportedBy = $@"{Environment.UserDomainName}\{Environment.UserName}";
        /// <summary>
        /// Uses the fully qualified host name when it can be resolved and falls back to the bare
        /// machine name otherwise.
        /// </summary>
        private string _exportedFrom = HostInformation.TryGetFullQualifiedHostName(out var n) ? n : Environment.MachineName;
        /// <summary>
        /// These three stay at their defaults until the caller sets them.
        /// </summary>
        private int _metricsCount;
        private DateTimeOffset _firstMetricTimestamp;
        private DateTimeOffset _lastMetricTimestamp;

        public string SourceDatabaseServer
        {
            get => _sourceDatabaseServer;
            set => _sourceDatabaseServer = value;
        }

        public string SourceDatabaseName
        {
            get => _sourceDatabaseName;
            set => _sourceDatabaseName = value;
        }

        public DateTimeOffset ExportDate 
        {
            get => _exportDate;
            set => _exportDate = value;
        }

        public string ExportedBy
        {
            get => _exportedBy;
            set => _exportedBy = value;
        }

        public string ExportedFrom
        {
            get => _exportedFrom;
            set => _exportedFrom = value;
        }

        public int MetricsCount
        {
            get => _metricsCount;
            set => _metricsCount = value;
        }

        public DateTimeOffset FirstMetricTimestamp 
        {
            get => _firstMetricTimestamp;
            set => _firstMetricTimestamp = value;
        }

        public DateTimeOffset LastMetricTimestamp 
        {
            get => _lastMetricTimestamp;
            set => _lastMetricTimestamp = value;
        }
    }
    
    /// <summary>
    /// Index is the number metrics store in place of the full record: MetricData[0] holds a time
    /// zone Index, MetricData[2] a job client Index and PingResults[8] a route index.
    /// </summary>
    public record ExportTimeZone(short Index, string Id);

    public record ExportRoute(int Index, byte[] RouteHash, string Route);

    public record ExportJobClient(int Index, Guid Id);
        
    public record ExportMetric
    {
        private string _timestamp;
        private float[] _metricData;
        private int[] _pingResults;
        private string[] _ipAddresses;

        /// <summary>
        /// MetricData always gets three floats, with -1 in the job client slot when there is no
        /// client. Without a ping result PingResults is null and IpAddresses keeps its default, so
        /// every Ping property later reads null.
        /// </summary>
        public static ExportMetric FromMetricWithPingResult(Metric metric, PingResult pingResult, ExportJobClient exportJobClient, int routeIndex)
        {
            var result = new ExportMetric
            {
                MeasureTimestampId = metric.MeasureTimestampId,
                MetricData =
                [
                    metric.MeasureTimeZoneIndex,
                    metric.ResultValue,
                    exportJobClient?.Index ?? -1
                ]
            };

            if (pingResult is not null)
            {
                // Positions 0 to 8 are fixed and must match the indexes used by the Ping getters
                // below; absent optional values become -1. Average and deviation are scaled by
                // 1000 and rounded, e.g. 12.3456 ms becomes 12346.
                result.PingResults = new int[]
                {
                    pingResult.SentCount,
                    pingResult.ReceivedCount,
                    pingResult.MinimumRoundTripMilliseconds ?? -1,
                    pingResult.MaximumRoundTripMilliseconds ?? -1,
                    pingResult.AverageRoundTripMilliseconds.HasValue ? Convert.ToInt32(pingResult.AverageRoundTripMilliseconds.Value * 1000f) : -1,
                    pingResult.StandardDeviationMilliseconds.HasValue ? Convert.ToInt32(pingResult.StandardDeviationMilliseconds.Value * 1000f) : -1,
                    pingResult.PayloadSizeBytes ?? -1,
                    pingResult.HopCount ?? -1,
                    routeIndex
                };

                // Index 0 is the source address and 1 the destination, matching the two IP getters
                // below.
                result.IpAddresses = new string[]
                {
                    Base62Converter.ToBase62String(pingResult.SourceIpAddressBytes), 
                    Base62Converter.ToBase62String(pingResult.DestinationIpAddressBytes)
                };
            }
            else
            {
                result.PingResults = null;
            }
            
            return result;
        }

        /// <summary>
        /// Holds the timestamp as a Base62 string; MeasureTimestampId reads and writes it.
        /// </summary>
        [JsonPropertyName("T")]
        public string Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        [JsonIgnore]
        public long MeasureTimestampId
        {
            get
            {
                // Values above the threshold are taken as milliseconds since DateTime.MinValue,
                // which is what the setter writes; smaller values are read as Unix milliseconds
                // and converted, so both encodings come back on the same scale.
                var milliseconds = Base62Converter.LongFromBase62String(Timestamp);

                if (milliseconds > 31525372800000L)
                {
                    // Already milliseconds since DateTime.MinValue
                    return milliseconds;
                }
                else
                {
                    // Unix milliseconds - convert to milliseconds since DateTime.MinValue
                    return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime.ToFullMillisecondsSinceMinDateTime();
                }
            }
            set => Timestamp = Base62Converter.ToBase62String(value);
        }

/// <summary>
/// Positions are 0 time zone index, 1 result value, 2 job client index. Indexes are held as floats,
/// which store whole numbers exactly only up to 16,777,216.
/// </summary>
[JsonPropertyName("M")]
public float[] MetricData
{
    get => _metricData;
    set => _metricData = value;
}

[JsonIgnore]
public short MetricMeasureTimeZoneIndex
{
    // Convert.ToInt16 rounds the float and throws OverflowException outside the short range; all
    // three accessors need MetricData to have at least three elements.
    get => Convert.ToInt16(MetricData[0]);
    set => MetricData[0] = value;
}

[JsonIgnore]
public float MetricResultValue
{
    get => MetricData[1];
    set => MetricData[1] = value;
}

[JsonIgnore]
public int MetricExportJobClientIndex
{
    get => Convert.ToInt32(MetricData[2]);
    set => MetricData[2] = value;
}

[JsonPropertyName("P")]
public int[] PingResults
{
    get => _pingResults;
    set => _pingResults = value;
}

[JsonPropertyName("IP")]
public string[] IpAddresses
{
    get => _ipAddresses;
    set => _ipAddresses = value;
}

    /// <summary>
    /// Returns null both when there are no ping results and when the stored value is negative,
    /// which is how the -1 sentinel reads back as missing.
    /// </summary>
    private int? GetPingIntValue(int index)
    {
        if (PingResults == null)
        {
            return null;
        }

        var value = PingResults[index];

        if (value < 0)
        {
            return null;
        }

        return value;
    }
    
    private short? GetPingShortValue(int index)
    {
        var value = GetPingIntValue(index);
        if (!value.HasValue)
        {
            return null;
        }
        // Clamps instead of overflowing, e.g. 40000 reads as 32767.
        if (value > short.MaxValue)        
        {
            return short.MaxValue;
        }
        return (short)value.Value;
    }
    
    private byte? GetPingByteValue(int index)
    {
        var value = GetPingIntValue(index);
        if (!value.HasValue)
        {
            return null;
        }
        if (value > byte.MaxValue)        
        {
            // Clamps at 255, so a stored hop count of 300 reads as 255.
            return byte.MaxValue;
        }
        return (byte)value.Value;
    }
    
    /// <summary>
    /// Decodes the Base62 string at the given position; null when no ping result was packed.
    /// </summary>
    private byte[] GetPingIpAddressBytes(int index)
    {
        if (IpAddresses == null)
        {
            return null;
        }
        
        return Base62Converter.FromBase62String(IpAddresses[index]);
    }

    [JsonIgnore]
    public short? PingSentCount => GetPingShortValue(0);
    [JsonIgnore]
    public short? PingReceivedCount => GetPingShortValue(1);
    [JsonIgnore]
    public short? PingMinimumRoundTripMilliseconds => GetPingShortValue(2);
    [JsonIgnore]
    public short? PingMaximumRoundTripMilliseconds => GetPingShortValue(3);
    /// <summary>
    /// Stored in thousandths of a millisecond, e.g. 12.345 ms is kept as 12345. The -1 sentinel
    /// reads as null.
    /// </summary>
    [JsonIgnore]
    public float? PingAverageRoundTripMilliseconds => GetPingIntValue(4) / 1000f;
    /// <summary>
    /// Same thousandths scaling as the average; a null from GetPingIntValue stays null through the
    /// division.
    /// </summary>
    [JsonIgnore]
    public float? PingStandardDeviationMilliseconds => GetPingIntValue(5) / 1000f;
    [JsonIgnore]
    public int? PingPayloadSizeBytes => GetPingIntValue(6);
    [JsonIgnore]
    public byte[] PingSourceIpAddressBytes => GetPingIpAddressBytes(0);
    [JsonIgnore]
    public byte[] PingDestinationIpAddressBytes => GetPingIpAddressBytes(1);
    [JsonIgnore]
    public byte? PingHopCount => GetPingByteValue(7);
    /// <summary>
    /// Read through the short helper, so route indexes above 32767 come back as 32767 before
    /// widening to int.
    /// </summary>
    [JsonIgnore]
    public int? PingRouteIndex => GetPingShortValue(8);
}
}
