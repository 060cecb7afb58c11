/*
 * Join row linking one status incident to one status page component.
 */
namespace RalleTo.Domain.Entities;

public class StatusIncidentComponent : BaseEntity
{
    public Guid StatusIncidentId { get; set; }
    public Guid StatusPageComponentId { get; set; }
}
