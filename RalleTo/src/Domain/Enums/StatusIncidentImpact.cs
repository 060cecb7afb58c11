/*
 * Incident impact levels numbered 0 to 3, with Maintenance after Critical.
 */
namespace RalleTo.Domain.Enums;

public enum StatusIncidentImpact
{
    Minor = 0,
    Major = 1,
    Critical = 2,
    Maintenance = 3
}
