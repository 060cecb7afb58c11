namespace RalleTo.Domain.Entities;

/// <summary>A picture shown with a booking offer.</summary>
public class AssessBookingOfferImage : BaseEntity
{
    public Guid OfferId { get; set; }
    public AssessBookingOffer Offer { get; set; } = default!;
    public string Url { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
