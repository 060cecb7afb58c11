/*
 * PlatformAdmin is value 0, so the default role is PlatformAdmin, not Member.
 */
namespace RalleTo.Domain.Enums;
public enum PlatformAdminRole { PlatformAdmin, Member }
