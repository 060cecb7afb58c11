using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RennoRex.Caching;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;
using Calsario.Paystack;
using Calsario.Paystack.Miscellaneous.Models;
using System.Net.Http.Headers;
using System.Text.Json;

namespace RennoRex.Jobs;

/// <summary>
/// Re-computes the status of the health-backed status-page
/// components (database / cache / queue-worker keys), stamping each one's
/// <c>ComputedStatus</c> / <c>ComputedStatusUpdatedAt</c>. Components without a
/// computed key are never touched. When anything was updated, the public
/// status-page read model is invalidated.
///
/// <para>App / worker components are classified from ground truth, not
/// <see cref="HealthReport"/> entry names (which aren't per-project-keyed):
/// <c>db-health</c>/<c>redis-ping</c> reuse the health-check
/// entries, a <c>worker:{WorkerName}</c> key reads its <see cref="WorkerRun"/>
/// row, and external-dependency keys run their own lightweight
/// reachability ping (<c>paystack-ping</c> / <c>hubtel-ping</c> /
/// <c>resend-ping</c> / <c>arkesel-ping</c>).</para>
/// </summary>
public class StatusPageEvaluatorJob
{
    public const string WorkerName = "StatusPageEvaluator";

    /// <summary>Default tolerance for a worker whose component leaves
    /// <c>StaleAfterMinutes</c> null or non-positive—six hours.</summary>
    private static readonly TimeSpan DefaultWorkerStaleAfter = TimeSpan.FromHours(6);

    /// <summary>Anti-spam window for an automated "status down" alert: a sustained outage
    /// of a component re-evaluates on every run while still down, so alert at
    /// most once per component per this window while it has not recovered.</summary>
    private static readonly TimeSpan DownAlertCooldown = TimeSpan.FromMinutes(30);

    /// <summary>Ground-truth computed-status keys that run their own lightweight
    /// outbound reachability ping in <see cref="ResolveProviderPingAsync"/> rather
    /// than reusing the <see cref="HealthReport"/>—keep this in sync with that
    /// switch's <c>*-ping</c> cases.</summary>
    private static readonly string[] HttpPingKeys =
    [
        "paystack-ping", "hubtel-ping", "resend-ping", "arkesel-ping", "desk-ping", "portal-ping",
    ];

    /// <summary>
    /// Outcome of an external-dependency ping, mapped to a
    /// <see cref="StatusComponentStatus"/> by <see cref="ResolveProviderPingAsync"/>.
    /// </summary>
    private enum ExternalPingOutcome
    {
        Reachable,
        ServerError,
        Unreachable,
        NotConfigured,
    }

    private readonly IApplicationDbContext _db;
    private readonly HealthCheckService _healthChecks;
    private readonly IPublicStatusCache _cache;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly Calsario.Paystack.IPaystackClient _paystack;
    private readonly IAppInformationService _appInfo;
    private readonly PaystackSettings _paystackSettings;
    private readonly HubtelSettings _hubtelSettings;
    private readonly ResendSettings _resendSettings;
    private readonly IPlatformSmsService _sms;
    private readonly IEmailSender _email;
    private readonly IPlatformNotifier _notifier;
    private readonly IConfiguration _configuration;
    private readonly ILogger<StatusPageEvaluatorJob> _logger;

