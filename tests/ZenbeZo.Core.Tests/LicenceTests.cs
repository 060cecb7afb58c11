/*
 * Tests licence evaluation. Without a licence, a trial counted from the setup time runs for the
 * given number of days and then turns read-only. Setting the clock back behind the last-use
 * high-water mark also forces read-only. A licence whose signature the built-in public key does
 * not verify is Invalid and cannot write.
 */
using System.Text;
using RalleTo.Application.LiteLicences;
using ZenbeZo.Core.Licensing;

namespace ZenbeZo.Core.Tests;

public class LicenceTests
{
    /// <summary>
    /// A fixed setup time keeps the day counts in the cases exact.
    /// </summary>
    private static readonly DateTimeOffset Start = new(2026, 3, 1, 8, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Worked cases for a 30-day trial. At day 10, 20 days are left. At day 29.9 the remaining 0.1
    /// day counts as 1. From day 30, writing stops. At day 5 with last use at day 7, the clock is
    /// two days behind, which is past the one-day allowance. Half a day behind keeps the trial,
    /// with 25 days left.
    /// </summary>
    [Theory]
    [InlineData(10, 0, LicenceState.Trial, true, 20)]
    [InlineData(29.9, 0, LicenceState.Trial, true, 1)]
    [InlineData(30, 0, LicenceState.ReadOnly, false, null)]
    [InlineData(45, 0, LicenceState.ReadOnly, false, null)]
    // The clock set back more than a day behind the last use: read-only, even inside the trial.
    [InlineData(5, 7, LicenceState.ReadOnly, false, null)]
    [InlineData(5, 5.5, LicenceState.Trial, true, 25)]
    public void Without_a_licence_the_trial_runs_then_turns_read_only(double daysIn, double lastUsedDay, LicenceState state, bool canWrite, int? daysLeft)
    {
        var now = Start.AddDays(daysIn);
        // A lastUsedDay of 0 means there was no earlier use, so the high-water mark is simply now.
        var highWater = lastUsedDay > 0 ? Start.AddDays(lastUsedDay) : now;

        var status = LicenceEvaluator.Evaluate(new LicenceInputs(null, false, Guid.NewGuid(), Start, highWater, now, 30, "unused"));

        Assert.Equal(state, status.State);
        Assert.Equal(canWrite, status.CanWrite);
        Assert.Equal(daysLeft, status.DaysLeft);
    }

    [Fact]
    public void Before_setup_nothing_has_started()
    {
        // With neither a setup time nor a high-water mark, the state is NotSetUp.
        var status = LicenceEvaluator.Evaluate(new LicenceInputs(null, false, Guid.NewGuid(), null, null, Start, 30, "unused"));

        Assert.Equal(LicenceState.NotSetUp, status.State);
    }

    [Fact]
    public void A_licence_the_built_in_public_key_does_not_verify_is_invalid()
    {
        using var store = new LiteStore();
        var licences = new LicenceStore(store.Paths, store.Machine);
        var installation = licences.Load().InstallationId;
        var claims = new LiteLicenceClaims
        {
            InstallationId = installation, SchoolName = "Akwaaba Basic School",
            ValidUntil = Start.AddYears(1), CheckInBy = Start.AddDays(60), GraceDays = 14,
        };
        // Well formed, signed by no key this install trusts.
        var forged = Base64Url(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(claims, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)))
            + "." + Base64Url(new byte[64]);
        // Writing the forged token into the licence file lets the service read it when it
        // evaluates.
        licences.Save(f => f.Licence = forged);

        // NeverCalled throws if evaluation tries to reach the licence server. The fixed clock pins
        // now to one day after setup.
        var service = new LicenceService(licences, new NeverCalled(), new FixedClock(Start.AddDays(1)));
        var status = service.Evaluate(Start, Start);

        Assert.Equal(LicenceState.Invalid, status.State);
        Assert.False(status.CanWrite);
    }

    /// <summary>
    /// Base64url form: standard Base64 with the padding trimmed and + and / swapped for - and _.
    /// </summary>
    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// A TimeProvider that returns the same instant on every call.
    /// </summary>
    private sealed class FixedClock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    private sealed class NeverCalled : ILicenceClient
    {
        public Task<LicenceClientResult> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken) => throw new InvalidOperationException();
        public Task<LicenceClientResult> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken) => throw new InvalidOperationException();
    }
}
