/*
 * Carries the fields a caller supplies to create or fully update a plan, with defaults that let an
 * omitted value still pass through the service.
 */
namespace RalleTo.Application.Plans
{
    public record UpsertPlanDto
    {
        public string Code { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        public decimal AmountMajor { get; init; }
        
        /// <summary>
        /// Defaults to true, so a plan created without this field is active.
        /// </summary>
        public bool IsActive { get; init; } = true;
        
        public int StudentCount { get; init; }
        public int StaffCount { get; init; }
        public int RecordYears { get; init; }
        
        public bool ParentPortalEnabled { get; init; }
        public bool CustomDomainEnabled { get; init; }
        public int SmsCredit { get; init; }
        
        public bool FeeBillingEnabled { get; init; }
        public bool PayrollEnabled { get; init; }
        public bool ExpenseTrackingEnabled { get; init; }
        public bool InventoryManagementEnabled { get; init; }
        public bool AiDraftingEnabled { get; init; }
        public bool WhatsAppNotificationsEnabled { get; init; }
        public bool AssessEnabled { get; init; }
        
        /// <summary>
        /// Default to empty arrays; the service also treats null as empty before serializing.
        /// </summary>
        public string[] AvailableFeatures { get; init; } = Array.Empty<string>();
        public string[] NotAvailableFeatures { get; init; } = Array.Empty<string>();
    }
}
