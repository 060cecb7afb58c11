namespace RalleTo.Domain.Enums;

/// <summary>
/// Features a school's subscription plan can grant — things a school opts into
/// as a distinct product.
/// </summary>
public enum SchoolFeature
{
    /// <summary>
    /// Order defines stored values; append new features at the end.
    /// </summary>
    FeeManagement,
    ParentPortal,
    CustomDomain,
    Payroll,
    ExpenseTracking,
    InventoryManagement,
    AiDrafting,
    WhatsAppNotifications,
    Assess,
}
