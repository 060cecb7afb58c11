using System.Net;

namespace EvvoRix.Email;

/// <summary>
/// The HTML bodies of the emails Assess sends: responses, codes, events,
/// accounts, billing and bookings.
/// </summary>
public static class AssessEmails
{
    /// <summary>
    /// Every piece of caller text that goes into the HTML passes through E, which is
    /// WebUtility.HtmlEncode. This turns characters like &lt;, &gt; and &amp; into entities, so a
    /// name or message cannot add markup. Text that is already HTML, such as the output of
    /// EmailLayout.P or H2, must not go through E again, or the tags would show as literal text.
    /// </summary>
    private static string E(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// When the name is blank or only whitespace, the greeting falls back to "Hi there". An empty
    /// message adds no paragraph, so the email never contains an empty block.
    /// </summary>
    public static string ResponseReceivedHtml(string organisationName, string sittingTitle, string name, string message)
    {
        const string preheader = "We received your response";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("We received your response")}
  {EmailLayout.P($"Hi {E(string.IsNullOrWhiteSpace(name) ? "there" : name)}, {E(organisationName)} has received your response to <strong>{E(sittingTitle)}</strong>.")}
  {(string.IsNullOrWhiteSpace(message) ? string.Empty : EmailLayout.P(E(message)))}
  {EmailLayout.P("You do not need to do anything else. If this was not you, you can ignore this email.")}
</td></tr>
""");
    }

    // --- Access codes (the fee at the front door) -------------------------

    /// <summary>Sent the minute someone pays, so they have the code even if they
    /// close the payment window. The view decides whether it is now or later.</summary>
    public static string SeatCodeHtml(string organisationName, string sittingTitle, string name, string code, string sittingUrl, string opensAtText)
    {
        // A blank opensAtText means the sitting is open now, so only a "Start now" button is
        // shown. Any other value is printed as given, followed by a "Go to the sitting" button.
        // The date is not formatted here; the caller decides the wording.
        const string preheader = "Your code";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("Your code")}
  {EmailLayout.P($"Hi {E(string.IsNullOrWhiteSpace(name) ? "there" : name)}, your payment for <strong>{E(sittingTitle)}</strong> by {E(organisationName)} went through. Use this code to sit:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{E(code)}</p>
  {EmailLayout.P("Keep it safe: it is your own and works once. If you lose it, you can find it again with your payment reference and phone number.")}
  {(string.IsNullOrWhiteSpace(opensAtText)
      ? EmailLayout.Button(sittingUrl, "Start now", "#EA580C")
      : EmailLayout.P("The sitting opens on " + E(opensAtText) + ". Come back then with your code.") +
        EmailLayout.Button(sittingUrl, "Go to the sitting", "#EA580C"))}
  {EmailLayout.P("If you did not make this payment, you can ignore this email.")}
</td></tr>
""");
    }

    // --- Events: tickets, waitlist, promotion, cancellation ---------------

    /// <summary>Sent the moment someone takes a ticket.</summary>
    public static string EventTicketHtml(string organisationName, string eventTitle, string name, string when, string where, string ticketUrl, int places, string message)
    {
        // The Places line appears only when places is greater than 1, so a single-place ticket
        // omits it. A blank where drops the Where line.
        const string preheader = "Your ticket";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("You are registered")}
  {EmailLayout.P($"Hi {E(name)}, you are registered for <strong>{E(eventTitle)}</strong> by {E(organisationName)}.")}
  {EmailLayout.P("<strong>When:</strong> " + E(when) + (string.IsNullOrWhiteSpace(where) ? string.Empty : "<br><strong>Where:</strong> " + E(where)) + (places > 1 ? $"<br><strong>Places:</strong> {places}" : string.Empty))}
  {(string.IsNullOrWhiteSpace(message) ? string.Empty : EmailLayout.P(E(message)))}
  {EmailLayout.P("Your ticket is attached as a PDF you can print or save. Show the QR code at the door, or open your ticket online.")}
  {EmailLayout.Button(ticketUrl, "Open your ticket", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>Sent when the event is full, so the person knows they are not
    /// forgotten and what happens if someone drops out.</summary>
    public static string EventWaitlistedHtml(string organisationName, string eventTitle, string name, string ticketUrl)
    {
        // The preheader is passed inline rather than through a const, and it reads the same as the
        // heading.
        return EmailLayout.Wrap("You are on the waitlist", $"""
<tr><td>
  {EmailLayout.H2("You are on the waitlist")}
  {EmailLayout.P($"Hi {E(name)}, <strong>{E(eventTitle)}</strong> by {E(organisationName)} is full right now, so we have added you to the waitlist.")}
  {EmailLayout.P("If a place opens up we will email you your ticket straight away. You do not need to do anything else.")}
  {EmailLayout.Button(ticketUrl, "See your place in line", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>Sent when someone already on the waitlist gets a place, because
    /// someone else cancelled. The ticket PDF goes out with it.</summary>
    public static string EventPromotedHtml(string organisationName, string eventTitle, string name, string when, string where, string ticketUrl)
    {
        // This omits places and message, unlike EventTicketHtml.
        const string preheader = "A place opened up";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("A place opened up")}
  {EmailLayout.P($"Hi {E(name)}, good news: you now have a place at <strong>{E(eventTitle)}</strong> by {E(organisationName)}.")}
  {EmailLayout.P("<strong>When:</strong> " + E(when) + (string.IsNullOrWhiteSpace(where) ? string.Empty : "<br><strong>Where:</strong> " + E(where)))}
  {EmailLayout.P("Your ticket is attached as a PDF you can print or save. Show the QR code at the door. If you can no longer come, please cancel it on the ticket page so someone else can have the place.")}
  {EmailLayout.Button(ticketUrl, "Open your ticket", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>
    /// A blank contact drops the whole "For questions" paragraph. Otherwise no line would point the
    /// reader anywhere.
    /// </summary>
    public static string EventCancelledHtml(string organisationName, string eventTitle, string name, string contact)
    {
        const string preheader = "Event cancelled";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("This event has been cancelled")}
  {EmailLayout.P($"Hi {E(name)}, {E(organisationName)} has cancelled <strong>{E(eventTitle)}</strong>. Your ticket is no longer valid.")}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("For questions, contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>Sent to the organiser when someone asks for the door code. If
    /// they did not ask, this is what tells them the link has leaked.</summary>
    public static string EventDoorCodeHtml(string organisationName, string eventTitle, string code, int minutes)
    {
        // minutes is printed as given, with no change between singular and plural. A value of 1
        // reads as "1 minutes".
        return EmailLayout.Wrap("Door check-in code", $"""
<tr><td>
  {EmailLayout.H2("Door check-in code")}
  {EmailLayout.P("Someone opened the door check-in link for <strong>" + E(eventTitle) + "</strong>. Give this code to the people you want checking tickets at the door:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P($"It works for about {minutes} minutes and can approve more than one phone. If you did not expect this, you can ignore it, or make a new door link to stop the old one.")}
</td></tr>
""");
    }

    // --- Changing an account's sign-in email -----------------------------

    public static string EmailChangeCodeHtml(string name, string code)
    {
        // The 15 minutes in the text is fixed here. It has to be changed by hand if the code's
        // lifetime changes.
        return EmailLayout.Wrap("Confirm your new Renvovex Assess email", $"""
<tr><td>
  {EmailLayout.H2("Confirm your new email")}
  {EmailLayout.P("Hi " + E(name) + ", use this code to make this address your Renvovex Assess sign-in email:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P("This code expires in 15 minutes.")}
  {EmailLayout.P("If you did not ask for this, ignore this email. Nothing changes until the code is entered.")}
</td></tr>
""");
    }

    /// <summary>Sent to the OLD address when the email changes. If the change
    /// was not wanted, this is what gives the old inbox a way to know before
    /// the account is gone from it.</summary>
    public static string EmailChangedNoticeHtml(string name, string newEmail)
    {
        return EmailLayout.Wrap("Your Renvovex Assess email was changed", $"""
<tr><td>
  {EmailLayout.H2("Your sign-in email was changed")}
  {EmailLayout.P($"Hi {E(name)}, the sign-in email on your Renvovex Assess account is now <strong>{E(newEmail)}</strong>.")}
  {EmailLayout.P("If this was you, there is nothing to do. If it was not, contact us at hello@assess-mail.example straight away.")}
</td></tr>
""");
    }

    // --- Forgotten password ----------------------------------------------

    public static string PasswordResetLinkHtml(string name, string resetLink)
    {
        return EmailLayout.Wrap("Reset your Renvovex Assess password", $"""
<tr><td>
  {EmailLayout.H2("Reset your password")}
  {EmailLayout.P("Hi " + E(name) + ", we received a request to reset the password on your Renvovex Assess account. Click the button below to choose a new one:")}
  {EmailLayout.Button(resetLink, "Reset password", "#EA580C")}
  {EmailLayout.P("This link expires in 15 minutes.")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{resetLink}\" style=\"color:#C2410C;text-decoration:none;\">{resetLink}</a>")}
  {EmailLayout.P("If you didn't request a password reset, you can safely ignore this email. Your password will not change.")}
</td></tr>
""");
    }

    // --- Application flow -------------------------------------------------

    /// <summary>Sent right after an application is submitted, with the code that
    /// confirms the applicant's email.</summary>
    public static string ApplicationVerificationHtml(string organisationName, string code)
    {
        // The 10-minute expiry is written into the text. The email code and the SMS code mentioned
        // here are separate codes.
        return EmailLayout.Wrap("Verify your Renvovex Assess application", $"""
<tr><td>
  {EmailLayout.H2("Verify your email for " + E(organisationName))}
  {EmailLayout.P("Use this code to confirm your email and continue your Renvovex Assess application. If you gave a Ghana phone number, we also sent a separate code to it by SMS:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P("This code expires in 10 minutes.")}
  {EmailLayout.P("If you weren't expecting this email, you can safely ignore it.")}
</td></tr>
""");
    }

    /// <summary>A message someone sent through a form, forwarded to the person
    /// who wrote the questions. The sender is not on the Assess team and their
    /// reply-to is just whatever they typed, so the email says that plainly.</summary>
    public static string CandidateMessageHtml(string ownerName, string sittingTitle, string organisationName,
        string message, string senderName, string senderEmail)
    {
        // The sender's name and reply address are shown as typed, with "Not given" when blank. The
        // message is encoded and keeps its line breaks through pre-wrap styling.
        return EmailLayout.Wrap($"New message about {sittingTitle}", $"""
<tr><td>
  {EmailLayout.H2("A message about " + E(sittingTitle))}
  {EmailLayout.P($"Hi {E(ownerName)}, someone filling in a form you wrote the questions for ({E(organisationName)}) sent you this message:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:16px;line-height:1.5;margin:0 0 16px 0;padding:12px 16px;background:#f4f4f5;border-radius:8px;white-space:pre-wrap;">{E(message)}</p>
  {EmailLayout.P("<strong>From:</strong> " + E(string.IsNullOrWhiteSpace(senderName) ? "Not given" : senderName)
      + "<br><strong>Reply to:</strong> " + E(string.IsNullOrWhiteSpace(senderEmail) ? "Not given" : senderEmail))}
  {EmailLayout.P("Renvovex did not check who this is. Reply from your own email if you want to answer.")}
</td></tr>
""");
    }

    /// <summary>Sent to the school's own admin contact to confirm linking. A
    /// candidate cannot link someone else's school just by typing its name: the
    /// code goes to that school's admin inbox and only they can type it back.</summary>
    public static string SchoolLinkVerificationHtml(string schoolName, string code)
    {
        // The 10-minute expiry is fixed in the text.
        return EmailLayout.Wrap("Confirm linking your school to Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Link " + E(schoolName) + " to Renvovex Assess")}
  {EmailLayout.P("Someone at your school asked to start using Renvovex Assess. We send this code to the school's admin contact so only you can approve it:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P("This code expires in 10 minutes.")}
  {EmailLayout.P("If you didn't expect this, ignore this email. Nothing is linked until the code is entered.")}
</td></tr>
""");
    }

    /// <summary>
    /// Sent to an applicant with a new account when their application is approved.
    /// The temporary password travels in this email (required to log in); the account
    /// forces a password change on first sign-in.
    /// </summary>
    public static string ApplicationApprovedHtml(string organisationName, string contactName,
        string email, string password, string signInUrl)
    {
        // The subject line is built from the organisation name without encoding. The heading
        // encodes the same name.
        return EmailLayout.Wrap(organisationName + " is approved on Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Welcome to Renvovex Assess, " + E(organisationName))}
  {EmailLayout.P("Hi " + E(contactName) + ", your application is approved and your free trial is ready. Here are your sign-in details:")}
  {EmailLayout.P("<strong>Email:</strong> " + E(email) + "<br><strong>Temporary password:</strong> " + E(password))}
  {EmailLayout.P("You will be asked to choose your own password the first time you sign in.")}
  {EmailLayout.Button(signInUrl, "Sign in to Renvovex Assess", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{signInUrl}\" style=\"color:#C2410C;text-decoration:none;\">{signInUrl}</a>")}
  {EmailLayout.P("If you weren't expecting this email, you can safely ignore it.")}
</td></tr>
""");
    }

    /// <summary>Sent to an applicant whose application is rejected.</summary>
    public static string ApplicationRejectedHtml(string organisationName, string contactName, string reason)
    {
        // A blank reason leaves out the "Note from our team" paragraph.
        const string preheader = "Your Renvovex Assess application";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("About your Renvovex Assess application")}
  {EmailLayout.P($"Hi {E(contactName)}, thank you for applying for {E(organisationName)}. We are not able to approve it at this time.")}
  {(string.IsNullOrWhiteSpace(reason) ? "" : EmailLayout.P("<strong>Note from our team:</strong> " + E(reason)))}
  {EmailLayout.P("If you think this is a mistake, reply to this email or contact hello@assess-mail.example and we will take another look.")}
</td></tr>
""");
    }

    /// <summary>
    /// Sent to a person who has just been added to an organisation as a Member or
    /// Admin and given a NEW account on that organisation. The temporary password
    /// travels in this email (it is what they sign in with); the account forces a
    /// password change on first sign-in.
    /// </summary>
    public static string StaffInvitationHtml(string organisationName, string recipientName,
        string email, string password, string signInUrl)
    {
        // This is for a newly created account, so the temporary password is included.
        // StaffAddedToOrganisationHtml is used for an existing account and contains no password.
        return EmailLayout.Wrap("You were added to " + organisationName + " on Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("You were added to " + E(organisationName))}
  {EmailLayout.P($"Hi {E(recipientName)}, you now have an account on <strong>{E(organisationName)}</strong>'s Renvovex Assess. Here are your sign-in details:")}
  {EmailLayout.P("<strong>Email:</strong> " + E(email) + "<br><strong>Temporary password:</strong> " + E(password))}
  {EmailLayout.P("You will be asked to choose your own password the first time you sign in.")}
  {EmailLayout.Button(signInUrl, "Sign in to Renvovex Assess", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{signInUrl}\" style=\"color:#C2410C;text-decoration:none;\">{signInUrl}</a>")}
  {EmailLayout.P("If you weren't expecting this invitation, you can safely ignore this email.")}
</td></tr>
""");
    }

    /// <summary>
    /// Sent when an EXISTING account is added to another organisation: the email already
    /// belongs to a Renvovex account, so we extend that account (as Member or Admin) rather
    /// than create a duplicate one.
    /// </summary>
    public static string StaffAddedToOrganisationHtml(string organisationName, string recipientName,
        string email, string signInUrl)
    {
        // No password is included, because the account already has one.
        return EmailLayout.Wrap("You were added to " + organisationName + " on Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("You were added to " + E(organisationName))}
  {EmailLayout.P($"Hi {E(recipientName)}, you can now open <strong>{E(organisationName)}</strong> on Renvovex Assess with your existing account ({E(email)}). Sign in with your usual password and choose the organisation.")}
  {EmailLayout.Button(signInUrl, "Sign in to Renvovex Assess", "#EA580C")}
  {EmailLayout.P("If you weren't expecting this, you can safely ignore this email.")}
</td></tr>
""");
    }

    /// <summary>
    /// Sent to the applicant when THEIR EMAIL ALREADY HAS a Renvovex account: their
    /// application is approved by extending that account (the new organisation is on
    /// their existing login) rather than by creating a duplicate account or password.
    /// </summary>
    public static string ExistingAccountApprovedHtml(string organisationName, string contactName,
        string email, string signInUrl)
    {
        // There is no password here, and no fallback link under the button.
        return EmailLayout.Wrap(organisationName + " is approved on Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2(E(organisationName) + " is approved")}
  {EmailLayout.P($"Hi {E(contactName)}, {E(organisationName)} is ready on Renvovex Assess. You are its owner, and it is on your existing account ({E(email)}). Sign in with your usual password and choose the organisation.")}
  {EmailLayout.Button(signInUrl, "Sign in to Renvovex Assess", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>
    /// The one-time code that signs a person in by EMAIL with no password.
    /// </summary>
    public static string LoginCodeHtml(string recipientName, string code)
    {
        // The text says the code works once and lasts 10 minutes. Both figures are fixed in this
        // string.
        return EmailLayout.Wrap("Your Renvovex Assess sign-in code", $"""
<tr><td>
  {EmailLayout.H2("Your sign-in code")}
  {EmailLayout.P("Hi " + E(recipientName) + ", use this code to sign in to Renvovex Assess:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P("This code works once and expires in 10 minutes.")}
  {EmailLayout.P("If you did not ask for it, someone may have typed your email by mistake. You can ignore this message, and your account stays safe. If you keep getting these, change your password.")}
</td></tr>
""");
    }

    /// <summary>
    /// A second-factor code for something a manager asked to do to their organisation or its
    /// staff. It is sent to the account's own inbox and only that account can turn it into
    /// the action, so a stolen password, or an unattended signed-in browser, is not enough.
    /// </summary>
    public static string StepUpCodeHtml(string recipientName, string organisationName, string what, string code, int minutes)
    {
        // minutes comes from the caller, so the expiry in the text matches whatever the code's
        // real lifetime is. The other code emails state fixed times in their text.
        return EmailLayout.Wrap("Confirm this with your code", $"""
<tr><td>
  {EmailLayout.H2("Confirm with this code")}
  {EmailLayout.P($"Hi {E(recipientName)}, someone asked to <strong>{E(what)}</strong> for <strong>{E(organisationName)}</strong>. If that was you, enter this code:")}
  <p style="font-family:'Sora', Arial, sans-serif;color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;">{code}</p>
  {EmailLayout.P($"It works once and expires in {minutes} minutes.")}
  {EmailLayout.P("If this was not you, do not share the code. Someone may be using your signed-in session, so change your password and tell the other managers of your organisation.")}
</td></tr>
""");
    }

    /// <summary>
    /// A security notice about the organisation's money, such as a change to the
    /// payout account.
    /// </summary>
    public static string MoneyAlertHtml(string organisationName, string headline, string detail)
    {
        // headline is used twice: raw as the preheader given to Wrap, and encoded as the visible
        // heading.
        return EmailLayout.Wrap(headline, $"""
<tr><td>
  {EmailLayout.H2(E(headline))}
  {EmailLayout.P("This is a security notice for <strong>" + E(organisationName) + "</strong> on Renvovex Assess.")}
  {EmailLayout.P(E(detail))}
  {EmailLayout.P("If you do not recognise this, sign in now, change your password and your payout account, and contact Renvovex support on 0200000000 before the money is paid out.")}
</td></tr>
""");
    }

    /// <summary>
    /// Emailed when an org admin resets a staff member's password. The temporary
    /// password is what the person signs in with; the account forces a password change
    /// on first sign-in after this, and the old password no longer works.
    /// </summary>
    public static string StaffPasswordResetHtml(string organisationName, string recipientName,
        string email, string password, string signInUrl)
    {
        // The text tells the person they were signed out everywhere. This email only states that;
        // it does not cause it.
        return EmailLayout.Wrap("Your Renvovex Assess password was reset", $"""
<tr><td>
  {EmailLayout.H2("Your password was reset")}
  {EmailLayout.P($"Hi {E(recipientName)}, an admin at <strong>{E(organisationName)}</strong> reset your Renvovex Assess password. Here are your new sign-in details:")}
  {EmailLayout.P("<strong>Email:</strong> " + E(email) + "<br><strong>Temporary password:</strong> " + E(password))}
  {EmailLayout.P("You will be asked to choose your own password when you sign in. You were signed out everywhere.")}
  {EmailLayout.Button(signInUrl, "Sign in to Renvovex Assess", "#EA580C")}
  {EmailLayout.P("If you didn't expect this, tell your organisation admin.")}
</td></tr>
""");
    }

    // --- Subscription / billing -------------------------------------------

    /// <summary>
    /// Sent to an applicator when their subscription invoice is issued.
    /// Paying it is what activates the account.
    /// </summary>
    public static string InvoiceHtml(string organisationName, string planName, string cycle,
        string amountText, DateTimeOffset dueAt, string payUrl, bool activatesOnPayment,
        DateTimeOffset? renewsFrom = null)
    {
        // Both paragraphs are built before the template even though only one is used. Either one
        // is cheap, and building them up front keeps the template a single choice.
        var activation = activatesOnPayment
            ? EmailLayout.P("Your account is created and your sign-in details are sent the moment this is paid. " +
                "If it is not paid by the date above, the invoice lapses and your page address is released.")
            : EmailLayout.P("Your plan starts as soon as the payment goes through.");
        // renewsFrom decides between two wordings. When it is set, the email is a renewal and the
        // activation text is never shown, even if activatesOnPayment is true. When it is null,
        // activatesOnPayment alone picks the paragraph. The date renders as, for example, "05 Mar
        // 2025" in the current culture's month names.
        var renewal = renewsFrom == null
            ? ""
            : EmailLayout.P($"Your plan runs until <strong>{renewsFrom:dd MMM yyyy}</strong>. Pay this invoice by the date above and it carries on from then with no break. " +
                "If you would rather not renew, you can turn automatic renewal off on the Billing page.");

        // The subject line carries the organisation name raw, because Wrap receives it as the
        // preheader. The heading and body encode the same name through E, so a name with "&" or
        // "<" still renders as text in the body.
        return EmailLayout.Wrap($"Renvovex Assess invoice for {organisationName}", $"""
<tr><td>
  {EmailLayout.H2(renewsFrom == null ? "Your Renvovex Assess invoice" : "Your Renvovex Assess renewal")}
  {EmailLayout.P($"An invoice for <strong>{E(organisationName)}</strong>'s Renvovex Assess <strong>{E(planName)}</strong> plan ({E(cycle.ToLowerInvariant())}) is ready.")}
  {EmailLayout.P($"<strong>Amount:</strong> {E(amountText)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}")}
  {(renewsFrom != null ? renewal : activation)}
  {EmailLayout.Button(payUrl, "Pay invoice", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{payUrl}\" style=\"color:#C2410C;text-decoration:none;\">{payUrl}</a>")}
</td></tr>
""");
    }

    /// <summary>
    /// credits uses the N0 format, so 2500 shows as "2,500" with the current culture's group
    /// separator and no decimals. amountText is shown exactly as given, so the caller formats the
    /// currency.
    /// </summary>
    public static string AiTopUpInvoiceHtml(string organisationName, string packName, int credits,
        string amountText, DateTimeOffset dueAt, string payUrl)
    {
        return EmailLayout.Wrap($"Renvovex Assess AI credits for {organisationName}", $"""
<tr><td>
  {EmailLayout.H2("Your AI credits invoice")}
  {EmailLayout.P($"An invoice for <strong>{credits:N0} AI credits</strong> ({E(packName)}) for <strong>{E(organisationName)}</strong> on Renvovex Assess is ready.")}
  {EmailLayout.P($"<strong>Amount:</strong> {E(amountText)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}")}
  {EmailLayout.P("The credits are added as soon as the payment goes through. They do not expire.")}
  {EmailLayout.Button(payUrl, "Pay invoice", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{payUrl}\" style=\"color:#C2410C;text-decoration:none;\">{payUrl}</a>")}
</td></tr>
""");
    }

    /// <summary>An invoice for a pack of extra candidate seats. The seats are added as
    /// soon as it is paid, and last for the pack's validity, not until the next month.</summary>
    public static string SeatPackInvoiceHtml(string organisationName, string packName, int seats,
        int validityMonths, string amountText, DateTimeOffset dueAt, string payUrl)
    {
        // validityMonths picks "month" when it is 1 and "months" otherwise, so 0 also reads
        // "months". seats is formatted with N0.
        return EmailLayout.Wrap($"Renvovex Assess seat pack for {organisationName}", $"""
<tr><td>
  {EmailLayout.H2("Your seat pack invoice")}
  {EmailLayout.P($"An invoice for the <strong>{E(packName)}</strong> seat pack (<strong>{seats:N0} candidate seats</strong>) for <strong>{E(organisationName)}</strong> on Renvovex Assess is ready.")}
  {EmailLayout.P($"<strong>Amount:</strong> {E(amountText)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}")}
  {EmailLayout.P($"The seats are added as soon as the payment goes through and last {validityMonths} {(validityMonths == 1 ? "month" : "months")}. They are used after your plan's monthly seats run out.")}
  {EmailLayout.Button(payUrl, "Pay invoice", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{payUrl}\" style=\"color:#C2410C;text-decoration:none;\">{payUrl}</a>")}
</td></tr>
""");
    }

    /// <summary>Confirmation that a seat pack was paid and the seats are now on the account.</summary>
    public static string SeatPackPaidHtml(string organisationName, string packName, int seats,
        DateTimeOffset expiresAt, int seatsLeft)
    {
        // seatsLeft is the pack seats remaining after this purchase, and it is shown apart from
        // the plan's monthly seats.
        return EmailLayout.Wrap("Seats added to Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Payment received, thank you")}
  {EmailLayout.P($"<strong>{seats:N0} candidate seats</strong> ({E(packName)}) were added to <strong>{E(organisationName)}</strong>. They last until <strong>{expiresAt:dd MMM yyyy}</strong>. You now have <strong>{seatsLeft:N0}</strong> pack seats to use after your plan's monthly seats.")}
</td></tr>
""");
    }

    /// <summary>The receipt for buying more AI credits. Tells them what the new
    /// balance is, so they know what their purchase actually added up to.</summary>
    public static string AiTopUpPaidHtml(string organisationName, int credits, int balance)
    {
        // balance counts only bought credits; the monthly included credits are not part of it.
        return EmailLayout.Wrap("AI credits added to Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Payment received, thank you")}
  {EmailLayout.P($"<strong>{credits:N0} AI credits</strong> were added to <strong>{E(organisationName)}</strong>. You now have <strong>{balance:N0}</strong> bought credits, on top of any included each month.")}
</td></tr>
""");
    }

    /// <summary>The facts block every booking email shares, so the client's copy and
    /// the owner's are always reading the same thing.</summary>
    private static string BookingFacts(string when, string services, string? total, string? paid, string code)
    {
        // Total and Paid lines are added only when they hold text, so an unpaid booking shows no
        // "Paid" row at all rather than an empty one. BookingStaffNoticeHtml passes null for both,
        // which means the organiser's notice never lists money, while the client's confirmation
        // can. Each value goes through E here, so callers pass plain text, not HTML.
        var facts = "<strong>When:</strong> " + E(when) + "<br><strong>What:</strong> " + E(services);
        if (!string.IsNullOrWhiteSpace(total))
            facts += "<br><strong>Total:</strong> " + E(total);
        if (!string.IsNullOrWhiteSpace(paid))
            facts += "<br><strong>Paid:</strong> " + E(paid);
        // The booking code always comes last, after any money lines. A client reading their copy
        // and an organiser reading theirs find it in the same place.
        return facts + "<br><strong>Booking code:</strong> " + E(code);
    }

    /// <summary>
    /// paymentInstructions is optional and defaults to null, so older callers still compile. The
    /// instructions are encoded first and only then have their newlines turned into &lt;br&gt;.
    /// Doing it in that order keeps the inserted line breaks from being encoded away, and keeps any
    /// tags the caller typed from taking effect. A "\r\n" line ending leaves its "\r" in front of
    /// each &lt;br&gt;.
    /// </summary>
    public static string BookingConfirmedHtml(string organisationName, string name, string when, string services,
        string? total, string? paid, string code, string manageUrl, string? message, string? contact,
        string? paymentInstructions = null)
    {
        const string preheader = "Your booking is confirmed";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("You are booked")}
  {EmailLayout.P($"Hi {E(name)}, your booking with <strong>{E(organisationName)}</strong> is confirmed.")}
  {EmailLayout.P(BookingFacts(when, services, total, paid, code))}
  {(string.IsNullOrWhiteSpace(message) ? string.Empty : EmailLayout.P(E(message)))}
  {(string.IsNullOrWhiteSpace(paymentInstructions) ? string.Empty
      : EmailLayout.P("<strong>How to pay</strong><br>" + E(paymentInstructions).Replace("\n", "<br>")))}
  {EmailLayout.P("You can see, move or cancel your booking from the link below, as long as the organiser allows it.")}
  {EmailLayout.Button(manageUrl, "Manage your booking", "#EA580C")}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("Questions? Contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>The client's copy of an invoice: what it is for, what they owe, the
    /// due date, and a button that opens the invoice itself. The headline and the
    /// button are passed in rather than decided here.</summary>
    public static string InvoiceHtml(string organisationName, string name, string headline, string reference,
        string total, string? balance, string dueDate, string? note,
        string invoiceUrl, string buttonText, string? contact)
    {
        // This overload shares its name with the subscription InvoiceHtml and is told apart only
        // by its parameters: it takes a string headline and has no DateTimeOffset. Adding or
        // reordering parameters on either one can change which overload a call binds to. balance
        // and note are each left out when blank, and the note's newlines become <br> after
        // encoding.
        return EmailLayout.Wrap(reference + " from " + organisationName, $"""
<tr><td>
  {EmailLayout.H2(E(headline))}
  {EmailLayout.P($"Hi {E(name)}, <strong>{E(organisationName)}</strong> has sent you invoice <strong>{E(reference)}</strong>.")}
  {EmailLayout.P($"<strong>Total:</strong> {E(total)}{(string.IsNullOrWhiteSpace(balance) ? string.Empty : "<br><strong>Still to pay:</strong> " + E(balance!))}<br><strong>Due:</strong> {E(dueDate)}")}
  {(string.IsNullOrWhiteSpace(note) ? string.Empty : EmailLayout.P(E(note!).Replace("\n", "<br>")))}
  {EmailLayout.Button(invoiceUrl, buttonText, "#EA580C")}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("Questions? Contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>
    /// Only the time and the services are shown here. Money and the booking code are left out,
    /// unlike the confirmation, which uses BookingFacts.
    /// </summary>
    public static string BookingReminderHtml(string organisationName, string name, string when, string services,
        string manageUrl, string? contact)
    {
        const string preheader = "Reminder: your appointment";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("See you soon")}
  {EmailLayout.P($"Hi {E(name)}, a reminder of your appointment with <strong>{E(organisationName)}</strong>.")}
  {EmailLayout.P("<strong>When:</strong> " + E(when) + "<br><strong>What:</strong> " + E(services))}
  {EmailLayout.Button(manageUrl, "Open your booking", "#EA580C")}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("Need to change something? Contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>Sent while a deposit is still owed on a booking.</summary>
    public static string BookingPaymentReminderHtml(string organisationName, string name, string when,
        string services, string owed, string paymentInstructions, string manageUrl, string? contact)
    {
        // paymentInstructions is required here and is encoded before newlines become <br>, the
        // same as in the confirmation.
        const string preheader = "Reminder: please pay your deposit";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("A deposit is still to pay")}
  {EmailLayout.P($"Hi {E(name)}, your booking with <strong>{E(organisationName)}</strong> is on {E(when)} ({E(services)}), but we have not yet had the <strong>{E(owed)}</strong> asked for up front.")}
  {EmailLayout.P("<strong>How to pay</strong><br>" + E(paymentInstructions).Replace("\n", "<br>"))}
  {EmailLayout.P("If you have already paid, thank you. It can take a little while for the organiser to see it, and you do not need to do anything.")}
  {EmailLayout.Button(manageUrl, "Open your booking", "#EA580C")}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("Questions? Contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>
    /// There is no contact or message parameter, so this email always ends at the button.
    /// </summary>
    public static string BookingMovedHtml(string organisationName, string name, string when, string services, string manageUrl)
    {
        return EmailLayout.Wrap("Your booking was moved", $"""
<tr><td>
  {EmailLayout.H2("Your booking has a new time")}
  {EmailLayout.P($"Hi {E(name)}, your booking with <strong>{E(organisationName)}</strong> now takes place at the time below.")}
  {EmailLayout.P("<strong>When:</strong> " + E(when) + "<br><strong>What:</strong> " + E(services))}
  {EmailLayout.Button(manageUrl, "Open your booking", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>
    /// The old time is labelled "Was:" because the booking no longer holds it. A blank refundNote
    /// or contact leaves out its paragraph.
    /// </summary>
    public static string BookingCancelledHtml(string organisationName, string name, string when, string services,
        string? refundNote, string? contact)
    {
        const string preheader = "Your booking was cancelled";
        return EmailLayout.Wrap(preheader, $"""
<tr><td>
  {EmailLayout.H2("Booking cancelled")}
  {EmailLayout.P($"Hi {E(name)}, your booking with <strong>{E(organisationName)}</strong> was cancelled.")}
  {EmailLayout.P("<strong>Was:</strong> " + E(when) + "<br><strong>What:</strong> " + E(services))}
  {(string.IsNullOrWhiteSpace(refundNote) ? string.Empty : EmailLayout.P(E(refundNote!)))}
  {(string.IsNullOrWhiteSpace(contact) ? string.Empty : EmailLayout.P("Questions? Contact " + E(contact) + "."))}
</td></tr>
""");
    }

    /// <summary>What the organiser is told when a booking is made, moved or
    /// cancelled, so a booking arriving by email is not missed behind a dashboard
    /// they may not be looking at.</summary>
    public static string BookingStaffNoticeHtml(string organisationName, string headline,
        string clientName, string clientContact, string when, string services, string code)
    {
        // clientContact is printed inside parentheses without any blank check, so an empty value
        // shows as "()".
        return EmailLayout.Wrap(headline, $"""
<tr><td>
  {EmailLayout.H2(E(headline))}
  {EmailLayout.P($"{E(clientName)} ({E(clientContact)}) for <strong>{E(organisationName)}</strong>.")}
  {EmailLayout.P(BookingFacts(when, services, null, null, code))}
</td></tr>
""");
    }

    /// <summary>
    /// This has the same layout as the AI top-up invoice but takes no pack name. The credit count
    /// is formatted with N0, so 1000 shows as "1,000".
    /// </summary>
    public static string SmsTopUpInvoiceHtml(string organisationName, int credits, string amountText,
        DateTimeOffset dueAt, string payUrl)
    {
        return EmailLayout.Wrap("Renvovex Assess SMS credits for " + organisationName, $"""
<tr><td>
  {EmailLayout.H2("Your SMS credits invoice")}
  {EmailLayout.P($"An invoice for <strong>{credits:N0} SMS credits</strong> for <strong>{E(organisationName)}</strong> on Renvovex Assess is ready.")}
  {EmailLayout.P($"<strong>Amount:</strong> {E(amountText)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}")}
  {EmailLayout.P("The credits are added as soon as the payment goes through. They do not expire.")}
  {EmailLayout.Button(payUrl, "Pay invoice", "#EA580C")}
  {EmailLayout.P("If the button doesn't work, copy and paste this link into your browser:")}
  {EmailLayout.P($"<a href=\"{payUrl}\" style=\"color:#C2410C;text-decoration:none;\">{payUrl}</a>")}
</td></tr>
""");
    }

    /// <summary>
    /// balance is the total after the purchase, not the amount added. For example, with 200 credits
    /// left and 1000 bought, balance is 1200 while credits is 1000.
    /// </summary>
    public static string SmsTopUpPaidHtml(string organisationName, int credits, int balance)
    {
        return EmailLayout.Wrap("SMS credits added to Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Payment received, thank you")}
  {EmailLayout.P($"<strong>{credits:N0} SMS credits</strong> were added to <strong>{E(organisationName)}</strong>. You now have <strong>{balance:N0}</strong> credits for booking confirmations and reminders.")}
</td></tr>
""");
    }

    /// <summary>Tells an owner their text credits are nearly used up.</summary>
    public static string SmsLowHtml(string organisationName, int balance, string buyUrl)
    {
        // The balance is shown with N0. The text says email still goes out when SMS credits run
        // out.
        return EmailLayout.Wrap("Your SMS credits are running low", $"""
<tr><td>
  {EmailLayout.H2("SMS credits are running low")}
  {EmailLayout.P($"<strong>{E(organisationName)}</strong> has <strong>{balance:N0}</strong> SMS credits left. When they run out, booking messages still go by email, but clients are no longer texted.")}
  {EmailLayout.Button(buyUrl, "Buy SMS credits", "#EA580C")}
</td></tr>
""");
    }

    /// <summary>
    /// periodEndsAt is shown as a date only, in the "dd MMM yyyy" format. The time of day and the
    /// offset are not shown, so a period ending near midnight shows the date in that value's own
    /// offset.
    /// </summary>
    public static string PaymentReceivedHtml(string organisationName, string planName, DateTimeOffset periodEndsAt)
    {
        return EmailLayout.Wrap("Payment received for Renvovex Assess", $"""
<tr><td>
  {EmailLayout.H2("Payment received, thank you")}
  {EmailLayout.P($"<strong>{E(organisationName)}</strong> is on the <strong>{E(planName)}</strong> plan until <strong>{periodEndsAt:dd MMM yyyy}</strong>.")}
</td></tr>
""");
    }

    /// <summary>
    /// A billing notice for the account OWNER: plan activated, invoice to pay, payment
    /// received, or renewal downgraded.
    /// </summary>
    public static string BillingNoticeHtml(string organisationName, string headline, string body, string url, string buttonText)
    {
        // body is encoded as a whole, so it cannot carry formatting. The button text goes to
        // Button exactly as given.
        return EmailLayout.Wrap(headline, $"""
<tr><td>
  {EmailLayout.H2(E(headline))}
  {EmailLayout.P("<strong>" + E(organisationName) + "</strong>: " + E(body))}
  {EmailLayout.Button(url, buttonText, "#EA580C")}
</td></tr>
""");
    }

    /// <summary>An invoice went unpaid past its 3 day window and the pending setup was released.</summary>
    public static string InvoiceLapsedHtml(string organisationName, string contactName)
    {
        // The 3-day window is written into this text.
        return EmailLayout.Wrap("Your Renvovex Assess invoice lapsed", $"""
<tr><td>
  {EmailLayout.H2("Your invoice was not paid in time")}
  {EmailLayout.P($"Hi {E(contactName)}, the invoice for {E(organisationName)} was not paid within 3 days, so we released the setup. Nothing was charged. Reply to this email or contact hello@assess-mail.example if you still want to go ahead and we will issue a new one.")}
</td></tr>
""");
    }
}
