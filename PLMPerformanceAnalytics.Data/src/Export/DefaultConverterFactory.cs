/*
 * Provides a base for JSON converter factories that handle exactly T. CreateConverter builds a
 * copy of the options once per converter and wraps it in a private converter. That converter sends
 * every Read and Write back to the factory's virtual methods with that copy. Subclasses change
 * behaviour by overriding ModifyOptions, Read or Write.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PLMPerformanceAnalytics.Data.Export;

public abstract class DefaultConverterFactory<T> : JsonConverterFactory
{
    protected virtual JsonSerializerOptions ModifyOptions(JsonSerializerOptions options)
    {
        // Drops this factory's own type from the copied options; otherwise the nested Serialize or
        // Deserialize calls would pick this factory again and recurse without end.
        return options.CopyAndRemoveConverter(GetType());
    }

    protected virtual T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions modifiedOptions)
    {
        return (T?)JsonSerializer.Deserialize(ref reader, typeToConvert, modifiedOptions);
    }

    protected virtual void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions modifiedOptions)
    {
        JsonSerializer.Serialize(writer, value, modifiedOptions);
    }

    /// <summary>
    /// Matches only T itself, not derived types.
    /// </summary>
    public override bool CanConvert(Type typeToConvert)
    {
        return typeof(T) == typeToConvert;
    }

    public sealed override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        new DefaultConverter(ModifyOptions(options), this);

    private class DefaultConverter : JsonConverter<T>
    {
        private readonly JsonSerializerOptions modifiedOptions;
        private readonly DefaultConverterFactory<T> factory;

        public DefaultConverter(JsonSerializerOptions modifiedOptions, DefaultConverterFactory<T> factory)
        {
            this.modifiedOptions = modifiedOptions;
            this.factory = factory;
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            factory.Write(writer, value, modifiedOptions);

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            factory.Read(ref reader, typeToConvert, modifiedOptions);

        /// <summary>
        /// Unlike the factory, accepts any type assignable to T.
        /// </summary>
        public override bool CanConvert(Type typeToConvert) =>
            typeof(T).IsAssignableFrom(typeToConvert);
    }
}
