/*
 * Loads one metric serie's metrics for a period from either aggregated or raw storage, decided by
 * period length unless the caller forces the choice; the result records which kind it holds. Each
 * call opens its own context and disposes it once the query completes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Data
{
    // Hauptklasse zum Laden von Metriken
    public static class MetricsSource
    {
        public static async Task<LoadMetricsResult> LoadMetrics(MetricSerie metricSerie, TimeZoneInfo viewTimeZoneInfo, Valsalor.Library.Extensions.Core.PeriodOfTime periodOfTime, TimeSpan? aggregationThreshold = null, bool? loadAggregatedMetrics = null)
        {
            using (var context = Session.GetContext())
            {
                // The choice is made here only when the caller leaves it open. With the default
                // threshold of three days, a seven-day period gives aggregated data and a one-day
                // period gives raw data; exactly three days counts as aggregated because the
                // comparison is >=.
                if (loadAggregatedMetrics == null)
                {
                    aggregationThreshold ??= TimeSpan.FromDays(3);
                    loadAggregatedMetrics = periodOfTime.Duration >= aggregationThreshold;
                }


                if (loadAggregatedMetrics.Value)
                {
                    var data = (await context.AggregatedMetrics.GetByMetricSerie(metricSerie, viewTimeZoneInfo, periodOfTime));
                    return new LoadMetricsResult(metricSerie, data, true);
                }
                else
                {
                    // Raw metrics are read without the view time zone; only the aggregated query
                    // uses it.
                    var data = await context.Metrics.GetByMetricSerie(metricSerie, periodOfTime);
                    return new LoadMetricsResult(metricSerie, data, false);
                }
            }
        }

        public class LoadMetricsResult
        {
            public LoadMetricsResult(MetricSerie metricSerie, IEnumerable<IMetric> metrics, bool isAggregatedMetrics)
            {
                MetricSerie = metricSerie;
                Metrics = metrics;
                IsAggregatedMetrics = isAggregatedMetrics;
            }

            public MetricSerie MetricSerie { get; }
            public IEnumerable<IMetric> Metrics { get; }
            public bool IsAggregatedMetrics { get; }
        }
    }
}
