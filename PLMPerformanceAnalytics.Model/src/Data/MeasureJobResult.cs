/*
 * Stores the outcome of one measure job for a metric series, keyed by series id and job generation
 * time. The value, the measure timestamp id and the result archive bytes are columns. Job name,
 * the sent, start, end and received times, and the result code and messages live in the
 * SerializedProperties string, handled by a shared static handler. The short constructor covers a
 * job that has no result yet, leaving ResultValue and MeasureTimestampId null and the archive
 * empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("MeasureJobResults", Schema = nameof(Data))]
public class MeasureJobResult
{
	public MeasureJobResult(
		Guid metricSerieId,
		DateTime jobGenerationTimestampUtc,
		Guid? jobClientId,
		float resultValue,
		long measureTimestampId,
		byte[] resultArchiveContent,
		string serializedProperties)
	{
		MetricSerieId = metricSerieId;
		JobGenerationTimestampUtc = jobGenerationTimestampUtc;
		JobClientId = jobClientId;
		ResultValue = resultValue;
		MeasureTimestampId = measureTimestampId;
		ResultArchiveContent = resultArchiveContent;
		SerializedProperties = serializedProperties;
	}

	public MeasureJobResult(Guid metricSerieId, DateTime jobGenerationTimestampUtc, Guid? jobClientId)
	{
		MetricSerieId = metricSerieId;
		JobGenerationTimestampUtc = jobGenerationTimestampUtc;
		JobClientId = jobClientId;
	}

	[Key]
	[Column(Order = 0)]
	public Guid MetricSerieId { get; set; }

	/// <summary>
	/// Backed by a UtcDateTime field; each assignment passes through
	/// TruncateToFullMillisecondDateTime before the cast, so reads return the truncated value.
	/// </summary>
	[Key]
	[Column(Order = 1)]
	public DateTime JobGenerationTimestampUtc
	{
		get => (DateTime)jobGenerationTimestampUtc;
		set => jobGenerationTimestampUtc = (UtcDateTime)value.TruncateToFullMillisecondDateTime();
	}

	public Guid? JobClientId { get; set; }

	private string? jobName;
	[NotMapped] [SerializedProperty] public string JobName { get => jobName ?? ""; set => jobName = value ?? ""; }

	public float? ResultValue { get; set; }
	public long? MeasureTimestampId { get; set; }

	/// <summary>
	/// Derived from MeasureTimestampId and null when that id is null; setting null clears the id.
	/// </summary>
	[NotMapped]
	public UtcDateTime? MeasureTimestampUtc
	{
		get => MeasureTimestampId == null
			? (UtcDateTime?)null
			: new UtcDateTime(DateTimeExtensions.ToDateTime(MeasureTimestampId.Value, DateTimeKind.Utc));
		set => MeasureTimestampId = value?.Value.ToTimestampId();
	}

	public byte[] ResultArchiveContent { get; set; } = [];

	[NotMapped] [SerializedProperty] public UtcDateTime JobSentTimestampUtc { get; set; }
	[NotMapped] [SerializedProperty] public UtcDateTime JobStartTimestampUtc { get; set; }
	[NotMapped] [SerializedProperty] public UtcDateTime JobEndTimestampUtc { get; set; }
	[NotMapped] [SerializedProperty] public UtcDateTime ResultReceivedTimestampUtc { get; set; }
	/// <summary>
	/// These string properties turn null into an empty string on both read and write, so they never
	/// return null.
	/// </summary>
	[NotMapped] [SerializedProperty] public string ResultCode { get => resultCode ?? ""; set => resultCode = value ?? ""; }
	[NotMapped] [SerializedProperty] public string ResultMessage { get => resultMessage ?? ""; set => resultMessage = value ?? ""; }
	[NotMapped] [SerializedProperty] public string ResultMessageExtended { get => resultMessageExtended ?? ""; set => resultMessageExtended = value ?? ""; }
	[NotMapped] [SerializedProperty] public string ResultArchiveFileName { get => resultArchiveFileName ?? ""; set => resultArchiveFileName = value ?? ""; }

	/// <summary>
	/// Kept out of System.Text.Json output; each read serializes the marked properties anew, and
	/// each write overwrites them.
	/// </summary>
	[JsonIgnore]
	public string SerializedProperties
	{
		get => SerializedPropertiesHandler.SerializeData(this);
		set => SerializedPropertiesHandler.DeserializeData(this, value);
	}

	/// <summary>
	/// Lists the key, the measure timestamp id, the value and the result code.
	/// </summary>
	public override string ToString()
	{
		return $"MetricSerieId: {MetricSerieId}, JobGenerationTimestampUtc: {JobGenerationTimestampUtc}, MeasureTimestampId: {MeasureTimestampId}, ResultValue: {ResultValue}, ResultCode: {ResultCode}";
	}
	static readonly SerializedPropertiesHandler<MeasureJobResult> SerializedPropertiesHandler = new();

	private string? resultCode;
	private string? resultMessage;
	private string? resultMessageExtended;
	private string? resultArchiveFileName;
	private UtcDateTime jobGenerationTimestampUtc;
}
