/*
 * Reads a typed configuration value without throwing; any failure is logged when a logger is given
 * and yields false with a default value.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace PLMPerformanceAnalytics.Service
{
    public static class ConfigurationExtensions
    {
		public static bool TryGetValue<T>(this IConfiguration configuration, string key, [MaybeNullWhen(false)] out T value, ILogger? logger)
        {               
			try
            {
				var configuredValue = configuration.GetValue<T>(key);
				// Missing keys give null only for reference or nullable types; a missing int
				// yields 0 and true.
				if (configuredValue is null)
					throw new Exception($"Configuration.GetValue<{typeof(T)}>(\"{key}\") returned null.");

				value = configuredValue!;
				return true;
            }
			catch (Exception ex)
			{
				if (logger != null)
                    logger.LogWarning(ex, "Failed to read configuration value [{key}] of type [{type}].", key, typeof(T));
				value = default;
                return false;
			}            
		}
	}
}
