namespace EvvoRix.Reports;

// Plain-English guide: plain data carriers for the per-class
// BECE/WASSCE candidate list PDF.

/// <summary>
/// One candidate row in the per-class BECE/WASSCE list PDF —
/// AdmissionNumber, StudentName, IndexNumber (blank until WAEC
/// issues one), RegistrationStatus.
/// </summary>
public record BeceClassListRow
{
    public required string AdmissionNumber { get; init; }
    public required string StudentName { get; init; }
    /// <summary>
    /// An empty string, never null, stands for a candidate who has no index number yet, so the list
    /// can show a blank cell.
    /// </summary>
    public string IndexNumber { get; init; } = "";
    public required string RegistrationStatus { get; init; }
}

/// <summary>
/// Everything the per-class BECE/WASSCE candidate-list PDF needs to
/// render — the school identity (Name/Motto/Address/Phone/Email/Logo)
/// plus the class name, the academic-year name, the candidate rows and
/// the theme colours. Colours are strings so this stays plain data.
/// </summary>
public record BeceClassListModel
{
    // ── School identity ──
    public required string SchoolName { get; init; }
    /// <summary>
    /// The optional identity fields default to empty strings rather than null, so the renderer can
    /// test for blank without a null check.
    /// </summary>
    public string SchoolMotto { get; init; } = "";
    public string SchoolAddress { get; init; } = "";
    public string SchoolPhone { get; init; } = "";
    public string SchoolEmail { get; init; } = "";
    public byte[]? SchoolLogo { get; init; }

    // ── Class ──
    public required string ClassName { get; init; }
    public required string AcademicYearName { get; init; }

    // ── Candidates ──
    public required IReadOnlyList<BeceClassListRow> Candidates { get; init; }

    // ── Theming ──
    public string PrimaryColor { get; init; } = PrintTheme.DefaultPrimary;
    /// <summary>
    /// Colours are kept as strings and only parsed when the PDF is rendered, so this record stays
    /// plain data; they default to the shared print theme.
    /// </summary>
    public string SecondaryColor { get; init; } = PrintTheme.DefaultSecondary;
}
