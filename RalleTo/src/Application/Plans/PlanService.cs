/*
 * Manages subscription plans stored in the application database: reading them as DTOs, creating,
 * updating and deleting them. Reads run untracked and map each entity to a PlanDto, while updates
 * and deletes load a tracked entity so that SaveChangesAsync persists the change. Create and
 * update trim the code and name, reject blank values and keep both unique across plans, returning
 * a Result failure instead of throwing. The two feature lists are stored as JSON string arrays and
 * parsed back leniently whenever a plan is mapped.
 */
namespace RalleTo.Application.Plans
{
    using System;
    using System.Text.Json;
    using Microsoft.EntityFrameworkCore;
    using RalleTo.Application.Common;
    using RalleTo.Domain.Entities;

    public class PlanService : IPlanService
    {
        /// <summary>
        /// Database context supplied by the constructor; every method reads and writes plans only
        /// through it.
        /// </summary>
        private readonly IApplicationDbContext _db;

        public PlanService(IApplicationDbContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Returns every plan ordered by code, with no filter and no paging.
        /// </summary>
        public async Task<IReadOnlyList<PlanDto>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var plans = await _db.Plans
                .AsNoTracking()
                .OrderBy(p => p.Code)
                .ToListAsync(cancellationToken);
            return plans.Select(Map).ToList();
        }

        /// <summary>
        /// Page numbering starts at 1: page 3 with pageSize 20 skips 40 rows and takes the next 20,
        /// newest first by CreatedAt.
        /// </summary>
        public async Task<PagedResult<PlanDto>> GetPagedAsync(int page, int pageSize, string? search, CancellationToken cancellationToken = default)
        {
            IQueryable<Plan> query = _db.Plans.AsNoTracking();
            
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Both the search term and the stored name and code are lower-cased, so "Basic"
                // matches a plan named "basic plan".
                var s = search.Trim().ToLowerInvariant();
                query = query.Where(p => p.Name.ToLower().Contains(s) || p.Code.ToLower().Contains(s));
            }

            // The total is counted on the filtered query before Skip and Take, so it counts all
            // matches, not just this page.
            var total = await query.CountAsync(cancellationToken);
            var items = await query
                .OrderByDescending(p => p.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync(cancellationToken);

            return new PagedResult<PlanDto>
            {
                Items = items.Select(Map).ToList(),
                Page = page,
                PageSize = pageSize,
                TotalCount = total
            };
        }

        /// <summary>
        /// Returns null rather than a failure when no plan has this id.
        /// </summary>
        public async Task<PlanDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var p = await _db.Plans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            return p == null ? null : Map(p);
        }

        public async Task<PlanDto?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
        {
            // Exact match on the stored code; the value passed in is not trimmed or lower-cased
            // here.
            var p = await _db.Plans.AsNoTracking().FirstOrDefaultAsync(p => p.Code == code, cancellationToken);
            return p == null ? null : Map(p);
        }

        public async Task<Result<PlanDto>> CreateAsync(UpsertPlanDto dto, string actor, CancellationToken cancellationToken = default)
        {
            // A null code or name becomes an empty string, then fails the blank checks below.
            var code = (dto.Code ?? string.Empty).Trim();
            var name = (dto.Name ?? string.Empty).Trim();

            if (string.IsNullOrWhiteSpace(code)) return Result<PlanDto>.Failure("Plan code is required.");
            if (string.IsNullOrWhiteSpace(name)) return Result<PlanDto>.Failure("Plan name is required.");

            // Uniqueness is checked on the trimmed values, so " gold " collides with an existing
            // "gold".
            if (await _db.Plans.AnyAsync(p => p.Code == code, cancellationToken))
                return Result<PlanDto>.Failure($"Plan with code '{code}' already exists");
            
            if (await _db.Plans.AnyAsync(p => p.Name == name, cancellationToken))
                return Result<PlanDto>.Failure($"Plan with name '{name}' already exists");

            var entity = new Plan
            {
                Code = code,
                Name = name,
                AmountMajor = dto.AmountMajor,
                IsActive = dto.IsActive,
                StudentCount = dto.StudentCount,
                StaffCount = dto.StaffCount,
                RecordYears = dto.RecordYears,
                ParentPortalEnabled = dto.ParentPortalEnabled,
                CustomDomainEnabled = dto.CustomDomainEnabled,
                SmsCredit = dto.SmsCredit,
                FeeBillingEnabled = dto.FeeBillingEnabled,
                PayrollEnabled = dto.PayrollEnabled,
                ExpenseTrackingEnabled = dto.ExpenseTrackingEnabled,
                InventoryManagementEnabled = dto.InventoryManagementEnabled,
                AiDraftingEnabled = dto.AiDraftingEnabled,
                WhatsAppNotificationsEnabled = dto.WhatsAppNotificationsEnabled,
                AssessEnabled = dto.AssessEnabled,
                AvailableFeaturesJson = JsonSerializer.Serialize(dto.AvailableFeatures ?? Array.Empty<string>()),
                NotAvailableFeaturesJson = JsonSerializer.Serialize(dto.NotAvailableFeatures ?? Array.Empty<string>()),
            };

            _db.Plans.Add(entity);
            await _db.SaveChangesAsync(cancellationToken);

            // The entity is mapped after SaveChangesAsync, so the DTO reflects the plan as saved.
            return Result<PlanDto>.Success(Map(entity));
        }

