/*
 * Finds, by reflection, every public static method that returns a string on the four email builder
 * classes, and calls each one with arguments made up for its parameters. Each result must have a
 * non-empty title element, the wordmark image reference, and a readable form of every argument
 * except flags. Each made-up value depends on the parameter's name and position, so a value found
 * in the HTML can be traced to the parameter that supplied it.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using EvvoRix.Email;

namespace EvvoRix.Tests;

/// <summary>
/// Every email builder wraps its body in the shared layout under a title, and carries each value it
/// is given into the message.
/// </summary>
public class EmailBuilderTests
{
    /// <summary>
    /// A new string-returning builder method on these classes joins the theory with no test change;
    /// methods returning other types are skipped.
    /// </summary>
    private static readonly MethodInfo[] BuilderMethods =
        [.. new[] { typeof(AssessEmails), typeof(PlatformEmails), typeof(SchoolEmails), typeof(WaitlistEmails) }
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(m => m.ReturnType == typeof(string))];

    /// <summary>Values a builder takes but leaves out of its text on purpose.</summary>
    private static readonly HashSet<string> Unshown = ["AssessEmails.EventDoorCodeHtml/4.organisationName"];

    /// <summary>
    /// Theory cases are the Key strings rather than MethodInfo objects, so each case has a readable
    /// name.
    /// </summary>
    public static TheoryData<string> Builders => new(BuilderMethods.Select(Key));

    /// <summary>
    /// Includes the parameter count, so overloads stay apart; for example
    /// "AssessEmails.EventDoorCodeHtml/4".
    /// </summary>
    private static string Key(MethodInfo m) => $"{m.DeclaringType!.Name}.{m.Name}/{m.GetParameters().Length}";

    [Theory]
    [MemberData(nameof(Builders))]
    public void Builder_carries_the_values_given(string builder)
    {
        var method = BuilderMethods.Single(m => Key(m) == builder);
        var parameters = method.GetParameters();
        // Value builds each argument from the parameter's type, name and position.
        var args = parameters.Select((p, i) => Value(p, i)).ToArray();

        var html = (string)method.Invoke(null, args)!;

        // Singleline lets the title match across line breaks; Trim keeps a title of only
        // whitespace from passing the NotEmpty check.
        var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value.Trim();
        Assert.NotEmpty(title);
        Assert.Contains("cid:renvovex-wordmark", html);
        for (var i = 0; i < parameters.Length; i++)
        {
            var shown = Shown(args[i]);
            // A null from Shown (a bool flag) or an entry in Unshown skips the check for that
            // parameter.
            if (shown is not null && !Unshown.Contains(builder + "." + parameters[i].Name))
                Assert.True(html.Contains(shown), $"{builder} does not show its '{parameters[i].Name}' value {shown}.");
        }
    }

    private static object? Value(ParameterInfo parameter, int index)
    {
        var type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
        // For example, a string parameter named schoolName at index 1 gets "schoolnamevalue1",
        // which is unlikely to appear in the layout by chance.
        if (type == typeof(string)) return (parameter.Name + "value" + index).ToLowerInvariant();
        // Numbers are offset by position: an int at index 2 is 412 and a long at index 2 is 512,
        // so two numeric parameters never share a value.
        if (type == typeof(int)) return 410 + index;
        if (type == typeof(long)) return 510L + index;
        if (type == typeof(decimal)) return 12.5m + index;
        // Every date falls in 2031, and Shown looks only for "2031", so any date format passes as
        // long as it prints the four-digit year.
        if (type == typeof(DateTimeOffset)) return new DateTimeOffset(2031, 7, 14, 9, 30, 0, TimeSpan.Zero);
        if (type == typeof(DateTime)) return new DateTime(2031, 7, 14, 9, 30, 0);
        if (type == typeof(DateOnly)) return new DateOnly(2031, 7, 14);
        if (type == typeof(IReadOnlyList<string>)) return new List<string> { (parameter.Name + "value" + index).ToLowerInvariant() };
        if (type == typeof(bool)) return true;
        // A builder with a parameter of any other type fails its case here until a sample value is
        // added.
        throw new NotSupportedException($"No sample value for {parameter.ParameterType} {parameter.Name}.");
    }

    /// <summary>How a value reads in the message; null for a flag, which only picks the wording.</summary>
    private static string? Shown(object? value) => value switch
    {
        string s => s,
        int or long => Convert.ToString(value, CultureInfo.CurrentCulture),
        decimal d => d.ToString("0.00", CultureInfo.CurrentCulture),
        DateTimeOffset or DateTime or DateOnly => "2031",
        IReadOnlyList<string> l => l[0],
        _ => null,
    };
}
