namespace PLMPerformanceAnalytics.Model.Data
{
	/// <summary>
	/// This struct is meant to aggregate data as query results for aggregated views without fetching the required amount of Performance Measure objects.
	/// </summary>
	public struct AggregatableMetric
	{
		/// <param name="measureTimestampUtc">compute this value in a way that ensures that two aggregated metrics in the same aggregation interval have the same MeasureTimestampUtc</param>
		public AggregatableMetric(DateTime measureTimestampUtc, float resultValue, short measureTimeZoneIndex)
		{
			// Values are stored as given. The timestamp's Kind and interval alignment are not
			// checked here, so grouping depends on the caller.
			MeasureTimestampUtc = measureTimestampUtc;
			ResultValue = resultValue;
			MeasureTimeZoneIndex = measureTimeZoneIndex;
		}

		public DateTime MeasureTimestampUtc { get; }
		public float ResultValue { get; }
		public short MeasureTimeZoneIndex { get; }
	}
}
