namespace RalleTo.Application.PracticeQuestions;

/// <summary>
/// Binary result for PDF export downloads.
/// </summary>
public record PracticeQuestionPdfDto
{
    /// <summary>
    /// Whole PDF held in memory as bytes; FileName names the download.
    /// </summary>
    public required byte[] Content { get; init; }
    public required string FileName { get; init; }
}
