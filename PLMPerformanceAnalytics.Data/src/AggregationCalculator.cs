/*
 * Reduces a collection of metrics to summary statistics. ComputeMetricsAggregationValues copies
 * each metric's ResultValue into a list and views it as a span. It passes that span to Compute for
 * the average, minimum, maximum and sample standard deviation. It then fills the count fields from
 * AggregatedMetricCount. Compute uses SimdLinq's span MinMax and Average and delegates the spread
 * to CalculateStandardDeviation.
 */
using System.Runtime.InteropServices;
using PLMPerformanceAnalytics.Model.Data;
using SimdLinq;

namespace PLMPerformanceAnalytics.Data
{
    public static class AggregationCalculator
    {
        public struct AggregatedValues
        {
            public AggregatedValues() { }

            /// <summary>
            /// NaN marks a statistic that was never computed, which is what an empty input leaves
            /// in place.
            /// </summary>
            public float AverageValue { readonly get; internal set; } = float.NaN;
            public float MinimumValue { readonly get; internal set; } = float.NaN;
            public float MaximumValue { readonly get; internal set; } = float.NaN;
            public float StandardDeviation { readonly get; internal set; } = float.NaN;
            /// <summary>
            /// The number of data points aggregated.
            /// </summary>
            public int DataPointsCount { readonly get; internal set; } = 0;
            public float AverageSampleCountPerDataPoint { readonly get; internal set; } = float.NaN;
            public int TotalSampleCount { readonly get; internal set; } = 0;
        }

        public static AggregatedValues ComputeMetricsAggregationValues(ICollection<IMetric> metrics)
        {
            var res = new AggregatedValues();

            // An empty collection returns the defaults (NaN statistics, zero counts), so no
            // average below is taken over an empty sequence.
            if (metrics.Count < 1)
            {
                return res;
            }

            // first compute stats that are the same regardless of type

            var metricValues = CollectionsMarshal.AsSpan(metrics.Select(x => x.ResultValue).ToList());

            (res.AverageValue, res.MinimumValue, res.MaximumValue, res.StandardDeviation) = Compute(metricValues);
            var metricSampleCount = metrics.Select(x => x.AggregatedMetricCount).ToList();
            res.DataPointsCount = metrics.Count;
            // Example: sample counts 3 and 5 give an average of 4 here and 8 for TotalSampleCount.
            res.AverageSampleCountPerDataPoint = Convert.ToSingle(metricSampleCount.Average());
            res.TotalSampleCount = metricSampleCount.Sum();
            
            return res;
        }

        public static (float average, float minimum, float maximum, float standardDeviation) Compute(Span<float> values)
        {
            var (minimum, maximum) = values.MinMax();
            var average = values.Average();
            var standardDeviation = CalculateStandardDeviation(average, values);

            return (average, minimum, maximum, standardDeviation);
        }

        private static float CalculateStandardDeviation(float average, Span<float> values)
        {
            // With fewer than two values the n-1 divisor would be zero, so the spread is reported
            // as 0 instead.
            if (values.Length < 2)
            {
                return 0f;
            }

            // Example: values 1, 2, 3 with average 2 give 1+0+1 = 2, divided by 2 = 1, square root
            // 1.
            double sumOfSquares = 0;
            for (int i = 0; i < values.Length; i++)
            {
                var diff = values[i] - average;
                sumOfSquares += diff * diff;
            }

            // Unbiased, so use n-1.
            return Convert.ToSingle(Math.Sqrt(sumOfSquares / (values.Length - 1)));
        }
    }
}
