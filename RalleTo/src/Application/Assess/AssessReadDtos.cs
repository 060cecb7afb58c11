
namespace RalleTo.Application.Assess;

/// <summary>One registration display field (email, phone, a label, course…).</summary>
public sealed record AssessFieldFillDto(Guid FieldId, string? Text, List<string>? Values);

/// <summary>A school grading band.</summary>
public sealed record AssessGradeBandDto(decimal MinPercent, decimal MaxPercent, string Grade, string? Remark);

/// <summary>The optional Ghana grade scale, flagged only on school orgs.</summary>
public sealed record SchoolAssessmentScaleDto(
    bool Enabled, decimal ProjectWeight, decimal ExamWeight, bool RoundToInt);

/// <summary>A quick-delivery target offered on a sitting.</summary>
public sealed record AssessQuickTargetDto(
    Guid AuthorityOrderTargetId,
    string ShortCode,
    string Name,
    string SubTitle,
    string? OrderType,
    int Position);

/// <summary>The quick-delivery channels available on a sitting.</summary>
public sealed record SittingDeliveryOptionsDto(
    bool QuickDeliveryEnabled,
    bool SameDayEnabled,
    bool CustomsEnabled,
    List<AssessQuickTargetDto> Targets);

/// <summary>A stale notice for delivery options.</summary>
public sealed record SittingStaleNoticeDto(
    string Mode,
    DateTime FullStopAt,
    string? Text);

/// <summary>
/// A category on the student's progress page; MasteredAt is null where Mastered is false.
/// </summary>
public sealed record AssessProgressCategoryDto(
    Guid CategoryId, string CategoryName, bool Mastered, DateTime? MasteredAt);

/// <summary>
/// A category the student is working towards, with a ratio, how many tests fed it and when the last
/// one was.
/// </summary>
public sealed record AssessProgressLadderDto(
    Guid CategoryId,
    string CategoryName,
    decimal Ratio,
    int Tests,
    DateTime LastAt);

/// <summary>
/// One recent test. Percent and Passed are nullable for tests that are not yet marked.
/// </summary>
public sealed record AssessProgressTestDto(
    int N, DateTime At, decimal? Percent, bool? Passed, bool Submitted);

/// <summary>
/// How far one grader's marks sit from this student's own, for the calibration list.
/// </summary>
public sealed record AssessGraderGapDto(Guid GraderId, string GraderName, decimal Gap);

/// <summary>
/// One assignment grade; Percent and At are nullable for work not yet marked.
/// </summary>
public sealed record AssessAssignmentGradeDto(
    Guid SittingId,
    string Title,
    string Kind,
    decimal? Percent,
    DateTime? At,
    MarkingState State);

/// <summary>A student's own progress under one account: categories mastered,
/// what they are close to mastering, their last tests, their best score, and
/// how their marks line up with their graders' (calibration).</summary>
public sealed record AssessStudentProgressDto(
    decimal? BestPercent,
    List<AssessProgressCategoryDto> Mastered,
    List<AssessProgressLadderDto> Ladders,
    List<AssessProgressTestDto> Recent,
    List<AssessGraderGapDto> Calibration);

