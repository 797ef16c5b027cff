/*
 * Copies serializer options without converters of one exact type, leaving the caller's options
 * unchanged.
 */
using System.Text.Json;

namespace PLMPerformanceAnalytics.Data.Export;

public static class JsonSerializerExtensions
{
    public static JsonSerializerOptions CopyAndRemoveConverter(this JsonSerializerOptions options, Type converterType)
    {
        var copiedOptions = new JsonSerializerOptions(options);

        // Walks backwards so RemoveAt does not shift entries not yet checked; matching on exact
        // type leaves subclasses in place.
        for (int i = copiedOptions.Converters.Count - 1; i >= 0; i--)
        {
            if (copiedOptions.Converters[i].GetType() == converterType)
            {
                copiedOptions.Converters.RemoveAt(i);
            }
        }

        return copiedOptions;
    }
}
