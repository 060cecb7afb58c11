/*
 * Immutable input for the practice-question PDF: one set model carries school branding, colours
 * and the ordered questions, and each row describes one question with its answer data.
 */
namespace EvvoRix.Reports;

public record PracticeQuestionsSetModel
{
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }
    public required IReadOnlyList<PracticeQuestionsSetRow> Questions { get; init; }
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
}

public record PracticeQuestionsSetRow
{
    public required int Number { get; init; }
    public required string Subject { get; init; }
    public required string Level { get; init; }
    public required string Topic { get; init; }
    public required string Type { get; init; }
    public required string QuestionText { get; init; }
    /// <summary>
    /// Options are used only for multiple-choice letters; CorrectAnswer must equal one option
    /// exactly to get its letter.
    /// </summary>
    public IReadOnlyList<string>? Options { get; init; }
    public string? CorrectAnswer { get; init; }
    /// <summary>
    /// Only essays print this guide.
    /// </summary>
    public string? MarkingGuide { get; init; }
}
