/*
 * Reports a copy run: how many templates were copied, plus each template that was skipped with its
 * label and reason.
 */
namespace RalleTo.Application.FeeTemplates;

public record SkippedFeeTemplateDto
{
    public Guid TemplateId { get; init; }
    public string Label { get; init; } = string.Empty;
    public string Reason { get; init; } = string.Empty;
}

public record CopyFeeTemplatesResultDto
{
    public int Copied { get; init; }
    public List<SkippedFeeTemplateDto> Skipped { get; init; } = new();
}
