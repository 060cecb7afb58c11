/*
 * Admits a person to an assessment sitting and hands back a session token for an attempt.
 * EnterAsync loads the sitting, works out its status from the open and close times at one fixed
 * instant, and asks IdentifyAsync who is entering, which also counts wrong guesses for each
 * connection. An already submitted or still running attempt gets a fresh token; otherwise the
 * details are checked, a question sample is drawn and a new attempt is built. The order matters:
 * submitted attempts are answered before the schedule checks, so results stay reachable after the
 * sitting closes.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService {
    public async Task<SitOutcome<SitEnterResultDto>> EnterAsync(
        SitRef reference, SitEnterRequest request, string? ipAddress, CancellationToken cancellationToken = default) {
        var sitting = await FindSittingAsync(reference, track: true, cancellationToken);
        if (sitting is null || sitting.Status == AssessSittingStatus.Draft)
            return SitOutcome<SitEnterResultDto>.Fail(404, "This sitting is not available. Check the address, or ask the person who shared it.");

        // One instant is used for the status check, StartedAt and the deadline, so they cannot
        // disagree across a clock tick.
        var now = DateTimeOffset.UtcNow;
        var status = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, now);

        var (candidate, student, attempt, refused) = await IdentifyAsync(
            sitting, request.Code, request.AdmissionNumber, request.DateOfBirth, ipAddress, cancellationToken);
        if (refused is not null)
            return SitOutcome<SitEnterResultDto>.Fail(refused.Value.Status, refused.Value.Error);

        // This comes before the Scheduled and Closed checks on purpose, so someone who has
        // submitted can still get back in after closing.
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

        // An unsubmitted attempt is resumed rather than replaced, so a reload or second tab keeps
        // the same questions and deadline.
        if (attempt is not null)
            return SitOutcome<SitEnterResultDto>.Success(
                await IssueTokenAsync(attempt, request.TabId, cancellationToken));

        var identity = await CheckDetailsAsync(sitting, request, candidate, student, cancellationToken);
        if (identity.Error is { } reason)
            return SitOutcome<SitEnterResultDto>.Fail(400, reason);

        var candidateId = candidate?.Id;
        var studentId = student?.Id;

        // Seat-code entrants already hold a reserved seat, so only shared-code, open and student
        // entrants are checked against the room and may take a pack seat.
        if (candidateId is null) {
            var blocked = await CheckRoomAsync(sitting, cancellationToken);
            if (blocked is not null) return SitOutcome<SitEnterResultDto>.Fail(409, blocked);

            await TakePackSeatIfNeededAsync(sitting, cancellationToken);
        }

        if (candidate is not null) {
            // Complete a missing name or email on the register from the identity given for this sit.
            if (string.IsNullOrWhiteSpace(candidate.Name) && identity.Name is not null) candidate.Name = identity.Name;
            if (string.IsNullOrWhiteSpace(candidate.Email) && identity.Email is not null) candidate.Email = identity.Email;
        }

        // Category is projected as an empty string when null, so Draw never sees a null category.
        var all = await _db.AssessQuestions.AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId)
            .Select(q => new DrawCandidate(q.Id, q.Marks, q.SortOrder, q.Category ?? string.Empty, q.GroupId))
            .ToListAsync(cancellationToken);
        var drawn = Draw(sitting, all);
        // Stored null when the sample was the whole paper.
        var subset = drawn.Count < all.Count ? drawn.Select(q => q.Id).ToArray() : null;

        attempt = new AssessAttempt {
            SittingId = sitting.Id,
            CandidateId = candidateId,
            StudentId = studentId,
            Name = identity.Name,
            Email = identity.Email,
            StartedAt = now,
            DeadlineAt = DeadlineFor(sitting, now),
            MaxScore = drawn.Sum(q => q.Marks),
            QuestionIds = subset,
            IpAddress = ipAddress,
        };
        // SortOrder starts at 0 and follows the order of identity.Details.
        var i = 0;
        foreach (var d in identity.Details)
            attempt.Details.Add(new AssessAttemptDetail { SortOrder = i++, Label = d.Label, Value = d.Value });

        _db.AssessAttempts.Add(attempt);
        // IssueTokenAsync saves the new attempt with its token's hash, so the plain token in the
        // response is the one copy the candidate gets.
        return SitOutcome<SitEnterResultDto>.Success(await IssueTokenAsync(attempt, request.TabId, cancellationToken));
    }

    /// <summary>
    /// Finds who is at the door by the sitting's access mode: the seat holder for a seat code, the
    /// student for a school sitting, nobody in particular for a shared code or an open sitting.
    /// A wrong code or identity counts against this connection's guesses.
    /// </summary>
    private async Task<(AssessCandidate? Candidate, Student? Student, AssessAttempt? Attempt, (int Status, string Error)? Refused)> IdentifyAsync(
        AssessSitting sitting, string? enteredCode, string? admissionNumber, DateOnly? dateOfBirth, string? ipAddress,
        CancellationToken cancellationToken) {
        AssessCandidate? candidate = null;
        Student? student = null;
        AssessAttempt? attempt = null;

        // The guess limit is checked before any lookup, so even an open sitting refuses a
        // connection that has made too many wrong guesses.
        if (await TurnedAwayAsync(sitting, ipAddress))
            return (null, null, null, (429, TooManyGuesses));

        switch (sitting.AccessMode) {
            case AssessAccessMode.SeatCodes: {
                // The code is a lookup key, even for a named seat. Every failure means
                // the same thing.
                var code = AssessCodes.Normalise(enteredCode, sitting.CodeStyle);
                // A code with the wrong length or style never reaches the database. A revoked seat
                // is treated like an unknown code.
                candidate = AssessCodes.IsValid(code, sitting.CodeLength, sitting.CodeStyle)
                    ? await _db.AssessCandidates.FirstOrDefaultAsync(
                        c => c.SittingId == sitting.Id && c.SeatCode == code && !c.IsRevoked, cancellationToken)
                    : null;
                if (candidate is null) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return (null, null, null, (403, CodeFailed));
                }
                // Voided attempts are skipped, so a seat whose attempt was voided starts a fresh
                // one.
                attempt = await _db.AssessAttempts.FirstOrDefaultAsync(
                    a => a.CandidateId == candidate.Id && !a.IsVoided, cancellationToken);
                break;
            }
            case AssessAccessMode.SharedCode:
                // With no shared code stored, every entry is refused. The stored code must already
                // be in normalised form to match.
                if (string.IsNullOrEmpty(sitting.SharedCode)
                    || AssessCodes.Normalise(enteredCode, sitting.CodeStyle) != sitting.SharedCode) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return (null, null, null, (403, CodeFailed));
                }
                break;
            // No attempt is looked up here, so each entry to an open sitting creates a new
            // attempt.
            case AssessAccessMode.Open:
                break;
            // Every mode not named above takes the student path.
            default: {
                var admission = (admissionNumber ?? string.Empty).Trim();
                // The identity check needs the school from the organisation that owns the
                // sitting.
                var schoolId = await _db.AssessOrganizations
                    .AsNoTracking()
                    .Where(o => o.Id == sitting.OrganizationId)
                    .Select(o => o.SchoolId)
                    .FirstOrDefaultAsync(cancellationToken);
                // Missing input is refused without counting as a wrong guess.
                if (schoolId is null || admission.Length == 0 || dateOfBirth is null)
                    return (null, null, null, (403, "Enter your admission number and date of birth."));

                // Both sides are lowercased, so admission numbers match without regard to case,
                // and only active students can match.
                var lower = admission.ToLower();
                var dob = dateOfBirth.Value;
                student = await _db.Students.FirstOrDefaultAsync(
                    s => s.SchoolId == schoolId && s.AdmissionNumber.ToLower() == lower
                        && s.Status == StudentStatus.Active, cancellationToken);
                // Only the date part of the stored birth date is compared.
                if (student is null || DateOnly.FromDateTime(student.DateOfBirth) != dob) {
                    await WrongGuessAsync(sitting, ipAddress);
                    return (null, null, null, (403, "We could not find a student with those details. Check them and try again."));
                }
                // A class mismatch is refused but not counted as a wrong guess, since the identity
                // itself was correct.
                if (sitting.SchoolClassId is { } classId && student.CurrentClassId != classId)
                    return (null, null, null, (403, "This sitting is for a particular class, and your record is not in it. Check with whoever set the sitting."));
                attempt = await _db.AssessAttempts.FirstOrDefaultAsync(
                    a => a.SittingId == sitting.Id && a.StudentId == student.Id && !a.IsVoided, cancellationToken);
                break;
            }
        }

        return (candidate, student, attempt, null);
    }
}
