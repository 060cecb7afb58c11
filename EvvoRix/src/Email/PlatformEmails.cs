/*
 * Builds the HTML bodies for console, security and operations emails as plain strings, keeping no
 * state, so calls can happen in any order. Each public method composes one table row from the
 * statically imported H2, P and Button helpers. It then passes that row with a title to Wrap,
 * which adds the document shell, logo and footer. Some methods copy selected inputs through
 * WebUtility.HtmlEncode into locals before composing. Other arguments are interpolated directly
 * and so end up as markup.
 */
using System.Net;
using static EvvoRix.Email.EmailLayout;

namespace EvvoRix.Email;

// ── Platform console emails ───────────────────────────────────────────────────
// These share the Wrap() layout defined in EmailLayout.cs so every Renvovex email looks
// the same: logo, body, and the social links footer.

public static class PlatformEmails
{
    /// <summary>
    /// Inside this class, these names resolve to these private constants ahead of the equally
    /// valued ones imported from EmailLayout. Changing EmailLayout's colours will not recolour
    /// links built here.
    /// </summary>
    private const string BrandColor = "#EA580C"; // orange-600
    /// <summary>
    /// This colour is used for the inline text links in the method bodies, while Button keeps its
    /// own default background.
    /// </summary>
    private const string LinkColor = "#C2410C";  // orange-700

    /// <summary>Sent when someone is added as a platform console admin.</summary>
    public static string AdminInvitationHtml(string recipientName, string email, string password, string loginUrl) => Wrap(
        title: "Invitation to the Renvovex platform console",
        body: $"""
        <tr><td>
          {H2("Invitation to the Renvovex platform console")}
          {P($"Hi {recipientName}, you have been added as a platform operator on Renvovex. Here are your sign-in details:")}
          {P($"<strong>Email:</strong> {email}<br><strong>Temporary password:</strong> {password}")}
          {P("For your security, you will be asked to change this password when you first sign in.")}
          {Button(loginUrl, "Sign in to Renvovex")}
          {P("If the button doesn't work, copy and paste this link into your browser:")}
          {P($"<a href=\"{loginUrl}\" style=\"color:{LinkColor};text-decoration:none;\">{loginUrl}</a>")}
          {P("If you weren't expecting this invitation, you can safely ignore this email.")}
        </td></tr>
        """);

    /// <summary>
    /// Sent to the buyer of a Renvovex Lite licence. Carries the plaintext licence key.
    /// </summary>
    public static string LiteLicenceKeyHtml(string buyerName, string schoolName, string licenceKey, DateTimeOffset expiresAt)
    {
        // Encoding turns markup characters into entities so a name renders as text inside the P
        // fragment, for example "Smith & Sons <Ltd>" becomes "Smith &amp; Sons &lt;Ltd&gt;". The
        // licence key and expiry date are interpolated without encoding.
        var safeName = WebUtility.HtmlEncode(buyerName);
        // The school name gets the same treatment as the buyer name, since both are placed inside
        // the same raw-HTML paragraph.
        var safeSchool = WebUtility.HtmlEncode(schoolName);
        // The expiry is printed with the "dd MMMM yyyy" pattern under the current culture, giving
        // a two-digit day, the full month name and a four-digit year. The date is taken in the
        // offset it carries, with no conversion. The key is shown in a large monospace strong tag
        // so it can be copied exactly.
        return Wrap(
            title: "Your Renvovex Lite licence key",
            body: $"""
            <tr><td>
              {H2("Your Renvovex Lite licence key")}
              {P($"Hi {safeName}, thank you for buying Renvovex Lite for {safeSchool}. Your licence key is:")}
              {P($"<strong style=\"font-size:20px;letter-spacing:1px;font-family:Consolas,monospace;\">{licenceKey}</strong>")}
              {P($"It is valid until {expiresAt:dd MMMM yyyy}. Install Renvovex Lite on your school computer, open it, and enter this key when asked to activate.")}
              {P("Keep this email safe. Anyone with the key can use it, so please don't share it.")}
            </td></tr>
            """);
    }

    /// <summary>Alert that an SMS provider's remaining message credit is low.</summary>
    public static string LowSmsBalanceAlertHtml(string provider, int balance) => Wrap(
        title: $"Low SMS balance: {provider}",
        body: $"""
        <tr><td>
          {H2($"{provider} SMS balance is low")}
          {P($"{provider}'s remaining credit has dropped to <strong>{balance}</strong>. Top it up soon to avoid interrupting parent notifications.")}
        </td></tr>
        """);

