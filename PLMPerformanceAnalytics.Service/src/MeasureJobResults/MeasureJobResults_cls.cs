using System.Globalization;
using System.Xml.Serialization;

namespace JobManagerContract.MeasureJobResults;

/// <summary>
/// The results a measure job writes as MeasureJobResults.xml into its result archive (XmlSerializer format).
/// </summary>
[XmlRoot("MeasureJobResults")]
public class MeasureJobResults_cls
{
    public string JobResultCode { get; set; } = "";
    public string JobResultMessage { get; set; } = "";
    public string JobResultReport { get; set; } = "";
    public MeasureJobResultsAdditionalData_cls AdditionalData { get; set; } = new();
    public List<MeasureResult_cls> MeasureResults { get; set; } = [];

    public static MeasureJobResults_cls GetNoResult() => new();

    public static MeasureJobResults_cls FromXmlBytes(byte[] xmlBytes)
    {
        using var stream = new MemoryStream(xmlBytes);
        return (MeasureJobResults_cls)new XmlSerializer(typeof(MeasureJobResults_cls)).Deserialize(stream)!;
    }

    public MeasureResult_cls AddNewMeasureResult(DateTime metricTimestampUtc, double measuredValue)
    {
        var measureResult = new MeasureResult_cls { MetricTimestampUTC = metricTimestampUtc, MeasuredValue = (float)measuredValue };
        MeasureResults.Add(measureResult);
        return measureResult;
    }
}

/// <summary>
/// One measured value. <see cref="TargetMetricSerieIdentifier"/> is blank (the job's own metric serie), a
/// metric serie id or a display name wildcard.
/// </summary>
public class MeasureResult_cls
{
    public string TargetMetricSerieIdentifier { get; set; } = "";
    public DateTime MetricTimestampUTC { get; set; }
    public float MeasuredValue { get; set; }
    public MeasureJobResultsAdditionalData_cls AdditionalData { get; set; } = new();
}

/// <summary>
/// Named values besides the measured value; numbers are written with the invariant culture.
/// </summary>
public class MeasureJobResultsAdditionalData_cls
{
    [XmlElement("Value")]
    public List<AdditionalValue_cls> Values { get; set; } = [];

    public bool HasValue(string name) => Find(name) != null;

    public string GetString(string? name, string defaultValue) => Find(name)?.Value ?? defaultValue;

    public int GetInteger(string? name, int defaultValue) =>
        int.TryParse(Find(name)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

    public double GetDouble(string? name, double defaultValue) =>
        double.TryParse(Find(name)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

    private AdditionalValue_cls? Find(string? name) =>
        name == null ? null : Values.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
}

public class AdditionalValue_cls
{
    [XmlAttribute]
    public string Name { get; set; } = "";

    [XmlText]
    public string Value { get; set; } = "";
}
