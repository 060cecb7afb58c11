/*
 * Looks up an approved certificate by its verification token or certificate number and returns a
 * flattened result for public display. Each public method trims its input and returns the shared
 * not-found result, without querying, when the input is blank or too long. Otherwise it passes a
 * match expression to FindAsync. FindAsync limits the search to approved rows and projects the
 * student, year and certificate fields. It then loads the school's name and color in a second
 * query, and a miss in either query gives the not-found result.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Certificates;

public class CertificateVerificationService : ICertificateVerificationService
{
    /// <summary>
    /// Every miss returns this one instance; its init-only properties cannot be changed after
    /// construction.
    /// </summary>
    private static readonly CertificateVerifyDto NotFound = new() { Found = false };

    private readonly IApplicationDbContext _db;

    public CertificateVerificationService(IApplicationDbContext db)
    {
        _db = db;
    }

    public Task<CertificateVerifyDto> VerifyByTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        // Guard against absurd inputs before hitting the DB. This bounds the
        // work an attacker can force per request.
        token = (token ?? string.Empty).Trim();
        // A null token is treated as empty, and trimming means " abc " matches a stored "abc".
        if (token.Length == 0 || token.Length > 32) return Task.FromResult(NotFound);
        return FindAsync(c => c.VerificationToken == token, cancellationToken);
    }

    public Task<CertificateVerifyDto> VerifyByNumberAsync(string number, CancellationToken cancellationToken = default)
    {
        number = (number ?? string.Empty).Trim();
        // Certificate numbers get a looser cap of 50 characters, against 32 for tokens.
        if (number.Length == 0 || number.Length > 50) return Task.FromResult(NotFound);
        return FindAsync(c => c.CertificateNumber == number, cancellationToken);
    }

    /// <summary>
    /// The status filter is applied before the caller's predicate, and the anonymous projection is
    /// translated into the query, so only the listed columns are read.
    /// </summary>
    private async Task<CertificateVerifyDto> FindAsync(
        System.Linq.Expressions.Expression<Func<Certificate, bool>> match,
        CancellationToken cancellationToken)
    {
        // Only approved certificates are publicly verifiable. Drafts, in-review,
        // and rejected ones stay private — a verification check should never
        // confirm the existence of a non-final record.
        //
        // AsNoTracking() because this is a read-only public lookup hitting an
        // un-authenticated endpoint.
        var found = await _db.Certificates
            .AsNoTracking()
            .Where(c => c.Status == ApprovalStatus.Approved)
            .Where(match)
            .Select(c => new
            {
                c.SchoolId,
                c.Student.FirstName,
                c.Student.LastName,
                c.Title,
                AcademicYear = c.AcademicYear.Name,
                c.CertificateNumber,
                c.PrimaryColor,
                ApprovedAt = c.ApprovedAt,
                CreatedAt = c.CreatedAt
            })
            .FirstOrDefaultAsync(cancellationToken);

        if (found is null) return NotFound;

        // The school is looked up by the SchoolId projected from the certificate row.
        var school = await _db.Schools
            .AsNoTracking()
            .Where(s => s.Id == found.SchoolId)
            .Select(s => new { s.Name, s.PrimaryColor })
            .FirstOrDefaultAsync(cancellationToken);

        // A certificate whose school row is absent is reported as not found rather than shown with
        // a blank school name.
        if (school is null) return NotFound;

        // The name is trimmed so a missing part leaves no stray space: "Ana" and "" give "Ana".
        // ApprovedAt takes precedence over CreatedAt for the issue date, and the certificate's own
        // color overrides the school's.
        return new CertificateVerifyDto
        {
            Found = true,
            SchoolName = school.Name,
            StudentName = $"{found.FirstName} {found.LastName}".Trim(),
            Title = found.Title,
            AcademicYear = found.AcademicYear,
            IssuedOn = (found.ApprovedAt ?? found.CreatedAt).ToString("dd MMM yyyy"),
            CertificateNumber = found.CertificateNumber ?? string.Empty,
            BrandColor = found.PrimaryColor ?? school.PrimaryColor
        };
    }
}
