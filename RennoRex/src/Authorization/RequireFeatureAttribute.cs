using RalleTo.Domain.Enums;

namespace RennoRex.Authorization;

/// <summary>
/// Restricts an action to schools whose plan includes the given feature, in addition to
/// any role checks.
/// </summary>
/// <remarks>
/// Resolves to a <c>feature:*</c> policy, one per <see cref="SchoolFeature"/>.
/// </remarks>
public class RequireFeatureAttribute : Microsoft.AspNetCore.Authorization.AuthorizeAttribute
{
    /// <summary>Prefix on which the policy provider resolves per-feature policies.</summary>
    public const string PolicyPrefix = "feature:";

    public RequireFeatureAttribute(SchoolFeature feature)
    {
        // Enum formatting gives the member name, e.g. "feature:" followed by that name; a value
        // with no named member formats as its number.
        Policy = PolicyPrefix + feature;
    }
}
