namespace RalleTo.Application.Common;

/// <summary>
/// Cache of custom-domain resolutions shared between the custom-domain
/// resolution middleware and the school-side custom-domain handlers.
/// </summary>
public interface ICustomDomainRegistry
{
    /// <summary>
    /// Drops every cached resolution at once; call after any custom-domain change so the middleware
    /// re-reads.
    /// </summary>
    void Invalidate();
}
