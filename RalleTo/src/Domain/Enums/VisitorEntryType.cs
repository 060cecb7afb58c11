/*
 * Two entry types: Visitor is 0 and PickupDropOff is 1.
 */
namespace RalleTo.Domain.Enums;

public enum VisitorEntryType
{
    Visitor = 0,
    PickupDropOff = 1
}
