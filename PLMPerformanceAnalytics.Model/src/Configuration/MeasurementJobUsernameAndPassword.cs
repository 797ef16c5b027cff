/*
 * Resolves measurement-job credentials from a metric series: TryGetFrom and GetWithFallbacksFrom
 * both end in FirstOrDefaultFrom, which scans providers in order and returns the first non-null
 * one with a non-blank username, or null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PLMPerformanceAnalytics.Model.Configuration;

public static class MeasurementJobUsernameAndPassword
{
    public static bool TryGetFrom(MetricSerie metricSerie,
        [MaybeNullWhen(false)] out IMeasurementJobUsernameAndPassword measurementJobUsernameAndPassword)
    {
        measurementJobUsernameAndPassword = GetWithFallbacksFrom(metricSerie);
        return measurementJobUsernameAndPassword != null;
    }

    public static IMeasurementJobUsernameAndPassword GetWithFallbacksFrom(MetricSerie metricSerie)
    {
        // Only the series carries job credentials; job clients and site definitions have none.
        return FirstOrDefaultFrom(metricSerie);
    }

    public static IMeasurementJobUsernameAndPassword? FirstOrDefaultFrom(params IMeasurementJobUsernameAndPassword[] credentialProviders)
    {
        // Only the username is tested, so a provider with a blank password still wins; a null
        // series is filtered out, yielding null.
        return credentialProviders.Where(x => x != null).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.MeasurementJobUsername));
    }
}
