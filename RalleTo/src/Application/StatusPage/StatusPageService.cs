/*
 * Runs the admin and public sides of a service status page, using the application database context
 * for status components, incidents, subscriptions and daily uptime rows, and a Hangfire client for
 * follow-up notification jobs. Admin methods check their input first and return a failing Result
 * with a message, writing nothing, before changing any entity and calling SaveChangesAsync once.
 * Incident reads go through MapIncidentsAsync, which loads linked components and updates for a
 * whole batch of incidents in two queries. The anonymous public view lists only active components
 * and unresolved incidents, and builds a fixed 90-day uptime window for each component from its
 * daily sample counts.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StatusPage
{
    /// <summary>
    /// Stateless apart from the injected context and job client, so each call reads what it needs
    /// from the database and holds no cache between calls.
    /// </summary>
    public class StatusPageService : IStatusPageService
    {
        private readonly IApplicationDbContext _db;
        /// <summary>
        /// Used only by PostIncidentUpdateAsync to queue subscriber notifications after an update
        /// has been saved.
        /// </summary>
        private readonly IBackgroundJobClient _backgroundJobs;

        /// <summary>
        /// Length of the public uptime window in days, today included; GetPublicStatusAsync uses it
        /// both for the first day of the query and for the number of daily bars.
        /// </summary>
        public const int HistoryDays = 90;

        public StatusPageService(IApplicationDbContext db, IBackgroundJobClient backgroundJobs)
        {
            _db = db;
            _backgroundJobs = backgroundJobs;
        }

        /// <summary>
        /// Returns every component, inactive ones included, sorted by DisplayOrder; the untracked
        /// query is enough because nothing here is changed.
        /// </summary>
        public async Task<IReadOnlyList<StatusComponentDto>> GetComponentsAsync(CancellationToken cancellationToken = default)
        {
            var components = await _db.StatusPageComponents.AsNoTracking()
                .OrderBy(c => c.DisplayOrder)
                .ToListAsync(cancellationToken);

            return components.Select(Map).ToList();
        }

        /// <summary>
        /// Checks run in a fixed order: name, key uniqueness, stale-after minutes, then the worker
        /// key. The first failure is returned, and nothing is added to the context until all four
        /// pass.
        /// </summary>
        public async Task<Result<StatusComponentDto>> CreateComponentAsync(UpsertStatusComponentDto dto, CancellationToken cancellationToken = default)
        {
            var name = (dto.Name ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                return Result<StatusComponentDto>.Failure("Component name is required.");
            }

            // A blank or whitespace key is stored as null, meaning no computed status source; a
            // null key skips both the uniqueness check and the worker check.
            var key = string.IsNullOrWhiteSpace(dto.ComputedStatusKey) ? null : dto.ComputedStatusKey.Trim();
            if (key is not null)
            {
                var taken = await _db.StatusPageComponents.AnyAsync(c => c.ComputedStatusKey == key, cancellationToken);
                if (taken)
                {
                    return Result<StatusComponentDto>.Failure($"Computed status key '{key}' is already in use by another component.");
                }
            }

            // The pattern does not match null, so leaving StaleAfterMinutes unset passes; 0 or -5
            // is rejected, while 15 is stored as given.
            if (dto.StaleAfterMinutes is <= 0)
            {
                return Result<StatusComponentDto>.Failure("Stale-after minutes must be greater than zero when set.");
            }

            var workerValidationError = await ValidateWorkerKeyAsync(key, cancellationToken);
            if (workerValidationError is not null)
            {
                return Result<StatusComponentDto>.Failure(workerValidationError);
            }

            var entity = new StatusPageComponent
            {
                Name = name,
                Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim(),
                DisplayOrder = dto.DisplayOrder,
                IsActive = dto.IsActive,
                ComputedStatusKey = key,
                StaleAfterMinutes = dto.StaleAfterMinutes
            };

            _db.StatusPageComponents.Add(entity);
            // The component is mapped after saving, so the DTO carries the entity as it stands
            // once SaveChangesAsync returns.
            await _db.SaveChangesAsync(cancellationToken);

            return Result<StatusComponentDto>.Success(Map(entity));
        }

        /// <summary>
        /// Same checks as CreateComponentAsync, but the entity is loaded first, so a missing id
        /// fails before any input is looked at.
        /// </summary>
        public async Task<Result<StatusComponentDto>> UpdateComponentAsync(Guid id, UpsertStatusComponentDto dto, CancellationToken cancellationToken = default)
        {
            var entity = await _db.StatusPageComponents.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
            if (entity is null)
            {
                return Result<StatusComponentDto>.Failure("Component not found.");
            }

            var name = (dto.Name ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                return Result<StatusComponentDto>.Failure("Component name is required.");
            }

            var key = string.IsNullOrWhiteSpace(dto.ComputedStatusKey) ? null : dto.ComputedStatusKey.Trim();
            // The uniqueness query runs only when the key actually changes (ordinal,
            // case-sensitive compare), and it leaves out this component's own row, so saving a
            // component with its current key never counts as a clash.
            if (key is not null && !string.Equals(entity.ComputedStatusKey, key, StringComparison.Ordinal))
            {
                var taken = await _db.StatusPageComponents.AnyAsync(c => c.Id != id && c.ComputedStatusKey == key, cancellationToken);
                if (taken)
                {
                    return Result<StatusComponentDto>.Failure($"Computed status key '{key}' is already in use by another component.");
                }
            }

            if (dto.StaleAfterMinutes is <= 0)
            {
                return Result<StatusComponentDto>.Failure("Stale-after minutes must be greater than zero when set.");
            }

            // The worker check runs even when the key is unchanged, so an existing worker key that
            // no WorkerRuns row matches any more blocks every save of this component.
            var workerValidationError = await ValidateWorkerKeyAsync(key, cancellationToken);
            if (workerValidationError is not null)
            {
                return Result<StatusComponentDto>.Failure(workerValidationError);
            }

            entity.Name = name;
            entity.Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim();
            entity.DisplayOrder = dto.DisplayOrder;
            entity.IsActive = dto.IsActive;
            entity.ComputedStatusKey = key;
            entity.StaleAfterMinutes = dto.StaleAfterMinutes;
            // The entity is tracked, so these assignments plus one SaveChangesAsync write the
            // update; UpdatedAt is set here rather than taken from the DTO.
            entity.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            return Result<StatusComponentDto>.Success(Map(entity));
        }

        /// <summary>
        /// Distinct worker names seen in WorkerRuns, sorted alphabetically; ValidateWorkerKeyAsync
        /// uses this list as the set of names a "worker:" key may refer to.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetKnownWorkerNamesAsync(CancellationToken cancellationToken = default)
        {
            return await _db.WorkerRuns.AsNoTracking()
                .Select(w => w.WorkerName)
                .Distinct()
                .OrderBy(n => n)
                .ToListAsync(cancellationToken);
        }

        // A worker key that never matches any real WorkerRuns row is pure dead configuration: the component
        // would just stay "stale/Down" forever at the worst-case default timeout with nothing for the admin to
        // act on. Catching this best-effort at save time (against what's already been observed, not a rigid
        // registry of known job classes) turns that silent misconfiguration into an immediate, actionable error.
        private async Task<string?> ValidateWorkerKeyAsync(string? key, CancellationToken cancellationToken)
        {
            // Only keys starting with "worker:" (any letter case) are checked; any other non-null
            // key passes, and so does null.
            if (key is null || !key.StartsWith("worker:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // For "Worker:EmailJob" this yields "EmailJob"; for "worker:" alone it yields an empty
            // string, which is caught just below.
            var workerName = key.Substring("worker:".Length);
            if (string.IsNullOrWhiteSpace(workerName))
            {
                return "A worker name is required after \"worker:\".";
            }

            var knownNames = await GetKnownWorkerNamesAsync(cancellationToken);
            // The name match ignores letter case, so "emailjob" matches a reported "EmailJob", but
            // a name with or without an extra suffix does not.
            if (!knownNames.Any(n => string.Equals(n, workerName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"No background job has ever reported under the worker name '{workerName}'. "
                    + "Check for a typo (the \"Job\" suffix is sometimes included, sometimes not) or wait until it has "
                    + "run at least once - pick from the dropdown to avoid this.";
            }

            return null;
        }

        /// <summary>
        /// Unlike the other admin methods, a missing component throws KeyNotFoundException instead
        /// of returning a failing Result.
        /// </summary>
        public async Task DeleteComponentAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var entity = await _db.StatusPageComponents.FirstOrDefaultAsync(c => c.Id == id, cancellationToken)
                         ?? throw new KeyNotFoundException("Component not found.");

            _db.StatusPageComponents.Remove(entity);
            await _db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Stores a status that takes precedence until ExpiresAt, together with who set it. The
        /// only check is that the expiry lies strictly after the current UTC time, so an expiry
        /// equal to now is refused.
        /// </summary>
        public async Task<Result<StatusComponentDto>> SetManualOverrideAsync(Guid componentId, SetManualOverrideDto dto, Guid platformAdminId, CancellationToken cancellationToken = default)
        {
            var entity = await _db.StatusPageComponents.FirstOrDefaultAsync(c => c.Id == componentId, cancellationToken);
            if (entity is null)
            {
                return Result<StatusComponentDto>.Failure("Component not found.");
            }

            if (dto.ExpiresAt <= DateTimeOffset.UtcNow)
            {
                return Result<StatusComponentDto>.Failure("Override expiry must be in the future.");
            }

            entity.ManualStatusOverride = dto.Status;
            entity.ManualOverrideExpiresAt = dto.ExpiresAt;
            entity.ManualOverrideSetByPlatformAdminId = platformAdminId;
            entity.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            return Result<StatusComponentDto>.Success(Map(entity));
        }

        /// <summary>
        /// Nulls all three override fields together, so none of them is left over from an earlier
        /// override; calling it when no override is set just rewrites nulls and bumps UpdatedAt.
        /// </summary>
        public async Task<Result<StatusComponentDto>> ClearManualOverrideAsync(Guid componentId, CancellationToken cancellationToken = default)
        {
            var entity = await _db.StatusPageComponents.FirstOrDefaultAsync(c => c.Id == componentId, cancellationToken);
            if (entity is null)
            {
                return Result<StatusComponentDto>.Failure("Component not found.");
            }

            entity.ManualStatusOverride = null;
            entity.ManualOverrideExpiresAt = null;
            entity.ManualOverrideSetByPlatformAdminId = null;
            entity.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            return Result<StatusComponentDto>.Success(Map(entity));
        }

        /// <summary>
        /// Page numbers start at 1: page 3 with pageSize 20 skips 40 rows and takes the next 20,
        /// newest StartedAt first.
        /// </summary>
        public async Task<PagedResult<StatusIncidentDto>> GetIncidentsAsync(bool includeResolved, int page, int pageSize, CancellationToken cancellationToken = default)
        {
            var query = _db.StatusIncidents.AsNoTracking().AsQueryable();
            if (!includeResolved)
            {
                query = query.Where(i => i.Status != StatusIncidentStatus.Resolved);
            }

            // The total is counted on the filtered query before paging, so TotalCount reflects
            // every matching incident and not just the returned page.
            var total = await query.CountAsync(cancellationToken);

            var incidents = await query
                .OrderByDescending(i => i.StartedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync(cancellationToken);

            var mapped = await MapIncidentsAsync(incidents, cancellationToken);

            return new PagedResult<StatusIncidentDto>
            {
                Items = mapped,
                Page = page,
                PageSize = pageSize,
                TotalCount = total
            };
        }

        public async Task<StatusIncidentDto?> GetIncidentAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var incident = await _db.StatusIncidents.AsNoTracking().FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
            if (incident is null)
            {
                return null;
            }

            // MapIncidentsAsync returns one DTO per incident in input order, so a single-element
            // array gives exactly one result at index 0.
            return (await MapIncidentsAsync(new[] { incident }, cancellationToken))[0];
        }

        /// <summary>
        /// Builds the incident, its component links and its first public update, then writes all
        /// three with one SaveChangesAsync, so a failure there leaves none of them saved. No
        /// notification job is queued here; only PostIncidentUpdateAsync queues one.
        /// </summary>
        public async Task<Result<StatusIncidentDto>> OpenIncidentAsync(OpenIncidentDto dto, Guid platformAdminId, CancellationToken cancellationToken = default)
        {
            var title = (dto.Title ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(title))
            {
                return Result<StatusIncidentDto>.Failure("Incident title is required.");
            }

            // Publishing immediately is a deliberate admin action, so a first update body is
            // required rather than defaulted - an implicit "monitoring" placeholder would just add noise to
            // the public timeline for no benefit.
            var body = (dto.InitialMessage ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(body))
            {
                return Result<StatusIncidentDto>.Failure("A first public update message is required.");
            }

            // Duplicates are removed before counting: for [A, A, B] the distinct list has 2 ids,
            // and a database count of 2 means both exist. Without this step the list would count 3
            // against 2 and fail. A null list is treated as empty and skips the query.
            var distinctComponentIds = (dto.ComponentIds ?? Array.Empty<Guid>()).Distinct().ToList();
            if (distinctComponentIds.Count > 0)
            {
                var knownCount = await _db.StatusPageComponents.CountAsync(c => distinctComponentIds.Contains(c.Id), cancellationToken);
                if (knownCount != distinctComponentIds.Count)
                {
                    return Result<StatusIncidentDto>.Failure("One or more affected components were not found.");
                }
            }

            var incident = new StatusIncident
            {
                Title = title,
                Impact = dto.Impact,
                Status = dto.InitialStatus,
                StartedAt = dto.StartedAt ?? DateTimeOffset.UtcNow,
                CreatedByPlatformAdminId = platformAdminId
            };

            _db.StatusIncidents.Add(incident);

            foreach (var componentId in distinctComponentIds)
            {
                // The links and the first update read incident.Id before SaveChangesAsync, so they
                // depend on that Id already being set when the incident is created and added.
                _db.StatusIncidentComponents.Add(new StatusIncidentComponent
                {
                    StatusIncidentId = incident.Id,
                    StatusPageComponentId = componentId
                });
            }

            _db.StatusIncidentUpdates.Add(new StatusIncidentUpdate
            {
                StatusIncidentId = incident.Id,
                Body = body,
                Status = dto.InitialStatus,
                PostedByPlatformAdminId = platformAdminId
            });

            await _db.SaveChangesAsync(cancellationToken);

            return Result<StatusIncidentDto>.Success((await MapIncidentsAsync(new[] { incident }, cancellationToken))[0]);
        }

        /// <summary>
        /// Each update is appended to the timeline and also replaces the incident's current status,
        /// so the latest update decides whether the incident is open or resolved.
        /// </summary>
        public async Task<Result<StatusIncidentDto>> PostIncidentUpdateAsync(Guid incidentId, PostIncidentUpdateDto dto, Guid platformAdminId, CancellationToken cancellationToken = default)
        {
            var incident = await _db.StatusIncidents.FirstOrDefaultAsync(i => i.Id == incidentId, cancellationToken);
            if (incident is null)
            {
                return Result<StatusIncidentDto>.Failure("Incident not found.");
            }

            var body = (dto.Body ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(body))
            {
                return Result<StatusIncidentDto>.Failure("Update message is required.");
            }

            _db.StatusIncidentUpdates.Add(new StatusIncidentUpdate
            {
                StatusIncidentId = incident.Id,
                Body = body,
                Status = dto.Status,
                PostedByPlatformAdminId = platformAdminId
            });

            incident.Status = dto.Status;
            if (dto.Status == StatusIncidentStatus.Resolved)
            {
                // ??= keeps the first resolution time, so posting a second Resolved update does
                // not move ResolvedAt forward.
                incident.ResolvedAt ??= DateTimeOffset.UtcNow;
            }
            else
            {
                // Any status other than Resolved reopens the incident and clears ResolvedAt, so it
                // counts as unresolved again and shows on the public page.
                incident.ResolvedAt = null;
            }
            incident.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            // Queued only after the save succeeds, so the job reads committed data; it gets
            // CancellationToken.None because the job runs later, outside this request, and only
            // the incident id is passed to it.
            _backgroundJobs.Enqueue<IStatusSubscriptionNotifier>(n => n.NotifyIncidentUpdateAsync(incident.Id, CancellationToken.None));

            return Result<StatusIncidentDto>.Success((await MapIncidentsAsync(new[] { incident }, cancellationToken))[0]);
        }

        public async Task<bool> IsSubscribedAsync(Guid schoolUserId, CancellationToken cancellationToken = default)
        {
            return await _db.StatusSubscriptions.AnyAsync(s => s.SchoolUserId == schoolUserId, cancellationToken);
        }

        /// <summary>
        /// Idempotent: a user who is already subscribed gets no second row and no error.
        /// </summary>
        public async Task SubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default)
        {
            var existing = await _db.StatusSubscriptions.AnyAsync(s => s.SchoolUserId == schoolUserId, cancellationToken);
            if (existing)
            {
                return;
            }

            _db.StatusSubscriptions.Add(new StatusSubscription { SchoolUserId = schoolUserId });
            await _db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Removes the first matching row and does nothing when the user has no subscription.
        /// </summary>
        public async Task UnsubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default)
        {
            var entity = await _db.StatusSubscriptions.FirstOrDefaultAsync(s => s.SchoolUserId == schoolUserId, cancellationToken);
            if (entity is null)
            {
                return;
            }

            _db.StatusSubscriptions.Remove(entity);
            await _db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Only active components take part; the overall status and the component list both come
        /// from this one query, ordered by DisplayOrder.
        /// </summary>
        public async Task<PublicStatusDto> GetPublicStatusAsync(CancellationToken cancellationToken = default)
        {
            var components = await _db.StatusPageComponents.AsNoTracking()
                .Where(c => c.IsActive)
                .OrderBy(c => c.DisplayOrder)
                .ToListAsync(cancellationToken);

            var overall = ComputeOverallStatus(components.Select(c => c.EffectiveStatus).ToList());

            // Unresolved incidents only - past (Resolved) ones stay visible via the admin/internal surface
            // (GetIncidentsAsync) but never leak verbatim worker/component-name internals to this anonymous endpoint.
            var activeIncidents = await _db.StatusIncidents.AsNoTracking()
                .Where(i => i.Status != StatusIncidentStatus.Resolved)
                .OrderByDescending(i => i.StartedAt)
                .ToListAsync(cancellationToken);

            // Holds active components only, so an incident linked to an inactive component shows
            // that component as "Unknown" instead of its name.
            var componentNamesById = components.ToDictionary(c => c.Id, c => c.Name);
            var incidentIds = activeIncidents.Select(i => i.Id).ToList();

            var links = await _db.StatusIncidentComponents.AsNoTracking()
                .Where(l => incidentIds.Contains(l.StatusIncidentId))
                .ToListAsync(cancellationToken);

            // Sorted by PostedAt from oldest to newest, so each incident's timeline reads in the
            // order the updates were posted.
            var updates = await _db.StatusIncidentUpdates.AsNoTracking()
                .Where(u => incidentIds.Contains(u.StatusIncidentId))
                .OrderBy(u => u.PostedAt)
                .ToListAsync(cancellationToken);

            var publicIncidents = activeIncidents.Select(incident => new PublicIncidentDto(
                incident.Title,
                incident.Impact,
                incident.Status,
                incident.StartedAt,
                incident.ResolvedAt,
                links.Where(l => l.StatusIncidentId == incident.Id).Select(l => componentNamesById.GetValueOrDefault(l.StatusPageComponentId, "Unknown")).ToList(),
                updates.Where(u => u.StatusIncidentId == incident.Id).Select(u => new PublicIncidentUpdateDto(u.Body, u.Status, u.PostedAt)).ToList()
            )).ToList();

            // With HistoryDays = 90 this is today minus 89 days, so the range below covers 90
            // calendar days ending today in UTC.
            var firstDay = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-(HistoryDays - 1));
            var componentIds = components.Select(c => c.Id).ToList();

            var uptimeRows = await _db.StatusComponentDailyUptimes.AsNoTracking()
                .Where(u => componentIds.Contains(u.StatusPageComponentId) && u.Date >= firstDay)
                .ToListAsync(cancellationToken);

            // Rows are grouped by component and then keyed by date, so each day lookup below is a
            // dictionary hit instead of a scan.
            var uptimeByComponent = uptimeRows
                .GroupBy(u => u.StatusPageComponentId)
                .ToDictionary(g => g.Key, g => g.ToDictionary(u => u.Date));

            var publicComponents = components.Select(c =>
            {
                // A component with no uptime rows gets an empty map, which yields 90 empty days
                // and a null 90-day figure.
                var rowsByDate = uptimeByComponent.GetValueOrDefault(c.Id) ?? new Dictionary<DateOnly, StatusComponentDailyUptime>();

                var daily = Enumerable.Range(0, HistoryDays)
                    .Select(offset => firstDay.AddDays(offset))
                    .Select(date =>
                    {
                        // A day with no row, or with zero samples, is shown as unknown (null
                        // status and null percent) rather than as 0% or 100%, and UptimePercentOf
                        // never divides by zero.
                        if (!rowsByDate.TryGetValue(date, out var row) || row.TotalSamples <= 0)
                        {
                            return new PublicDailyUptimeDto(date, null, null);
                        }

                        return new PublicDailyUptimeDto(date, WorstStatus(row), UptimePercentOf(row));
                    })
                    .ToList();

                // Sums over the rows loaded for this component, which the query has limited to
                // dates on or after firstDay.
                var totalSamples = rowsByDate.Values.Sum(r => r.TotalSamples);
                var downSamples = rowsByDate.Values.Sum(DownSamples);
                // Null (not 0) when there's no recorded history yet at all - same "N/A, not 100%" rule as the
                // per-day bars, so a brand-new/seed component doesn't falsely report perfect uptime.
                double? uptime90d = totalSamples <= 0 ? null : Math.Round((totalSamples - downSamples) * 100d / totalSamples, 2);
                return new PublicComponentDto(c.Name, c.Description, c.EffectiveStatus, daily, uptime90d);
            }).ToList();

            return new PublicStatusDto(overall, publicComponents, publicIncidents, DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Only partial and major outage samples count as down; degraded-performance and
        /// maintenance samples count as up in every percentage.
        /// </summary>
        private static int DownSamples(StatusComponentDailyUptime row) => row.PartialOutageSamples + row.MajorOutageSamples;

        /// <summary>
        /// Called only when TotalSamples is above zero. Example: 288 samples with 3 partial and 1
        /// major outage gives 284 × 100 / 288 = 98.61.
        /// </summary>
        private static double UptimePercentOf(StatusComponentDailyUptime row) =>
            Math.Round((row.TotalSamples - DownSamples(row)) * 100d / row.TotalSamples, 2);

        /// <summary>
        /// Picks a day's colour by severity: any major outage sample wins, then partial, then
        /// degraded. Maintenance is shown only when no operational samples were recorded, so a day
        /// with 10 maintenance and 5 operational samples reads Operational.
        /// </summary>
        private static StatusComponentStatus WorstStatus(StatusComponentDailyUptime row)
        {
            if (row.MajorOutageSamples > 0)
            {
                return StatusComponentStatus.MajorOutage;
            }

            if (row.PartialOutageSamples > 0)
            {
                return StatusComponentStatus.PartialOutage;
            }

            if (row.DegradedPerformanceSamples > 0)
            {
                return StatusComponentStatus.DegradedPerformance;
            }

            if (row.MaintenanceSamples > 0 && row.OperationalSamples == 0)
            {
                return StatusComponentStatus.Maintenance;
            }

            return StatusComponentStatus.Operational;
        }

        /// <summary>
        /// Max compares the enum's underlying values, so the severity ranking comes from the order
        /// in which StatusComponentStatus declares its members. An empty list, or one made only of
        /// Maintenance, falls back to Operational at this step.
        /// </summary>
        private static StatusComponentStatus ComputeOverallStatus(IReadOnlyList<StatusComponentStatus> statuses)
        {
            var operationalLike = statuses.Where(s => s != StatusComponentStatus.Maintenance).DefaultIfEmpty(StatusComponentStatus.Operational).Max();

            if (operationalLike != StatusComponentStatus.Operational)
            {
                return operationalLike;
            }

            // Follows the meaning of Maintenance itself ("planned / preventive", per [StatusComponentStatus]), not
            // just "a component happens to be under maintenance": a pre-announced window reads "Under Maintenance"
            // (informational, yellow) rather than "Degraded Performance" (something-is-wrong, red-ish) when nothing
            // is actually broken elsewhere. A genuine incident posted on top of a maintenance window still overrides
            // this through the severity check above, since MajorOutage/PartialOutage/DegradedPerformance all rank
            // higher than Maintenance in the precedence order.
            return statuses.Contains(StatusComponentStatus.Maintenance) ? StatusComponentStatus.Maintenance : StatusComponentStatus.Operational;
        }

        /// <summary>
        /// Runs two queries for the whole batch, no matter how many incidents are passed in, then
        /// groups links and updates in memory. The result list keeps the input order, and each
        /// incident's updates come oldest first.
        /// </summary>
        private async Task<List<StatusIncidentDto>> MapIncidentsAsync(IReadOnlyList<StatusIncident> incidents, CancellationToken cancellationToken)
        {
            var incidentIds = incidents.Select(i => i.Id).ToList();

            var links = await _db.StatusIncidentComponents.AsNoTracking()
                .Where(l => incidentIds.Contains(l.StatusIncidentId))
                .ToListAsync(cancellationToken);

            var updates = await _db.StatusIncidentUpdates.AsNoTracking()
                .Where(u => incidentIds.Contains(u.StatusIncidentId))
                .OrderBy(u => u.PostedAt)
                .ToListAsync(cancellationToken);

            return incidents.Select(incident => new StatusIncidentDto(
                incident.Id,
                incident.Title,
                incident.Impact,
                incident.Status,
                incident.StartedAt,
                incident.ResolvedAt,
                links.Where(l => l.StatusIncidentId == incident.Id).Select(l => l.StatusPageComponentId).ToArray(),
                updates.Where(u => u.StatusIncidentId == incident.Id).Select(u => new StatusIncidentUpdateDto(u.Id, u.Body, u.Status, u.PostedAt)).ToList()
            )).ToList();
        }

        /// <summary>
        /// Flattens the entity into the DTO with the computed status, the manual override fields
        /// and the entity's EffectiveStatus side by side, so the caller can see which source is in
        /// force.
        /// </summary>
        private static StatusComponentDto Map(StatusPageComponent c) => new(
            c.Id,
            c.Name,
            c.Description,
            c.DisplayOrder,
            c.IsActive,
            c.ComputedStatusKey,
            c.StaleAfterMinutes,
            c.ComputedStatus,
            c.ComputedStatusUpdatedAt,
            c.ManualStatusOverride,
            c.ManualOverrideExpiresAt,
            c.EffectiveStatus);
    }
}
