/*
 * Adds the first Owner member of an approved Assess organisation, then tells that person by email
 * and, when the phone allows, by SMS. PrepareAsync only stages new rows on the context and returns
 * a ProvisionedAdmin. The caller must save, and only after that call NotifyAsync with the returned
 * value. The plaintext password travels inside ProvisionedAdmin from the first step to the second,
 * and it is null when an existing login was reused.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>
/// Creates the first admin when an Assess organisation is approved.
/// It builds a member record but does NOT save changes — the caller does that, so the
/// organisation and the admin become live together (or not at all).
/// </summary>
public class AssessFirstAdminProvisioner
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IPasswordHasher<AssessOrgUser> _hasher;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;

    public AssessFirstAdminProvisioner(
        IApplicationDbContext db, IEmailSender email, IPlatformSmsService sms,
        IPasswordHasher<AssessOrgUser> hasher,
        Microsoft.Extensions.Configuration.IConfiguration config)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _hasher = hasher;
        _config = config;
    }

    /// <summary>
    /// Returns a failure without touching the context when the contact is missing or the email is
    /// already a member. Otherwise it adds at most one account and exactly one member row, and
    /// succeeds.
    /// </summary>
    public async Task<Result<ProvisionedAdmin>> PrepareAsync(AssessOrganization org, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(org.ContactEmail) || string.IsNullOrWhiteSpace(org.ContactName))
            return Result<ProvisionedAdmin>.Failure(["This organisation has no contact to create the first admin from."]);

        // Trimmed and lowercased once, so the member check, the account lookup and the stored rows
        // all use the same form; the checks match only rows stored in that form.
        var email = org.ContactEmail.Trim().ToLowerInvariant();

        var alreadyMember = await _db.AssessOrgUsers
            .AnyAsync(u => u.OrganizationId == org.Id && u.Email == email, cancellationToken);
        if (alreadyMember) return Result<ProvisionedAdmin>.Failure(["That email already belongs to an Assess user in this organisation."]);

        // This lookup is not limited to this organisation, so a person who already has a login
        // keeps it and password stays null. NotifyAsync reads that null to pick the
        // existing-account email.
        var account = await _db.AssessAccounts.FirstOrDefaultAsync(a => a.Email == email, cancellationToken);
        string? password = null;
        if (account is null)
        {
            // A new login gets a 10-character generated password, stored only as a hash and
            // flagged for change at first sign-in. The plain value is kept only so it can be
            // emailed.
            password = SecureCodeGenerator.GeneratePassword(10);
            account = new AssessAccount
            {
                Email = email,
                PasswordHash = _hasher.HashPassword(null!, password),
                PasswordChangeRequired = true,
            };
            _db.AssessAccounts.Add(account);
        }

        var admin = new AssessOrgUser
        {
            OrganizationId = org.Id,
            AccountId = account.Id,
            Account = account,
            Email = email,
            Name = org.ContactName.Trim(),
            Phone = org.ContactPhone,
            Role = AssessOrgRole.Owner,
        };
        _db.AssessOrgUsers.Add(admin);

        // Nothing is written yet. If the caller never saves, neither the staged account nor the
        // member reaches the database.
        return Result<ProvisionedAdmin>.Success(new ProvisionedAdmin(admin, password, org.Name));
    }

    /// <summary>Tells the new admin they are in. Called once the approval is saved.</summary>
    public async Task NotifyAsync(ProvisionedAdmin provisioned, CancellationToken cancellationToken)
    {
        var admin = provisioned.User;
        // Any trailing '/' on the configured base is removed, so the sign-in path is joined with
        // exactly one slash. Without the setting, a fixed default host is used.
        var link = (_config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.com").TrimEnd('/') + "/auth/sign-in";

        // A null password means the login already existed, so that email carries no credentials;
        // otherwise the new password is included.
        var html = provisioned.Password is null
            ? AssessEmails.ExistingAccountApprovedHtml(provisioned.OrganisationName, admin.Name, admin.Email, link)
            : AssessEmails.ApplicationApprovedHtml(provisioned.OrganisationName, admin.Name, admin.Email, provisioned.Password, link);

        // The email goes first because the SMS text points to it, and if sending the email throws,
        // no SMS is sent.
        await _email.SendAsync(admin.Email, admin.Name, $"{provisioned.OrganisationName} is approved on Renvovex Assess", html, cancellationToken);

        // Phone may be null; a text is sent only when AssessPhone.CanSms accepts the number.
        if (AssessPhone.CanSms(admin.Phone))
        {
            await _sms.SendAsync(null, new List<string> { admin.Phone! },
                $"Your Renvovex Assess account is ready. We emailed your sign-in details to {admin.Email}.",
                "Assess Application Approved", cancellationToken);
        }
    }
}
