/*
 * Holds the display data for one student's Student Data Report PDF, with school header, student
 * details, guardians, emergency contact, a list of certificate rows and brand colors. These are
 * init-only records with no logic, so every value is fixed when the object is built, and members
 * marked required must be set in that object initializer or it won't compile.
 */
namespace EvvoRix.Reports;

/// <summary>
/// One row on the per-student "Data History" table.
/// </summary>
public record StudentDataCertificateRow
{
    public required string Title { get; init; }
    public required string TypeLabel { get; init; }
    public required string AcademicYearName { get; init; }
    /// <summary>
    /// This is the only optional member of a row, so it may be null.
    /// </summary>
    public string? CertificateNumber { get; init; }
}

/// <summary>
/// Display-only model for the per-student "Student Data Report" PDF.
/// </summary>
public record StudentDataModel
{
    // ── School ──
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }

    // ── Student ──
    public required string StudentName { get; init; }
    public required string AdmissionNumber { get; init; }
    public required string Status { get; init; }
    /// <summary>
    /// This is not required and not nullable, so when it is left out it holds default(DateTime)
    /// rather than null.
    /// </summary>
    public DateTime DateOfBirth { get; init; }
    public required string Gender { get; init; }
    public required string ClassName { get; init; }
    public byte[]? StudentPhoto { get; init; }

    // ── Guardians ──
    public string? MotherName { get; init; }
    public string? MotherNumber { get; init; }
    public string? FatherName { get; init; }
    public string? FatherNumber { get; init; }
    public required string Address { get; init; }

    // ── Emergency ──
    public required string EmergencyName { get; init; }
    public required string EmergencyNumber { get; init; }
    public required string EmergencyRelationship { get; init; }
    public string? EmergencyAddress { get; init; }

    public string? WhatsAppNumber { get; init; }
    public string? Notes { get; init; }

    // ── Data History ──
    public List<StudentDataCertificateRow> Certificates { get; init; }

    // ── Brand colors (hex strings) ──
    public string? PrimaryColor { get; init; }
    /// <summary>
    /// These are plain strings that nothing here checks or parses as hex.
    /// </summary>
    public string? SecondaryColor { get; init; }

    // ── Footer ──
    public required string RequestedByLabel { get; init; }
}
