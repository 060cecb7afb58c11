using System.Security.Claims;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

/// <summary>
/// The scheme-independent identity of a school user, enough to derive the claims
/// of its principal.
/// </summary>
/// <param name="Id">The school user's id, carried as the name-identifier claim.</param>
/// <param name="SchoolId">Carried as the <c>school_id</c> claim.</param>
/// <param name="Email">Carried as the e-mail claim.</param>
/// <param name="Name">Carried as the display-name claim.</param>
/// <param name="Role">Carried as the role claim.</param>
/// <param name="Permissions">Carried verbatim as one <c>permission</c> claim each.</param>
public sealed record SchoolUserIdentity(
    Guid Id,
    Guid SchoolId,
    string Email,
    string Name,
    SchoolUserRole Role,
    string[] Permissions)
{
    /// <summary>
    /// Captures only what <see cref="SchoolPrincipalFactory.Create(SchoolUserIdentity, PlanLimits, string, DateTimeOffset?, bool, bool)"/>
    /// reads off a <see cref="SchoolUser"/>.
    /// </summary>
    public static SchoolUserIdentity From(SchoolUser user)
    {
        return new SchoolUserIdentity(
            user.Id,
            user.SchoolId,
            user.Email,
            user.Name,
            user.Role,
            user.Permissions);
    }
}

/// <summary>
/// Builds the claims principal for a school user, tagged with the given authentication scheme.
/// </summary>
public static class SchoolPrincipalFactory
{
    /// <inheritdoc cref="Create(SchoolUserIdentity, PlanLimits, string, DateTimeOffset?, bool, bool)"/>
    public static ClaimsPrincipal Create(
        SchoolUser user, PlanLimits limits, string authenticationScheme,
        DateTimeOffset? subscriptionEndsAt, bool setupComplete, bool twoFactorSetupRequired = false)
        => Create(SchoolUserIdentity.From(user), limits, authenticationScheme, subscriptionEndsAt, setupComplete, twoFactorSetupRequired);

    /// <summary>
    /// Builds the principal from the identity, its permissions and the plan's feature flags.
    /// </summary>
    /// <param name="user">The identity to carry in the principal.</param>
    /// <param name="limits">
    /// The school's resolved <see cref="PlanLimits"/>, which decides which
    /// <c>feature</c> claims are emitted.
    /// </param>
    /// <param name="authenticationScheme">The scheme the resulting principal is tagged with.</param>
    /// <param name="subscriptionEndsAt">The school's subscription expiry, empty in the claim when absent.</param>
    /// <param name="setupComplete">
    /// Whether the first-run setup flow has finished; only a <see langword="true"/>
    /// value emits the <c>setup_complete</c> claim.
    /// </param>
    /// <param name="twoFactorSetupRequired">
    /// Whether to emit the <c>two_factor_setup_required</c> claim.
    /// </param>
    public static ClaimsPrincipal Create(
        SchoolUserIdentity user, PlanLimits limits, string authenticationScheme,
        DateTimeOffset? subscriptionEndsAt, bool setupComplete, bool twoFactorSetupRequired = false)
    {
        // These five claims are always emitted. Role carries the enum member's name, not its
        // number.
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Email, user.Email),
            new(ClaimTypes.Name, user.Name),
            new(ClaimTypes.Role, user.Role.ToString()),
            new("school_id", user.SchoolId.ToString())
        };

        // One claim per element, duplicates included. An empty array emits no permission claims,
        // and a null one throws here.
        foreach (var p in user.Permissions)
            claims.Add(new Claim("permission", p));

        // All enabled features share the single claim type "feature" and are told apart by the
        // SchoolFeature name. For example, fee management plus payroll gives two "feature" claims,
        // FeeManagement and Payroll. A disabled feature emits nothing, so readers must test for
        // presence.
        if (limits.FeeManagementEnabled)
            claims.Add(new Claim("feature", SchoolFeature.FeeManagement.ToString()));
        if (limits.ParentPortalEnabled)
            claims.Add(new Claim("feature", SchoolFeature.ParentPortal.ToString()));
        if (limits.PayrollEnabled)
            claims.Add(new Claim("feature", SchoolFeature.Payroll.ToString()));
        if (limits.ExpenseTrackingEnabled)
            claims.Add(new Claim("feature", SchoolFeature.ExpenseTracking.ToString()));
        if (limits.InventoryManagementEnabled)
            claims.Add(new Claim("feature", SchoolFeature.InventoryManagement.ToString()));
        if (limits.AiDraftingEnabled)
            claims.Add(new Claim("feature", SchoolFeature.AiDrafting.ToString()));
        if (limits.WhatsAppNotificationsEnabled)
            claims.Add(new Claim("feature", SchoolFeature.WhatsAppNotifications.ToString()));
        if (limits.AssessEnabled)
            claims.Add(new Claim("feature", SchoolFeature.Assess.ToString()));

        // Always emitted, so the claim is never missing. A null expiry becomes an empty value;
        // otherwise it uses the round-trip "O" format, which keeps the offset.
        claims.Add(new Claim("subscription_ends_at", subscriptionEndsAt?.ToString("O") ?? string.Empty));
        // These flags appear only when true; a missing claim means false.
        if (setupComplete)
            claims.Add(new Claim("setup_complete", "true"));
        if (twoFactorSetupRequired)
            claims.Add(new Claim("two_factor_setup_required", "true"));

        // The scheme becomes the identity's authentication type, which tags the principal for that
        // scheme.
        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationScheme));
    }
}
