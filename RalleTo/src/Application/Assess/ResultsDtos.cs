using System;
using System.Collections.Generic;

namespace RalleTo.Application.Assess;

/// <summary>One recorded manual mark (org-side read).</summary>
public sealed record AssessAttemptMarkDto(
    Guid Id,
    string Kind,
    decimal? Awarded,
    decimal? Possible,
    string? Comment,
    Guid MarkerId,
    string MarkerName,
    DateTime At);

/// <summary>One bank option, flagged on the answer.</summary>
public sealed record AssessAttemptOptionDto(
    string Text,
    bool Correct,
    bool Chosen,
    string? Explanation);

/// <summary>
/// One file a student attached, served from Url with its media type.
/// </summary>
public sealed record AssessAttemptEvidenceDto(
    string FileName,
    string MediaType,
    string Url);

/// <summary>One competence in the evaluation scheme and how this attempt
/// scored in it.</summary>
public sealed record AssessCompetenceScoreDto(
    Guid Id,
    string Label,
    string? Hint,
    decimal Weight,
    decimal Awarded,
    decimal Possible,
    decimal Percent,
    bool? BenchmarkHit = null);

/// <summary>One rung of the school classification scale.</summary>
public sealed record AssessClassificationDto(
    decimal Min,
    decimal Max,
    string Label);

/// <summary>One marked answer with its bank classification.</summary>
public sealed record AssessAttemptAnswerDto(
    Guid QuestionId,
    string? Ability,
    string? Category,
    string? Level,
    string? Competence,
    bool Benchmark,
    int? Delta,
    bool Graded,
    bool Correct,
    decimal? Awarded,
    decimal? Possible,
    decimal? Percent,
    string? Written,
    string? File,
    AssessAttemptOptionDto[] Options,
    AssessAttemptMarkDto[] Marks,
    AssessAttemptEvidenceDto[] Evidence,
    int StumbledAfter = 0,
    int AnsweredAfter = 0);

/// <summary>The learner's account details recorded on the attempt.</summary>
public sealed record AssessAttemptAccountDto(
    string? Email,
    string? Name,
    string? Phone,
    Dictionary<string, string>? Fields);

/// <summary>A stored review flag.</summary>
public sealed record AssessReviewFlagDto(
    Guid Id,
    string Kind,
    string? Description,
    decimal? Percent,
    bool Retake,
    string By,
    DateTime At);

/// <summary>One step of the review trail.</summary>
public sealed record AssessReviewNoteDto(
    string State,
    string? Note,
    DateTime At);

/// <summary>Takes and marks on one question.</summary>
public sealed record AssessDocumentStatDto(
    int Takes,
    int Marks,
    decimal AverageRatio);

/// <summary>One competence line of the sitting's scheme.</summary>
public sealed record AssessSchemeCompetenceDto(
    Guid Id,
    string Label,
    string? Hint,
    decimal Weight,
    bool Effective,
    int Takes,
    int Marks,
    decimal Total,
    int QuestionCount,
    AssessDocumentStatDto[] Displayed);

/// <summary>A benchmark question two competences share.</summary>
public sealed record AssessSharedBenchmarkDto(
    Guid QuestionId,
    string Label);

/// <summary>Benchmark overlap between two competences.</summary>
public sealed record AssessSchemeOverlapDto(
    Guid Left,
    Guid Right,
    AssessSharedBenchmarkDto[] Shared);

/// <summary>The structured evaluation scheme.</summary>
public sealed record AssessEvaluationSchemeDto(
    Guid Id,
    string? Name,
    string? Intent,
    decimal PassMark,
    string Conducts,
    AssessSchemeCompetenceDto[] Competences,
    AssessSchemeOverlapDto[] Overlaps);

/// <summary>A sitting where a bank question is used.</summary>
public sealed record AssessSittingPlacementDto(
    Guid SittingId,
    string Title,
    bool Locked);

/// <summary>Where one bank question sits in the scheme.</summary>
public sealed record AssessSchemeLocationDto(
    Guid QuestionId,
    bool InExam,
    int? Order,
    Guid? CompetenceId,
    string? CompetenceLabel,
    int? Level,
    AssessSittingPlacementDto[] Used);
