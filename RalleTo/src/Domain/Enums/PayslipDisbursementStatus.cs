namespace RalleTo.Domain.Enums;

/// <summary>
/// Whether a payslip's disbursement has been attempted and how it went.
/// <c>NotStarted</c> = no attempt was ever made; <c>Failed</c> = an attempt was
/// made and failed.
/// </summary>
public enum PayslipDisbursementStatus { NotStarted, Pending, Success, Failed }
