/*
 * Manages testimonials that schools submit. Schools submit entries that start as pending, and
 * callers can page through them, make them active or rejected, or delete them. Each method works
 * through the shared IApplicationDbContext and saves its change before any later read. After
 * saving, submission and approval look up the school's name and send a platform notification
 * through IPlatformNotifier; rejection and deletion send none. A lookup by id that finds nothing
 * returns a failed Result with "Testimonial not found." and leaves the data unchanged.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Testimonials;

public class TestimonialService : ITestimonialService
{
    private readonly IApplicationDbContext _db;
    private readonly IPlatformNotifier _notifier;

    public TestimonialService(IApplicationDbContext db, IPlatformNotifier notifier)
    {
        _db = db;
        _notifier = notifier;
    }

    /// <summary>
    /// Stores the trimmed fields as a new pending testimonial and saves it before notifying, so the
    /// notification can refer to testimonial.Id. Name and Position are trimmed again for the
    /// notification text.
    /// </summary>
    public async Task<Result> SubmitAsync(Guid schoolId, Guid schoolUserId, SubmitTestimonialRequest request,
        CancellationToken cancellationToken = default)
    {
        var testimonial = new Testimonial
        {
            SchoolId = schoolId,
            SchoolUserId = schoolUserId,
            Name = request.Name.Trim(),
            Position = request.Position.Trim(),
            Message = request.Message.Trim(),
            Status = TestimonialStatus.Pending
        };
        _db.Testimonials.Add(testimonial);
        await _db.SaveChangesAsync(cancellationToken);

        // The school name is read after the save; if no school matches schoolId, the title reads
        // "New testimonial from a school".
        var schoolName = await _db.Schools.Where(s => s.Id == schoolId).Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? "a school";

        await _notifier.NotifyAsync(
            "testimonial.submitted",
            $"New testimonial from {schoolName}",
            $"{request.Name.Trim()} ({request.Position.Trim()}) submitted a testimonial.",
            relatedEntityId: testimonial.Id, cancellationToken: cancellationToken);

        return Result.Success();
    }

    public async Task<PagedResult<PlatformTestimonialDto>> GetAllAsync(int page, int pageSize,
        CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected rather than rejected: page 0 or a negative page becomes
        // 1, pageSize 0 becomes 1, and pageSize 500 becomes 100.
        page = Math.Max(page, 1);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // This is an inner join, so a testimonial whose SchoolId matches no school is left out of
        // both the count and the page. Ordering is oldest first by CreatedAt, which keeps the
        // pages stable between calls.
        var query = _db.Testimonials.Join(_db.Schools,
                testimonial => testimonial.SchoolId,
                school => school.Id,
                (testimonial, school) => new { testimonial, SchoolName = school.Name })
            .OrderBy(x => x.testimonial.CreatedAt);

        // The count runs on the unpaged query, so TotalCount covers every joined row. For example,
        // page 3 with pageSize 20 skips 40 rows and takes up to 20.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query.Skip((page - 1) * pageSize).Take(pageSize)
            .Select(x => new PlatformTestimonialDto
            {
                Id = x.testimonial.Id,
                Name = x.testimonial.Name,
                Position = x.testimonial.Position,
                Message = x.testimonial.Message,
                Status = x.testimonial.Status,
                SchoolName = x.SchoolName,
                CreatedAt = x.testimonial.CreatedAt
            }).ToListAsync(cancellationToken);

        return new PagedResult<PlatformTestimonialDto>
        {
            Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount
        };
    }

    /// <summary>
    /// Sets Active whatever the current status is, stamps UpdatedAt in UTC and saves, then sends a
    /// notification naming actorName and returns the updated testimonial.
    /// </summary>
    public async Task<Result<PlatformTestimonialDto>> ActivateAsync(Guid testimonialId, string actorName,
        CancellationToken cancellationToken = default)
    {
        var testimonial = await _db.Testimonials.FirstOrDefaultAsync(t => t.Id == testimonialId, cancellationToken);
        if (testimonial is null)
            return Result<PlatformTestimonialDto>.Failure("Testimonial not found.");

        testimonial.Status = TestimonialStatus.Active;
        testimonial.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        // A missing school shows as "a school" in the notification but as an empty SchoolName in
        // the returned DTO.
        var schoolName = await _db.Schools.Where(s => s.Id == testimonial.SchoolId).Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        await _notifier.NotifyAsync(
            "testimonial.approved",
            $"Testimonial from {schoolName ?? "a school"} approved",
            $"{actorName} approved {testimonial.Name}'s testimonial.",
            relatedEntityId: testimonial.Id, cancellationToken: cancellationToken);

        return Result<PlatformTestimonialDto>.Success(new PlatformTestimonialDto
        {
            Id = testimonial.Id,
            Name = testimonial.Name,
            Position = testimonial.Position,
            Message = testimonial.Message,
            Status = testimonial.Status,
            SchoolName = schoolName ?? string.Empty,
            CreatedAt = testimonial.CreatedAt
        });
    }

    /// <summary>
    /// Follows the same steps as ActivateAsync but sets Rejected, and sends no notification; the
    /// returned DTO uses an empty SchoolName when the school is missing.
    /// </summary>
    public async Task<Result<PlatformTestimonialDto>> RejectAsync(Guid testimonialId, string actorName,
        CancellationToken cancellationToken = default)
    {
        var testimonial = await _db.Testimonials.FirstOrDefaultAsync(t => t.Id == testimonialId, cancellationToken);
        if (testimonial is null)
            return Result<PlatformTestimonialDto>.Failure("Testimonial not found.");

        testimonial.Status = TestimonialStatus.Rejected;
        testimonial.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        var schoolName = await _db.Schools.Where(s => s.Id == testimonial.SchoolId).Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        return Result<PlatformTestimonialDto>.Success(new PlatformTestimonialDto
        {
            Id = testimonial.Id,
            Name = testimonial.Name,
            Position = testimonial.Position,
            Message = testimonial.Message,
            Status = testimonial.Status,
            SchoolName = schoolName ?? string.Empty,
            CreatedAt = testimonial.CreatedAt
        });
    }

    /// <summary>
    /// Removes the row outright rather than changing its status. An unknown id yields a failed
    /// Result and nothing is saved.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid testimonialId, CancellationToken cancellationToken = default)
    {
        var testimonial = await _db.Testimonials.FirstOrDefaultAsync(t => t.Id == testimonialId, cancellationToken);
        if (testimonial is null)
            return Result.Failure("Testimonial not found.");

        _db.Testimonials.Remove(testimonial);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
