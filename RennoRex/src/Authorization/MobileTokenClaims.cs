/*
 * Holds short claim-type keys for mobile tokens, one constant each for session, scheme, school,
 * both epochs, identity, role, permissions, features and setup flags.
 */
namespace RennoRex.Authorization;

internal static class MobileTokenClaims
{
    /// <summary>
    /// Keep every key distinct, because two constants sharing a string would write to one claim
    /// type.
    /// </summary>
    public const string SessionId = "sid";
    public const string Scheme = "sch";
    public const string SchoolId = "scid";
    public const string UserEpoch = "ue";
    public const string SchoolEpoch = "se";
    public const string Name = "nm";
    public const string Email = "em";
    public const string Role = "rl";
    public const string Permissions = "pm";
    public const string Features = "ft";
    public const string SubscriptionEndsAt = "sxp";
    public const string SetupComplete = "stp";
    public const string TwoFactorSetupRequired = "tfr";
}
