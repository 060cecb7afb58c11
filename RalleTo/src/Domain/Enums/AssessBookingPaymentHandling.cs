namespace RalleTo.Domain.Enums;

/// <summary>
/// Who collects a prepaid booking's payment: Renvovex itself, or the
/// organiser directly via their own connected wallet.
/// </summary>
public enum AssessBookingPaymentHandling { Renvovex, Organiser }
