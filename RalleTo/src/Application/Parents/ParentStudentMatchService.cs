/*
 * Resolves an admission number and phone number pair to one student contact for the parent portal.
 * It loads students whose admission number matches and whose mother, father or emergency number
 * equals the phone. It then checks that the student's school allows the parent portal under its
 * plan limits. It returns null when there is no single match, no school, or the portal is off.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.Parents;

public class ParentStudentMatchService : IParentStudentMatchService
{
    private readonly IApplicationDbContext _db;

    public ParentStudentMatchService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<ParentContactMatch?> FindMatchAsync(
        string admissionNumber, string phoneNumber, CancellationToken cancellationToken = default)
    {
        // Only whitespace is trimmed, so stored numbers must otherwise match exactly.
        var admission = admissionNumber.Trim();
        var phone = phoneNumber.Trim();

        var candidates = await _db.Students
            .Where(s => s.AdmissionNumber == admission
                     && (s.MotherNumber   == phone
                      || s.FatherNumber   == phone
                      || s.EmergencyNumber == phone))
            .Select(s => new
            {
                s.Id,
                s.SchoolId,
                s.MotherNumber,
                s.MotherName,
                s.FatherNumber,
                s.FatherName,
                s.EmergencyNumber,
                s.EmergencyName,
                s.EmergencyRelationship
            })
            .ToListAsync(cancellationToken);

        // Zero or several matches both give null, so an ambiguous pair never selects a student.
        if (candidates.Count != 1)
            return null;

        var s = candidates[0];

        var school = await _db.Schools
            .Include(sc => sc.PlanRef)
            .FirstOrDefaultAsync(sc => sc.Id == s.SchoolId, cancellationToken);

        if (school == null || !school.GetEffectiveLimits().ParentPortalEnabled)
            return null;

        // Mother is checked before father, so a number stored for both resolves to the mother.
        if (s.MotherNumber == phone)
            return new ParentContactMatch(
                s.Id, s.SchoolId,
                string.IsNullOrWhiteSpace(s.MotherName) ? "Mother" : s.MotherName,
                "Mother");

        if (s.FatherNumber == phone)
            return new ParentContactMatch(
                s.Id, s.SchoolId,
                string.IsNullOrWhiteSpace(s.FatherName) ? "Father" : s.FatherName,
                "Father");

        // Reached only on an emergency-number match, and the name and relationship are passed on
        // with no fallback.
        return new ParentContactMatch(
            s.Id, s.SchoolId,
            s.EmergencyName,
            s.EmergencyRelationship);
    }
}
