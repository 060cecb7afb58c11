namespace ZenbeZo.Desktop.Infrastructure;

/// Named permission keys, so features check an intent (users.manage,
/// audit.view) instead of string-comparing a role, and so naming a key that
/// does not exist is a compile error rather than silently granting or
/// denying nothing.
public static class Keys
{
    /// <summary>
    /// These values must match the permission strings granted elsewhere.
    /// </summary>
    public const string UsersManage = "users.manage";
    public const string AuditView = "audit.view";
}
