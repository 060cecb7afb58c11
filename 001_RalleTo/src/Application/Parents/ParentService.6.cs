using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <inheritdoc />
    public async Task<ParentLinkOtpResultDto> SendLinkOtpAsync(
        Guid schoolId, string phoneNumber, CancellationToken cancellationToken)
    {
        // Phone lookup is an exact string match, so only surrounding whitespace is forgiven.
        var phone = phoneNumber.Trim();
        var parent = await _db.Parents
            .FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);

        // Quiet no-op for an unknown number or one already linked to the school — the same
        // response either way, so the endpoint can't answer "does this number have a linked
        // child at that school?". The parent simply never gets a code.
        if (parent is null)
        {
            return new ParentLinkOtpResultDto { RequiresConfirmation = false };
        }

        // Only links to students of this school count, so a parent linked elsewhere still gets a
        // code.
        var alreadyLinked = await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id
                 && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken);
        if (alreadyLinked)
        {
            return new ParentLinkOtpResultDto { RequiresConfirmation = false };
        }

        var expiresAt = DateTimeOffset.UtcNow.Add(LinkOtpLifetime);
        // Earlier codes are removed first so each parent has at most one live code and a resend
        // voids the old one. This runs immediately, apart from the save below, so a failed save
        // leaves the parent with no code.
        await _db.ParentOtpRequests
            .Where(o => o.ParentId == parent.Id)
            .ExecuteDeleteAsync(cancellationToken);

        // Only the hash is stored; the plain code exists only in the queued message.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.ParentOtpRequests.Add(new ParentOtpRequest
        {
            ParentId = parent.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt,
        });
        // Saved before queuing so the code is verifiable by the time the text arrives.
        await _db.SaveChangesAsync(cancellationToken);

        // In development every parent SMS goes to the sandbox number instead — nothing reaches a
        // real inbox while building. In production it goes to the parent on file, rerouted to the
        // owning school's test number if that school is flagged as a test account.
        var recipient = _environment.IsDevelopment()
            ? DevelopmentTestPhoneNumber
            : TestAccountRedirect.ResolvePhone(_config, schoolId, parent.PhoneNumber);
        // The job runs after the request ends, so it gets CancellationToken.None instead of the
        // request token.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(
            (Guid?)schoolId,
            new List<string> { recipient },
            "A school on Renvovex wants to link a student to your parent account. If this is you, " +
            string.Format("share this code with them: {0}. It expires in 5 minutes. If you don't recognise this, ignore it.", code),
            "Parent Link OTP",
            CancellationToken.None));

        return new ParentLinkOtpResultDto { RequiresConfirmation = true, ExpiresAt = expiresAt };
    }
}
