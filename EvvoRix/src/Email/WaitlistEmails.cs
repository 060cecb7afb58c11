/*
 * Builds the HTML bodies for the waitlist emails: a confirmation to the person who signed up, and
 * a notice to staff listing their details. Both pass a title and table-row markup, made from
 * EmailLayout's heading and paragraph helpers, to EmailLayout.Wrap. Every piece of user input is
 * HTML-encoded first.
 */
using System.Net;

namespace EvvoRix.Email;

/// <summary>
/// Emails for the "not in my country" waitlist.
/// </summary>
public static class WaitlistEmails
{
    /// <param name="name">The person's full name</param>
    /// <param name="countryName">The country they asked about, by name</param>
    public static string JoinedHtml(string name, string countryName)
    {
        var firstName = FirstName(name);
        // In a $$ raw string only double braces are interpolation holes, so single braces in the
        // markup stay literal.
        return EmailLayout.Wrap(
            "You are on the Renvovex list",
            $$"""
            <tr><td>
              {{EmailLayout.H2("You are on the list, " + WebUtility.HtmlEncode(firstName))}}
              {{EmailLayout.P("Thank you for telling us you want Renvovex for schools in " +
                WebUtility.HtmlEncode(countryName) + ". We have your details.")}}
              {{EmailLayout.P("Renvovex's school system is built and running in Ghana today, with " +
                "payroll, fee collection and mobile money rules for Ghana. We are choosing the next " +
                "country to open based on how many schools ask, so your request counts.")}}
              {{EmailLayout.P("We will email you when we have news for your country, and we may " +
                "write sooner with a question or two. If you would like to be taken off the " +
                "list, reply to this email and we will remove you.")}}
              {{EmailLayout.P("In the meantime, Renvovex Assess, our tool for online tests, exams, " +
                "surveys and events, is open to anyone, anywhere: <a href=\"https://online-tests.example\">online-tests.example</a>.")}}
            </td></tr>
            """);
    }

    /// <summary>
    /// Each signup field is encoded on its own. A null optional field is shown as "-".
    /// </summary>
    public static string NewEntryHtml(string name, string email, string countryName, string? organisation,
        string? role, string? phone, string? notes)
    {
        var heading = "New waitlist signup from " + countryName;
        return EmailLayout.Wrap(
            heading,
            $"""
            <tr><td>
              {EmailLayout.H2("New waitlist signup from " + WebUtility.HtmlEncode(countryName))}
              {EmailLayout.P($"<strong>Name:</strong> {WebUtility.HtmlEncode(name)}<br>" +
                             $"<strong>Email:</strong> {WebUtility.HtmlEncode(email)}<br>" +
                             $"<strong>Organisation:</strong> {WebUtility.HtmlEncode(organisation ?? "-")}<br>" +
                             $"<strong>Role:</strong> {WebUtility.HtmlEncode(role ?? "-")}<br>" +
                             $"<strong>Phone:</strong> {WebUtility.HtmlEncode(phone ?? "-")}<br>" +
                             $"<strong>Notes:</strong> {WebUtility.HtmlEncode(notes ?? "-")}")}
              {EmailLayout.P("See everyone waiting, by country, in Console under Waitlist.")}
            </td></tr>
            """);
    }

    /// <summary>
    /// Trims the name, splits it on spaces, drops empty parts and keeps the first part. For
    /// example, "  Jane   Doe " gives "Jane". Null or all-space input gives "there".
    /// </summary>
    private static string FirstName(string name)
    {
        var first = (name ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return string.IsNullOrEmpty(first) ? "there" : first;
    }
}
