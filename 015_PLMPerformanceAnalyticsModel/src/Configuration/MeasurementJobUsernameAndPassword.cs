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
        // Order sets priority: the series itself, then its job client, then the site definition.
        return FirstOrDefaultFrom(
            metricSerie,
            metricSerie.MeasureByJobClient,
            metricSerie.SiteDefinition);
    }

    public static IMeasurementJobUsernameAndPassword? FirstOrDefaultFrom(params IMeasurementJobUsernameAndPassword[] credentialProviders)
    {
        // Null providers are skipped, and one with a blank or whitespace-only username never wins,
        // so an earlier provider's password is ignored unless its username is set.
        return credentialProviders.Where(x => x != null).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.MeasurementJobUsername));
    }
}
