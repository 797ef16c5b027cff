/*
 * Times a span with a stopwatch and, on Dispose, prints the elapsed time plus a per-item rate when
 * ItemCount is set, so a using block bounds the measurement.
 */
using System.Diagnostics;

namespace PLMPerformanceAnalytics.Model
{
	public class MeasureDuration : IDisposable
	{
		private readonly string testName;
		private readonly Stopwatch sw;

		public int ItemCount { get; set; }

		public TimeSpan Elapsed => sw.Elapsed;

		public MeasureDuration(string testName, bool startOnInitialize = true)
		{
			this.testName = testName;
			sw = new Stopwatch();
			if (startOnInitialize) { sw.Start(); }
		}

		public void Suspend()
		{
			sw.Stop();
		}

		public void Resume()
		{
			sw.Start();
		}

		public void Dispose()
		{
			sw.Stop();
			string itemCountText = "";
			if (ItemCount != 0) {
				// E.g. 2 ms over 1000 items gives 2000.00 ns/item; the zero check above avoids
				// dividing by zero.
				double nsPerItem = sw.Elapsed.TotalNanoseconds/ItemCount;
				itemCountText = $" ({ItemCount} items in {nsPerItem:0.00} ns/item)";
			}
			Console.WriteLine($"MeasureResult: {sw.Elapsed}{itemCountText}: {testName}");
		}
	}
}
