using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Authorization;

/// <summary>
/// Restricts an endpoint to platform administrators authenticated on the console scheme.
/// </summary>
public class AuthorizePlatformAdminAttribute : AuthorizeAttribute
{
    public AuthorizePlatformAdminAttribute()
    {
        AuthenticationSchemes = "renvovex.console";
        // The role is checked only on a principal produced by the console scheme.
        Roles = "PlatformAdmin";
    }
}

/// <summary>
/// Requires a caller authenticated on the console scheme.
/// </summary>
public class AuthorizePlatformAttribute : AuthorizeAttribute
{
    public AuthorizePlatformAttribute()
    {
        // Any authenticated console caller passes; no role or permission is required.
        AuthenticationSchemes = "renvovex.console";
    }
}
