/*
 * Adapts the Anthropic SDK client to IAiCompletionClient and turns its responses into plain-text
 * AiCompletionOutcome values. CompleteAsync wraps one prompt as a user turn and hands it to
 * CompleteChatAsync, which sends a whole transcript and waits for the full reply. StreamAsync
 * sends one prompt and passes text on as it arrives. Both request methods turn the two caught SDK
 * exception types into failed outcomes instead of throwing.
 */
using System.Text;
using Anthropic;
using Anthropic.Exceptions;
using Anthropic.Models.Messages;
using Microsoft.Extensions.Logging;

namespace EvvoRix.AI;

/// <summary>
/// Anthropic-backed completion client. Talks to the Messages API through the official .NET
/// SDK, which handles request shaping and authentication.
/// </summary>
public sealed class AnthropicCompletionService : IAiCompletionClient
{
    /// <summary>
    /// The output cap for CompleteAsync and CompleteChatAsync. StreamAsync takes its cap from the
    /// caller instead.
    /// </summary>
    private const int MaxTokens = 1024;
    private readonly AnthropicClient _client;
    private readonly ILogger<AnthropicCompletionService> _logger;

    public AnthropicCompletionService(AnthropicClient client, ILogger<AnthropicCompletionService> logger)
    {
        _client = client;
        _logger = logger;
    }

    public Task<AiCompletionOutcome> CompleteAsync(
        string model, string systemPrompt, string userPrompt, CancellationToken cancellationToken = default)
    {
        // The prompt becomes a one-turn transcript marked as the person's, so it gets the same
        // 1024-token cap, text selection and error handling as a chat.
        return CompleteChatAsync(model, systemPrompt, [new AiChatMessage(false, userPrompt)], cancellationToken);
    }

    /// <summary>
    /// Streams the reply as it is written, handing each piece of text to <paramref name="onText"/> as it
    /// arrives, and assembles the whole in the outcome so the result is also what a complete answer would
    /// have said.
    /// </summary>
    public async Task<AiCompletionOutcome> StreamAsync(
        string model,
        string systemPrompt,
        string userPrompt,
        int maxTokens,
        Func<string, Task> onText,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var parameters = new MessageCreateParams
            {
                Model = model,
                MaxTokens = maxTokens,
                System = systemPrompt,
                Messages =
                [
                    new MessageParam
                    {
                        Role = Role.User,
                        Content = userPrompt
                    }
                ]
            };

            // Collects every piece, so the outcome holds the whole reply even though the caller
            // has already seen it in parts.
            var buffer = new StringBuilder();
            await foreach (var streamEvent in _client.Messages.CreateStreaming(parameters, cancellationToken))
            {
                // Only text deltas inside content blocks carry reply text. Every other kind of
                // stream event is skipped.
                if (streamEvent.TryPickContentBlockDelta(out var delta) && delta.Delta.TryPickText(out var text))
                {
                    buffer.Append(text.Text);
                    // The callback is awaited before the next event is read. If it throws
                    // something other than the two caught SDK types, that exception leaves this
                    // method.
                    await onText(text.Text);
                }
            }

            // Any text counts as success here, even whitespace. An empty buffer is a failure. If
            // the stream fails partway through, onText has already delivered those pieces, but the
            // outcome still reports a failure.
            return buffer.Length == 0
                ? new AiCompletionOutcome(false, null, "AI response had no text.")
                : new AiCompletionOutcome(true, buffer.ToString(), null);
        }
        catch (AnthropicApiException apiException)
        {
            // API errors put the SDK's message into Error. Other SDK exceptions get a generic
            // message, and exceptions of any other type propagate to the caller.
            _logger.LogWarning(apiException, "Anthropic streaming request failed.");
            return new AiCompletionOutcome(false, null, "AI request failed (" + apiException.Message + ").");
        }
        catch (AnthropicException anthropicException)
        {
            _logger.LogWarning(anthropicException, "Failed to stream an AI request.");
            return new AiCompletionOutcome(false, null, "AI request failed.");
        }
    }

    public async Task<AiCompletionOutcome> CompleteChatAsync(
        string model,
        string systemPrompt,
        IReadOnlyList<AiChatMessage> messages,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var parameters = new MessageCreateParams
            {
                Model = model,
                MaxTokens = MaxTokens,
                System = systemPrompt,
                Messages = [.. messages.Select(m => new MessageParam
                {
                    Role = m.IsAssistant ? Role.Assistant : Role.User,
                    Content = m.Content
                })]
            };

            var message = await _client.Messages.Create(parameters, cancellationToken);

            // Returns the first text block that has non-whitespace text and ignores the rest. For
            // example, blocks [non-text, "  ", "Hi", "there"] give "Hi".
            foreach (var block in message.Content)
            {
                if (block.TryPickText(out var text) && !string.IsNullOrWhiteSpace(text.Text))
                {
                    return new AiCompletionOutcome(true, text.Text, null);
                }
            }

            return new AiCompletionOutcome(false, null, "AI response had no text.");
        }
        catch (AnthropicApiException apiException)
        {
            _logger.LogWarning(apiException, "Anthropic completion failed.");
            return new AiCompletionOutcome(false, null, "AI request failed (" + apiException.Message + ").");
        }
        catch (AnthropicException anthropicException)
        {
            _logger.LogWarning(anthropicException, "Failed to complete an AI drafting request.");
            return new AiCompletionOutcome(false, null, "AI request failed.");
        }
    }
}
