namespace RalleTo.Domain.Enums;

/// <summary>
/// Who a dispersal record points at: an enrolled student, a staff member,
/// or an admission applicant.
/// </summary>
public enum InventoryDispersalRecipientType
{
    /// <summary>
    /// Student is the zero value.
    /// </summary>
    Student,
    Staff,
    Applicant,
}