    /// <summary>Alert that a public status component went down or recovered.</summary>
    public static string ServiceStatusAlertHtml(string componentName, string statusLabel, bool recovered) => Wrap(
        title: recovered ? $"{componentName} has recovered" : $"{componentName} is down",
        body: $"""
        <tr><td>
          {H2(recovered ? $"{componentName} has recovered" : $"{componentName} is down")}
          {P(recovered
              ? $"The automated checks now report <strong>{componentName}</strong> as <strong>{statusLabel}</strong>."
              : $"The automated checks report <strong>{componentName}</strong> as <strong>{statusLabel}</strong>. It is shown that way on the public status page until it recovers.")}
        </td></tr>
        """);

    /// <summary>
    /// Alert that Paystack's status page lists a maintenance window not yet posted to Renvovex's status page.
    /// </summary>
    public static string PaystackMaintenanceAlertHtml(string name, string? start, string? duration) => Wrap(
        title: "Paystack maintenance announced",
        body: $"""
        <tr><td>
          {H2("Paystack maintenance announced")}
          {P($"Paystack's status page lists a maintenance window: <strong>{name}</strong>.")}
          {P($"Starts: <strong>{start ?? "not stated"}</strong>. Duration: <strong>{duration ?? "not stated"}</strong>.")}
          {P("Nothing has been posted to the Renvovex status page. Post a maintenance notice from the console if you want parents and schools to see one.")}
        </td></tr>
        """);

    /// <summary>Email version of an operator-composed notification.</summary>
    public static string AlertHtml(string recipientName, string? title, string message) => Wrap(
        title: title ?? "A message from Renvovex",
        body: $"""
        <tr><td>
          {H2(title ?? "A message from Renvovex")}
          {P($"Hi {recipientName},")}
          {P(message)}
        </td></tr>
        """);

    /// <summary>Sent to the affected admin when another admin resets their console-admin password.</summary>
    public static string PasswordResetByAdminHtml(string recipientName, string email, string password, string loginUrl) => Wrap(
        title: "Your Renvovex platform password was reset",
        body: $"""
        <tr><td>
          {H2("Your password was reset")}
          {P($"Hi {recipientName}, your Renvovex platform console password was reset by another admin. Here are your new sign-in details:")}
          {P($"<strong>Email:</strong> {email}<br><strong>New password:</strong> {password}")}
          {P("For your security, you will be asked to change this password when you next sign in.")}
          {Button(loginUrl, "Sign in to Renvovex")}
          {P("If the button doesn't work, copy and paste this link into your browser:")}
          {P($"<a href=\"{loginUrl}\" style=\"color:{LinkColor};text-decoration:none;\">{loginUrl}</a>")}
          {P("If you didn't expect this, contact another platform admin immediately.")}
        </td></tr>
        """);

    /// <summary>Sent to an admin whose own console password was just changed.</summary>
    public static string PasswordChangedAlertHtml(string recipientName, DateTimeOffset changedAt) => Wrap(
        title: "Your Renvovex platform password was changed",
        body: $"""
        <tr><td>
          {H2("Your password was changed")}
          {P($"Hi {recipientName}, the password on your Renvovex platform console account was just changed.")}
          {P($"<strong>Time:</strong> {changedAt:dd MMM yyyy, HH:mm} GMT")}
          {P("If you made this change, you can safely ignore this email.")}
          {P("If you did not change your password, contact another platform admin immediately.")}
        </td></tr>
        """);

    /// <summary>
    /// Sent to an admin after a successful login.
    /// </summary>
    public static string LoginNotificationHtml(string recipientName, string ipAddress, DateTimeOffset loginAt, string device, string? location, string changePasswordUrl, string sessionsUrl) => Wrap(
        title: "New sign-in to your Renvovex account",
        body: $"""
        <tr><td>
          {H2("New sign-in detected")}
          {P($"Hi {recipientName}, a new sign-in to your Renvovex platform console account was recorded.")}
          {P($"<strong>Time:</strong> {loginAt:dd MMM yyyy, HH:mm} GMT<br>" +
             $"<strong>Device:</strong> {WebUtility.HtmlEncode(device)}<br>" +
             $"<strong>IP address:</strong> {WebUtility.HtmlEncode(ipAddress)}" +
             (location is null ? "" : $"<br><strong>Location:</strong> {WebUtility.HtmlEncode(location)}"))}
          {P("If this was you, you can safely ignore this email.")}
          {P("If this wasn't you:<br>" +
             $"1. <a href=\"{changePasswordUrl}\" style=\"color:{LinkColor};text-decoration:none;\">Change your password</a> to secure your account.<br>" +
             $"2. Review your <a href=\"{sessionsUrl}\" style=\"color:{LinkColor};text-decoration:none;\">active sessions</a> and sign out anything you don't recognise.<br>" +
             "3. Turn on two-factor authentication for additional security, if you haven't already.")}
          {P($"For assistance, contact us at <a href=\"mailto:hello@renvovex.com\" style=\"color:{LinkColor};text-decoration:none;\">hello@renvovex.com</a>.")}
        </td></tr>
        """);

