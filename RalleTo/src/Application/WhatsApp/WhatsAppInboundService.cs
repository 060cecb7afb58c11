/*
 * Handles one inbound WhatsApp message from start to reply, using a per-phone session row as the
 * conversation state. HandleMessageAsync loads or creates that session, then routes either to the
 * claim flow for phones with no linked parent or to the menu flow for linked ones. The claim flow
 * matches an admission number, then creates the parent and link rows as needed. The menu flow
 * answers attendance, fee and child-switch requests for the session's active student. Each branch
 * saves the session before sending its reply, and PendingAction carries what the next message is
 * expected to be.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Parents;
using RalleTo.Application.ParentApp;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.PhoneNumbers;
using EvvoRix.WhatsApp;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.WhatsApp;

public class WhatsAppInboundService : IWhatsAppInboundService
{
    /// <summary>
    /// Stored in session.PendingAction after the welcome prompt, so that only the following
    /// non-empty message is treated as an admission number.
    /// </summary>
    private const string AwaitingAdmissionNumber = "awaiting_admission_number";
    /// <summary>
    /// Stored in session.PendingAction after the children list is sent, while a numeric child pick is expected.
    /// </summary>
    private const string AwaitingChildPick = "awaiting_child_pick";
    /// <summary>
    /// Projection of a linked student, used both to build the numbered children list and to resolve
    /// a numeric pick back to a student id.
    /// </summary>
    private sealed record WhatsAppChildInfo(Guid Id, string FirstName, string LastName, string AdmissionNumber);

    private readonly IApplicationDbContext _db;
    private readonly IWhatsAppService _whatsApp;
    private readonly IParentStudentMatchService _matcher;
    private readonly IParentAttendanceService _attendance;
    private readonly IParentBillsService _bills;
    private readonly IOtpResendThrottleService _throttle;
    private readonly ILogger<WhatsAppInboundService> _logger;

    // A short cooldown between claim attempts blunts brute-force enumeration of admission numbers from WhatsApp.
    private static readonly TimeSpan ClaimAttemptCooldown = TimeSpan.FromSeconds(20);

    public WhatsAppInboundService(
        IApplicationDbContext db,
        IWhatsAppService whatsApp,
        IParentStudentMatchService matcher,
        IParentAttendanceService attendance,
        IParentBillsService bills,
        IOtpResendThrottleService throttle,
        ILogger<WhatsAppInboundService> logger)
    {
        _db = db;
        _whatsApp = whatsApp;
        _matcher = matcher;
        _attendance = attendance;
        _bills = bills;
        _throttle = throttle;
        _logger = logger;
    }

    // Conversation: a phone with no linked Parent is walked through claiming a child by admission number. Once linked,
    // a simple menu (attendance / balance / switch child) is the whole interface.
    public async Task HandleMessageAsync(WhatsAppInboundMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            // Marking as read comes first, so a later failure still leaves the message read; the
            // catch below only logs it.
            await _whatsApp.MarkAsReadAsync(message.MessageId, cancellationToken);

            // The local form is the key for sessions and parents; replies convert back to
            // international form for sending.
            var phone = GhanaPhoneNumber.ToLocal(message.WaId);
            var text = (message.Text ?? string.Empty).Trim();

            // A new session is only added here; it is persisted by whichever SaveChangesAsync the
            // chosen branch runs.
            var session = await _db.WhatsAppSessions.FirstOrDefaultAsync(s => s.PhoneNumber == phone, cancellationToken);
            if (session == null)
            {
                session = new WhatsAppSession { PhoneNumber = phone };
                _db.WhatsAppSessions.Add(session);
            }

            // Set on every message, so each branch's save also records the time of the latest
            // message.
            session.LastMessageAt = DateTimeOffset.UtcNow;

            if (!session.ParentId.HasValue)
            {
                // If a Parent already exists for this phone under a different session (edge case), attach it.
                var existingParent = await _db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);
                if (existingParent != null)
                {
                    // Attaching an existing parent skips the admission-number claim entirely and
                    // goes straight to the greeted menu.
                    session.ParentId = existingParent.Id;
                    await _db.SaveChangesAsync(cancellationToken);
                    await SendMenuAsync(phone, existingParent.Id, greet: true, cancellationToken);
                    return;
                }

                await HandleUnresolvedAsync(session, phone, text, cancellationToken);
                return;
            }

            await HandleResolvedAsync(session, phone, text, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed handling inbound WhatsApp message {MessageId}.", message.MessageId);
        }
    }

    // Per-phone cooldown: rapid WhatsApp messages from one number can otherwise spam side effects and enumerate codes
    // without any throttle at all. Repeat attempts get polite guidance instead of running the match again.
    private async Task HandleUnresolvedAsync(WhatsAppSession session, string phone, string text, CancellationToken ct)
    {
        // The claim runs only on the message after the welcome prompt. A first message of any
        // text, or an empty one, falls through to set the pending action and send the prompt.
        if (session.PendingAction == AwaitingAdmissionNumber && text.Length > 0)
        {
            // The key is per phone. A value coming back means this attempt is refused, and it is
            // shown to the user as the seconds left to wait.
            var remaining = await _throttle.CheckAndMarkAsync($"whatsapp-claim:{phone}", ClaimAttemptCooldown, ct);
            if (remaining.HasValue)
            {
                var seconds = remaining.Value;
                // Saving here still persists the session, which may be new, and its LastMessageAt,
                // even though the claim is refused.
                await _db.SaveChangesAsync(ct);
                await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), $"Please wait {seconds}s before trying again.", ct);
                return;
            }

            var match = await _matcher.FindMatchAsync(text, phone, ct);
            if (match == null)
            {
                // PendingAction stays at the admission-number value, so the next message is tried
                // as a new claim, subject to the cooldown.
                await _db.SaveChangesAsync(ct);
                await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), "We couldn't find a student matching that admission number for this phone number. Please check the admission number and send it again, or contact your school for help.", ct);
                return;
            }

            var parent = await _db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, ct);
            var isNewParent = parent == null;
            if (parent == null)
            {
                // If the match carries no contact name, the name falls back to "Parent".
                parent = new Parent
                {
                    Name = string.IsNullOrWhiteSpace(match.ContactName) ? "Parent" : match.ContactName,
                    PhoneNumber = phone,
                    Source = ParentSource.System,
                    Actor = "WhatsApp",
                };
                _db.Parents.Add(parent);
            }

            // Checking first prevents a duplicate link when an existing parent claims a child who
            // is already linked to them.
            var hasLink = await _db.ParentStudents.AnyAsync(l => l.ParentId == parent.Id && l.StudentId == match.StudentId, ct);
            if (!hasLink)
            {
                _db.ParentStudents.Add(new ParentStudent
                {
                    ParentId = parent.Id,
                    StudentId = match.StudentId,
                    Relationship = match.Relationship,
                });
            }

            // parent.Id is used for the link and the session before the single save below, so
            // parent, link and session are written together.
            session.ParentId = parent.Id;
            session.ActiveStudentId = match.StudentId;
            session.PendingAction = null;

            await _db.SaveChangesAsync(ct);

            // For example, a phone with no Parent row gets "You're verified.", while a known
            // parent claiming another child gets the added-to-account text.
            var greeting = isNewParent
                ? "You're verified. "
                : "Verified, this child has been added to your account. ";

            await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), greeting, ct);
            await SendMenuAsync(phone, parent.Id, greet: false, ct);
            return;
        }

        session.PendingAction = AwaitingAdmissionNumber;
        await _db.SaveChangesAsync(ct);
        await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), "Welcome to Renvovex. To look up your child's information, please reply with their admission number (as given by the school).", ct);
    }

    // Resolved sessions: route the inbound text to menu items or child switching. Unknown text defaults to the menu.
    private async Task HandleResolvedAsync(WhatsAppSession session, string phone, string text, CancellationToken ct)
    {
        var parentId = session.ParentId!.Value;
        var normalized = text.Trim().ToLowerInvariant();

        // List positions define the pick numbers. A reply of "2" selects children[1], both here
        // and in SendChildrenListAsync.
        var children = await _db.ParentStudents
            .Where(l => l.ParentId == parentId)
            .Join(_db.Students, l => l.StudentId, s => s.Id, (l, s) => new WhatsAppChildInfo(
                s.Id, s.FirstName, s.LastName, s.AdmissionNumber))
            .ToListAsync(ct);

        // Saved anyway so the session's LastMessageAt is kept, even though no menu can be served.
        if (children.Count == 0)
        {
            await _db.SaveChangesAsync(ct);
            await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), "No students are currently linked to this number. Contact your school if this seems wrong.", ct);
            return;
        }

        // Switch child: "2" style (numeric pick) when the parent has multiple children.
        if (session.PendingAction == AwaitingChildPick && children.Count > 1 && int.TryParse(normalized, out var picked) && picked >= 1 && picked <= children.Count)
        {
            // Only right after the children list was sent is a bare number that fits the list
            // taken as a child pick. Otherwise numbers go to the menu switch below.
            var child = children[picked - 1];
            session.ActiveStudentId = child.Id;
            session.PendingAction = null;
            await _db.SaveChangesAsync(ct);
            await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), $"Now showing {child.FirstName} {child.LastName}.", ct);
            await SendMenuAsync(phone, parentId, greet: false, ct);
            return;
        }

        // Falls back to the first child when no child is active or the active one is no longer
        // linked to this parent.
        if (session.ActiveStudentId == null || !children.Any(c => c.Id == session.ActiveStudentId))
        {
            session.ActiveStudentId = children[0].Id;
        }

        // Any reply that is not a valid pick ends the wait for a pick, and only "3" sets it again.
        session.PendingAction = null;
        switch (normalized)
        {
            case "attendance":
            // With one child, option 3 is not shown in the menu, but typing "3" still lists that
            // child. A following "1" then runs attendance, because the pick branch needs more than
            // one child.
            case "1":
                await _db.SaveChangesAsync(ct);
                await SendAttendanceAsync(phone, parentId, session.ActiveStudentId!.Value, ct);
                break;
            case "fees":
            case "balance":
            case "2":
                await _db.SaveChangesAsync(ct);
                await SendBillingAsync(phone, parentId, session.ActiveStudentId!.Value, ct);
                break;
            case "kids":
            case "children":
            case "3":
                // Set before saving so the next message can be read as a pick from the list sent
                // below.
                session.PendingAction = AwaitingChildPick;
                await _db.SaveChangesAsync(ct);
                await SendChildrenListAsync(phone, children, ct);
                break;
            default:
                await _db.SaveChangesAsync(ct);
                await SendMenuAsync(phone, parentId, greet: false, ct);
                break;
        }
    }

    private async Task SendMenuAsync(string phone, Guid parentId, bool greet, CancellationToken ct)
    {
        // Counts links fresh from the database rather than from the caller's list, since the
        // greeting path has no list loaded.
        var childCount = await _db.ParentStudents.CountAsync(l => l.ParentId == parentId, ct);
        var prefix = greet ? "Welcome back to Renvovex.\n\n" : "";
        var lines =
            prefix +
            "1. Attendance\n" +
            "2. Fees / balance\n" +
            (childCount > 1 ? "3. Switch child\n" : "") +
            "\nReply with a number.";
        await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), lines, ct);
    }

    private async Task SendAttendanceAsync(string phone, Guid parentId, Guid studentId, CancellationToken ct)
    {
        // Asks for the last seven entries. Days without a record are dropped below, so the reply
        // can list fewer than seven.
        var result = await _attendance.GetRecentAsync(parentId, studentId, count: 7, ct);
        if (!result.Succeeded || result.Data == null)
        {
            await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), "Couldn't load attendance right now.", ct);
            return;
        }

        // Each line reads as the day and abbreviated month, then the status, one per recorded day.
        var recent = result.Data
            .Where(d => d.IsRecorded)
            .Select(d => $"{d.Date:dd MMM}: {d.Status}");

        var body = string.Join("\n", recent);
        // If no day is recorded, the joined body is empty and the fallback text is sent instead.
        await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone),
            string.IsNullOrWhiteSpace(body) ? "No attendance recorded recently." : $"Recent attendance:\n{body}", ct);
    }

    private async Task SendBillingAsync(string phone, Guid parentId, Guid studentId, CancellationToken ct)
    {
        // Only the totals are used, so a single-item page keeps the query small.
        var result = await _bills.GetBillingAsync(parentId, studentId, page: 1, pageSize: 1, ct);
        if (!result.Succeeded || result.Data == null)
        {
            await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), "Couldn't load fee details right now.", ct);
            return;
        }

        var b = result.Data;
        // N2 gives two decimals with group separators. Under an English culture, 1234.5 becomes
        // "1,234.50".
        var summary =
            $"Billed: GHS {b.TotalBilled:N2}\n" +
            $"Paid: GHS {b.TotalPaid:N2}\n" +
            $"Outstanding: GHS {b.TotalOutstanding:N2}";
        await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), summary, ct);
    }

    private async Task SendChildrenListAsync(string phone, IEnumerable<WhatsAppChildInfo> children, CancellationToken ct)
    {
        // Numbering starts at 1 to match the pick check, which subtracts one to index the list.
        var lines = children.Select((c, i) => $"{i + 1}. {c.FirstName} {c.LastName} ({c.AdmissionNumber})");
        await _whatsApp.SendTextAsync(GhanaPhoneNumber.ToInternational(phone), $"Reply with a number to switch:\n{string.Join("\n", lines)}", ct);
    }
}
