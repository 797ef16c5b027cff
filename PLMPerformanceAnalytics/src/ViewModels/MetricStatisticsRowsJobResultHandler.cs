using System.Windows.Threading;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Recomputes the statistics of all rows: the metrics are copied on the calling (GUI) thread, computed in
/// the background and written back to the rows through the dispatcher. A newer update makes results of an
/// older one be dropped.
/// </summary>
public class MetricStatisticsRowsJobResultHandler
{
    private readonly IReadOnlyCollection<MetricStatisticsRowViewModel> rows;
    private readonly Dispatcher dispatcher;
    private int generation;

    public MetricStatisticsRowsJobResultHandler(IReadOnlyCollection<MetricStatisticsRowViewModel> rows, Dispatcher dispatcher)
    {
        this.rows = rows;
        this.dispatcher = dispatcher;
    }

    /// <summary>
    /// Starts a recomputation of every row; the state is not used.
    /// </summary>
    public void ForceUpdate(object? state)
    {
        int currentGeneration = Interlocked.Increment(ref generation);
        var snapshot = rows.Select(row => (row, metrics: (IReadOnlyCollection<(float, int, DateTime)>)row.Metrics
                               .Select(m => (m.ResultValue, m.AggregatedMetricCount, m.MeasureTimestampUtc)).ToList()))
                           .ToList();

        Task.Run(() =>
        {
            var results = snapshot.Select(x => (x.row, statistics: MetricStatistics.From(x.metrics))).ToList();
            dispatcher.BeginInvoke(() =>
            {
                if (currentGeneration != Volatile.Read(ref generation))
                    return;
                foreach (var (row, statistics) in results)
                    row.SetStatistics(statistics);
            });
        });
    }
}
