using RalleTo.Application.Assess;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Tests;

/// <summary>Bill balances, booking discounts and the platform's fee on ticket sales, in minor units.</summary>
public class BillingTests
{
    [Theory]
    [InlineData(1000, 0, 0, BillStatus.Pending, 1000, BillStatus.Pending)]
    // The entity's own example: 1000 less a 300 exclusion, 500 paid.
    [InlineData(1000, 300, 500, BillStatus.Pending, 200, BillStatus.PartiallyPaid)]
    [InlineData(1000, 0, 1000, BillStatus.PartiallyPaid, 0, BillStatus.Paid)]
    // Overpaid: due stays at zero.
    [InlineData(1000, 0, 1200, BillStatus.Pending, 0, BillStatus.Paid)]
    // An exclusion above the bill leaves nothing payable, which counts as paid.
    [InlineData(1000, 1500, 0, BillStatus.Pending, 0, BillStatus.Paid)]
    // A cancelled bill keeps its status while its amounts move.
    [InlineData(1000, 0, 400, BillStatus.Cancelled, 600, BillStatus.Cancelled)]
    public void Bill_balance_and_status(long original, long excluded, long paid, BillStatus before, long due, BillStatus after)
    {
        var bill = new StudentBill
        {
            BillNumber = "B1", FeeCategoryName = "Tuition", ClassName = "JHS 1",
            OriginalAmount = original, ExclusionAmount = excluded, IsExcluded = excluded > 0, AmountPaid = paid, Status = before,
        };

        bill.RecalculateBalance();

        Assert.Equal(due, bill.AmountDue);
        Assert.Equal(after, bill.Status);
        Assert.Equal(original, bill.OriginalAmount);
    }

    [Theory]
    // 10% of 4000 spread in proportion to the prices.
    [InlineData(AssessBookingDiscountKind.Percent, 10, null, 0, false, new long[] { 3000, 1000 }, 400, new long[] { 300, 100 })]
    // 15% of 5000 is 750, capped at 500.
    [InlineData(AssessBookingDiscountKind.Percent, 15, 500L, 0, false, new long[] { 5000 }, 500, new long[] { 500 })]
    // A cap of zero means no cap; 5% of 1010 is 50.5, rounded half up.
    [InlineData(AssessBookingDiscountKind.Percent, 5, 0L, 0, false, new long[] { 1010 }, 51, new long[] { 51 })]
    // A fixed amount never takes more than the subtotal.
    [InlineData(AssessBookingDiscountKind.Fixed, 5000, null, 0, false, new long[] { 1000, 2000 }, 3000, new long[] { 1000, 2000 })]
    // The minimum spend is not reached.
    [InlineData(AssessBookingDiscountKind.Fixed, 500, null, 10000, false, new long[] { 3000 }, 0, new long[] { 0 })]
    // Scoped to the first line's service only; free lines are never discounted.
    [InlineData(AssessBookingDiscountKind.Percent, 50, null, 0, true, new long[] { 2000, 3000 }, 1000, new long[] { 1000, 0 })]
    // 100 over three equal lines: 33 each, the spare unit to the first.
    [InlineData(AssessBookingDiscountKind.Fixed, 100, null, 0, false, new long[] { 1000, 1000, 1000, 0 }, 100, new long[] { 34, 33, 33, 0 })]
    public void Booking_discount_amount_and_split(AssessBookingDiscountKind kind, long value, long? cap, long minSubtotal,
        bool firstServiceOnly, long[] prices, long amount, long[] perLine)
    {
        var offers = prices.Select(_ => Guid.NewGuid()).ToArray();
        var discount = new AssessBookingDiscount
        {
            Kind = kind, Value = value, MaxDiscountMinor = cap, MinSubtotalMinor = minSubtotal,
            Scope = firstServiceOnly ? AssessBookingDiscountScope.Services : AssessBookingDiscountScope.AllServices,
        };
        if (firstServiceOnly) discount.Offers.Add(new AssessBookingDiscountOffer { OfferId = offers[0] });

        var lines = prices.Select((p, i) => new DiscountLine(offers[i], p)).ToList();

        Assert.Equal(amount, AssessBookingDiscountEngine.Amount(discount, lines, out var split));
        Assert.Equal(perLine, split);
    }

    [Theory]
    // 2.5% rounded up to the next pesewa, taken from the price or added on top.
    [InlineData(1000, true, 1000, 25, 975)]
    [InlineData(1000, false, 1025, 25, 1000)]
    [InlineData(1001, false, 1027, 26, 1001)]
    [InlineData(100, true, 100, 3, 97)]
    [InlineData(1, true, 1, 1, 0)]
    public void Ticket_sale_fee_and_organiser_credit(long price, bool organiserPays, long total, long fee, long credit)
    {
        Assert.Equal((total, fee, credit), AssessMoney.Split(price, organiserPays));
    }
}
