/*
 * Records stock being handed out from inventory variants to students, staff or accepted
 * applicants, and reports on those hand-outs. IssueAsync and IssueBatchAsync check the variant and
 * recipients against the school, take the quantity off QuantityOnHand and add dispersal records in
 * the same save. GetHistoryAsync and GetSummaryAsync both start from the shared Filter query.
 * History pages ids and builds each row through MapAsync, while the summary groups projected rows
 * in the database. GetMineAsync, SearchRecipientsAsync and GetBatchCandidatesAsync are read-only
 * lookups scoped to the school.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Inventory;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

/// <summary>
/// Every public method takes a schoolId and adds it to each query, so records, variants and
/// recipients from another school are never read or changed.
/// </summary>
public class InventoryDispersalService : IInventoryDispersalService
{
    /// <summary>
    /// One context serves every call. The variant loaded in the issue methods is tracked by it, so
    /// changes to its stock are saved by the same SaveChangesAsync that inserts the records.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public InventoryDispersalService(IApplicationDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Issues one quantity of a variant to a single recipient. Checks run in order: the variant,
    /// then stock, then the recipient. The first failure returns a Failure result before anything
    /// is changed.
    /// </summary>
    public async Task<Result<InventoryDispersalRecordDto>> IssueAsync(
        Guid schoolId,
        Guid? issuedByUserId,
        CreateInventoryDispersalRequest request,
        CancellationToken cancellationToken = default)
    {
        // The variant must belong to an item of this school. A variant id from another school
        // fails the same way as an unknown id.
        InventoryItemVariant? variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == request.VariantId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null)
        {
            return Result<InventoryDispersalRecordDto>.Failure("Inventory item variant not found.");
        }

        // Issuing exactly the stock on hand passes, because only a strictly smaller stock fails.
        // For example, 5 on hand with a request for 5 leaves 0, while a request for 6 is refused.
        if (variant.QuantityOnHand < request.Quantity)
        {
            return Result<InventoryDispersalRecordDto>.Failure("Not enough stock on hand to issue this quantity.");
        }

        switch (request.RecipientType)
        {
            // Students must be in this school and not archived, so archived students cannot
            // receive items.
            case InventoryDispersalRecipientType.Student:
                bool studentExists = await _db.Students.AnyAsync(
                    s => s.Id == request.RecipientStudentId && s.SchoolId == schoolId && !s.IsArchived,
                    cancellationToken);
                if (!studentExists)
                {
                    return Result<InventoryDispersalRecordDto>.Failure("Student not found.");
                }

                break;
            // Staff are only matched by id and school. There is no archive condition for them.
            case InventoryDispersalRecipientType.Staff:
                bool staffExists = await _db.Staff.AnyAsync(
                    s => s.Id == request.RecipientStaffId && s.SchoolId == schoolId,
                    cancellationToken);
                if (!staffExists)
                {
                    return Result<InventoryDispersalRecordDto>.Failure("Staff member not found.");
                }

                break;
            // Applicants qualify only while their application status is Accepted. This is the same
            // rule SearchRecipientsAsync uses to list them.
            case InventoryDispersalRecipientType.Applicant:
                bool applicationExists = await _db.AdmissionApplications.AnyAsync(
                    a => a.Id == request.RecipientApplicationId
                        && a.SchoolId == schoolId
                        && a.Status == AdmissionApplicationStatus.Accepted,
                    cancellationToken);
                if (!applicationExists)
                {
                    return Result<InventoryDispersalRecordDto>.Failure("Accepted applicant not found.");
                }

                break;
        }

        // The variant is tracked, so this decrement and the new record below are written together
        // by the single SaveChangesAsync.
        variant.QuantityOnHand -= request.Quantity;
        variant.UpdatedAt = DateTimeOffset.UtcNow;

        // Only the recipient id that matches RecipientType is stored, and the other two are forced
        // to null. A request carrying stray ids for other types therefore cannot leave a record
        // pointing at two recipients.
        InventoryDispersalRecord record = new()
        {
            SchoolId = schoolId,
            VariantId = request.VariantId,
            Quantity = request.Quantity,
            RecipientType = request.RecipientType,
            RecipientStudentId = request.RecipientType == InventoryDispersalRecipientType.Student
                ? request.RecipientStudentId
                : null,
            RecipientStaffId = request.RecipientType == InventoryDispersalRecipientType.Staff
                ? request.RecipientStaffId
                : null,
            RecipientApplicationId = request.RecipientType == InventoryDispersalRecipientType.Applicant
                ? request.RecipientApplicationId
                : null,
            IssuedByUserId = issuedByUserId,
            IssuedAt = DateTimeOffset.UtcNow,
            Reference = string.IsNullOrWhiteSpace(request.Reference) ? null : request.Reference.Trim(),
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
            UnitCostAtIssueMinor = variant.UnitCostMinor,
        };

        _db.InventoryDispersalRecords.Add(record);
        await _db.SaveChangesAsync(cancellationToken);
        // The record is re-read through MapAsync after saving, so the returned row has the same
        // shape and resolved names as history rows.
        return Result<InventoryDispersalRecordDto>.Success(await MapAsync(record.Id, cancellationToken));
    }

    /// <summary>
    /// Returns one page of dispersal records, newest first, along with the total count across all
    /// pages.
    /// </summary>
    public async Task<PagedResult<InventoryDispersalRecordDto>> GetHistoryAsync(
        Guid schoolId, InventoryDispersalHistoryQuery query, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and the page size is held between 1 and 100. For example,
        // PageSize 0 becomes 1 and 500 becomes 100.
        int page = Math.Max(1, query.Page);
        int pageSize = Math.Clamp(query.PageSize, 1, 100);

        IQueryable<InventoryDispersalRecord> records = Filter(schoolId, query);
        // The count uses the filtered query before paging, so TotalCount reflects every match, not
        // just this page.
        int totalCount = await records.CountAsync(cancellationToken);

        // Only ids are fetched for the page. For example, page 3 with pageSize 20 skips 40 records
        // and takes the next 20.
        List<Guid> ids = await records
            .OrderByDescending(d => d.IssuedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(d => d.Id)
            .ToListAsync(cancellationToken);

        List<InventoryDispersalRecordDto> mapped = [];
        // Ids are mapped one at a time in the IssuedAt order above, so the page keeps its sort.
        // Each MapAsync call runs its own queries. A record that can no longer be read is dropped
        // from Items, while TotalCount still includes it.
        foreach (Guid id in ids)
        {
            InventoryDispersalRecordDto? dto = await MapAsync(id, cancellationToken);
            if (dto is not null)
            {
                mapped.Add(dto);
            }
        }

        return new PagedResult<InventoryDispersalRecordDto>
        {
            Items = mapped,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    /// <summary>
    /// Builds the shared, untracked base query for history and summary. Each optional filter is
    /// applied only when set, and all set filters are combined with AND.
    /// </summary>
    private IQueryable<InventoryDispersalRecord> Filter(Guid schoolId, InventoryDispersalFilter query)
    {
        IQueryable<InventoryDispersalRecord> records = _db.InventoryDispersalRecords
            .AsNoTracking()
            .Where(d => d.SchoolId == schoolId);

        if (query.VariantId is { } variantId)
        {
            records = records.Where(d => d.VariantId == variantId);
        }

        if (query.ItemId is { } itemId)
        {
            // Filtering by item goes through the variant navigation, so every variant of that item
            // matches.
            records = records.Where(d => d.Variant!.ItemId == itemId);
        }

        if (query.StudentId is { } studentId)
        {
            records = records.Where(d => d.RecipientStudentId == studentId);
        }

        if (query.StaffId is { } staffId)
        {
            records = records.Where(d => d.RecipientStaffId == staffId);
        }

        if (query.ApplicationId is { } applicationId)
        {
            records = records.Where(d => d.RecipientApplicationId == applicationId);
        }

        if (query.BatchId is { } batchId)
        {
            records = records.Where(d => d.BatchId == batchId);
        }

        if (!string.IsNullOrWhiteSpace(query.Size))
        {
            // The size must match exactly. A blank or whitespace Size means no size filter at all.
            records = records.Where(d => d.Variant!.Size == query.Size);
        }

        if (query.DateFrom is { } from)
        {
            // DateFrom includes the whole of its day, because the comparison starts at midnight of
            // that date.
            records = records.Where(d => d.IssuedAt >= from.ToDateTime(TimeOnly.MinValue));
        }

        if (query.DateTo is { } to)
        {
            // DateTo also includes the whole of its day. The upper bound is midnight of the
            // following day and is exclusive, so a DateTo of day D keeps everything issued before
            // the start of D+1.
            records = records.Where(d => d.IssuedAt < to.AddDays(1).ToDateTime(TimeOnly.MinValue));
        }

        return records;
    }

    /// <summary>
    /// Flat projection of a dispersal joined to its variant, item and category. Every grouping in
    /// GetSummaryAsync aggregates over this same shape.
    /// </summary>
    private sealed class SummarySource
    {
        public Guid CategoryId { get; init; }
        public string CategoryName { get; init; } = string.Empty;
        public Guid ItemId { get; init; }
        public string ItemName { get; init; } = string.Empty;
        public Guid VariantId { get; init; }
        public string VariantLabel { get; init; } = string.Empty;
        public string? Size { get; init; }
        public int Quantity { get; init; }
        /// <summary>
        /// A null value marks a dispersal issued while the variant had no unit cost.
        /// </summary>
        public long? UnitCostMinor { get; init; }
    }

    /// <summary>
    /// Result of one grouping. Identity fields stay null where the chosen grouping does not include
    /// them. For example, a Category grouping leaves all item and variant fields null.
    /// </summary>
    private sealed class SummaryAggregate
    {
        public Guid? CategoryId { get; init; }
        public string? CategoryName { get; init; }
        public Guid? ItemId { get; init; }
        public string? ItemName { get; init; }
        public Guid? VariantId { get; init; }
        public string? VariantLabel { get; init; }
        public string? Size { get; init; }
        public int TotalQuantity { get; init; }
        public int DispersalCount { get; init; }
        /// <summary>
        /// This sum is in minor units and is converted to major units only when the output rows are
        /// built.
        /// </summary>
        public long TotalCostMinor { get; init; }
        /// <summary>
        /// Counts dispersals whose cost was unknown. These add 0 to TotalCostMinor, so the total
        /// cost understates the real cost whenever this is above 0.
        /// </summary>
        public int UncostedCount { get; init; }
    }

    /// <summary>
    /// Totals the filtered dispersals by category, item, variant, or by item and size. Each row
    /// gives the quantity, the number of dispersals, the cost, and whether any dispersal was
    /// uncosted.
    /// </summary>
    public async Task<IReadOnlyList<InventoryDispersalSummaryRowDto>> GetSummaryAsync(
        Guid schoolId, InventoryDispersalSummaryQuery query, CancellationToken cancellationToken = default)
    {
        IQueryable<SummarySource> source = Filter(schoolId, query)
            .Select(d => new SummarySource
            {
                CategoryId = d.Variant!.Item.CategoryId,
                CategoryName = d.Variant.Item.Category.Name,
                ItemId = d.Variant.ItemId,
                ItemName = d.Variant.Item.Name,
                VariantId = d.VariantId,
                VariantLabel = d.Variant.Label,
                Size = d.Variant.Size,
                Quantity = d.Quantity,
                UnitCostMinor = d.UnitCostAtIssueMinor,
            });

        // Each branch groups and aggregates in the database and differs only in its key. Any value
        // other than Category, Item or Variant falls to the last branch, which groups by item and
        // size.
        List<SummaryAggregate> groups = query.GroupBy switch
        {
            InventoryDispersalSummaryGroupBy.Category => await source
                .GroupBy(x => new { x.CategoryId, x.CategoryName })
                .Select(g => new SummaryAggregate
                {
                    CategoryId = g.Key.CategoryId,
                    CategoryName = g.Key.CategoryName,
                    TotalQuantity = g.Sum(x => x.Quantity),
                    DispersalCount = g.Count(),
                    TotalCostMinor = g.Sum(x => (x.UnitCostMinor ?? 0L) * x.Quantity),
                    UncostedCount = g.Count(x => x.UnitCostMinor == null),
                })
                .ToListAsync(cancellationToken),
            InventoryDispersalSummaryGroupBy.Item => await source
                .GroupBy(x => new { x.CategoryId, x.CategoryName, x.ItemId, x.ItemName })
                .Select(g => new SummaryAggregate
                {
                    CategoryId = g.Key.CategoryId,
                    CategoryName = g.Key.CategoryName,
                    ItemId = g.Key.ItemId,
                    ItemName = g.Key.ItemName,
                    TotalQuantity = g.Sum(x => x.Quantity),
                    DispersalCount = g.Count(),
                    TotalCostMinor = g.Sum(x => (x.UnitCostMinor ?? 0L) * x.Quantity),
                    UncostedCount = g.Count(x => x.UnitCostMinor == null),
                })
                .ToListAsync(cancellationToken),
            InventoryDispersalSummaryGroupBy.Variant => await source
                .GroupBy(x => new
                {
                    x.CategoryId, x.CategoryName, x.ItemId, x.ItemName, x.VariantId, x.VariantLabel, x.Size
                })
                .Select(g => new SummaryAggregate
                {
                    CategoryId = g.Key.CategoryId,
                    CategoryName = g.Key.CategoryName,
                    ItemId = g.Key.ItemId,
                    ItemName = g.Key.ItemName,
                    VariantId = g.Key.VariantId,
                    VariantLabel = g.Key.VariantLabel,
                    Size = g.Key.Size,
                    TotalQuantity = g.Sum(x => x.Quantity),
                    DispersalCount = g.Count(),
                    TotalCostMinor = g.Sum(x => (x.UnitCostMinor ?? 0L) * x.Quantity),
                    UncostedCount = g.Count(x => x.UnitCostMinor == null),
                })
                .ToListAsync(cancellationToken),
            _ => await source
                .GroupBy(x => new { x.CategoryId, x.CategoryName, x.ItemId, x.ItemName, x.Size })
                .Select(g => new SummaryAggregate
                {
                    CategoryId = g.Key.CategoryId,
                    CategoryName = g.Key.CategoryName,
                    ItemId = g.Key.ItemId,
                    ItemName = g.Key.ItemName,
                    Size = g.Key.Size,
                    TotalQuantity = g.Sum(x => x.Quantity),
                    DispersalCount = g.Count(),
                    TotalCostMinor = g.Sum(x => (x.UnitCostMinor ?? 0L) * x.Quantity),
                    UncostedCount = g.Count(x => x.UnitCostMinor == null),
                })
                .ToListAsync(cancellationToken),
        };

        // Sorting runs in memory on the loaded groups, largest quantity first. Ties are broken by
        // name fields, and fields that the grouping left null tie with each other.
        return groups
            .OrderByDescending(a => a.TotalQuantity)
            .ThenBy(a => a.CategoryName)
            .ThenBy(a => a.ItemName)
            .ThenBy(a => a.Size)
            .ThenBy(a => a.VariantLabel)
            .Select(a => new InventoryDispersalSummaryRowDto
            {
                CategoryId = a.CategoryId,
                CategoryName = a.CategoryName,
                ItemId = a.ItemId,
                ItemName = a.ItemName,
                VariantId = a.VariantId,
                VariantLabel = a.VariantLabel,
                Size = a.Size,
                TotalQuantity = a.TotalQuantity,
                DispersalCount = a.DispersalCount,
                TotalCostMajor = Money.ToMajor(a.TotalCostMinor),
                HasUncostedDispersals = a.UncostedCount > 0,
            })
            .ToList();
    }

    /// <summary>
    /// Lists the items issued to the staff record linked to the calling school user, newest first.
    /// </summary>
    public async Task<Result<PagedResult<MyInventoryDispersalDto>>> GetMineAsync(
        Guid schoolId, Guid schoolUserId, MyInventoryDispersalQuery query, CancellationToken cancellationToken = default)
    {
        // The staff id comes back null both when the user is not found in this school and when the
        // user has no staff link. Both cases give the same Failure.
        Guid? staffId = await _db.SchoolUsers
            .Where(u => u.Id == schoolUserId && u.SchoolId == schoolId)
            .Select(u => u.StaffId)
            .FirstOrDefaultAsync(cancellationToken);

        if (staffId is null)
        {
            return Result<PagedResult<MyInventoryDispersalDto>>.Failure(
                "Your account isn't linked to a staff record, so there are no issued items to show.");
        }

        int page = Math.Max(1, query.Page);
        int pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Only dispersals with this staff member as recipient are included. Student and applicant
        // dispersals never appear here.
        IQueryable<InventoryDispersalRecord> records = _db.InventoryDispersalRecords
            .AsNoTracking()
            .Where(d => d.SchoolId == schoolId && d.RecipientStaffId == staffId);

        int totalCount = await records.CountAsync(cancellationToken);

        // Unlike GetHistoryAsync, the page is projected directly in one query, so recipient and
        // issuer names are not resolved.
        List<MyInventoryDispersalDto> items = await records
            .OrderByDescending(d => d.IssuedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(d => new MyInventoryDispersalDto
            {
                Id = d.Id,
                ItemName = d.Variant!.Item.Name,
                VariantLabel = d.Variant.Label,
                Size = d.Variant.Size,
                Quantity = d.Quantity,
                IssuedAt = d.IssuedAt,
                Reference = d.Reference,
                Notes = d.Notes,
            })
            .ToListAsync(cancellationToken);

        return Result<PagedResult<MyInventoryDispersalDto>>.Success(new PagedResult<MyInventoryDispersalDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        });
    }

    /// <summary>
    /// Returns up to 20 possible recipients of one type, newest first, optionally narrowed by a
    /// name search.
    /// </summary>
    public async Task<IReadOnlyList<InventoryDispersalRecipientOptionDto>> SearchRecipientsAsync(
        Guid schoolId,
        InventoryDispersalRecipientType type,
        string? search,
        CancellationToken cancellationToken = default)
    {
        // A blank search gives a null pattern, which turns off name filtering and returns the 20
        // most recently created candidates.
        string? pattern = string.IsNullOrWhiteSpace(search) ? null : SearchPattern.Contains(search);

        switch (type)
        {
            case InventoryDispersalRecipientType.Student:
                IQueryable<Student> students = _db.Students
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId && !s.IsArchived);
                if (pattern is not null)
                {
                    // The pattern is matched case-insensitively by ILIKE against first and last
                    // name joined by a space, so a search can span both names. A backslash is
                    // passed as the escape character.
                    students = students.Where(s => EF.Functions.ILike(s.FirstName + " " + s.LastName, pattern!, "\\"));
                }
                return await students
                    .OrderByDescending(s => s.CreatedAt)
                    .Take(20)
                    .Select(s => new InventoryDispersalRecipientOptionDto
                    {
                        Id = s.Id,
                        Type = InventoryDispersalRecipientType.Student,
                        Name = s.FirstName + " " + s.LastName,
                        Subtitle = s.CurrentClass.ClassName,
                    })
                    .ToListAsync(cancellationToken);

            case InventoryDispersalRecipientType.Staff:
                IQueryable<Staff> staff = _db.Staff
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId);
                if (pattern is not null)
                {
                    staff = staff.Where(s => EF.Functions.ILike(s.FirstName + " " + s.LastName, pattern!, "\\"));
                }
                return await staff
                    .OrderByDescending(s => s.CreatedAt)
                    .Take(20)
                    .Select(s => new InventoryDispersalRecipientOptionDto
                    {
                        Id = s.Id,
                        Type = InventoryDispersalRecipientType.Staff,
                        Name = s.FirstName + " " + s.LastName,
                        Subtitle = s.PhoneNumber,
                    })
                    .ToListAsync(cancellationToken);

            // Only accepted applications are offered, matching the status IssueAsync requires for
            // an applicant recipient.
            case InventoryDispersalRecipientType.Applicant:
                IQueryable<AdmissionApplication> applications = _db.AdmissionApplications
                    .AsNoTracking()
                    .Where(a => a.SchoolId == schoolId && a.Status == AdmissionApplicationStatus.Accepted);
                if (pattern is not null)
                {
                    applications = applications.Where(a =>
                        EF.Functions.ILike(a.FirstName + " " + a.LastName, pattern!, "\\"));
                }
                return await applications
                    .OrderByDescending(a => a.CreatedAt)
                    .Take(20)
                    .Select(a => new InventoryDispersalRecipientOptionDto
                    {
                        Id = a.Id,
                        Type = InventoryDispersalRecipientType.Applicant,
                        Name = a.FirstName + " " + a.LastName,
                        Subtitle = a.ReferenceNumber,
                    })
                    .ToListAsync(cancellationToken);

            // An unrecognised type returns an empty list rather than a failure.
            default:
                return Array.Empty<InventoryDispersalRecipientOptionDto>();
        }
    }

    /// <summary>
    /// Returns the full candidate list for a batch issue, sorted by first and then last name, with
    /// no 20-row limit.
    /// </summary>
    public async Task<IReadOnlyList<InventoryDispersalRecipientOptionDto>> GetBatchCandidatesAsync(
        Guid schoolId, InventoryDispersalRecipientType type, Guid? classRoomId,
        CancellationToken cancellationToken = default)
    {
        switch (type)
        {
            case InventoryDispersalRecipientType.Student:
                // Students are listed only per class. Without a classRoomId the result is empty
                // rather than every student in the school.
                if (classRoomId is not { } classId) return [];
                return await _db.Students
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId && !s.IsArchived && s.CurrentClassId == classId)
                    .OrderBy(s => s.FirstName).ThenBy(s => s.LastName)
                    .Select(s => new InventoryDispersalRecipientOptionDto
                    {
                        Id = s.Id,
                        Type = InventoryDispersalRecipientType.Student,
                        Name = s.FirstName + " " + s.LastName,
                        Subtitle = s.CurrentClass.ClassName,
                    })
                    .ToListAsync(cancellationToken);
            case InventoryDispersalRecipientType.Staff:
                return await _db.Staff
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId)
                    .OrderBy(s => s.FirstName).ThenBy(s => s.LastName)
                    .Select(s => new InventoryDispersalRecipientOptionDto
                    {
                        Id = s.Id,
                        Type = InventoryDispersalRecipientType.Staff,
                        Name = s.FirstName + " " + s.LastName,
                        Subtitle = s.PhoneNumber,
                    })
                    .ToListAsync(cancellationToken);
            // Types other than Student and Staff, applicants included, get no candidates.
            default:
                return [];
        }
    }

    /// <summary>
    /// Issues the same quantity to each of several recipients as one batch. Either every record is
    /// added and the stock is reduced once, or nothing changes.
    /// </summary>
    public async Task<Result<BatchDispersalResultDto>> IssueBatchAsync(
        Guid schoolId, Guid? issuedByUserId, CreateBatchInventoryDispersalRequest request,
        CancellationToken cancellationToken = default)
    {
        InventoryItemVariant? variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == request.VariantId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null)
            return Result<BatchDispersalResultDto>.Failure("Inventory item variant not found.");

        // Duplicate ids are removed first, so a recipient listed twice receives items once. For
        // example, [A, A, B] with 2 each needs 4, not 6.
        List<Guid> recipientIds = request.RecipientIds.Distinct().ToList();
        int totalQuantity = request.QuantityPerRecipient * recipientIds.Count;
        // Stock is checked against the whole batch before any recipient is validated, so a
        // shortfall is reported even if some ids would also fail.
        if (variant.QuantityOnHand < totalQuantity)
            return Result<BatchDispersalResultDto>.Failure("Not enough stock on hand to issue this quantity to every recipient.");

        List<Guid> validRecipientIds;
        // Student ids are checked against non-archived students of this school. Every other
        // recipient type is looked up in Staff.
        switch (request.RecipientType)
        {
            case InventoryDispersalRecipientType.Student:
                validRecipientIds = await _db.Students
                    .Where(s => s.SchoolId == schoolId && !s.IsArchived && recipientIds.Contains(s.Id))
                    .Select(s => s.Id)
                    .ToListAsync(cancellationToken);
                break;
            default:
                validRecipientIds = await _db.Staff
                    .Where(s => s.SchoolId == schoolId && recipientIds.Contains(s.Id))
                    .Select(s => s.Id)
                    .ToListAsync(cancellationToken);
                break;
        }

        // Each deduplicated id must match exactly one recipient, so a single unknown or archived
        // id fails the whole batch and nothing is saved.
        if (validRecipientIds.Count != recipientIds.Count)
            return Result<BatchDispersalResultDto>.Failure("One or more recipients could not be found.");

        // One batch id and one timestamp are shared by every record, which lets history be
        // filtered by BatchId and shows the batch as issued at one moment.
        Guid batchId = Guid.NewGuid();
        DateTimeOffset now = DateTimeOffset.UtcNow;
        string? reference = string.IsNullOrWhiteSpace(request.Reference) ? null : request.Reference.Trim();
        string? notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim();

        foreach (Guid recipientId in validRecipientIds)
        {
            _db.InventoryDispersalRecords.Add(new InventoryDispersalRecord
            {
                SchoolId = schoolId,
                VariantId = request.VariantId,
                Quantity = request.QuantityPerRecipient,
                RecipientType = request.RecipientType,
                RecipientStudentId = request.RecipientType == InventoryDispersalRecipientType.Student
                    ? recipientId : null,
                RecipientStaffId = request.RecipientType == InventoryDispersalRecipientType.Staff
                    ? recipientId : null,
                IssuedByUserId = issuedByUserId,
                IssuedAt = now,
                Reference = reference,
                Notes = notes,
                UnitCostAtIssueMinor = variant.UnitCostMinor,
                BatchId = batchId,
            });
        }

        // The variant is reduced once by the batch total, not once per record, and
        // SaveChangesAsync then writes that change and all new records together.
        variant.QuantityOnHand -= totalQuantity;
        variant.UpdatedAt = now;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<BatchDispersalResultDto>.Success(new BatchDispersalResultDto
        {
            BatchId = batchId,
            IssuedCount = validRecipientIds.Count,
            TotalQuantity = totalQuantity,
        });
    }

    /// <summary>
    /// Builds the full output row for one dispersal. It loads the record with its variant and item,
    /// then runs separate lookups for each recipient name present and for the issuer.
    /// </summary>
    private async Task<InventoryDispersalRecordDto?> MapAsync(Guid id, CancellationToken cancellationToken)
    {
        InventoryDispersalRecord? record = await _db.InventoryDispersalRecords
            .AsNoTracking()
            .Include(d => d.Variant).ThenInclude(v => v!.Item)
            .FirstOrDefaultAsync(d => d.Id == id, cancellationToken);
        // A null return lets GetHistoryAsync skip the record. IssueAsync passes the value straight
        // into its Success result.
        if (record is null)
        {
            return null;
        }

        string? recipientStudentName = null;
        // Each name lookup runs only when its id is set, so a record normally costs one recipient
        // lookup plus the issuer lookup. Recipients are matched by id alone, without school or
        // archive conditions, so names still resolve after a student is archived.
        if (record.RecipientStudentId is { } studentId)
        {
            recipientStudentName = await _db.Students
                .AsNoTracking()
                .Where(s => s.Id == studentId)
                .Select(s => s.FirstName + " " + s.LastName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        string? recipientStaffName = null;
        if (record.RecipientStaffId is { } staffId)
        {
            recipientStaffName = await _db.Staff
                .AsNoTracking()
                .Where(s => s.Id == staffId)
                .Select(s => s.FirstName + " " + s.LastName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        string? recipientApplicationName = null;
        if (record.RecipientApplicationId is { } applicationId)
        {
            recipientApplicationName = await _db.AdmissionApplications
                .AsNoTracking()
                .Where(a => a.Id == applicationId)
                .Select(a => a.FirstName + " " + a.LastName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        string? issuedByName = null;
        if (record.IssuedByUserId is { } userId)
        {
            issuedByName = await _db.SchoolUsers
                .AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.Name)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // A missing variant or item shows as empty strings rather than failing. The stored cost is
        // converted to major units only here.
        return new InventoryDispersalRecordDto
        {
            Id = record.Id,
            VariantId = record.VariantId,
            ItemName = record.Variant?.Item?.Name ?? string.Empty,
            VariantLabel = record.Variant?.Label ?? string.Empty,
            Size = record.Variant?.Size,
            Quantity = record.Quantity,
            RecipientType = record.RecipientType,
            RecipientStudentId = record.RecipientStudentId,
            RecipientStudentName = recipientStudentName,
            RecipientStaffId = record.RecipientStaffId,
            RecipientStaffName = recipientStaffName,
            RecipientApplicationId = record.RecipientApplicationId,
            RecipientApplicationName = recipientApplicationName,
            IssuedByName = issuedByName,
            IssuedAt = record.IssuedAt,
            Reference = record.Reference,
            Notes = record.Notes,
            UnitCostAtIssueMajor = Money.ToMajor(record.UnitCostAtIssueMinor),
            BatchId = record.BatchId,
        };
    }
}