    public StatusPageEvaluatorJob(
        IApplicationDbContext db,
        HealthCheckService healthChecks,
        IPublicStatusCache cache,
        IHttpClientFactory httpClientFactory,
        Calsario.Paystack.IPaystackClient paystack,
        IAppInformationService appInfo,
        IOptions<PaystackSettings> paystackSettings,
        IOptions<HubtelSettings> hubtelSettings,
        IOptions<ResendSettings> resendSettings,
        IPlatformSmsService sms,
        IEmailSender email,
        IPlatformNotifier notifier,
        IConfiguration configuration,
        ILogger<StatusPageEvaluatorJob> logger)
    {
        _db = db;
        _healthChecks = healthChecks;
        _cache = cache;
        _httpClientFactory = httpClientFactory;
        _paystack = paystack;
        _appInfo = appInfo;
        _paystackSettings = paystackSettings.Value;
        _hubtelSettings = hubtelSettings.Value;
        _resendSettings = resendSettings.Value;
        _sms = sms;
        _email = email;
        _notifier = notifier;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            await EvaluateAsync(cancellationToken);
            await WorkerHealthRecorder.RecordAsync(_db, WorkerName, succeeded: true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Status page evaluator run failed.");
            await WorkerHealthRecorder.RecordAsync(
                _db,
                WorkerName,
                succeeded: false,
                error: ex.Message,
                cancellationToken: cancellationToken);
            throw;
        }
    }

    private async Task EvaluateAsync(CancellationToken cancellationToken)
    {
        var components = await _db.StatusPageComponents
            .Where(c => c.IsActive)
            .ToListAsync(cancellationToken);

        if (components.Count == 0)
        {
            return;
        }

        // Snapshot each component's effective status BEFORE re-computation so the status can
        // change-detect: an automated "component down" alert fires only when a
        // component *transitions* into a down state, never on stamping an already-down one.
        var now = DateTimeOffset.UtcNow;
        // Captured before any stamping: EffectiveStatus reads the computed status for keyed
        // components, so reading it after UpdateComputedStatusesAsync would make every transition
        // look like no change and no alert would fire.
        var statusBefore = components.ToDictionary(c => c.Id, c => c.EffectiveStatus);

        var updated = await UpdateComputedStatusesAsync(components, now, cancellationToken);
        await RecordDailyUptimeSamplesAsync(components, now, cancellationToken);

        // One save covers both the computed-status stamps and the uptime counters; alerts run only
        // after it, so a notification failure can never roll back or block the persisted status.
        await _db.SaveChangesAsync(cancellationToken);

        if (updated)
        {
            // Automatic changes surface on the public page within the cache window.
            await _cache.InvalidateAsync(cancellationToken);
        }

        // Runs after the cache invalidation so the public page already shows the new status by the
        // time the admin is alerted about it.
        await AlertOnStatusTransitionsAsync(components, statusBefore, now, cancellationToken);
    }

    /// <summary>
    /// A status the platform itself treats as "down" for change-detection purposes: partial
    /// or major outage, not a merely degraded metric. Used to fire one alert when a
    /// component *becomes* down (the recovery alert mirrors it on the way back up).
    /// </summary>
    private static bool IsDown(StatusComponentStatus status) =>
        status is StatusComponentStatus.PartialOutage or StatusComponentStatus.MajorOutage;

    private static string StatusLabel(StatusComponentStatus status) => status switch
    {
        StatusComponentStatus.PartialOutage => "partially down",
        StatusComponentStatus.MajorOutage => "down",
        StatusComponentStatus.DegradedPerformance => "degraded",
        StatusComponentStatus.Maintenance => "under maintenance",
        _ => "operational",
    };

