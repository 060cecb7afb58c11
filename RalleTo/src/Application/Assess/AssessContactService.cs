/*
 * Accepts a candidate's short message about a sitting and passes it to the person who should
 * answer it. The validator checks the request fields, while SendAsync collapses whitespace and
 * checks the length again itself. SendAsync finds a published sitting that allows contact, either
 * by short id or by the organisation and sitting slugs. It then chooses the paper's active
 * creator, or else the organisation's contact details, emails the full message, and sends an SMS
 * notice when the phone number allows one. Failures come back as 400, 404 or 409 outcomes rather
 * than exceptions.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>What a candidate writes when contacting the owner of a form.</summary>
public class SitContactRequest
{
    /// <summary>
    /// The limit is shared by the validator and by SendAsync, which counts the text after
    /// whitespace is collapsed, so "a   b" counts as 3 characters.
    /// </summary>
    public const int MaxMessage = 200;

    public string? Name { get; init; }
    public string? Email { get; init; }
    public string Message { get; init; } = string.Empty;

    /// <summary>Turnstile response for the candidate's browser.</summary>
    public string? TurnstileToken { get; init; }
}

public class SitContactRequestValidator : AbstractValidator<SitContactRequest>
{
    public SitContactRequestValidator()
    {
        RuleFor(x => x.Message).NotEmpty().WithMessage("Write your message first.")
            .MaximumLength(SitContactRequest.MaxMessage).WithMessage($"Keep your message to {SitContactRequest.MaxMessage} characters or fewer.");
        RuleFor(x => x.Name).MaximumLength(100);
        // The When condition covers both email checks, so a blank email is allowed and only a
        // filled-in one has to be well formed and at most 256 characters.
        RuleFor(x => x.Email).EmailAddress(EmailValidationMode.AspNetCoreCompatible).MaximumLength(256).When(x => !string.IsNullOrWhiteSpace(x.Email))
            .WithMessage("That email address does not look right.");
    }
}

/// <summary>
/// Delivers a candidate's question about a form to the form <em>owner</em>, falling back to the
/// organisation's contact details when the paper has no active owner.
///
/// Email carries the message itself. Where the number can take one, a short SMS notice goes as well.
/// The recipient is resolved from the sitting, so the request carries nobody's address.
/// </summary>
public partial class AssessContactService : IAssessContactService
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;

    public AssessContactService(IApplicationDbContext db, IEmailSender email, IPlatformSmsService sms)
    {
        _db = db;
        _email = email;
        _sms = sms;
    }

    public async Task<SitOutcome<bool>> SendAsync(SitRef reference, SitContactRequest request, CancellationToken cancellationToken = default)
    {
        // Runs of whitespace, newlines included, become a single space before measuring, so
        // "Hi\n\n  there" becomes "Hi there", which is 8 characters.
        var message = Whitespace().Replace((request.Message ?? string.Empty).Trim(), " ");
        if (message.Length == 0 || message.Length > SitContactRequest.MaxMessage)
            return SitOutcome<bool>.Fail(400, [$"Write a message of up to {SitContactRequest.MaxMessage} characters."]);

        var query = _db.AssessSittings.AsNoTracking().Include(s => s.Organization).Include(s => s.Paper)
            .Where(s => s.DeletedAt == null);
        var org = (reference.OrganisationSlug ?? string.Empty).ToLowerInvariant();
        var slug = (reference.SittingSlug ?? string.Empty).ToLowerInvariant();
        // A non-empty short id is used instead of the slugs, and it is lowercased the same way the
        // slugs are.
        var sitting = await (reference.ShortId is { Length: > 0 } shortRef ? query.FirstOrDefaultAsync(s => s.ShortId == shortRef.ToLower(), cancellationToken) : query.FirstOrDefaultAsync(s => s.Organization.Slug == org && s.Slug == slug, cancellationToken));
        // A missing sitting, a draft and a sitting with contact turned off all return the same
        // 404, so the caller cannot tell these cases apart.
        if (sitting is null || sitting.Status == AssessSittingStatus.Draft || !sitting.AllowContact)
            return SitOutcome<bool>.Fail(404, ["Contacting the form owner is not available here."]);

        // The owner is used only if the paper records a creator who is still active; otherwise
        // every detail comes from the organisation.
        var owner = sitting.Paper.CreatedByUserId is { } ownerId
            ? await _db.AssessOrgUsers.AsNoTracking().FirstOrDefaultAsync(u => u.Id == ownerId && u.IsActive, cancellationToken)
            : null;

        // Each field falls back separately and only on null, so an owner without a phone still
        // gets the organisation's phone, while an empty string is kept as it is.
        var email = owner?.Email ?? sitting.Organization.ContactEmail;
        var toPhone = owner?.Phone ?? sitting.Organization.ContactPhone;
        var recipientName = owner?.Name ?? sitting.Organization.ContactName ?? sitting.Organization.Name;

        // The 409 is returned only when both channels are blank, so having either an email or a
        // phone is enough to go on.
        if (string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(toPhone))
            return SitOutcome<bool>.Fail(409, ["The form owner cannot be reached right now."]);

        if (!string.IsNullOrWhiteSpace(email))
        {
            await _email.SendAsync(email, recipientName, $"A message about {sitting.Title}",
                AssessEmails.CandidateMessageHtml(recipientName, sitting.Title, sitting.Organization.Name, message, request.Name?.Trim(), request.Email?.Trim()),
                cancellationToken);
        }

        // The SMS is sent after the email, so an exception from the email send stops the method
        // before the SMS goes out.
        if (AssessPhone.CanSms(toPhone))
        {
            await _sms.SendAsync(null, [toPhone!],
                $"Renvovex Assess: someone sent you a message about \"{Truncate(sitting.Title, 40)}\". Check your email to read it.",
                "Assess Candidate Contact", cancellationToken);
        }

        return SitOutcome<bool>.Success(true);
    }

    /// <summary>
    /// A 50-character title keeps its first 40 characters, drops any trailing spaces and adds
    /// "...", which makes at most 43 characters.
    /// </summary>
    private static string Truncate(string value, int max) => value.Length <= max ? value : $"{value[..max].TrimEnd()}...";

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();
}
