// Stand-in for the Firebase Admin SDK: Cloud Messaging. It checks each send the way the
// service would (a batch of 1 to 500 tokens; a blank token is an invalid argument) and
// accepts the rest locally; nothing is sent off the machine.
namespace FirebaseAdmin.Messaging;

public enum MessagingErrorCode
{
    InvalidArgument,
    Unregistered,
}

public sealed class FirebaseMessagingException(MessagingErrorCode? messagingErrorCode, string message) : Exception(message)
{
    public MessagingErrorCode? MessagingErrorCode { get; } = messagingErrorCode;
}

public sealed class SendResponse(FirebaseMessagingException? exception)
{
    public FirebaseMessagingException? Exception { get; } = exception;
    public bool IsSuccess => Exception is null;
}

public sealed class BatchResponse(IReadOnlyList<SendResponse> responses)
{
    public IReadOnlyList<SendResponse> Responses { get; } = responses;
    public int SuccessCount => Responses.Count(r => r.IsSuccess);
}

public sealed class FirebaseMessaging
{
    private const int MaxTokensPerBatch = 500;

    private FirebaseMessaging()
    {
    }

    public static FirebaseMessaging GetMessaging(FirebaseApp app)
    {
        ArgumentNullException.ThrowIfNull(app);
        return new FirebaseMessaging();
    }

    /// <summary>One response per token, in token order.</summary>
    public Task<BatchResponse> SendEachForMulticastAsync(MulticastMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        var tokens = message.Tokens ?? [];
        if (tokens.Count == 0 || tokens.Count > MaxTokensPerBatch)
        {
            throw new ArgumentException($"Tokens must hold between 1 and {MaxTokensPerBatch} entries.", nameof(message));
        }

        cancellationToken.ThrowIfCancellationRequested();
        var responses = tokens
            .Select(token => string.IsNullOrWhiteSpace(token)
                ? new SendResponse(new FirebaseMessagingException(MessagingErrorCode.InvalidArgument, "The registration token is not valid."))
                : new SendResponse(null))
            .ToList();
        return Task.FromResult(new BatchResponse(responses));
    }
}
