namespace RalleTo.Domain.Constants;

/// <summary>
/// Custom claim type names carried by the platform's auth tokens. Central
/// so the code that issues a claim and the code that reads it can't silently
/// drift onto different names.
/// </summary>
public static class AppClaimTypes
{
    /// <summary>
    /// Issuers and readers must use these exact strings; changing one invalidates claims in tokens
    /// already issued.
    /// </summary>
    public const string SchoolId                = "school_id";
    public const string AssessOrganizationId    = "assess_organization_id";
    public const string SchoolGroupId           = "school_group_id";
    /// <summary>Per-school module gate — school portal features, separate from <see cref="PlatformPermission"/>.</summary>
    public const string Permission              = "permission";
    /// <summary>Platform administration module gate — console-admin only.</summary>
    public const string PlatformPermission      = "platform_permission";
    /// <summary>
    /// Marks platform-team members who are owners.
    /// </summary>
    public const string PlatformIsOwner         = "platform_is_owner";
    /// <summary>
    /// Feature and permission claims can repeat, one claim per granted value.
    /// </summary>
    public const string Feature                 = "feature";
    public const string SubscriptionEndsAt      = "subscription_ends_at";
    public const string SetupComplete           = "setup_complete";

    /// <summary>
    /// Marks a desk session minted by impersonation — never a normal
    /// school-staff login.
    /// </summary>
    public const string Impersonator            = "impersonator";
    public const string TwoFactorSetupRequired  = "two_factor_setup_required";
    /// <summary>
    /// Uses the short standard name "sid" rather than the snake_case style of the other claims.
    /// </summary>
    public const string SessionId               = "sid";
}