    /// <summary>
    /// Raise an in-app + email alert for every component that *becomes* down (and one when it
    /// recovers), so the platform learns a service is broken before a school reports
    /// it. Anti-spam: the down-alert fires only on the transition itself and is then deduped by
    /// <see cref="DownAlertCooldown"/> while the component stays down; the recovery alert
    /// fires once when it comes back. SMS is reserved for an
    /// actually-down signal, never a mere degradation. Every path is best-effort and never
    /// masks the persisted status update—a notification failure is logged and skipped.
    /// </summary>
    private async Task AlertOnStatusTransitionsAsync(
        IReadOnlyList<StatusPageComponent> components,
        IReadOnlyDictionary<Guid, StatusComponentStatus> statusBefore,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        foreach (var component in components)
        {
            // Only components captured in the snapshot are compared; with the same list used for
            // both, every active component is found here.
            if (!statusBefore.TryGetValue(component.Id, out var before))
            {
                continue;
            }

            var after = component.EffectiveStatus;
            // Moving between PartiallyDown and Down counts as neither went-down nor recovered, so
            // a worsening outage raises no second alert; a change between Operational and
            // DegradedPerformance raises none either.
            var wentDown = !IsDown(before) && IsDown(after);
            var recovered = IsDown(before) && !IsDown(after);
            if (!wentDown && !recovered)
            {
                continue;
            }

            try
            {
                if (wentDown)
                {
                    // A component that flaps down, up and down again within 30 minutes is alerted
                    // once; e.g. down at 10:00 and again at 10:20 gives a cutoff of 09:50, the
                    // 10:00 "status.down" row matches and the second alert is skipped. Recovery
                    // alerts are not deduped.
                    var cutoff = now - DownAlertCooldown;
                    var alreadyAlerted = await _db.PlatformNotifications.AnyAsync(
                        n => n.Kind == "status.down"
                             && n.RelatedEntityId == component.Id
                             && n.CreatedAt >= cutoff,
                        cancellationToken);
                    if (alreadyAlerted)
                    {
                        // Skips to the next component; this continue sits inside the try, so it
                        // leaves the whole iteration and the alert is not sent.
                        continue;
                    }
                }

                await SendStatusAlertAsync(component, after, recovered, cancellationToken);
            }
            catch (Exception ex)
            {
                // Swallowed per component so one failed channel cannot stop alerts for the rest of
                // the list, nor fail the job after the status was saved.
                _logger.LogError(ex,
                    "Failed to send the status alert for component {Component}.", component.Name);
            }
        }
    }

