/*
 * Turns stored licence facts and the current time into a status record giving the state, whether
 * editing is allowed and a user message. Evaluate works through fixed checks in order: with no
 * licence it reports not set up or trial; with one it verifies the token against the public key,
 * then checks the installation binding, revocation, clock rollback and finally the end and
 * check-in deadlines with grace days. The local Build helper fills the shared fields and derives
 * CanWrite from the state. DaysUntil rounds remaining time up to whole days, never below zero.
 */
using RalleTo.Application.LiteLicences;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenbeZo.Core.Licensing;

/// <param name="DaysLeft">Whole days of trial/licence left.</param>
/// <param name="CheckInDue">Set when the computer has gone too long without checking in.</param>
public sealed record LicenceStatus(
    LicenceState State,
    bool CanWrite,
    string Message,
    int? DaysLeft,
    string? SchoolName,
    string? CustomerName,
    DateTimeOffset? ValidUntil,
    bool CheckInDue,
    Guid InstallationId,
    int TrialDays);

/// <summary>
/// The decision inputs.
/// </summary>
public sealed record LicenceInputs(
    string? Licence,
    bool Revoked,
    Guid InstallationId,
    DateTimeOffset? FirstRunAt,
    DateTimeOffset? HighWaterMark,
    DateTimeOffset Now,
    int TrialDays,
    string PublicKey);

/// <summary>
/// Decides what the desktop may do. Pure: no I/O, so the whole licence
/// policy is unit testable.
/// </summary>
public static class LicenceEvaluator
{
    /// <summary>Days before expiry at which the licence counts as expiring.</summary>
    public const int ExpiringDays = 30;

