namespace RalleTo.Domain.Enums;

/// <summary>
/// Where a booking originated: the public booking flow or an organiser/staff
/// member booking on a client's behalf from the admin UI.
/// </summary>
public enum AssessBookingSource { Online, Staff }
