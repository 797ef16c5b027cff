/*
 * Builds WPF resource dictionaries from XAML compiled into an assembly and reads typed entries
 * from them. The loader turns a relative path into a pack URI. The typed getters all go through
 * TryGetResource, which fails both when the key is missing and when the value has the wrong type,
 * so callers cannot tell those cases apart.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace PLMPerformanceAnalytics;

public static class ResourceDictionaryExtensions
{
    public static ResourceDictionary LoadResourceDictionary(string xamlPath, string? assemblyName = default)
    {
        if (assemblyName is null)
            assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        var relativePath = Path.Combine("component", xamlPath).Replace('\\', '/');
        var packUri      = $"pack://application:,,,/{assemblyName};{relativePath}";
        var uri          = new Uri(packUri);
        return new ResourceDictionary { Source = uri };
    }
    
    public static T? GetResource<T>(this ResourceDictionary resourceDictionary, string resourceKey)
    {
        if (!resourceDictionary.TryGetResource<T>(resourceKey, out var result))
            return default;
        return result;
    }
    
    public static bool TryGetResource<T>(this ResourceDictionary resourceDictionary, string resourceKey,
        [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out T resource)
    {
        if (!resourceDictionary.Contains(resourceKey))
        {
            resource = default;
            return false;
        }

        if (resourceDictionary[resourceKey] is not T typedResource)
        {
            resource = default;
            return false;
        }

        resource = typedResource;
        return true;
    }

    public static Style? GetStyle(this ResourceDictionary resourceDictionary, string resourceKey, bool sealStyle = true)
    {
        if (!resourceDictionary.TryGetResource(resourceKey, out Style? style))
            return null;

        // Sealing makes the returned style immutable, so later changes to its setters or triggers
        // throw.
        if (sealStyle)
            style.Seal();

        return style;
    }
}
