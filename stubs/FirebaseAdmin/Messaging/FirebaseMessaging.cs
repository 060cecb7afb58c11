// Stand-in for the Firebase Admin SDK: Cloud Messaging. It checks each send the way the
// service would (a batch of 1 to 500 tokens; a blank token is an invalid argument) and
// accepts the rest locally; nothing is sent off the machine.
namespace FirebaseAdmin.Messaging;

public enum MessagingErrorCode
{
    InvalidArgument,
    Unregistered,
    SenderIdMismatch,
    QuotaExceeded,
    Unavailable,
    Internal,
    ThirdPartyAuthError,
}

public sealed class FirebaseMessagingException(MessagingErrorCode? messagingErrorCode, string message) : Exception(message)
{
    public MessagingErrorCode? MessagingErrorCode { get; } = messagingErrorCode;
}

public sealed class SendResponse
{
    internal SendResponse(string? messageId, FirebaseMessagingException? exception)
    {
        MessageId = messageId;
        Exception = exception;
    }

    public string? MessageId { get; }
    public FirebaseMessagingException? Exception { get; }
    public bool IsSuccess => Exception is null;
}

public sealed class BatchResponse(IReadOnlyList<SendResponse> responses)
{
    public IReadOnlyList<SendResponse> Responses { get; } = responses;
    public int SuccessCount => Responses.Count(r => r.IsSuccess);
    public int FailureCount => Responses.Count - SuccessCount;
}

public sealed class FirebaseMessaging
{
    private const int MaxTokensPerBatch = 500;
    private readonly FirebaseApp _app;

    private FirebaseMessaging(FirebaseApp app) => _app = app;

    public static FirebaseMessaging GetMessaging(FirebaseApp app)
    {
        ArgumentNullException.ThrowIfNull(app);
        return new FirebaseMessaging(app);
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
                ? new SendResponse(null, new FirebaseMessagingException(MessagingErrorCode.InvalidArgument, "The registration token is not valid."))
                : new SendResponse($"projects/{_app.Options.ProjectId}/messages/{Guid.NewGuid():N}", null))
            .ToList();
        return Task.FromResult(new BatchResponse(responses));
    }
}
