/*
 * Opens the generic NoIndentationConverter<object> base to every type, since CanConvert accepts
 * any type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PLMPerformanceAnalytics.Data.Export
{
    public class NoIndentationConverter : NoIndentationConverter<object>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return true;
        }
    }
}
