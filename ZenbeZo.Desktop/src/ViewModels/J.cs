/*
 * Reads named properties out of JSON reply elements. When the element is not an object, or the
 * property is missing or of the wrong kind, each reader returns a default ("", 0, false,
 * Guid.Empty or an empty sequence) instead of throwing. Money, YesNo, Date and Id are built on
 * Str, Dec and Bool.
 */
using System.Globalization;
using System.Text.Json;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>Small readers for reply documents.</summary>
public static class J
{
    /// <summary>
    /// A JSON null or a missing property gives "". A non-string value comes back as its raw JSON
    /// text, so {"n":5} read as "n" gives "5".
    /// </summary>
    public static string Str(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null
            ? v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()
            : "";

    /// <summary>
    /// Only a JSON number is read, so a string such as "5" gives 0.
    /// </summary>
    public static decimal Dec(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0;

    /// <summary>
    /// Only the literal true counts; the string "true" gives false.
    /// </summary>
    public static bool Bool(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

    public static int Int(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;

    public static string Money(JsonElement e, string name) => Dec(e, name).ToString("N2", CultureInfo.CurrentCulture);

    public static string YesNo(JsonElement e, string name) => Bool(e, name) ? "Yes" : "No";

    /// <summary>
    /// Text that parses as a date is shown in local time as a short date in the current culture.
    /// Anything else comes back as the raw text, and a missing value as "".
    /// </summary>
    public static string Date(JsonElement e, string name)
        => DateTimeOffset.TryParse(Str(e, name), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d.ToLocalTime().ToString("d") : Str(e, name);

    public static Guid Id(JsonElement e, string name = "id") => Guid.TryParse(Str(e, name), out var g) ? g : Guid.Empty;

    /// <summary>Gets the items of a page or a list: both shapes exist in the API.</summary>
    public static IEnumerable<JsonElement> Items(JsonElement data, string property = "items")
    {
        // A bare array is used as it is. An object is read through its array property, and any
        // other shape gives no items.
        if (data.ValueKind == JsonValueKind.Array) return data.EnumerateArray();
        if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.Array)
            return v.EnumerateArray();
        return [];
    }
}
