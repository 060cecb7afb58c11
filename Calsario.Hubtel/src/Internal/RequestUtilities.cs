/*
 * Validates string arguments and builds request URIs, either by appending escaped query pairs to
 * an endpoint or by filling a merchant account number into an absolute URL template.
 */
namespace Calsario.Hubtel.Internal;

internal static class RequestUtilities
{
    public static string Required(string? value, string parameterName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value, parameterName);
        return value;
    }

    public static Uri WithQuery(Uri endpoint, params IEnumerable<KeyValuePair<string, string?>> values)
    {
        // Pairs with null or whitespace values are dropped and both parts escaped, so ("from", "a
        // b") yields from=a%20b.
        var query = string.Join("&", values
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
            .Select(pair => $"{Uri.EscapeDataString(pair.Key)}={Uri.EscapeDataString(pair.Value!)}"));

        if (query.Length == 0)
        {
            return endpoint;
        }

        var builder = new UriBuilder(endpoint);
        // The existing query is kept, with its leading '?' removed so new pairs join it with a
        // single '&'.
        var current = builder.Query.TrimStart('?');
        builder.Query = string.IsNullOrEmpty(current) ? query : $"{current}&{query}";
        return builder.Uri;
    }

    public static Uri ExpandMerchantTemplate(string? template, string merchantAccountNumber)
    {
        Required(template, nameof(template));
        Required(merchantAccountNumber, nameof(merchantAccountNumber));

        // Every occurrence is replaced ordinally, and escaping keeps slashes or spaces in the
        // number from altering the path.
        var expanded = template!.Replace("{merchantAccountNumber}", Uri.EscapeDataString(merchantAccountNumber), StringComparison.Ordinal);

        return Uri.TryCreate(expanded, UriKind.Absolute, out var uri)
            ? uri
            : throw new InvalidOperationException("The Hubtel transaction status endpoint template is invalid.");
    }
}