    public static LicenceStatus Evaluate(LicenceInputs i)
    {
        // Allows one day of slack: with a high-water mark of 10 June 12:00, a Now of 9 June 13:00
        // passes, but 9 June 11:00 counts as moved. A null mark never counts as moved.
        var clockMoved = i.HighWaterMark is { } hw && i.Now < hw.AddDays(-1);

        if (string.IsNullOrWhiteSpace(i.Licence))
        {
            // With no recorded first run, the trial clock has not started, so editing stays
            // allowed and no days are counted.
            if (i.FirstRunAt is not { } startedAt)
            {
                return new LicenceStatus(
                    State: LicenceState.NotSetUp,
                    CanWrite: true,
                    Message: "ZenbeZo is not set up on this computer yet.",
                    DaysLeft: null,
                    SchoolName: null,
                    CustomerName: null,
                    ValidUntil: null,
                    CheckInDue: false,
                    InstallationId: i.InstallationId,
                    TrialDays: i.TrialDays);
            }

            // Checked before trial expiry, so rolling the clock back cannot stretch the trial.
            if (clockMoved)
            {
                return Build(LicenceState.ReadOnly,
                    "The computer's date and time are earlier than the last time ZenbeZo was used. Set the correct date and time to continue editing.");
            }

            var trialEnds = startedAt.AddDays(i.TrialDays);
            // The trial ends at exactly start plus TrialDays: a start on day 0 with 14 days is
            // read-only from day 14 onward.
            if (i.Now >= trialEnds)
            {
                return Build(LicenceState.ReadOnly,
                    "Your free trial has ended. You can still view, print and export your records. Enter a licence key to keep editing.");
            }

            // Now is before trialEnds here, so this is at least 1; 2.5 days left shows as 3.
            var trialLeft = DaysUntil(i.Now, trialEnds);
            return Build(LicenceState.Trial,
                $"Free trial: {trialLeft} day{(trialLeft == 1 ? "" : "s")} left.", daysLeft: trialLeft);
        }

        // No claims are passed, so the status carries no school or customer name.
        if (!LiteLicenceToken.TryVerify(i.Licence, i.PublicKey, out var claims))
        {
            return Build(LicenceState.Invalid,
                "This licence could not be checked. Enter your licence key again to activate this computer.");
        }

        // A validly signed token still fails if it names another installation.
        if (claims.InstallationId != i.InstallationId)
        {
            return Build(LicenceState.Invalid,
                "This licence was issued to a different computer. Enter your licence key to activate this one.",
                claims);
        }

        // Revocation wins over the clock and date checks below.
        if (i.Revoked)
        {
            return Build(LicenceState.ReadOnly,
                "This licence has been withdrawn. You can still view, print and export your records. Please contact Renvovex.",
                claims);
        }

        if (clockMoved)
        {
            return Build(LicenceState.ReadOnly,
                "The computer's date and time are earlier than the last time ZenbeZo was used. Set the correct date and time to continue editing.",
                claims);
        }

        // A negative GraceDays is treated as zero.
        var grace = Math.Max(0, claims.GraceDays);

        var pastEnd = i.Now >= claims.ValidUntil;
        var pastCheckIn = i.Now >= claims.CheckInBy;

        // && binds tighter than ||, so either deadline plus grace is enough: with ValidUntil on
        // day 100 and 7 grace days, day 107 is read-only.
        if (pastEnd && i.Now >= claims.ValidUntil.AddDays(grace)
            || pastCheckIn && i.Now >= claims.CheckInBy.AddDays(grace))
        {
            // The ended-licence wording wins whenever pastEnd, even if the check-in deadline
            // caused the lockout.
            var reason = pastEnd
                ? "Your licence has ended."
                : "This computer has not checked in with Renvovex for too long.";

            return Build(LicenceState.ReadOnly,
                $"{reason} You can still view, print and export your records. Renew or go online to keep editing.",
                claims,
                checkInDue: pastCheckIn);
        }

        if (pastEnd)
        {
            // With ValidUntil on day 100, 7 grace days and Now on day 103.5, this gives 4.
            var renewBy = DaysUntil(i.Now, claims.ValidUntil.AddDays(grace));
            return Build(LicenceState.GracePeriod,
                $"Your licence has ended. Renew within {renewBy} day{(renewBy == 1 ? "" : "s")} to keep editing.",
                claims,
                checkInDue: pastCheckIn);
        }

        // The licence is still within its term here, but check-in is overdue and grace is running.
        if (pastCheckIn)
        {
            var goOnlineIn = DaysUntil(i.Now, claims.CheckInBy.AddDays(grace));
            return Build(LicenceState.GracePeriod,
                $"Please connect this computer to the internet so ZenbeZo can check in. Editing stops in {goOnlineIn} day{(goOnlineIn == 1 ? "" : "s")} if it does not.",
                claims,
                checkInDue: true);
        }

        var left = DaysUntil(i.Now, claims.ValidUntil);
        // More than 30 whole days left is Active; from 30 down to 1 it is Expiring.
        if (left > ExpiringDays)
        {
            return Build(LicenceState.Active, "Licensed.", claims, daysLeft: left);
        }

        return Build(LicenceState.Expiring,
            $"Your licence ends in {left} day{(left == 1 ? "" : "s")}. Renew at renewals.example to keep editing.",
            claims,
            daysLeft: left);

        // Captures i, so every status carries the installation id and trial length; CanWrite is
        // true only for Trial, Active, Expiring and GracePeriod.
        LicenceStatus Build(
            LicenceState state,
            string message,
            LiteLicenceClaims? c = null,
            bool checkInDue = false,
            int? daysLeft = null) =>
            new(
                State: state,
                CanWrite: state is LicenceState.Trial or LicenceState.Active or LicenceState.Expiring or LicenceState.GracePeriod,
                Message: message,
                DaysLeft: daysLeft,
                SchoolName: c?.SchoolName,
                CustomerName: c?.CustomerName,
                ValidUntil: c?.ValidUntil,
                CheckInDue: checkInDue,
                InstallationId: i.InstallationId,
                TrialDays: i.TrialDays);
    }

    /// <summary>
    /// Rounds up, so any part of a day counts as a whole day; an end already passed gives 0 instead
    /// of a negative count.
    /// </summary>
    private static int DaysUntil(DateTimeOffset now, DateTimeOffset end) =>
        Math.Max(0, (int)Math.Ceiling((end - now).TotalDays));
}
