/*
 * Writes T compactly even inside an indented document. It serializes the value into a separate
 * buffer with indentation off, then inserts those bytes as a raw value without checking them
 * again.
 */
using System.Buffers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PLMPerformanceAnalytics.Data.Export;

public class NoIndentationConverter<T> : DefaultConverterFactory<T>
{
    protected override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions modifiedOptions)
    {
        var buffer = new ArrayBufferWriter<byte>();
        using (var localWriter = new Utf8JsonWriter(buffer))
        {
            JsonSerializer.Serialize(localWriter, value, modifiedOptions);
        }

        writer.WriteRawValue(buffer.WrittenSpan, true);
    }

    protected override JsonSerializerOptions ModifyOptions(JsonSerializerOptions options)
    {
        options = base.ModifyOptions(options);
        // Safe to change because the base method returned a fresh copy.
        options.WriteIndented = false;

        return options;
    }
}