    /// <summary>Sent to an admin when two-factor authentication is switched on for their account.</summary>
    public static string TwoFactorEnabledAlertHtml(string recipientName, DateTimeOffset enabledAt) => Wrap(
        title: "Two-factor authentication was enabled",
        body: $"""
        <tr><td>
          {H2("Two-factor authentication enabled")}
          {P($"Hi {recipientName}, two-factor authentication was just turned on for your Renvovex platform console account.")}
          {P($"<strong>Time:</strong> {enabledAt:dd MMM yyyy, HH:mm} GMT")}
          {P("If you made this change, no action is needed. From now on, signing in will also ask for a code from your authenticator app.")}
          {P("If you didn't do this, contact another platform admin immediately.")}
        </td></tr>
        """);

    /// <summary>
    /// Sent to the review inbox when a school requests a wallet withdrawal.
    /// </summary>
    public static string WalletWithdrawalRequestedHtml(string schoolName, decimal amountMajor, decimal feeMajor, string description)
    {
        // The school name is encoded once and reused in both the title and the heading, so the
        // same escaped text appears in each.
        var school = WebUtility.HtmlEncode(schoolName);
        // The free-text description is encoded before it is placed after the Description label.
        var details = WebUtility.HtmlEncode(description);
        // Both amounts use the "0.00" custom format: 1234.5 gives "1234.50" and 7 gives "7.00",
        // with no thousands separator. The decimal separator follows the current culture, and the
        // currency label is the fixed text GHS.
        return Wrap(
            title: $"{school} requested a withdrawal",
            body: $"""
            <tr><td>
              {H2($"{school} requested a withdrawal")}
              {P($"<strong>Amount:</strong> GHS {amountMajor:0.00}<br><strong>Fee:</strong> GHS {feeMajor:0.00}<br><strong>Description:</strong> {details}")}
              {P("This request is Pending Review. Sign in to Console to review and execute it.")}
            </td></tr>
            """);
    }

    /// <summary>Sent to the review inbox when an Assess organisation requests a withdrawal.</summary>
    public static string AssessWithdrawalRequestedHtml(string organisationName, string requestedBy, decimal amountMajor, string payTo, string currency = "GHS")
    {
        // All four inputs are encoded into locals because each is interpolated into raw HTML in
        // the title, heading or amount paragraph.
        var organisation = WebUtility.HtmlEncode(organisationName);
        var askedBy = WebUtility.HtmlEncode(requestedBy);
        var payee = WebUtility.HtmlEncode(payTo);
        // The currency code is an optional parameter defaulting to "GHS". It is encoded like the
        // names and prefixed to the amount, so "USD" with 50 gives "USD 50.00".
        var currencyCode = WebUtility.HtmlEncode(currency);
        // The amount uses the same "0.00" pattern as the wallet withdrawal email. The title
        // differs from the heading by naming the Assess product, while the body points reviewers
        // to the Console's Assess withdrawals page.
        return Wrap(
            title: $"{organisation} requested an Assess withdrawal",
            body: $"""
            <tr><td>
              {H2($"{organisation} requested a withdrawal")}
              {P($"<strong>Amount:</strong> {currencyCode} {amountMajor:0.00}<br><strong>Asked by:</strong> {askedBy}<br><strong>Pay to:</strong> {payee}")}
              {P("This request is waiting. Sign in to Console, open Assess, then Withdrawals to pay or reject it.")}
            </td></tr>
            """);
    }

    /// <summary>
    /// Sent to the requesting platform admin once a school has been permanently deleted.
    /// </summary>
    public static string SchoolHardDeletedHtml(string schoolName, string requestedByName)
    {
        // The school name appears three times (title, heading and body), so it is encoded once up
        // front.
        var school = WebUtility.HtmlEncode(schoolName);
        // The requester's name is encoded because it goes straight into the body paragraph's raw
        // HTML.
        var requester = WebUtility.HtmlEncode(requestedByName);
        // The body paragraph is assembled by concatenating three sentences before it reaches P.
        // The strings have no separating markup, so each sentence ends with a trailing space to
        // keep the words apart.
        return Wrap(
            title: $"{school} has been permanently deleted",
            body: $"""
            <tr><td>
              {H2($"{school} has been permanently deleted")}
              {P($"{school} was already purged, and {requester} requested its permanent deletion from the console. " +
                 "That is now complete: the school and every remaining record for it have been removed from Renvovex. " +
                 "This cannot be undone.")}
            </td></tr>
            """);
    }
}
