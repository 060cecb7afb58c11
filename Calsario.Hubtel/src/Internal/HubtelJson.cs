/*
 * Shared serializer options: web defaults (camelCase names, case-insensitive reads, numbers
 * readable from strings), with null properties omitted when writing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Internal;

internal static class HubtelJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
