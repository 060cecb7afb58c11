namespace EvvoRix.Reports;

/// <summary>
/// A single subject row in the report card's grade table.
///
/// All score/grade fields are nullable: a null value means the underlying
/// assessment hasn't been recorded yet (e.g. a student whose results entry
/// is in progress would still show the subject but with blanks). The
/// renderers decide how to display the absent values rather than failing.
/// Values are decimal so the PDF can show "87.5" rather than "87" when
/// the school computes settings with a decimal weighting.
/// </summary>
public record ReportCardSubjectRow
{
    /// <summary>Subject name, e.g. "English Language".</summary>
    public required string SubjectName { get; init; }

    /// <summary>Class-work score (continuous assessment).</summary>
    public decimal? ClassWork { get; init; }

    /// <summary>End-of-term examination score.</summary>
    public decimal? Exam { get; init; }

    /// <summary>Computed total score (after the school's score settings).</summary>
    public decimal? TotalScore { get; init; }

    /// <summary>Letter grade for the subject (e.g. "A1", "B2", "IP").</summary>
    public string? Grade { get; init; }

    /// <summary>Description / remark for the grade (e.g. "Excellent").</summary>
    public string? Remark { get; init; }

    /// <summary>Per-subject interpretation comment.</summary>
    public string? Interpretation { get; init; }
}

/// <summary>
/// Full data shape for the terminal report card PDF.
///
/// This is intentionally "everything the renderer needs, nothing the
/// renderer doesn't" -- assumptions about unloaded collections would
/// produce broken/blank output and we want that loud rather than silent.
/// The mapper at the renderer call site is responsible for verifying the
/// loaded navigation properties before constructing the model.
///
/// Field choices and their origin in the canonical entity model:
///
///   SchoolName         <- schools.Name
///   SchoolMotto        <- schools.Motto
///   SchoolAddress      <- schools.Address
///   SchoolPhone        <- schools.PhoneNumber (the school's listed phone)
///   SchoolEmail        <- schools.Email
///   SchoolLogo         <- renvovex-files/Schools/&lt;SchoolID&gt;/Logo/...  (read bytes)
///   StudentName        <- students.FullName
///   StudentAge         <- computed from students.DateOfBirth (or null)
///   StudentDateOfBirth <- students.DateOfBirth (nullable for legacy rows)
///   StudentGender      <- students.Gender
///   AdmissionNumber    <- students.AdmissionNumber
///   ClassName          <- resultsetups.Class.ClassName (carried via setup)
///   AcademicYearName   <- academicyears.YearName
///   TermName           <- terms.TermName
///   StudentPhoto       <- renvovex-files/Schools/&lt;SchoolID&gt;/Students/&lt;StudentID&gt;/Photo/...
///                        read bytes; OPTIONAL (null = no photo, renderer
///                        falls back to a placeholder circle)
///   Subjects           <- results joined to subjects (via results.SubjectID)
///                        filtered to results.ResultSetupID == setup.Id and
///                        results.StudentID == student.Id
///   Conduct            <- resultsetups.Conduct
///   Interest           <- resultsetups.Interest
///   Attitude           <- resultsetups.Attitude
///   TeachersRemarks    <- resultsetups.Remark
///   AttendanceDaysPresent       <- resultsetups.AttendanceDaysPresent  (nullable, OPTIONAL)
///   AttendanceTotalSchoolDays   <- resultsetups.AttendanceTotalSchoolDays (nullable, OPTIONAL)
///   Position                    <- resultsetups.Position (null = position not yet published)
///   PositionOutOf               <- computed by the producer (the count of students in the
///                                  same class + term with a non-null Position). Null means
///                                  the position is unavailable. The renderer is responsible
///                                  for omitting the trailing "/N" so "1st/?" never renders.
///   PrimaryColor        <- callers pass per-school brand colors in here. Optional:
///                          null falls back to the renderer's neutral navy/green default
///                          so a school with no branding configured still renders cleanly.
///   SecondaryColor      <- as above
///   RequestedByLabel    <- organisations.StreamingVerificationName (the
///                          responsible body's display name) or the staff's
///                          User.DisplayName. Resolution rule is
///                          documented at the endpoint call site.
/// </summary>
public record ReportCardModel
{
    // ---- School header ----
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    /// <summary>
    /// Raw image bytes; null means the header is drawn without a logo image.
    /// </summary>
    public byte[]? SchoolLogo { get; init; }

    // ---- Student biodata ----
    public required string StudentName { get; init; }
    /// <summary>
    /// Held apart from StudentDateOfBirth so a caller can supply an age without a birth date, or
    /// neither; the record never checks that the two agree.
    /// </summary>
    public int? StudentAge { get; init; }
    /// <summary>
    /// Nullable because older student rows may carry no birth date.
    /// </summary>
    public DateTime? StudentDateOfBirth { get; init; }
    public string? StudentGender { get; init; }
    /// <summary>
    /// Required by the record, so a report card cannot be built without an admission number, though
    /// an empty string still satisfies it.
    /// </summary>
    public required string AdmissionNumber { get; init; }

    // ---- Term meta ----
    public required string ClassName { get; init; }
    /// <summary>
    /// Year, term and class are plain display labels; nothing here ties them to the result rows in
    /// Subjects.
    /// </summary>
    public required string AcademicYearName { get; init; }
    public required string TermName { get; init; }

    // ---- Student photo (optional) ----
    public byte[]? StudentPhoto { get; init; }

    // ---- Results table ----
    public required List<ReportCardSubjectRow> Subjects { get; init; }

    // ---- Teacher remarks block ----
    // ResultSetup-level skill ratings are optional: null means the teacher
    // hasn't assessed this dimension. Renderers should display "—" or
    // similar placeholder rather than blanking the row.
    public string? Conduct { get; init; }
    /// <summary>
    /// Free-text rating like Conduct; no fixed scale is enforced by this record.
    /// </summary>
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    /// <summary>
    /// Distinct from the per-subject Remark on each row: this is the single term-level remark for
    /// the whole card.
    /// </summary>
    public string? TeachersRemarks { get; init; }

    // ---- Attendance ----
    public int? AttendanceDaysPresent { get; init; }
    /// <summary>
    /// Either attendance value may be null independently, so a renderer showing "present / total"
    /// has to cope with one side missing, and with a total of zero if it computes a percentage.
    /// </summary>
    public int? AttendanceTotalSchoolDays { get; init; }

    // ---- Position / ranking ----
    public int? Position { get; init; }
    /// <summary>
    /// Only meaningful next to a non-null Position; the record does not check that Position is at
    /// most PositionOutOf or that either is positive.
    /// </summary>
    public int? PositionOutOf { get; init; }

    // ---- Branding colors (optional) ----
    public string? PrimaryColor { get; init; }
    /// <summary>
    /// Stored as text exactly as the caller passes it; no format is checked here, so any parsing or
    /// validation of the colour happens in the renderer.
    /// </summary>
    public string? SecondaryColor { get; init; }

    // ---- Generation footer ----
    public required string RequestedByLabel { get; init; }
}
