/*
 * AllServices is value 0 and the default; Services is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingDiscountScope { AllServices, Services }
