/*
 * Builds a T from provider services, passing the extra arguments for constructor parameters the
 * provider cannot resolve.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace PLMPerformanceAnalytics.Service;

public static class ServiceProviderExtensions
{
    public static T CreateInstance<T>(this IServiceProvider serviceProvider, params object[] unresolvableConstructorArguments)
    {
        return ActivatorUtilities.CreateInstance<T>(serviceProvider, unresolvableConstructorArguments);
    }
}
