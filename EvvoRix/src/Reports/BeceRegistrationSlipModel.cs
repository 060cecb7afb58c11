namespace EvvoRix.Reports;

/// <summary>
/// Everything the BECE registration slip needs to render, flattened up front:
/// school branding, the candidate's details, core and elective subjects, and
/// an IndexNumber that only exists once the batch has been registered.
/// </summary>
public record BeceRegistrationSlipModel
{
    public required string SchoolName { get; init; }
    /// <summary>
    /// These four school fields are non-nullable but not required, so an initializer may leave them
    /// null.
    /// </summary>
    public string SchoolMotto { get; init; }
    public string SchoolAddress { get; init; }
    public string SchoolPhone { get; init; }
    public string SchoolEmail { get; init; }
    /// <summary>
    /// Null when the school has no logo.
    /// </summary>
    public byte[]? SchoolLogo { get; init; }

    public required string StudentName { get; init; }
    public required string AdmissionNumber { get; init; }
    public string ClassName { get; init; }
    public required string AcademicYearName { get; init; }

    /// <summary>
    /// The BECE index number once the batch has been registered; null until then.
    /// </summary>
    public string? IndexNumber { get; init; }

    /// <summary>
    /// Both subject lists are required, but either one may be empty.
    /// </summary>
    public required IReadOnlyList<string> CoreSubjects { get; init; }
    public required IReadOnlyList<string> ElectiveSubjects { get; init; }

    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }

    /// <summary>
    /// May be null, like the colour fields.
    /// </summary>
    public string? CertificateNumber { get; init; }
}
