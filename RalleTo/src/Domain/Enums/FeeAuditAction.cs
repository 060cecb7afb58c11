/*
 * BillGenerated is value 0 and the default; AmountUpdated is 4.
 */
namespace RalleTo.Domain.Enums;
public enum FeeAuditAction { BillGenerated, BillExcluded, BillCancelled, PaymentRecorded, AmountUpdated }
