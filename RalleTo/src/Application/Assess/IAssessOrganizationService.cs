using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The operator's control of organisations: approval, plans, features and status.
/// </summary>
public interface IAssessOrganizationService
{
    /// <summary>
    /// A null status lists every status; search narrows by text.
    /// </summary>
    Task<IReadOnlyList<AssessOrganizationDto>> ListAsync(
        string? status,
        string? search = null,
        CancellationToken cancellationToken = default);

    /// <summary>One organization, whatever its status.</summary>
    Task<AssessOrganizationDto?> GetAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Approves an organization and brings its code live.
    /// </summary>
    Task<Result> ApproveAsync(
        Guid id,
        ReviewAssessOrganizationRequest request,
        string? reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds an organization by hand — the operator signing one up, with no self-service form behind it.
    /// </summary>
    Task<Result<AssessOrganizationDto>> OnboardAsync(
        OnboardAssessOrganizationRequest request,
        string? reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>Declines an organization before its code goes live.</summary>
    Task<Result> RejectAsync(
        Guid id,
        string? note,
        string? reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes an approved organisation out of use; the note and reviewer are recorded.
    /// </summary>
    Task<Result> SuspendAsync(
        Guid id,
        string? note,
        string? reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>Permanently deletes an organization.</summary>
    Task<Result> DeleteAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>Edits an organization's own details on the operator's side.</summary>
    Task<Result<AssessOrganizationDto>> UpdateDetailsAsync(
        Guid id,
        UpdateAssessOrganizationRequest request,
        string? reviewer = null,
        CancellationToken cancellationToken = default);

    /// <summary>Changes an organization's plan.</summary>
    Task<Result<AssessOrganizationDto>> UpdatePlanAsync(
        Guid id,
        UpdateAssessOrganizationPlanRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>The organization's AI settings.</summary>
    Task<Result<AssessOrganizationDto>> UpdateAiAsync(
        Guid id,
        UpdateAssessOrganizationAiRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>The features an organization has been granted outside any plan.</summary>
    Task<Result<AssessOrganizationDto>> UpdateFeaturesAsync(
        Guid id,
        AssessFeatureOverridesDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Brings a suspended organisation back; the note and reviewer are recorded.
    /// </summary>
    Task<Result> ReactivateAsync(
        Guid id,
        string? note,
        string? reviewer,
        CancellationToken cancellationToken = default);
}
