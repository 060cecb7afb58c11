namespace EvvoRix.Payments;

/// <summary>
/// The payment seam for platform-scope charges (the platform's own operational payments), as
/// picked by the platform payment-gateway resolver.
/// </summary>
public interface IPlatformPaymentService : IPaymentService;
