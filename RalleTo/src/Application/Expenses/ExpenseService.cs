/*
 * Provides create, read, update and delete for a school's expense records, plus a per-category
 * summary and Excel or PDF exports that are uploaded and returned as short-lived download links.
 * Every query is scoped by schoolId, and the list, summary and export paths all build on the same
 * FilterExpenses query, so they accept the same criteria. Receipts and export files go through the
 * file proxy service, and an upload failure becomes a failed Result before anything is saved.
 * Writes produce their DTO through MapAsync, which looks up the category name when the navigation
 * is not loaded.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Expenses;

public class ExpenseService : IExpenseService
{
    /// <summary>
    /// Fallback header and alternate-row colours for the Excel export, used when the school has no
    /// colour of its own.
    /// </summary>
    private const string DefaultPrimaryHex = "#EA580C";
    private const string DefaultSecondaryHex = "#FFF7ED";
    /// <summary>
    /// Passed to the upload as the link lifetime and also used to compute the ExpiresAt reported to
    /// the caller.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;

    public ExpenseService(IApplicationDbContext db, IFileProxyService files)
    {
        _db = db;
        _files = files;
    }

    public async Task<Result<ExpenseDto>> CreateAsync(Guid schoolId, CreateExpenseRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // The category must exist and belong to the same school, so an expense cannot be tied to
        // another school's category.
        var categoryExists = await _db.ExpenseCategories.AnyAsync(
            c => c.Id == request.ExpenseCategoryId && c.SchoolId == schoolId, cancellationToken);
        if (!categoryExists) return Result<ExpenseDto>.Failure("Expense category not found.");

        string? receiptUrl = null;
        // The receipt is uploaded before the entity is built, so an upload error returns a failure
        // and no row is written.
        if (request.Receipt is not null)
        {
            try
            {
                receiptUrl = await _files.UploadAsync(schoolId, request.Receipt.OpenReadStream(), "expenses",
                    request.Receipt.FileName, request.Receipt.ContentType, cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<ExpenseDto>.Failure(ex.Message);
            }
        }

        var e = new Expense
        {
            SchoolId = schoolId,
            ExpenseCategoryId = request.ExpenseCategoryId,
            Description = request.Description.Trim(),
            AmountMinor = Money.ToMinor(request.AmountMajor),
            ExpenseDate = request.ExpenseDate,
            Vendor = string.IsNullOrWhiteSpace(request.Vendor) ? null : request.Vendor.Trim(),
            PaymentMethod = request.PaymentMethod,
            ReceiptUrl = receiptUrl,
            RecordedByActor = actor,
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
        };

        _db.Expenses.Add(e);
        await _db.SaveChangesAsync(cancellationToken);

        // A newly added entity has no ExpenseCategory loaded, so MapAsync reads the category name
        // with a separate query.
        return Result<ExpenseDto>.Success(await MapAsync(e, cancellationToken));
    }

    public async Task<PagedResult<ExpenseDto>> GetAllAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is clamped rather than rejected: Page 0 becomes 1 and PageSize 500
        // becomes 100. With Page 3 and PageSize 20, Skip is (3-1)*20 = 40.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var expenses = FilterExpenses(schoolId, query);
        // The count runs on the filtered query before ordering and paging, so TotalCount covers
        // every match and not just this page.
        var totalCount = await expenses.CountAsync(cancellationToken);

        var items = await expenses
            .OrderByDescending(e => e.ExpenseDate).ThenByDescending(e => e.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(e => new ExpenseDto
            {
                Id = e.Id,
                ExpenseCategoryId = e.ExpenseCategoryId,
                ExpenseCategoryName = e.ExpenseCategory!.Name,
                Description = e.Description,
                AmountMajor = Money.ToMajor(e.AmountMinor),
                ExpenseDate = e.ExpenseDate,
                Vendor = e.Vendor,
                PaymentMethod = e.PaymentMethod.ToString(),
                ReceiptUrl = e.ReceiptUrl,
                RecordedByActor = e.RecordedByActor,
                Notes = e.Notes,
                CreatedAt = e.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<ExpenseDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    public async Task<Result<ExpenseDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // Include loads the category so Map can fill the name, and AsNoTracking fits because
        // nothing here is saved.
        var e = await _db.Expenses
            .Include(x => x.ExpenseCategory)
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (e is null) return Result<ExpenseDto>.Failure("Expense not found.");

        return Result<ExpenseDto>.Success(Map(e));
    }

    public async Task<Result<ExpenseDto>> UpdateAsync(Guid schoolId, Guid id, UpdateExpenseRequest request, CancellationToken cancellationToken = default)
    {
        // This load is tracked, unlike the read paths, so the changes below are persisted by the
        // SaveChangesAsync call that follows.
        var expense = await _db.Expenses
            .Include(x => x.ExpenseCategory)
            .FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (expense is null) return Result<ExpenseDto>.Failure("Expense not found.");

        var categoryExists = await _db.ExpenseCategories.AnyAsync(
            c => c.Id == request.ExpenseCategoryId && c.SchoolId == schoolId, cancellationToken);
        if (!categoryExists) return Result<ExpenseDto>.Failure("Expense category not found.");

        // A new receipt takes precedence: when both Receipt and RemoveReceipt are set, the upload
        // wins and the removal flag is ignored.
        if (request.Receipt is not null)
        {
            try
            {
                expense.ReceiptUrl = await _files.UploadAsync(schoolId, request.Receipt.OpenReadStream(), "expenses",
                    request.Receipt.FileName, request.Receipt.ContentType, cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<ExpenseDto>.Failure(ex.Message);
            }
        }
        else if (request.RemoveReceipt)
        {
            expense.ReceiptUrl = null;
        }

        // Clearing the navigation loaded by Include stops MapAsync from returning the old
        // category's name. It then queries the name for the new id instead.
        if (expense.ExpenseCategoryId != request.ExpenseCategoryId)
        {
            expense.ExpenseCategoryId = request.ExpenseCategoryId;
            expense.ExpenseCategory = null;
        }

        expense.Description = request.Description.Trim();
        expense.AmountMinor = Money.ToMinor(request.AmountMajor);
        expense.ExpenseDate = request.ExpenseDate;
        expense.Vendor = string.IsNullOrWhiteSpace(request.Vendor) ? null : request.Vendor.Trim();
        expense.PaymentMethod = request.PaymentMethod;
        expense.Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim();
        // UpdatedAt is stamped here in UTC. CreateAsync sets no timestamps of its own.
        expense.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<ExpenseDto>.Success(await MapAsync(expense, cancellationToken));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // The entity is loaded tracked so Remove can delete it. A missing id or one belonging to
        // another school gives the same "not found" failure.
        var e = await _db.Expenses.FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (e is null) return Result.Failure("Expense not found.");

        _db.Expenses.Remove(e);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<ExpenseSummaryDto> GetSummaryAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default)
    {
        var expenses = FilterExpenses(schoolId, query);

        // Grouping on both id and name lets the category name be projected in one grouped query.
        // Groups are ordered by their minor-unit total, largest first.
        var grouped = await expenses
            .GroupBy(e => new { e.ExpenseCategoryId, e.ExpenseCategory!.Name })
            .Select(g => new
            {
                ExpenseCategoryId = g.Key.ExpenseCategoryId,
                Name = g.Key.Name,
                TotalMinor = g.Sum(e => e.AmountMinor),
                Count = g.Count(),
            })
            .OrderByDescending(c => c.TotalMinor)
            .ToListAsync(cancellationToken);

        var byCategory = grouped.Select(c => new ExpenseCategorySummaryDto
        {
            ExpenseCategoryId = c.ExpenseCategoryId,
            ExpenseCategoryName = c.Name,
            TotalMajor = Money.ToMajor(c.TotalMinor),
            Count = c.Count,
        }).ToList();

        // The grand total sums the already converted per-category values. With no matching
        // expenses, ByCategory is empty and TotalMajor is zero.
        return new ExpenseSummaryDto
        {
            TotalMajor = byCategory.Sum(c => c.TotalMajor),
            ByCategory = byCategory,
        };
    }

    public async Task<Result<FileDownloadDto>> ExportAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        var primaryHex = school.PrimaryColor ?? DefaultPrimaryHex;
        var secondaryHex = school.SecondaryColor ?? DefaultSecondaryHex;

        // Exports apply the same filters as the list but take every match with no paging, in the
        // same newest-first order.
        var expenses = await FilterExpenses(schoolId, query)
            .Include(e => e.ExpenseCategory)
            .OrderByDescending(e => e.ExpenseDate).ThenByDescending(e => e.CreatedAt)
            .ToListAsync(cancellationToken);

        using var wb = new ClosedXML.Excel.XLWorkbook();
        var ws = wb.Worksheets.Add("Expenses");

        // Layout: row 1 holds the title merged across the eight columns, row 2 the headers, and
        // data starts at row 3.
        ws.Row(1).Height = 24;
        var titleCell = ws.Cell(1, 1);
        // The date in the title is the current UTC date, not the date range of the filtered
        // expenses.
        titleCell.Value = $"{school.Name} — Expenses Export — {DateTimeOffset.UtcNow:dd MMM yyyy}";
        titleCell.Style.Font.Bold = true;
        titleCell.Style.Font.FontSize = 13;
        ws.Range(1, 1, 1, 8).Merge();

        string[] headers = ["Date", "Category", "Description", "Vendor", "Amount (GHS)", "Payment Method", "Recorded By", "Notes"];
        for (var i = 0; i < headers.Length; i++)
        {
            var cell = ws.Cell(2, i + 1);
            cell.Value = headers[i];
            cell.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromHtml(primaryHex);
            cell.Style.Font.FontColor = ClosedXML.Excel.XLColor.White;
            cell.Style.Font.Bold = true;
        }

        var alternateRowFill = ClosedXML.Excel.XLColor.FromHtml(secondaryHex);
        for (var i = 0; i < expenses.Count; i++)
        {
            // Expense index i lands on sheet row i + 3. Shading odd indices colours every second
            // data row, so rows 4, 6 and so on take the secondary colour.
            var rowIndex = i + 3;
            var e = expenses[i];
            if (i % 2 == 1) ws.Row(rowIndex).Style.Fill.BackgroundColor = alternateRowFill;
            ws.Cell(rowIndex, 1).Value = e.ExpenseDate.ToString("dd MMM yyyy");
            ws.Cell(rowIndex, 2).Value = e.ExpenseCategory?.Name ?? "";
            ws.Cell(rowIndex, 3).Value = e.Description;
            ws.Cell(rowIndex, 4).Value = e.Vendor ?? "";
            ws.Cell(rowIndex, 5).Value = Money.ToMajor(e.AmountMinor);
            ws.Cell(rowIndex, 6).Value = e.PaymentMethod.ToString();
            ws.Cell(rowIndex, 7).Value = e.RecordedByActor;
            ws.Cell(rowIndex, 8).Value = e.Notes ?? "";
        }

        // The total goes on the row right after the last expense. With 5 expenses the data fills
        // rows 3–7 and the total is on row 8. With none, the total is 0 on row 3.
        var totalRow = expenses.Count + 3;
        ws.Cell(totalRow, 4).Value = "Total";
        ws.Cell(totalRow, 4).Style.Font.Bold = true;
        ws.Cell(totalRow, 5).Value = Money.ToMajor(expenses.Sum(e => e.AmountMinor));
        ws.Cell(totalRow, 5).Style.Font.Bold = true;

        ws.Columns().AdjustToContents();
        // Freezing two rows keeps the title and header row visible while scrolling.
        ws.SheetView.FreezeRows(2);

        using var ms = new System.IO.MemoryStream();
        wb.SaveAs(ms);
        // SaveAs leaves the stream positioned at its end. Rewinding lets the upload read the
        // workbook from the first byte.
        ms.Position = 0;

        var url = await _files.UploadAsync(schoolId, ms, "expenses-excel", "Expenses Export.xlsx",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", DownloadLinkLifetime, cancellationToken);

        // ExpiresAt is computed after the upload finishes, so it can run slightly later than the
        // lifetime the link was actually given.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }

    public async Task<Result<FileDownloadDto>> ExportPdfAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        var expenses = await FilterExpenses(schoolId, query)
            .Include(e => e.ExpenseCategory)
            .OrderByDescending(e => e.ExpenseDate).ThenByDescending(e => e.CreatedAt)
            .ToListAsync(cancellationToken);

        // The logo is fetched only when the school has a non-blank LogoUrl. Otherwise the model
        // gets a null logo.
        var logo = string.IsNullOrWhiteSpace(school.LogoUrl) ? null : await _files.DownloadAsync(school.LogoUrl!, cancellationToken);

        var rows = expenses.Select(e => new ExpensesListRow
        {
            ExpenseDate = e.ExpenseDate.ToString("dd MMM yyyy"),
            CategoryName = e.ExpenseCategory?.Name ?? "",
            Description = e.Description,
            Vendor = e.Vendor,
            AmountMajor = Money.ToMajor(e.AmountMinor),
            PaymentMethod = e.PaymentMethod.ToString(),
        }).ToList();

        // Colours go to the PDF builder as stored, possibly null, without the Excel export's
        // default fallbacks.
        var bytes = ExpensesListPdfBuilder.Build(new ExpensesListModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logo,
            Expenses = rows,
            TotalMajor = Money.ToMajor(expenses.Sum(e => e.AmountMinor)),
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
        });

        var url = await _files.UploadAsync(schoolId, new MemoryStream(bytes), "expenses-pdf", "Expenses Export.pdf",
            "application/pdf", DownloadLinkLifetime, cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }

    /// <summary>
    /// Returns an unexecuted, untracked query, so callers can add Include, grouping, ordering or
    /// paging before running it. The school filter is always applied first, and each optional
    /// criterion narrows the result further.
    /// </summary>
    private IQueryable<Expense> FilterExpenses(Guid schoolId, ExpenseQuery query)
    {
        var expenses = _db.Expenses.AsNoTracking().Where(e => e.SchoolId == schoolId);

        // A null or empty Ids list adds no filter at all, rather than matching nothing.
        if (query.Ids is { Count: > 0 })
            expenses = expenses.Where(e => query.Ids.Contains(e.Id));

        if (query.ExpenseCategoryId is { } categoryId)
            expenses = expenses.Where(e => e.ExpenseCategoryId == categoryId);

        // Both bounds are inclusive: an expense dated exactly on From or To is kept.
        if (query.From is { } from)
            expenses = expenses.Where(e => e.ExpenseDate >= from);
        if (query.To is { } to)
            expenses = expenses.Where(e => e.ExpenseDate <= to);

        // A search that is null, empty or whitespace is ignored. Otherwise the pattern is matched
        // case-insensitively against the description, or against the vendor when one is set, with
        // backslash passed as the escape character.
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var pattern = SearchPattern.Contains(query.Search);
            expenses = expenses.Where(e =>
                EF.Functions.ILike(e.Description, pattern, "\\") ||
                (e.Vendor != null && EF.Functions.ILike(e.Vendor, pattern, "\\")));
        }

        return expenses;
    }

    private async Task<ExpenseDto> MapAsync(Expense e, CancellationToken cancellationToken)
    {
        // FirstAsync throws when the category row is missing, whereas the synchronous Map falls
        // back to an empty name.
        var categoryName = e.ExpenseCategory?.Name
            ?? await _db.ExpenseCategories.Where(c => c.Id == e.ExpenseCategoryId).Select(c => c.Name).FirstAsync(cancellationToken);
        return Map(e, categoryName);
    }

    /// <summary>
    /// Uses only the loaded navigation and runs no query, so the category name is empty unless
    /// ExpenseCategory was included.
    /// </summary>
    private static ExpenseDto Map(Expense e) => Map(e, e.ExpenseCategory?.Name ?? string.Empty);

    private static ExpenseDto Map(Expense e, string categoryName) => new()
    {
        Id = e.Id,
        ExpenseCategoryId = e.ExpenseCategoryId,
        ExpenseCategoryName = categoryName,
        Description = e.Description,
        AmountMajor = Money.ToMajor(e.AmountMinor),
        ExpenseDate = e.ExpenseDate,
        Vendor = e.Vendor,
        PaymentMethod = e.PaymentMethod.ToString(),
        ReceiptUrl = e.ReceiptUrl,
        RecordedByActor = e.RecordedByActor,
        Notes = e.Notes,
        CreatedAt = e.CreatedAt,
    };
}
