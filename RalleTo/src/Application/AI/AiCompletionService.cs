/*
 * Gates, runs and logs AI model calls. Each public method wraps one client call in a delegate and
 * hands it to RunAsync, which checks the enabled setting, the shared rate limiter and, when a
 * school is given, that school's daily quota, then picks a model. The delegate receives only the
 * chosen model name, while prompts and cancellation come from its closure. Every call that reaches
 * the model writes one AiCompletionLog row, and those rows are also what the quota counts.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.AI;

namespace RalleTo.Application.AI;

public class AiCompletionService : IAiCompletionService
{
    /// <summary>
    /// Used only when neither the caller nor the AiModel setting gives a non-blank model name.
    /// </summary>
    private const string DefaultModel = "claude-haiku-4-5-20251001";
    /// <summary>
    /// Fallback quota when the AiRequestsPerSchoolPerDay setting is missing or not an integer.
    /// </summary>
    private const int DefaultRequestsPerSchoolPerDay = 30;
    private readonly IApplicationDbContext _db;
    private readonly IAiCompletionClient _client;
    private readonly IAiRateLimiter _rateLimiter;
    private readonly IAppInformationService _appInfo;

    public AiCompletionService(
        IApplicationDbContext db,
        IAiCompletionClient client,
        IAiRateLimiter rateLimiter,
        IAppInformationService appInfo)
    {
        _db = db;
        _client = client;
        _rateLimiter = rateLimiter;
        _appInfo = appInfo;
    }

    public Task<Result<string>> CompleteAsync(
        Guid? schoolId,
        string feature,
        string enabledKey,
        string systemPrompt,
        string userPrompt,
        string? requestedBy,
        CancellationToken cancellationToken = default)
    {
        return RunAsync(
            schoolId, feature, enabledKey, systemPrompt, userPrompt, requestedBy,
            model => _client.CompleteAsync(model, systemPrompt, userPrompt, cancellationToken),
            cancellationToken);
    }

    public Task<Result<string>> StreamAsync(
        string feature,
        string enabledKey,
        string systemPrompt,
        string userPrompt,
        string? requestedBy,
        int maxTokens,
        Func<string, Task> onText,
        CancellationToken cancellationToken = default,
        string? model = null)
    {
        // Passes no school, so streamed calls skip the per-school quota, and a non-blank model
        // argument wins over the setting.
        return RunAsync(
            null, feature, enabledKey, systemPrompt, userPrompt, requestedBy,
            m => _client.StreamAsync(m, systemPrompt, userPrompt, maxTokens, onText, cancellationToken),
            cancellationToken,
            modelOverride: model);
    }

    public Task<Result<string>> CompleteChatAsync(
        Guid? schoolId,
        string feature,
        string enabledKey,
        string systemPrompt,
        IReadOnlyList<AiChatMessage> messages,
        string? requestedBy,
        CancellationToken cancellationToken = default)
    {
        // For the usage log we record the final user turn.
        string userPromptForLog = messages.LastOrDefault(m => !m.IsAssistant).Content
                                  ?? messages.LastOrDefault().Content
                                  ?? string.Empty;

        // The logged prompt falls back from the last non-assistant message's content to the last
        // message's content, then to an empty string, while the full message list still goes to
        // the client.
        return RunAsync(
            schoolId, feature, enabledKey, systemPrompt, userPromptForLog, requestedBy,
            model => _client.CompleteChatAsync(model, systemPrompt, messages, cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Any refused gate returns a failure without calling the model, and the gates run in the order
    /// shown, so a disabled feature never reaches the rate limiter or the database.
    /// </summary>
    private async Task<Result<string>> RunAsync(
        Guid? schoolId,
        string feature,
        string enabledKey,
        string systemPrompt,
        string userPromptForLog,
        string? requestedBy,
        Func<string, Task<AiCompletionOutcome>> call,
        CancellationToken cancellationToken,
        string? modelOverride = null)
    {
        // 1) Global kill-switch — off by default.
        string enabled = await _appInfo.GetStringAsync(enabledKey, cancellationToken);
        // Only a value bool.TryParse reads as true, case-insensitively, turns the feature on, and
        // a missing, blank or malformed value leaves it off.
        if (!bool.TryParse(enabled, out var isEnabled) || !isEnabled)
            return Result<string>.Failure("This service is unavailable at the moment. Try again later.");

        // 2) Rate limit — shared across all AI features.
        if (!await _rateLimiter.TryAcquireAsync(cancellationToken))
            return Result<string>.Failure("This service is unavailable at the moment. Try again later.");

        // 3) Per-school daily quota.
        if (schoolId is not null)
        {
            string quotaStr = await _appInfo.GetStringAsync("AiRequestsPerSchoolPerDay", cancellationToken);
            int quota = int.TryParse(quotaStr, out var q) ? q : DefaultRequestsPerSchoolPerDay;

            var todayUtc = DateTimeOffset.UtcNow.Date;
            // Counts this school's rows since UTC midnight, failed calls included: with a quota of
            // 30 and 30 rows today, the 31st request is refused, and a quota of 0 or less refuses
            // all.
            int usedToday = await _db.AiCompletionLogs
                .CountAsync(l => l.SchoolId == schoolId.Value && l.CreatedAt >= todayUtc, cancellationToken);

            if (usedToday >= quota)
                return Result<string>.Failure("This school has reached its daily AI drafting limit. Try again tomorrow.");
        }

        // 4) Model — caller override, then system setting, falling back to the bundled default.
        string? model = modelOverride;
        if (string.IsNullOrWhiteSpace(model))
            model = await _appInfo.GetStringAsync("AiModel", cancellationToken);
        if (string.IsNullOrWhiteSpace(model))
            model = DefaultModel;

        // 5) Call the model.
        AiCompletionOutcome outcome = await call(model);

        // 6) Always log, success or failure.
        _db.AiCompletionLogs.Add(new AiCompletionLog
        {
            SchoolId = schoolId,
            Feature = feature,
            SystemPrompt = systemPrompt,
            UserPrompt = userPromptForLog,
            Completion = outcome.Text,
            Succeeded = outcome.Succeeded,
            ErrorMessage = outcome.Error,
            RequestedBy = requestedBy
        });
        // Saved before returning so this row counts toward the next quota check, and the model's
        // own error stays in the log while the caller gets only a generic message.
        await _db.SaveChangesAsync(cancellationToken);

        return outcome.Succeeded
            ? Result<string>.Success(outcome.Text)
            : Result<string>.Failure("The AI draft couldn't be generated right now. Try again in a moment.");
    }
}
