/*
 * Writes JSON text by hand onto a UTF-8 stream, tracking only the indentation level. Callers emit
 * brackets, braces and line breaks themselves and choose when each value is the last one.
 */
using System.Text;
using System.Text.Json;

namespace PLMPerformanceAnalytics.Data.Export;

class JsonStreamWriter(Stream stream) : StreamWriter(stream, Encoding.UTF8)
{
    private int indentation = 0;
    /// <summary>
    /// Two spaces per level, so this buffer covers 50 levels.
    /// </summary>
    private readonly char[] spaces = new string(' ', 100).ToArray();

    /// <summary>
    /// Ends the current line, adjusts the level, then indents; raising before indenting puts the
    /// line after an opening bracket one level deeper.
    /// </summary>
    public async Task WriteNextIndentedLine(bool increased = false, bool decreased = false)
    {
        await WriteLineAsync();
        if (increased)
        {
            indentation++;
        }

        // The level never drops below zero.
        if (decreased && indentation > 0)
        {
            indentation--;
        }

        if (indentation == 0)
        {
            return;
        }

        await WriteAsync(spaces, 0, indentation * 2);
    }

    public async Task WriteObjectName(string objectName)
    {
        await WriteAsync(@"""");
        await WriteAsync(objectName);
        await WriteAsync(@""": ");
    }

    public async Task WriteValue<T>(string name, T value, bool isLastValue = false)
    {
        await WriteObjectName(name);
        // Serialized with default serializer options, not any shared configuration.
        await WriteAsync(JsonSerializer.Serialize(value));
        if (!isLastValue)
        {
            await WriteAsync(", ");
        }
    }

    public async Task WriteValues(string name, float[] values, bool isLastValue = false)
    {
        await WriteObjectName(name);
        await WriteAsync("[");
        // For {1, 2} this writes "[1, 2 ]"; an empty array gives "[]".
        for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
        {
            await WriteAsync(JsonSerializer.Serialize(values[valueIndex]));
            if (valueIndex < values.Length - 1)
            {
                await WriteAsync(",");
            }

            await WriteAsync(" ");
        }

        await WriteAsync("]");
        if (!isLastValue)
        {
            await WriteAsync(", ");
        }
    }
}
