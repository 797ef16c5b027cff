/*
 * Represents one measured value of a metric series, taken by a job client at a UTC time, with its
 * time zone stored as an index. The first constructor builds it from live objects and the second
 * from stored columns. Both keep MeasureTimestampUtc and MeasureTimestampId in step, with the id
 * counting whole milliseconds of DateTime ticks. Through IMetric it reports itself as a
 * non-aggregated metric with a count of 1.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("Metrics", Schema = nameof(Data))]
public class Metric : IMetric
{
	public Metric(MetricSerie metricSerie, DateTime measureTimestampUtc, TimeZoneInfo measureTimeZoneInfo,
		float resultValue, JobClient measuredByJobClient)
	{
		metricSerieReference = new(metricSerie, true);
		measuredByJobClientReference = new(measuredByJobClient, true);

		// Ticks are floored to whole milliseconds before both values are derived. For example,
		// 12,345,678 ticks become 12,340,000, giving id 1,234, and the second constructor maps
		// 1,234 back to 12,340,000 ticks.
		var flooredMeasureTimestampTicks = measureTimestampUtc.Ticks / 10000L * 10000L;
		MeasureTimestampUtc = new(flooredMeasureTimestampTicks, DateTimeKind.Utc);
		MeasureTimestampId = flooredMeasureTimestampTicks / TimeSpan.TicksPerMillisecond;
		MeasureTimeZoneIndex = TimeZoneInfoSource.FindTimeZoneIndex(measureTimeZoneInfo);
		ResultValue = resultValue;
	}

	public Metric(
		Guid metricSerieId,
		long measureTimestampId,
		short measureTimeZoneIndex,
		float resultValue,
		Guid measuredByJobClientId)
	{
		metricSerieReference = new(metricSerieId, true);
		measuredByJobClientReference = new(measuredByJobClientId, true);
		MeasureTimestampId = measureTimestampId;
		MeasureTimestampUtc = new(measureTimestampId * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
		MeasureTimeZoneIndex = measureTimeZoneIndex;
		ResultValue = resultValue;
	}

	[Key]
	[Column(Order = 0)]
	public Guid? MetricSerieId
	{
		get => metricSerieReference.Id;
		private set => metricSerieReference.Id = value;
	}

	[NotMapped]
	public MetricSerie? MetricSerie
	{
		get => metricSerieReference.Entity;
		set => metricSerieReference.Entity = value;
	}

	/// <summary>
	/// Uses Guid.Empty in place of a null series id, so the tuple can always serve as a key.
	/// </summary>
	[NotMapped] public (Guid MetricSerieId, long MeasureTimestampId) Key => (MetricSerieId ?? Guid.Empty, MeasureTimestampId);

	[Key]
	[Column(Order = 1)]
	public long MeasureTimestampId { get; }
	[NotMapped]
	public DateTime MeasureTimestampUtc { get; }

	public short MeasureTimeZoneIndex { get; }

	[NotMapped]
	public TimeZoneInfo MeasureTimeZoneInfo => measureTimeZoneInfo
	                                           ??= TimeZoneInfoSource.TimeZoneInfosByIndex[MeasureTimeZoneIndex];
	private TimeZoneInfo? measureTimeZoneInfo;

	public float ResultValue { get; }

	public Guid? MeasuredByJobClientId
	{
		get => measuredByJobClientReference.Id;
		private set => measuredByJobClientReference.Id = value;
	}

	[NotMapped]
	public JobClient? MeasuredByJobClient
	{
		get => measuredByJobClientReference.Entity;
		set => measuredByJobClientReference.Entity = value;
	}

	/// <summary>
	/// Throws InvalidOperationException when no series entity is attached; the message uses
	/// ToString, which shows the timestamp and the value.
	/// </summary>
	MetricSerie IMetric.MetricSerie =>
		MetricSerie ?? throw new InvalidOperationException(
			$"The MetricSerie of the Metric {this} is not available.");
	[NotMapped] bool IMetric.IsAggregatedMetric => false;
	int IMetric.AggregatedMetricCount => 1;

	public override string ToString()
	{
		return $"{MeasureTimestampUtc} (UTC) - {ResultValue}";
	}
	private readonly ForeignEntityReference<MetricSerie> metricSerieReference;
	private readonly ForeignEntityReference<JobClient> measuredByJobClientReference;
}
