using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Assess.Dto;
using RalleTo.Application.Common.Interfaces;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService {
    /// <summary>
    /// Resolves the candidate by the sitting's access mode, then either resumes an existing attempt
    /// or allocates a seat under the paper lock. Every path ends in a token or a failure with an
    /// HTTP-style status.
    /// </summary>
    public async Task<SitOutcome<SitEnterResultDto>> EnterAsync(
        SitEnterRequest request, string? ipAddress, SitRef reference, CancellationToken cancellationToken) {
        var sitting = await FindSittingAsync(reference, cancelable: true, cancellationToken);
        // A draft sitting gives the same 404 as a missing one, so its existence is not revealed.
        if (sitting is null || sitting.Status == AssessSittingStatus.Draft)
            return SitOutcome<SitEnterResultDto>.Fail(404, "This sitting is not available. Check the address, or ask the person who shared it.");

        var now = DateTimeOffset.UtcNow;
        // Status comes from the stored status and the open and close times at this moment, so a
        // sitting can read "Scheduled" or "Closed" without a stored change.
        var status = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, now);

        AssessCandidate? candidate = null;
        Student? student = null;
        AssessAttempt? attempt = null;

        // The block check runs before any code or identity lookup. A blocked address therefore
        // gets the same 429 whether or not its guess would have matched.
        if (await TurnedAwayAsync(sitting, ipAddress))
            return SitOutcome<SitEnterResultDto>.Fail(429, TooManyGuesses);

        switch (sitting.AccessMode) {
            case AssessAccessMode.SeatCodes: {
                // The code is a lookup key, even for a named seat. Every failure means
                // the same thing.
                var code = AssessCodes.Normalise(request.Code, sitting.CodeStyle);
                // A code in the wrong format skips the query but still counts as a wrong guess,
                // exactly like a well-formed code that matches nothing.
                candidate = AssessCodes.IsValid(code, sitting.CodeLength, sitting.CodeStyle)
                    ? await _db.AssessCandidates.FirstOrDefaultAsync(
                        c => c.SittingId == sitting.Id && c.SeatCode == code && !c.IsRevoked, cancellationToken)
                    : null;
                if (candidate is null) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return SitOutcome<SitEnterResultDto>.Fail(403, CodeFailed);
                }
                attempt = await _db.AssessAttempts.FirstOrDefaultAsync(
                    a => a.CandidateId == candidate.Id && !a.IsVoided, cancellationToken);
                break;
            }
            case AssessAccessMode.SharedCode:
                // With no shared code set, every entry is refused and counted as a guess.
                if (string.IsNullOrEmpty(sitting.SharedCode)
                    || AssessCodes.Normalise(request.Code, sitting.CodeStyle) != sitting.SharedCode) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return SitOutcome<SitEnterResultDto>.Fail(403, CodeFailed);
                }
                break;
            case AssessAccessMode.Open:
                break;
            default: {
                var admission = (request.AdmissionNumber ?? string.Empty).Trim();
                // The identity check needs the school from the organisation that owns the
                // sitting.
                var schoolId = await _db.AssessOrganizations
                    .AsNoTracking()
                    .Where(o => o.Id == sitting.OrganizationId)
                    .Select(o => o.SchoolId)
                    .FirstOrDefaultAsync(cancellationToken);
                // Missing details or a missing school fail without counting as a wrong guess.
                if (schoolId is null || admission.Length == 0 || request.DateOfBirth is null)
                    return SitOutcome<SitEnterResultDto>.Fail(403, "Enter your admission number and date of birth.");

                // Both sides are lowercased, so the admission number matches regardless of case.
                var lower = admission.ToLower();
                var dob = request.DateOfBirth.Value;
                student = await _db.Students.FirstOrDefaultAsync(
                    s => s.SchoolId == schoolId && s.AdmissionNumber.ToLower() == lower
                        && s.Status == StudentStatus.Active, cancellationToken);
                // Only the date part of the stored birth date is compared. A mismatch counts the
                // same as an unknown student.
                if (student is null || DateOnly.FromDateTime(student.DateOfBirth) != dob) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return SitOutcome<SitEnterResultDto>.Fail(403, "We could not find a student with those details. Check them and try again.");
                }
                // This is checked only after the identity matched, so a wrong class is not counted
                // as a guess.
                if (sitting.SchoolClassId is { } classId && student.CurrentClassId != classId)
                    return SitOutcome<SitEnterResultDto>.Fail(403, "This sitting is for a particular class, and your record is not in it. Check with whoever set the sitting.");
                attempt = await _db.AssessAttempts.FirstOrDefaultAsync(
                    a => a.SittingId == sitting.Id && a.StudentId == student.Id && !a.IsVoided, cancellationToken);
                break;
            }
        }

        // A submitted attempt gets a token even when the sitting is scheduled or closed, so a
        // finished candidate can always return.
        if (attempt is not null && attempt.SubmittedAt is not null)
            return SitOutcome<SitEnterResultDto>.Success(
                await IssueTokenAsync(attempt, request.TabId, cancellationToken));

        if (status == "Scheduled")
            return SitOutcome<SitEnterResultDto>.Fail(409,
                sitting.OpensAt is { } opens
                    ? $"This sitting opens on {opens.ToLocalTime():f}. Come back then."
                    : "This sitting has not opened yet.");

        if (status == "Closed")
            return SitOutcome<SitEnterResultDto>.Fail(409, "This sitting is closed.");

        // An unsubmitted attempt is resumed only while the sitting is open.
        if (attempt is not null)
            return SitOutcome<SitEnterResultDto>.Success(
                await IssueTokenAsync(attempt, request.TabId, cancellationToken));

        var identity = await CheckDetailsAsync(sitting, request, candidate, student, cancellationToken);
        if (identity.Error is { } reason)
            return SitOutcome<SitEnterResultDto>.Fail(400, reason);

        var candidateId = candidate?.Id;
        var studentId = student?.Id;
        // This stays the result if the locked block returns without setting an outcome.
        var outcome = SitOutcome<SitEnterResultDto>.Fail(500, "Something went wrong. Try again.");

        // The lock is keyed by paper, so seat allocation is serialised across every sitting that
        // shares the paper. Results leave through the captured outcome.
        await _db.ExecuteLockedAsync(AssessPaperService.PaperLockKey(sitting.PaperId), async ct => {
            var sheet = await GenerateSheetAsync(sitting.PaperId, ct);

            var baseline = await _db.AssessSeatSheets.AsNoTracking().FirstOrDefaultAsync(
                x => x.PaperId == sitting.PaperId && x.SheetNumber == sheet.BaselineSheetNumber, ct);
            // Without the baseline sheet, seats cannot be matched to the invitations already
            // issued, so entry stops here.
            if (baseline is null) {
                outcome = SitOutcome<SitEnterResultDto>.Fail(409,
                    "The seating plan for this sitting has changed since its invitations were issued, so we cannot tell who holds which seat. Please contact your invigilator to be seated.");
                return;
            }

            var now2 = DateTimeOffset.UtcNow;
            var shared = sitting.SharedCode ?? AssessCodes.Normalise(request.Code, sitting.CodeStyle);
            var entry = AssessCodes.Normalise(request.Code, sitting.CodeStyle);

            if (AssessPaperService.UsesProgram(sitting.PaperId)
                && await AssessPaperService.ExceedsDayLimitAsync(
                    _db, sitting.PaperId, identity.EnrolmentId, now2, null, ct)) {
                outcome = SitOutcome<SitEnterResultDto>.Fail(429,
                    "This candidate has already had their sitting of the day.");
                return;
            }

            if (candidateId is not null) {
                var inUse = await _db.AssessAttempts.AnyAsync(a =>
                    a.SittingId == sitting.Id && a.CandidateId == candidateId
                        && a.SubmittedAt != null && !a.IsVoided, ct);
                if (inUse && !AssessSeatSheetService.SeatsAgree(
                        baseline.Seats, sheet.SheetNumber, attempt?.SeatNumber!)) {
                    outcome = SitOutcome<SitEnterResultDto>.Fail(409,
                        $"Your seat {attempt!.SeatNumber} has since been taken on this sitting. Please contact your invigilator to be seated.");
                    return;
                }

                // The attempt is read again inside the lock, because a concurrent entry may have
                // created one since the first read.
                attempt = await _db.AssessAttempts.FirstOrDefaultAsync(
                    a => a.SittingId == sitting.Id && a.CandidateId == candidateId
                        && !a.IsVoided, ct);
            }

            // Another tab may have submitted while this request waited for the lock.
            if (attempt is not null && attempt.SubmittedAt is not null) {
                outcome = SitOutcome<SitEnterResultDto>.Success(
                    await IssueTokenAsync(attempt, request.TabId, ct));
                return;
            }

            int seat;
            // Seat order of preference is the attempt's existing seat, then the candidate's
            // reserved seat, then the next free slot. When no slot is free, the call throws rather
            // than returning a failure.
            if (attempt is not null && attempt.SeatNumber is not null) {
                seat = attempt.SeatNumber.Value;
            } else if (candidate?.SeatNumber is { } reserved) {
                var taken = await _db.AssessAttempts.AnyAsync(a =>
                    a.SittingId == sitting.Id && a.SeatNumber == reserved
                        && (attempt == null || a.Id != attempt.Id)
                        && a.SubmittedAt != null && !a.IsVoided, ct);
                if (taken) {
                    outcome = SitOutcome<SitEnterResultDto>.Fail(409,
                        $"Your seat {reserved} has since been taken on this sitting. Please contact your invigilator to be seated.");
                    return;
                }
                seat = reserved;
            } else {
                seat = await AssessSeatSheetService.NextFreeSlotAsync(
                    _db, sitting, candidate?.Id, baseline, AssessSeatSheetService.TakenSeats(sitting), ct)
                    ?? throw new InvalidOperationException($"No free slot on sheet {sheet.SheetNumber}.");
            }

            var code = AssessAttemptService.NewAttemptCode();
            // Re-entry keeps the original opening time, so coming back does not restart the
            // attempt's clock.
            var opensAt = attempt?.OpensAt ?? attempt?.StartedAt ?? now2;
            var closesAt = AssessAttemptService.AttemptClosesAtFor(sitting, opensAt);

            attempt ??= new AssessAttempt {
                SittingId = sitting.Id, CandidateId = candidate?.Id,
                StudentId = student?.Id, StartedAt = now2,
            };
            attempt.AttemptCode = code;
            attempt.SharedCode = shared;
            attempt.EnteredCode = entry;
            attempt.SeatNumber = seat;
            attempt.OpensAt = opensAt;
            attempt.ClosesAt = closesAt;
            attempt.Sheet = sheet;

            // An empty Id means the attempt was created above and is not yet tracked.
            if (attempt.Id == Guid.Empty) _db.AssessAttempts.Add(attempt);
            await _db.SaveChangesAsync(ct);

            // The sheet is published only when FirmSeatsAsync returns true.
            if (await AssessSeatSheetService.FirmSeatsAsync(
                    _db, sitting.PaperId, [attempt.Id], ct))
                await AssessSeatSheetService.PublishAsync(_db, sitting.PaperId, ct);

            outcome = SitOutcome<SitEnterResultDto>.Success(
                await IssueTokenAsync(attempt, request.TabId, ct));
        }, cancellationToken);

        return outcome;
    }
}
