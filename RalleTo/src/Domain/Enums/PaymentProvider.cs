/*
 * The first listed provider is value 0 and the default; the other is 1.
 */
namespace RalleTo.Domain.Enums;
public enum PaymentProvider { Paystack, Hubtel }
