/*
 * Generates practice questions from a request on behalf of an actor, returning the question DTOs
 * wrapped in a Result.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.PracticeQuestions;

public interface IPracticeQuestionGenerationService
{
    Task<Result<List<PracticeQuestionDto>>> GenerateAsync(GeneratePracticeQuestionsRequest request, string actor, CancellationToken cancellationToken = default);
}
