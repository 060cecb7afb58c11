namespace RalleTo.Domain.Entities;

/// <summary>
/// One conversation state per WhatsApp sender, keyed on phone number. The row is kept
/// indefinitely and <see cref="LastMessageAt"/> is refreshed on each inbound message.
/// </summary>
public class WhatsAppSession : BaseEntity
{
    // ── Identity ─────────────────────────────────────────────────────────────

    /// <summary>
    /// Sender phone number, normalised to digits only (e.g. "233241234567").
    /// This is the uniqueness key for the row.
    /// </summary>
    public required string PhoneNumber { get; set; }

    /// <summary>
    /// The guardian this number resolved to, if any. Null for a number that isn't a
    /// registered guardian.
    /// </summary>
    public Guid? ParentId { get; set; }

    // ── Conversation state ──────────────────────────────────────────────────

    /// <summary>
    /// The student the guardian asked about most recently. Drives follow-up questions
    /// without making the guardian retype the name.
    /// </summary>
    public Guid? ActiveStudentId { get; set; }

    /// <summary>
    /// Free-form scratch space for multi-step flows. Nullable so the row defaults to
    /// "no flow in progress".
    /// </summary>
    public string? PendingAction { get; set; }

    /// <summary>
    /// Refreshed on every inbound message.
    /// </summary>
    public DateTimeOffset LastMessageAt { get; set; } = DateTimeOffset.UtcNow;
}
