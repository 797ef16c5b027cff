/*
 * Supplies shared TimeZoneInfo instances and maps them to and from short indexes. System zones are
 * cached by id under a lock, so repeated lookups return the same instance. The index table is
 * built lazily from the TimeZoneInfosByIndexSource delegate, which must be set before any index
 * member is first read. Slots with no id or an id unknown on this system hold a custom zero-offset
 * Unspecified zone.
 */
using System.Diagnostics.CodeAnalysis;

namespace PLMPerformanceAnalytics.Model
{
	public static class TimeZoneInfoSource
	{
		private static TimeZoneInfo? utcTimeZoneInfo;
		public static TimeZoneInfo UtcTimeZoneInfo => utcTimeZoneInfo ?? (utcTimeZoneInfo = FindSystemTimeZoneById(TimeZoneInfo.Utc.Id));
		private static short? utcTimeZoneIndex;
		/// <summary>
		/// Reading this builds the index table, so it throws if the source delegate is unset or if
		/// the UTC zone is not in the table.
		/// </summary>
		public static short UtcTimeZoneIndex => utcTimeZoneIndex ?? (utcTimeZoneIndex = FindTimeZoneIndex(UtcTimeZoneInfo)).Value;

		private static TimeZoneInfo? localTimeZoneInfo;
		public static TimeZoneInfo LocalTimeZoneInfo => localTimeZoneInfo ?? (localTimeZoneInfo = FindSystemTimeZoneById(TimeZoneInfo.Local.Id));

		private static TimeZoneInfo? unspecifiedTimeZoneInfo;
		/// <summary>
		/// Zero offset and no adjustment rules; used to fill index slots that have no resolvable
		/// id.
		/// </summary>
		public static TimeZoneInfo UnspecifiedTimeZoneInfo => unspecifiedTimeZoneInfo ?? (unspecifiedTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone("UnspecifiedTimeZone", TimeSpan.Zero, "Unspecified TimeZone", "Unspecified TimeZone"));

		private static short? localTimeZoneIndex;
		public static short LocalTimeZoneIndex => localTimeZoneIndex ?? (localTimeZoneIndex = FindTimeZoneIndex(LocalTimeZoneInfo)).Value;

		private static readonly Dictionary<string, TimeZoneInfo> Cache = new();
		private static readonly object CacheLock = new();

		/// <summary>
		/// Any exception from the lookup, such as an unknown or invalid id, gives false and null.
		/// </summary>
		public static bool TryFindSystemTimeZoneById(string timeZoneId, [MaybeNullWhen(false)] out TimeZoneInfo? timeZoneInfo)
		{
			try {
				timeZoneInfo = FindSystemTimeZoneById(timeZoneId);
				return true;
			} catch (Exception) {
				timeZoneInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Entries are cached by id, so repeated lookups return the same instance. The check and the
		/// insert share one lock, so concurrent callers neither race nor store different instances.
		/// </summary>
		public static TimeZoneInfo FindSystemTimeZoneById(string timeZoneId)
		{
			TimeZoneInfo? timeZoneInfo;
			lock (CacheLock) {
				if (Cache.TryGetValue(timeZoneId, out timeZoneInfo)) { return timeZoneInfo!; }
				timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
				Cache[timeZoneId] = timeZoneInfo;
				return timeZoneInfo;
			}
		}

		public static short FindTimeZoneIndex(TimeZoneInfo timeZoneInfo)
		{
			// Throws for a zone absent from the table; the conversion to short fits because the
			// array size comes from short indexes.
			int index = Array.IndexOf(TimeZoneInfosByIndex, timeZoneInfo);
			if (index < 0) { throw new ArgumentOutOfRangeException(nameof(timeZoneInfo), $"The measureTimeZoneInfo ({timeZoneInfo.Id}) was not found in the {nameof(TimeZoneInfoSource)}.{nameof(TimeZoneInfosByIndex)} array."); }
			return Convert.ToInt16(index);
		}

		public static TimeZoneInfo[] TimeZoneInfosByIndex => timeZoneInfosByIndex ?? (timeZoneInfosByIndex = LoadTimeZoneInfosByIndex());
		private static TimeZoneInfo[]? timeZoneInfosByIndex;
		private static TimeZoneInfo[] LoadTimeZoneInfosByIndex()
		{
			if (TimeZoneInfosByIndexSource == null) { throw new InvalidOperationException($"Cannot get {nameof(TimeZoneInfosByIndex)} because factory delegate {nameof(TimeZoneInfosByIndexSource)} was not set before."); }
			var indexedTimeZoneIds = TimeZoneInfosByIndexSource();
			if (indexedTimeZoneIds.Count == 0) { throw new InvalidOperationException($"The {nameof(TimeZoneInfosByIndex)} factory delegate returned an empty collection."); }
			// The array is sized by the highest index, e.g. indexes 0, 2 and 5 give six slots,
			// with 1, 3 and 4 left Unspecified.
			int timeZoneIndexArraySize = indexedTimeZoneIds.Max(x => x.Index) + 1;
			TimeZoneInfo[] timeZoneInfosByIndex = new TimeZoneInfo[timeZoneIndexArraySize];
			for (int i = 0; i < timeZoneIndexArraySize; i++) {
				timeZoneInfosByIndex[i] = UnspecifiedTimeZoneInfo;
			}
			foreach ((short index, string id) in indexedTimeZoneIds) {
				try {
					// An unknown id leaves the slot Unspecified instead of failing the load, and a
					// repeated index overwrites the earlier entry.
					timeZoneInfosByIndex[index] = FindSystemTimeZoneById(id);
				} catch (TimeZoneNotFoundException) {
					timeZoneInfosByIndex[index] = UnspecifiedTimeZoneInfo;
				}
			}
			return timeZoneInfosByIndex;
		}
		/// <summary>
		/// The getter is private, and the factory is called only when the table is first built.
		/// </summary>
		public static Func<ICollection<(short Index, string Id)>>? TimeZoneInfosByIndexSource { private get; set; }
	}
}
