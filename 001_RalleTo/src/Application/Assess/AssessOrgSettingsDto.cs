namespace RalleTo.Application.Assess;

/// <summary>The organization's assessment settings.</summary>
public sealed record AssessOrgSettingsDto(
    string Name,
    string Slug,
    string LogoUrl,
    string BannerUrl,
    string Colour,
    string Phone,
    string SupportEmail,
    string NewSittingDuration,
    int NewSittingTtlDays,
    int NewSittingMaxAttempts,
    int NewSittingQueuedMinutes,
    long NewSittingInitialMinor,
    long NewSittingIndependentMinor,
    /// <summary>A deep link the owner set, or null for the auto one.</summary>
    string? DeepLink,
    bool AllowLeaveBeforeStart);
