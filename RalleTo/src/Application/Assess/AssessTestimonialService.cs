using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>One live testimonial as the marketing page shows it.</summary>
public record PublicAssessTestimonialDto(string Name, string? OrganisationName, string Message);

/// <summary>A page of live testimonials and how many there are in all.</summary>
public record PublicAssessTestimonialsDto(IReadOnlyList<PublicAssessTestimonialDto> Items, int Total);

/// <summary>
/// Assess testimonials: submitted as Pending by a signed-in user, made Active or Rejected by the
/// platform, and only Active ones shown publicly.
/// </summary>
public class AssessTestimonialService : IAssessTestimonialService
{
    private readonly IApplicationDbContext _db;

    public AssessTestimonialService(IApplicationDbContext db) => _db = db;

    public async Task<Result> SubmitAsync(Guid organizationId, Guid userId,
        SubmitAssessTestimonialRequest request, CancellationToken cancellationToken = default)
    {
        // The name is looked up only when asked for. A missing organisation or a blank name is
        // stored as null.
        var organisationName = request.IncludeOrganisation
            ? await _db.AssessOrganizations.Where(o => o.Id == organizationId).Select(o => o.Name).FirstOrDefaultAsync(cancellationToken)
            : null;

        _db.AssessTestimonials.Add(new AssessTestimonial
        {
            OrganizationId = organizationId,
            AssessOrgUserId = userId,
            Name = request.Name.Trim(),
            OrganisationName = string.IsNullOrWhiteSpace(organisationName) ? null : organisationName,
            Message = request.Message.Trim(),
            Status = TestimonialStatus.Pending,
        });
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<PagedResult<AssessTestimonialDto>> GetAllAsync(int page, int pageSize,
        CancellationToken cancellationToken = default)
    {
        page = Math.Max(page, 1);
        // The size is held to 1–100, and a page below 1 becomes 1.
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.AssessTestimonials.AsNoTracking().OrderByDescending(t => t.CreatedAt);
        var total = await query.CountAsync(cancellationToken);
        var items = await query.Skip((page - 1) * pageSize).Take(pageSize)
            .Select(t => ToDto(t))
            .ToListAsync(cancellationToken);

        return new PagedResult<AssessTestimonialDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = total };
    }

    public async Task<Result<AssessTestimonialDto>> SetStatusAsync(Guid id, TestimonialStatus status,
        string actorName, CancellationToken cancellationToken = default)
    {
        var testimonial = await _db.AssessTestimonials.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (testimonial is null) return Result<AssessTestimonialDto>.Failure("Testimonial not found.");

        // Any status may be set from any other, including back to Pending.
        testimonial.Status = status;
        testimonial.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<AssessTestimonialDto>.Success(ToDto(testimonial));
    }

    private static AssessTestimonialDto ToDto(AssessTestimonial t) => new()
    {
        Id = t.Id,
        Name = t.Name,
        OrganisationName = t.OrganisationName,
        Message = t.Message,
        Status = t.Status,
        CreatedAt = t.CreatedAt,
    };

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var testimonial = await _db.AssessTestimonials.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (testimonial is null) return Result.Failure("Testimonial not found.");

        // Removes the row outright rather than marking it.
        _db.AssessTestimonials.Remove(testimonial);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<PublicAssessTestimonialsDto> GetPublicAsync(int skip, int take,
        CancellationToken cancellationToken = default)
    {
        skip = Math.Max(skip, 0);
        // A negative skip becomes 0. The take is held to 1–50, so 0 becomes 1 and 80 becomes 50.
        take = Math.Clamp(take, 1, 50);

        var live = _db.AssessTestimonials.AsNoTracking()
            .Where(t => t.Status == TestimonialStatus.Active)
            .OrderByDescending(t => t.CreatedAt);
        // Counts all Active testimonials, not just this page.
        var total = await live.CountAsync(cancellationToken);
        var items = await live.Skip(skip).Take(take)
            .Select(t => new PublicAssessTestimonialDto(t.Name, t.OrganisationName, t.Message))
            .ToListAsync(cancellationToken);

        return new PublicAssessTestimonialsDto(items, total);
    }
}
