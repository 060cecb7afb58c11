namespace RalleTo.Application.Assess;

/// <summary>
/// A plan as the owner edits it. Prices are in MINOR units (pesewas) and are
/// null when not payable.
/// </summary>
public sealed record AssessPlanDto(
    Guid Id,
    string Code,
    string Name,
    string Cadence,
    long? PricePerExaminerMinor,
    long? PricePerStudentMinor,
    long? PriceCourseMinor,
    string Segment,
    bool Paid,
    int FreeSeats,
    bool Selectable,
    string? ExtrasNote,
    int Position,
    bool OnTheFly);

/// <summary>The fields the owner may edit.</summary>
public sealed record UpsertAssessPlanDto(
    string Code,
    string Name,
    string Cadence,
    long? PricePerExaminerMinor,
    long? PricePerStudentMinor,
    long? PriceCourseMinor,
    string Segment,
    bool Paid,
    int FreeSeats,
    bool Selectable,
    string? ExtrasNote,
    int Position,
    bool OnTheFly);

/// <summary>
/// A seat pack sold to schools; PriceMinor is in minor units in the named Currency.
/// </summary>
public sealed record AssessSeatPackDto(
    Guid Id,
    string Kind,
    int Quantity,
    string Name,
    long PriceMinor,
    string Currency,
    bool Active,
    int Position);

/// <summary>
/// The owner's editable pack fields, with no Id, which the route supplies.
/// </summary>
public sealed record UpsertAssessSeatPackDto(
    string Kind,
    int Quantity,
    string Name,
    long PriceMinor,
    string Currency,
    bool Active,
    int Position);
