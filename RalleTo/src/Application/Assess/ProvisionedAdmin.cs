using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// The result of provisioning an institution for Assess: who to hand the first login
/// to. The password is plain text the moment this record is built, so it must not be
/// logged, routed through an event, or kept by the caller beyond the handoff.
/// </summary>
public sealed record ProvisionedAdmin(AssessOrgUser User, string Password, string OrganisationName);
