/*
 * Records one log entry for a scheduled job run, keyed by metric series id and measure timestamp,
 * together with the log time, the job name and LogArchiveFilePNE.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("JobLogs", Schema = nameof(Data))]
public class JobLog
{
	/// <summary>
	/// The constructors pass both timestamps through TruncateToFullMillisecondDateTime, while the
	/// public property setters store whatever value they receive.
	/// </summary>
	public JobLog(Guid metricSerieId, DateTime measureTimestampUtc)
	{
		MetricSerieId = metricSerieId;
		MeasureTimestampUtc = measureTimestampUtc.TruncateToFullMillisecondDateTime();
	}

	public JobLog(Guid metricSerieId, DateTime measureTimestampUtc,
		DateTime logTimestampUtc, string scheduledJobName, string logArchiveFilePNE)
		: this(metricSerieId, measureTimestampUtc)
	{
		LogTimestampUtc = logTimestampUtc.TruncateToFullMillisecondDateTime();
		ScheduledJobName = scheduledJobName;
		LogArchiveFilePNE = logArchiveFilePNE;
	}

	[Key]
	[Column(Order = 0)]
	public Guid MetricSerieId { get; set; }

	[Key]
	[Column(Order = 1)]
	public DateTime MeasureTimestampUtc { get; set; }

	public DateTime LogTimestampUtc { get; set; }

	[StringLength(255)]
	[Required(AllowEmptyStrings = true)]
	public string ScheduledJobName { get; set; } = "";

	[StringLength(257)]
	[Required(AllowEmptyStrings = true)]
	public string LogArchiveFilePNE { get; set; } = "";
}
