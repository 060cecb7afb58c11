/*
 * Converts between JSON and a nullable int. On read it accepts a JSON number, a numeric string, a
 * blank string or null, and empty or whitespace strings become null. On write it emits a JSON
 * number or null, never a string.
 */
namespace RalleTo.Application.Common.Json;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed class NullableIntFromStringConverter : JsonConverter<int?>
{
    public override int? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;

            case JsonTokenType.Number:
                // TryGetInt32 fails for fractions or out-of-range values such as 3.5 or
                // 3000000000, and these throw rather than being truncated.
                if (reader.TryGetInt32(out var n))
                {
                    return n;
                }
                throw new JsonException("Invalid number for int?");

            case JsonTokenType.String:
                var s = reader.GetString();
                if (string.IsNullOrWhiteSpace(s))
                {
                    return null;
                }
                // A string like "42" yields 42, while "4.2" or "abc" throws.
                if (int.TryParse(s, out var parsed))
                {
                    return parsed;
                }
                throw new JsonException($"Invalid int? value: '{s}'");

            default:
                throw new JsonException($"Unexpected token {reader.TokenType} for int?");
        }
    }

    public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            writer.WriteNumberValue(value.Value);
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
