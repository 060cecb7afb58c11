/*
 * Issues and checks short-lived six-digit codes that guard sensitive payroll actions and
 * admin-contact changes for a school. RequestCodeAsync stores only a hash of the code, along with
 * the action, optional target and optional payload hash, then sends the plain code to the school's
 * admin email, phone, or both. VerifyCodeAsync must get the same action, target and payload hash.
 * It matches an unexpired row by code hash and deletes it, so each code works once.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Payroll;

public class PayrollActionConfirmationService : IPayrollActionConfirmationService
{
    /// <summary>
    /// The SMS text has "10 minutes" written into it, so change both together.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;

    public PayrollActionConfirmationService(IApplicationDbContext db, IEmailSender email, IPlatformSmsService sms)
    {
        _db = db;
        _email = email;
        _sms = sms;
    }

    public async Task<Result> RequestCodeAsync(Guid schoolId, PayrollConfirmationAction action, Guid? targetId,
        CancellationToken cancellationToken = default, string? payloadHash = null)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        // SchoolContact turns blank values into null, so either channel alone is enough, and the
        // request fails only when both are missing.
        var (email, phone) = SchoolContact(school);
        if (string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(phone))
            return Result.Failure("This school has no admin contact (email or phone) on file. A School Admin must set one in Settings before using this feature.");

        // Only the hash is saved, so the plain code exists only in memory and in the outgoing
        // messages.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.PayrollActionCodeRequests.Add(new PayrollActionCodeRequest
        {
            SchoolId = schoolId,
            Action = action,
            TargetId = targetId,
            CodeHash = SecureCodeGenerator.Hash(code),
            PayloadHash = payloadHash,
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime)
        });
        // The row is saved before anything is sent, so any code a recipient gets already has a
        // stored hash. If a send throws, the row stays until it expires.
        await _db.SaveChangesAsync(cancellationToken);

        var description = Describe(action);
        var subject = "Confirm " + description + " for " + school.Name;
        var body = SchoolEmails.PayrollActionConfirmationCodeHtml(school.Name, code, description,
            action == PayrollConfirmationAction.ChangeAdminContact ? "Confirm this admin contact change" : "Confirm this payroll action");

        // When both contacts are set, both channels are used. An email send that throws stops the
        // SMS from going out.
        if (!string.IsNullOrWhiteSpace(email))
        {
            await _email.SendAsync(email, school.Name, subject, body, cancellationToken);
        }
        if (!string.IsNullOrWhiteSpace(phone))
        {
            var smsMessage = $"Renvovex: your code to confirm {description} for {school.Name} is {code}. " +
                $"Expires in 10 minutes. If you did not request this, please ignore.";
            await _sms.SendAsync(school.Id, new List<string> { phone }, smsMessage, "Payroll Action Confirmation", cancellationToken);
        }

        return Result.Success();
    }

    public async Task<Result> VerifyCodeAsync(Guid schoolId, PayrollConfirmationAction action, Guid? targetId,
        string code, CancellationToken cancellationToken = default, string? payloadHash = null)
    {
        if (string.IsNullOrWhiteSpace(code))
            return Result.Failure("Enter the confirmation code sent to your email/phone.");

        // The input is trimmed before hashing so that surrounding whitespace from pasting still
        // matches.
        var hash = SecureCodeGenerator.Hash(code.Trim());
        // Every key must equal what RequestCodeAsync stored, and a null target or payload hash
        // matches only null. If several unexpired rows share the hash, the newest is used.
        var row = await _db.PayrollActionCodeRequests
            .Where(c => c.SchoolId == schoolId && c.Action == action && c.TargetId == targetId && c.CodeHash == hash
                && c.PayloadHash == payloadHash && c.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (row is null)
            return Result.Failure("Invalid or expired code.");

        // Deleting the matched row makes the code single-use. Other outstanding codes for the same
        // action stay valid until they expire.
        _db.PayrollActionCodeRequests.Remove(row);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Whitespace-only values become null, so callers only need null checks.
    /// </summary>
    private static (string? Email, string? Phone) SchoolContact(School school) =>
        (string.IsNullOrWhiteSpace(school.AdminEmail) ? null : school.AdminEmail,
         string.IsNullOrWhiteSpace(school.AdminPhone) ? null : school.AdminPhone);

    /// <summary>
    /// Unlisted actions fall back to a generic phrase, which is used in the email subject, body and
    /// SMS.
    /// </summary>
    private static string Describe(PayrollConfirmationAction action) => action switch
    {
        PayrollConfirmationAction.DisburseLine => "sending this staff payment",
        PayrollConfirmationAction.DisburseRun => "disbursing this payroll run",
        PayrollConfirmationAction.ToggleAutoDisburse => "changing the automatic payroll payment setting",
        PayrollConfirmationAction.SendMomo => "sending this mobile money transfer",
        PayrollConfirmationAction.SendToBank => "sending this bank transfer",
        PayrollConfirmationAction.TransferToDisbursement => "moving this money to your disbursement account",
        PayrollConfirmationAction.ChangeAdminContact => "changing this school's admin contact",
        _ => "this payroll action"
    };
}
