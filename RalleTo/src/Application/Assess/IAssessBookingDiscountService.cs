using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// Organisation-level discount codes for assess bookings — the public path's backing service.
/// </summary>
public interface IAssessBookingDiscountService
{
    /// <summary>
    /// Lists every discount code the organisation holds; the other members take the same
    /// organisation id so one organisation never reaches another's codes.
    /// </summary>
    Task<IReadOnlyList<BookingDiscountDto>> ListAsync(Guid organizationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// A null id creates a new code; a set id updates that code, with the actor's name and user id
    /// kept for the record.
    /// </summary>
    Task<Result<BookingDiscountDto>> SaveAsync(
        Guid organizationId,
        Guid? id,
        SaveBookingDiscountRequest request,
        string actorName,
        Guid? actorUserId,
        CancellationToken cancellationToken = default);

    Task<Result> DeleteAsync(
        Guid organizationId,
        Guid id,
        string actorName,
        Guid? actorUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The times one code has been used, for the organisation that owns it.
    /// </summary>
    Task<IReadOnlyList<BookingDiscountRedemptionDto>> RedemptionsAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    string GenerateCode();

    /// <summary>The auto-codes the public booking page offers.</summary>
    Task<IReadOnlyList<PublicAutoDiscountDto>> AutoAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves the discount for a booking's lines, given the optional code and the client's contact.
    /// </summary>
    Task<DiscountResolution> ResolveAsync(
        Guid organizationId,
        IReadOnlyList<DiscountLine> lines,
        string? code,
        string? email,
        string? phone,
        bool checkClient,
        CancellationToken cancellationToken = default);
}
