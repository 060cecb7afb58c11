/*
 * Checks a permission key: null or inactive users fail, school admins pass, others need a known
 * key listed in their permissions.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZenbeZo.Core.Access;

public static class LitePermissionChecker
{
    public static bool Has(SchoolUser? user, string key)
    {
        if (user is null || !user.IsActive)
        {
            return false;
        }

        if (user.Role == SchoolUserRole.SchoolAdmin)
        {
            return true;
        }

        return LitePermissions.IsKnown(key) && user.Permissions.Contains(key);
    }
}