    /// <summary>
    /// Fan one status transition out to the channels the dispatch uses: the in-app notification,
    /// a direct SMS to the platform-admin phone for a downed service, and an email
    /// to the platform-admin inbox. Reuses the existing <see cref="IPlatformSmsService"/>,
    /// <see cref="IEmailSender"/>, and <see cref="IPlatformNotifier"/>.
    /// </summary>
    private async Task SendStatusAlertAsync(
        StatusPageComponent component,
        StatusComponentStatus status,
        bool recovered,
        CancellationToken cancellationToken)
    {
        var label = StatusLabel(status);
        var title = recovered ? $"{component.Name} has recovered" : $"{component.Name} is {label}";
        var body = recovered
            ? $"{component.Name} is now {label}."
            : $"The automated checks report {component.Name} as {label}.";

        // The in-app notification goes first and is always sent; if it throws, the SMS and email
        // for this transition are skipped by the caller's catch.
        await _notifier.NotifyAsync(
            recovered ? "status.recovered" : "status.down",
            title,
            body,
            relatedEntityId: component.Id,
            cancellationToken: cancellationToken);

        var adminEmail = _configuration["RenvovexDev:PlatformAdminEmail"];
        var adminPhone = _configuration["RenvovexDev:PlatformAdminPhone"];

        // SMS only for an actually-down signal—a degrade or a recovery is visible on the status
        // page / admin dashboard; hitting the wallet for every dip would just train the
        // platform admin to ignore the alerts.
        if (!recovered && !string.IsNullOrWhiteSpace(adminPhone))
        {
            await _sms.SendAsync(
                schoolId: null,
                phone: [adminPhone],
                message: $"Renvovex alert: {component.Name} is {label}. Check the platform status page.",
                messageType: "Platform Service Down Alert",
                cancellationToken: cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(adminEmail))
        {
            await _email.SendAsync(
                adminEmail,
                "Platform Admin",
                recovered
                    ? $"Recovered: {component.Name}"
                    : $"Down: {component.Name}",
                PlatformEmails.ServiceStatusAlertHtml(component.Name, label, recovered),
                cancellationToken,
                attachments: null);
        }
    }

    /// <summary>
    /// Resolves <see cref="StatusPageComponent.ComputedStatus"/> for each component with a
    /// <see cref="StatusPageComponent.ComputedStatusKey"/>. Returns <c>true</c> when at
    /// least one status was set or changed. Individual resolve failures leave the previous
    /// status untouched (best-effort).
    /// </summary>
    private async Task<bool> UpdateComputedStatusesAsync(
        IReadOnlyList<StatusPageComponent> components,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        // Unkeyed components keep their manual status and are never stamped, but they still get
        // uptime samples from their effective status.
        var keyedComponents = components.Where(c => c.ComputedStatusKey is not null).ToList();
        if (keyedComponents.Count == 0)
        {
            return false;
        }

        // The health report is computed once per run and shared by every db-health and redis-ping
        // component.
        var healthReport = await _healthChecks.CheckHealthAsync(cancellationToken);

        // Ground truth for app/worker components: each worker's own last-run row,
        // resolved once per tick (a single read) rather than per component.
        var workerRunsByName = await _db.WorkerRuns
            .AsNoTracking()
            .ToDictionaryAsync(w => w.WorkerName, StringComparer.OrdinalIgnoreCase, cancellationToken);

        // External-dependency keys need their own outbound ping (not the health
        // report): resolve the DISTINCT provider-ping keys, one
        // lightweight call per dependency, all done once per tick.
        var providerPingKeys = keyedComponents
            .Select(c => c.ComputedStatusKey!)
            .Where(key => HttpPingKeys.Contains(key, StringComparer.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        // Sequential awaits, one ping per dependency.
        var pingResults = new Dictionary<string, StatusComponentStatus?>(StringComparer.OrdinalIgnoreCase);
        foreach (var key in providerPingKeys)
        {
            // A null result (not configured) is still stored, so ResolveStatus finds the key and
            // returns null rather than falling through to the worker branch.
            pingResults[key] = await ResolveProviderPingAsync(key, cancellationToken);
        }

        var changed = false;

        foreach (var component in keyedComponents)
        {
            var status = ResolveStatus(component, healthReport, workerRunsByName, pingResults, now);
            if (status is null)
            {
                continue;
            }

            // Stamped even when the value is unchanged, so ComputedStatusUpdatedAt records when it
            // was last confirmed and any resolved status makes the run invalidate the cache.
            component.ComputedStatus = status.Value;
            component.ComputedStatusUpdatedAt = now;
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Records today's sample for every active component from its *effective* status (computed
    /// where keyed, manual otherwise). One row per (component, UTC day), upserted: the first
    /// evaluation of the day creates it, later evaluations bump the sample counters. Runs inside
    /// the evaluation's save; counters are additive, so the subsequent SaveChangesAsync persists
    /// them whether the row is new or pre-existing.
    /// </summary>
    private async Task RecordDailyUptimeSamplesAsync(
        IReadOnlyList<StatusPageComponent> components,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        // The day boundary is UTC, so samples after midnight UTC start a new row regardless of the
        // server's time zone.
        var today = DateOnly.FromDateTime(now.UtcDateTime);
        // Loaded in one query for all components instead of one lookup per component.
        var componentIds = components.Select(c => c.Id).ToList();
        var existing = await _db.StatusComponentDailyUptimes
            .Where(u => u.Date == today && componentIds.Contains(u.StatusPageComponentId))
            .ToDictionaryAsync(u => u.StatusPageComponentId, cancellationToken);

        foreach (var component in components)
        {
            if (!existing.TryGetValue(component.Id, out var sample))
            {
                sample = new StatusComponentDailyUptime
                {
                    StatusPageComponentId = component.Id,
                    Date = today,
                };
                _db.StatusComponentDailyUptimes.Add(sample);
            }

            // TotalSamples always grows, while a status outside the listed cases bumps no bucket,
            // so buckets can sum to less than the total.
            sample.TotalSamples++;
            switch (component.EffectiveStatus)
            {
                case StatusComponentStatus.Operational:
                    sample.OperationalSamples++;
                    break;
                case StatusComponentStatus.DegradedPerformance:
                    sample.DegradedPerformanceSamples++;
                    break;
                case StatusComponentStatus.PartialOutage:
                    sample.PartialOutageSamples++;
                    break;
                case StatusComponentStatus.MajorOutage:
                    sample.MajorOutageSamples++;
                    break;
                case StatusComponentStatus.Maintenance:
                    sample.MaintenanceSamples++;
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a component's ground-truth signal—a <c>HealthReport</c> entry, its
    /// <see cref="WorkerRun"/> row, or a precomputed external-dependency ping—to a
    /// <see cref="StatusComponentStatus"/>. Returns <c>null</c> for an unrecognized
    /// key, preserving the prior status.
    /// </summary>
    private static StatusComponentStatus? ResolveStatus(
        StatusPageComponent component,
        HealthReport healthReport,
        IReadOnlyDictionary<string, WorkerRun> workerRuns,
        IReadOnlyDictionary<string, StatusComponentStatus?> pingResults,
        DateTimeOffset now)
    {
        var key = component.ComputedStatusKey!;

        if (string.Equals(key, "db-health", StringComparison.OrdinalIgnoreCase))
        {
            // Health-check entry names "database" and "redis" must match the names registered with
            // the health-check service; a missing entry returns null and keeps the previous
            // status.
            return healthReport.Entries.TryGetValue("database", out var entry)
                ? FromHealthStatus(entry.Status)
                : null;
        }

        if (string.Equals(key, "redis-ping", StringComparison.OrdinalIgnoreCase))
        {
            return healthReport.Entries.TryGetValue("redis", out var entry)
                ? FromHealthStatus(entry.Status)
                : null;
        }

        // Checked before the worker prefix, so a ping key always wins over any other
        // interpretation.
        if (pingResults.TryGetValue(key, out var providerPing))
        {
            return providerPing;
        }

        if (key.StartsWith("worker:", StringComparison.OrdinalIgnoreCase))
        {
            var workerName = key["worker:".Length..];

            // Never recorded any run: the worker is treated as down.
            if (!workerRuns.TryGetValue(workerName, out var workerRun))
            {
                // A worker with no row at all is Down, which outranks a failed last run
                // (PartiallyDown) and a stale one (DegradedPerformance).
                return StatusComponentStatus.MajorOutage;
            }

            if (!workerRun.LastRunSucceeded)
            {
                return StatusComponentStatus.PartialOutage;
            }

            // StaleAfterMinutes of null, 0 or negative all fall back to six hours; e.g. 15 means a
            // successful run older than 15 minutes reads as degraded.
            var maxSilence = component.StaleAfterMinutes is { } staleAfterMinutes && staleAfterMinutes > 0
                ? TimeSpan.FromMinutes(staleAfterMinutes)
                : DefaultWorkerStaleAfter;

            // Strictly greater than: a run exactly maxSilence ago is still Operational.
            return now - workerRun.LastRunAt > maxSilence
                ? StatusComponentStatus.DegradedPerformance
                : StatusComponentStatus.Operational;
        }

        return null;
    }

    private static StatusComponentStatus FromHealthStatus(HealthStatus status) => status switch
    {
        HealthStatus.Healthy => StatusComponentStatus.Operational,
        HealthStatus.Degraded => StatusComponentStatus.DegradedPerformance,
        _ => StatusComponentStatus.MajorOutage,
    };

    /// <summary>
    /// Resolves one external-dependency computed-status key with a lightweight
    /// outbound reachability ping—never a charge or send. An unconfigured
    /// dependency maps to <c>null</c>, leaving the component's previous status untouched.
    /// </summary>
    private async Task<StatusComponentStatus?> ResolveProviderPingAsync(string key, CancellationToken cancellationToken)
    {
        // Matched case-sensitively, unlike the case-insensitive key filtering upstream, so a key
        // in another casing reaches the default arm and yields null.
        var outcome = key switch
        {
            "paystack-ping" => await PingPaystackAsync(cancellationToken),
            "hubtel-ping" => await PingHubtelAsync(cancellationToken),
            "resend-ping" => await PingResendAsync(cancellationToken),
            "arkesel-ping" => await PingArkeselAsync(cancellationToken),
            "desk-ping" => await PingAppInformationHostedAppAsync(
                "SchoolPortal", "Desk", cancellationToken),
            "portal-ping" => await PingAppInformationHostedAppAsync(
                "ParentPortal", "Portal", cancellationToken),
            _ => ExternalPingOutcome.NotConfigured,
        };

        return outcome switch
        {
            ExternalPingOutcome.Reachable => StatusComponentStatus.Operational,
            ExternalPingOutcome.ServerError => StatusComponentStatus.PartialOutage,
            ExternalPingOutcome.Unreachable => StatusComponentStatus.MajorOutage,
            _ => null, // NotConfigured: leave the last-known status untouched.
        };
    }

    /// <summary>
    /// Two cheap, non-mutating checks combined worst-wins. Signal 1 calls the
    /// read-only <c>ListBanksAsync</c> with <c>PerPage = 1</c>—it proves
    /// reachability of this app's own configured account, but it doesn't read
    /// Paystack's own status dashboard. Signal 2 reads that dashboard
    /// directly (<c>/v3/summary.json</c>), catching a genuine Paystack outage even
    /// before this app's own API call fails. Signal 2 is fail-open and
    /// independent—a page slip or a shape change can never mask Signal 1's
    /// result.
    /// </summary>
    private async Task<ExternalPingOutcome> PingPaystackAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_paystackSettings.SecretKey))
        {
            return ExternalPingOutcome.NotConfigured;
        }

        var reachability = await PingPaystackApiAsync(cancellationToken);
        // Run after the API ping even when that failed, so the maintenance notices are still read
        // on every run.
        var pageStatus = await CheckPaystackStatusPageAsync(cancellationToken);
        // Worst-wins: e.g. API Reachable and page ServerError gives ServerError, which maps to
        // PartiallyDown.
        return Worse(reachability, pageStatus);
    }

    private async Task<ExternalPingOutcome> PingPaystackApiAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _paystack.Miscellaneous.ListBanksAsync(new BankListOptions { Currency = "GHS", PerPage = 1 }, cancellationToken);
            return ExternalPingOutcome.Reachable;
        }
        catch (Calsario.Paystack.PaystackException ex)
        {
            _logger.LogWarning(ex, "Paystack reachability ping failed.");
            // A 5xx reads as a server error; any other outcome (a 4xx, e.g. a bad-secret-key
            // 401) is Operational at the *reachability* level, since the API still
            // answered—the misconfiguration is a credential problem, not an outage.
            return ex.StatusCode >= System.Net.HttpStatusCode.InternalServerError
                ? ExternalPingOutcome.ServerError
                : ExternalPingOutcome.Reachable;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Paystack reachability ping failed.");
            return ExternalPingOutcome.Unreachable;
        }
    }

    private async Task<ExternalPingOutcome> CheckPaystackStatusPageAsync(CancellationToken cancellationToken)
    {
        try
        {
            var client = _httpClientFactory.CreateClient();
            using var response = await client.GetAsync(
                "https://status.paystack.com/v3/summary.json",
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // A non-success response from the status page itself is fail-open and never
                // degrades the component.
                return ExternalPingOutcome.Reachable;
            }

            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            using var document = JsonDocument.Parse(body);
            // Cloned so the element stays usable after the JsonDocument is disposed at the end of
            // this scope.
            var parsed = document.RootElement.Clone();

            // Awaited before the overall status is read; it handles its own exceptions, so a
            // maintenance-alert failure cannot turn this check into the fail-open branch.
            await AlertOnPaystackMaintenanceAsync(parsed, cancellationToken);

            // "UP" and "UNDERMAINTENANCE" are both normal operation—a planned
            // maintenance window is already announced via AlertOnPaystackMaintenanceAsync,
            // so it never downgrades the public status page this way (which would
            // surface to other schools as a misleading "Service Outage").
            string? overallIndicator = null;
            if (parsed.TryGetProperty("page", out var page) && page.TryGetProperty("status", out var status))
            {
                overallIndicator = status.GetString();
            }

            // A missing page.status is treated as reachable; any other string, not only an outage
            // value, reads as ServerError.
            return overallIndicator is null or "UP" or "UNDERMAINTENANCE"
                ? ExternalPingOutcome.Reachable
                : ExternalPingOutcome.ServerError;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Paystack status-page check failed (fail-open, ignored).");
            return ExternalPingOutcome.Reachable;
        }
    }

    /// <summary>
    /// Raises an in-app, SMS and email notification for each active or upcoming
    /// scheduled Paystack maintenance on first sight. Deduplicated by the
    /// maintenance's own stable <c>id</c> via the notification's <c>DedupeKey</c>—never
    /// re-notified every tick.
    /// </summary>
    private async Task AlertOnPaystackMaintenanceAsync(JsonElement summary, CancellationToken cancellationToken)
    {
        try
        {
            foreach (var collection in new[] { "activeMaintenances", "upcomingMaintenances" })
            {
                if (!summary.TryGetProperty(collection, out var maintenances) ||
                    maintenances.ValueKind != JsonValueKind.Array)
                {
                    continue;
                }

                foreach (var entry in maintenances.EnumerateArray())
                {
                    var id = ReadString(entry, "id");
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        continue;
                    }

                    // Keyed on the maintenance id alone, so an entry that moves from upcoming to
                    // active keeps the same key and is not notified twice.
                    var dedupeKey = "paystack-maintenance:" + id;
                    var alreadyNotified = await _db.PlatformNotifications
                        .AnyAsync(n => n.DedupeKey == dedupeKey, cancellationToken);
                    if (alreadyNotified)
                    {
                        continue;
                    }

                    var name = ReadString(entry, "name") ?? "Scheduled maintenance";
                    var start = ReadString(entry, "start");
                    var duration = ReadString(entry, "duration");

                    await _notifier.NotifyAsync(
                        "paystack.maintenance",
                        title: "Paystack maintenance announced",
                        message: $"{name}. Starts {start ?? "at an unstated time"}. Not posted to the status page.",
                        dedupeKey: dedupeKey,
                        cancellationToken: cancellationToken);

                    var adminEmail = _configuration["RenvovexDev:PlatformAdminEmail"];
                    var adminPhone = _configuration["RenvovexDev:PlatformAdminPhone"];

                    if (!string.IsNullOrWhiteSpace(adminPhone))
                    {
                        await _sms.SendAsync(
                            schoolId: null,
                            phone: [adminPhone],
                            message: $"Renvovex: Paystack announced maintenance ({name}, starts {start ?? "unstated"}). Not on the status page, post one if needed.",
                            messageType: "Paystack Maintenance Notice",
                            cancellationToken: cancellationToken);
                    }

                    if (!string.IsNullOrWhiteSpace(adminEmail))
                    {
                        await _email.SendAsync(
                            adminEmail,
                            "Platform Admin",
                            $"Paystack maintenance: {name}",
                            PlatformEmails.PaystackMaintenanceAlertHtml(name, start, duration),
                            cancellationToken,
                            attachments: null);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Paystack maintenance notice failed (ignored).");
        }
    }

    private static string? ReadString(JsonElement element, string property) =>
        element.TryGetProperty(property, out var value) && value.ValueKind is JsonValueKind.String or JsonValueKind.Number
            ? value.ValueKind == JsonValueKind.Number ? value.GetRawText() : value.GetString()
            : null;

    private static ExternalPingOutcome Worse(ExternalPingOutcome a, ExternalPingOutcome b) =>
        Severity(a) >= Severity(b) ? a : b;

    private static int Severity(ExternalPingOutcome outcome) => outcome switch
    {
        ExternalPingOutcome.Unreachable => 2,
        ExternalPingOutcome.ServerError => 1,
        _ => 0,
    };

    /// <summary>
    /// A plain-origin ping only (never an actual payment request) for
    /// Hubtel—the base host after stripping the API's own path segments
    /// (e.g. <c>https://payproxyapi.hubtel.com/v1/merchantaccount/merchants/{merchantAccountNumber}/receive/mobilemoney</c>
    /// → <c>https://payproxyapi.hubtel.com</c>), since an unauthenticated GET on
    /// the full endpoint would 404/405 regardless of actual reachability.
    /// </summary>
    private async Task<ExternalPingOutcome> PingHubtelAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_hubtelSettings.PaymentUrl))
        {
            return ExternalPingOutcome.NotConfigured;
        }

        var client = _httpClientFactory.CreateClient("Hubtel");
        // GetLeftPart(Authority) keeps scheme, host and any non-default port; a relative or
        // malformed PaymentUrl throws here, outside SendPingAsync's catch, and fails the whole
        // provider-ping step.
        var host = new Uri(_hubtelSettings.PaymentUrl).GetLeftPart(UriPartial.Authority);
        return await SendPingAsync(() => client.GetAsync(host, cancellationToken), "Hubtel");
    }

    /// <summary>
    /// A read-only list-domains call (never an email send) proving nothing
    /// beyond reachability.
    /// </summary>
    private async Task<ExternalPingOutcome> PingResendAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_resendSettings.Password))
        {
            return ExternalPingOutcome.NotConfigured;
        }

