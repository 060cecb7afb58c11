namespace RalleTo.Domain.Enums;

/// <summary>
/// How a service takes payment at booking time. <see cref="None"/> = pay on
/// arrival, no checkout; <see cref="Deposit"/>/<see cref="Full"/> = prepaid at
/// booking; <see cref="BookingFee"/> = the client prepays a small booking fee,
/// while any further payment is recorded afterwards.
/// </summary>
public enum AssessBookingPayMode { None, Deposit, Full, BookingFee }
