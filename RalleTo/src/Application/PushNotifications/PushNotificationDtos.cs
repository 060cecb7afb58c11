/*
 * Records for registering and listing push devices and for logout; the device record returned to
 * callers carries id, platform, label and last-seen time but no FCM token.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PushNotifications;

public record RegisterPushDeviceRequest
{
    public string FcmToken { get; init; } = string.Empty;
    public PushPlatform Platform { get; init; }
    public string? DeviceLabel { get; init; }
}

public record PushDeviceDto
{
    public Guid Id { get; init; }
    public PushPlatform Platform { get; init; }
    public string? DeviceLabel { get; init; }
    public DateTimeOffset LastSeenAt { get; init; }
}

public record LogoutRequest
{
    /// <summary>
    /// Nullable, so a logout request may leave the token out.
    /// </summary>
    public string? FcmToken { get; init; }
}
