/*
 * Copies a request body stream into memory chunk by chunk and decodes it as UTF-8. It throws
 * InvalidDataException as soon as the running total would pass a caller-given byte limit, so an
 * oversized body is never fully buffered.
 */
namespace Calsario.Hubtel.Internal;

internal static class CallbackBodyReader
{
    public static async Task<string> ReadAsync(
        Stream payload,
        int maximumBodySize,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumBodySize);

        using var buffered = new MemoryStream();
        var buffer = new byte[Math.Min(81920, maximumBodySize)];

        while (true)
        {
            var bytesRead = await payload
                .ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)
                .ConfigureAwait(false);
            if (bytesRead == 0)
            {
                break;
            }

            // The check runs before writing. With a limit of 100, 90 bytes buffered and 20 just
            // read, 110 > 100 throws, while a body of exactly 100 bytes passes.
            if (buffered.Length + bytesRead > maximumBodySize)
            {
                throw new InvalidDataException("The Hubtel callback exceeds the configured maximum body size.");
            }

            await buffered.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken).ConfigureAwait(false);
        }

        return System.Text.Encoding.UTF8.GetString(buffered.ToArray());
    }
}
