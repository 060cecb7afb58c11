namespace RalleTo.Application.Common;

using System.Text.RegularExpressions;

/// <summary>Flattens the editors' tiny formatting subset ([b]/[i]/[u]) and $math$ spans into
/// readable Unicode maths text for plain surfaces.</summary>
public static partial class RichText
{
    /// <summary>Bold/italic/underline tags drop first, then math spans render as Unicode.</summary>
    public static string Plain(string? value) => string.IsNullOrEmpty(value)
        ? string.Empty
        : MathText.ToPlain(Tags().Replace(value, string.Empty));

    /// <summary>
    /// Matches opening and closing b, i and u tags in any case, so [B] and [/u] both drop; any
    /// other tag stays.
    /// </summary>
    [GeneratedRegex(@"\[/?[biu]\]", RegexOptions.IgnoreCase)]
    private static partial Regex Tags();
}