        var client = _httpClientFactory.CreateClient();
        var request = new HttpRequestMessage(HttpMethod.Get, "https://api.resend.com/domains");
        // The password setting serves as the bearer API key; a 401 or 403 still counts as
        // Reachable because only 5xx is treated as a server error.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _resendSettings.Password);
        return await SendPingAsync(() => client.SendAsync(request, cancellationToken), "Resend");
    }

    /// <summary>
    /// A read-only balance check (never an actual SMS send) through the named
    /// Arkesel HTTP client.
    /// </summary>
    private async Task<ExternalPingOutcome> PingArkeselAsync(CancellationToken cancellationToken)
    {
        var client = _httpClientFactory.CreateClient("Arkesel");
        // No configuration check: the relative path needs the named client's base address, and
        // without one the request throws and reads as Unreachable rather than not configured.
        return await SendPingAsync(() => client.GetAsync("clients/balance-details", cancellationToken), "Arkesel");
    }

    /// <summary>
    /// A lightweight GET against the public base URL of one of the platform's own
    /// hosted apps, read from the app information settings. Any response below
    /// <c>500</c> counts as reachable.
    /// </summary>
    private async Task<ExternalPingOutcome> PingAppInformationHostedAppAsync(string appInformationKey, string appLabel, CancellationToken cancellationToken)
    {
        var baseUrl = await _appInfo.GetStringAsync(appInformationKey, cancellationToken);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return ExternalPingOutcome.NotConfigured;
        }

        var client = _httpClientFactory.CreateClient();
        // A malformed baseUrl throws inside the send delegate, so it is caught and reported as
        // Unreachable.
        return await SendPingAsync(() => client.GetAsync(baseUrl, cancellationToken), appLabel);
    }

    private async Task<ExternalPingOutcome> SendPingAsync(Func<Task<HttpResponseMessage>> send, string providerName)
    {
        try
        {
            // The delegate is invoked inside the try, so request construction errors and timeouts
            // are caught as Unreachable too.
            using var response = await send();
            // Redirects and 4xx answers count as Reachable; only 500 and above are a server error.
            return response.StatusCode >= System.Net.HttpStatusCode.InternalServerError
                ? ExternalPingOutcome.ServerError
                : ExternalPingOutcome.Reachable;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "{Provider} reachability ping failed.", providerName);
            return ExternalPingOutcome.Unreachable;
        }
    }
}