        public async Task<Result<PlanDto>> UpdateAsync(Guid id, UpsertPlanDto dto, string actor, CancellationToken cancellationToken = default)
        {
            // Loaded with tracking, unlike the read methods, so the assignments below are written
            // by SaveChangesAsync.
            var entity = await _db.Plans.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            if (entity == null) return Result<PlanDto>.Failure("Plan not found");

            var code = (dto.Code ?? string.Empty).Trim();
            var name = (dto.Name ?? string.Empty).Trim();

            if (string.IsNullOrWhiteSpace(code)) return Result<PlanDto>.Failure("Plan code is required.");
            if (string.IsNullOrWhiteSpace(name)) return Result<PlanDto>.Failure("Plan name is required.");

            // The duplicate check runs only when the code actually changes (ordinal,
            // case-sensitive), and excludes this plan's own id so saving it unchanged never
            // conflicts with itself.
            if (!string.Equals(entity.Code, code, StringComparison.Ordinal))
            {
                if (await _db.Plans.AnyAsync(p => p.Id != id && p.Code == code, cancellationToken))
                    return Result<PlanDto>.Failure($"Plan with code '{code}' already exists");
                entity.Code = code;
            }

            if (!string.Equals(entity.Name, name, StringComparison.Ordinal))
            {
                if (await _db.Plans.AnyAsync(p => p.Id != id && p.Name == name, cancellationToken))
                    return Result<PlanDto>.Failure($"Plan with name '{name}' already exists");
                entity.Name = name;
            }

            // All remaining fields are overwritten from the DTO, so a caller must send the full
            // plan, not just the changed fields.
            entity.AmountMajor = dto.AmountMajor;
            entity.IsActive = dto.IsActive;
            entity.StudentCount = dto.StudentCount;
            entity.StaffCount = dto.StaffCount;
            entity.RecordYears = dto.RecordYears;
            entity.ParentPortalEnabled = dto.ParentPortalEnabled;
            entity.CustomDomainEnabled = dto.CustomDomainEnabled;
            entity.SmsCredit = dto.SmsCredit;
            entity.FeeBillingEnabled = dto.FeeBillingEnabled;
            entity.PayrollEnabled = dto.PayrollEnabled;
            entity.ExpenseTrackingEnabled = dto.ExpenseTrackingEnabled;
            entity.InventoryManagementEnabled = dto.InventoryManagementEnabled;
            entity.AiDraftingEnabled = dto.AiDraftingEnabled;
            entity.WhatsAppNotificationsEnabled = dto.WhatsAppNotificationsEnabled;
            entity.AssessEnabled = dto.AssessEnabled;
            entity.AvailableFeaturesJson = JsonSerializer.Serialize(dto.AvailableFeatures ?? Array.Empty<string>());
            entity.NotAvailableFeaturesJson = JsonSerializer.Serialize(dto.NotAvailableFeatures ?? Array.Empty<string>());
            // UpdatedAt is set here.
            entity.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            return Result<PlanDto>.Success(Map(entity));
        }

        /// <summary>
        /// Unlike create and update, a missing plan is reported by throwing KeyNotFoundException
        /// rather than by returning a failure.
        /// </summary>
        public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var entity = await _db.Plans.FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
                ?? throw new KeyNotFoundException("Plan not found");
            
            _db.Plans.Remove(entity);
            await _db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Arguments are positional, so their order must match the PlanDto constructor parameters
        /// exactly.
        /// </summary>
        private static PlanDto Map(Plan p) => new PlanDto(
            p.Id, p.Code, p.Name, p.AmountMajor, p.IsActive, 
            p.StudentCount, p.StaffCount, p.RecordYears, p.ParentPortalEnabled, p.CustomDomainEnabled, p.SmsCredit,
            p.FeeBillingEnabled, p.PayrollEnabled, p.ExpenseTrackingEnabled, p.InventoryManagementEnabled, 
            p.AiDraftingEnabled, p.WhatsAppNotificationsEnabled, p.AssessEnabled,
            SafeParseArray(p.AvailableFeaturesJson), SafeParseArray(p.NotAvailableFeaturesJson),
            p.CreatedAt, p.UpdatedAt
        );

        /// <summary>
        /// Turns stored JSON back into a string array; blank input, the JSON literal null and
        /// malformed JSON all yield an empty array, while "[\"sms\",\"api\"]" yields two entries.
        /// </summary>
        private static string[] SafeParseArray(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return Array.Empty<string>();
            try 
            {
                return JsonSerializer.Deserialize<string[]>(json) ?? Array.Empty<string>();
            } 
            catch 
            {
                return Array.Empty<string>();
            }
        }
    }
}
