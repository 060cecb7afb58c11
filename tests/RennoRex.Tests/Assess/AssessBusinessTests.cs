/*
 * These tests exercise the paying side of the product end to end, driving only its HTTP routes
 * through the shared AssessApp fixture's clients: the organisation owner, the platform operator,
 * fresh anonymous clients and a school admin. Each test reads state, acts, then asserts on JSON
 * responses, outgoing mail and generated PDFs. Online payments are completed through fixture
 * helpers, and the effects those payments have are checked with EventuallyAsync polling rather
 * than straight after the call. All tests share one organisation, so wallet and payment totals are
 * compared as differences from a snapshot, and names carry app.Tag to stay unique.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Assess;

/// <summary>
/// The paid side of Renvovex Assess: the plan and seat packs, events, invoices to clients and their
/// online payment, the wallet, bookings, and a school desk linking its school to Assess.
/// </summary>
[Collection(AssessCollection.Name)]
public class AssessBusinessTests(AssessApp app)
{
    /// <summary>
    /// The organisation starts on a paid monthly Starter plan, so its billing summary and the GHS
    /// 50 plan invoice must already be settled before a seat pack is bought.
    /// </summary>
    [Fact]
    public async Task Plan_is_paid_through_paystack_and_a_seat_pack_is_bought()
    {
        var billing = await ReadAsync(await app.Owner.GetAsync("/assess/billing"));
        Assert.Equal("Active", billing.GetProperty("subscriptionStatus").GetString());
        Assert.Equal("Monthly", billing.GetProperty("cycle").GetString());
        // A monthly period ends about 30 days out; the 27 to 32 day window allows for month length
        // and for when the plan was paid.
        Assert.InRange(billing.GetProperty("periodEndsAt").GetDateTimeOffset(), DateTimeOffset.UtcNow.AddDays(27), DateTimeOffset.UtcNow.AddDays(32));
        var invoices = (await ReadAsync(await app.Owner.GetAsync("/assess/billing/invoices"))).GetProperty("items");
        // Single fails if the plan invoice is missing or appears twice.
        var plan = invoices.EnumerateArray().Single(i => i.GetProperty("description").GetString() == "Starter (monthly)");
        Assert.Equal("Paid", plan.GetProperty("status").GetString());
        Assert.Equal(50m, plan.GetProperty("amountMajor").GetDecimal());
        // Payment of the plan triggers a receipt mail to the owner that names the plan.
        Assert.Contains("Starter", Outside.Text(await Outside.MailAsync(app.OrgOwnerEmail, "Payment received")));

        // The platform client defines the pack; the owner can only buy it. The tag keeps the pack
        // name unique, so the purchase can be found below.
        var pack = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/assess/seat-packs", new { Name = "Exam week " + app.Tag, Seats = 150, PriceMajor = 90m }));
        var bought = await ReadAsync(await app.Owner.PostAsync($"/assess/billing/seat-packs/{pack.GetProperty("id")}/buy", null));
        Assert.Equal(90m, bought.GetProperty("amountMajor").GetDecimal());
        // Seats are read after buying but before paying, because buying alone must not add seats.
        var before = (await ReadAsync(await app.Owner.GetAsync("/assess/billing/seat-packs"))).GetProperty("seatsLeft").GetInt32();

        // The payment is confirmed outside the request, so the seat count is polled until it grows
        // by exactly the pack's 150 seats.
        await app.PaymentRequestPaidAsync(bought.GetProperty("paymentUrl").GetString()!);
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await app.Owner.GetAsync("/assess/billing/seat-packs"))).GetProperty("seatsLeft").GetInt32() == before + 150, "seats added");
        var packs = await ReadAsync(await app.Owner.GetAsync("/assess/billing/seat-packs"));
        // Once the pack's payment lands, no unpaid pack invoice is left open.
        Assert.Equal(JsonValueKind.Null, packs.GetProperty("openInvoice").ValueKind);
        Assert.Contains(packs.GetProperty("purchases").EnumerateArray(), p => p.GetProperty("packName").GetString() == "Exam week " + app.Tag);
    }

    /// <summary>
    /// Two ticket types: General is free and Reserved costs 2000 minor units, so the second
    /// registration needs payment and the first does not.
    /// </summary>
    [Fact]
    public async Task Event_is_published_a_guest_registers_gets_a_ticket_and_is_admitted()
    {
        (await app.Owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        // Publishing moves the event to Open; only then does its public page, built from the org
        // slug and event slug, take registrations.
        var created = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/events", new
        {
            Title = "Open day " + app.Tag, StartsAt = DateTimeOffset.UtcNow.AddDays(7), VenueName = "Main hall", Capacity = 50,
            MaxGuestsPerRegistration = 2, RequirePhone = false,
            TicketTypes = new[] { new { Name = "General", PriceMinor = 0L, Quantity = 10 }, new { Name = "Reserved", PriceMinor = 2000L, Quantity = 10 } },
        }));
        var id = created.GetProperty("id").GetGuid();
        var published = await ReadAsync(await app.Owner.PostAsync($"/assess/events/{id}/publish", null));
        Assert.Equal("Open", published.GetProperty("status").GetString());

        // A fresh client has no owner session, so it stands for a member of the public.
        var guest = app.NewClient();
        var eventPath = $"/assess/events/public/{app.OrgSlug}/{published.GetProperty("slug").GetString()}";
        var info = await ReadAsync(await guest.GetAsync(eventPath));
        Assert.True(info.GetProperty("canRegister").GetBoolean());
        var email = $"guest-{app.Tag}@assess.test";
        var registered = await ReadAsync(await guest.PostAsJsonAsync(eventPath + "/register", new
        {
            Name = "Esi Guest", Email = email, Guests = 1, TicketTypeId = info.GetProperty("ticketTypes")[0].GetProperty("id").GetGuid(), SchoolApp.TurnstileToken,
        }));
        // A free ticket confirms at once as Going and mails the ticket to the guest's address.
        Assert.Equal("Going", registered.GetProperty("status").GetString());
        Assert.Contains("Open day " + app.Tag, Outside.Text(await Outside.MailAsync(email, "Your ticket")));

        var ticket = await ReadAsync(await guest.GetAsync($"/assess/events/ticket/{registered.GetProperty("token").GetString()}"));
        // Places are the registrant plus Guests: 1 + 1 = 2, which leaves 10 - 2 = 8 General
        // tickets.
        Assert.Equal(2, ticket.GetProperty("places").GetInt32());
        // The guest brought one more: two of the ten places are taken.
        Assert.Equal(8, (await ReadAsync(await app.Owner.GetAsync($"/assess/events/{id}"))).GetProperty("ticketInfo")[0].GetProperty("left").GetInt32());
        var registration = Assert.Single((await ReadAsync(await app.Owner.GetAsync($"/assess/events/{id}/registrations"))).GetProperty("items").EnumerateArray());
        Assert.Equal(ticket.GetProperty("code").GetString(), registration.GetProperty("ticketCode").GetString());

        // Admitting both places at the door makes the admitted count match the going count. The
        // guest's own ticket view, read by token, shows the same count.
        var admitted = await ReadAsync(await app.Owner.PostAsJsonAsync($"/assess/events/{id}/registrations/{registration.GetProperty("id")}/admit", new { Count = 2 }));
        Assert.Equal(2, admitted.GetProperty("admittedCount").GetInt32());
        var counts = (await ReadAsync(await app.Owner.GetAsync($"/assess/events/{id}"))).GetProperty("counts");
        Assert.Equal(2, counts.GetProperty("going").GetInt32());
        Assert.Equal(2, counts.GetProperty("admitted").GetInt32());
        Assert.Equal(2, (await ReadAsync(await guest.GetAsync($"/assess/events/ticket/{registered.GetProperty("token").GetString()}"))).GetProperty("admittedCount").GetInt32());

        // A paid ticket still waiting for its payment has no ticket to send again.
        var pending = await ReadAsync(await app.NewClient().PostAsJsonAsync(eventPath + "/register", new
        {
            Name = "Kofi Payer", Email = $"payer-{app.Tag}@assess.test", TicketTypeId = info.GetProperty("ticketTypes")[1].GetProperty("id").GetGuid(), SchoolApp.TurnstileToken,
        }));
        // The Reserved ticket has a price, so registration returns needsPayment and no ticket yet;
        // resending is refused with 400.
        Assert.True(pending.GetProperty("needsPayment").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Owner.PostAsync($"/assess/events/{id}/registrations/{pending.GetProperty("registrationId")}/resend", null)).StatusCode);
    }

    /// <summary>
    /// SentInvoiceAsync returns an invoice worth 34000 minor units (GHS 340 after a GHS 10
    /// discount), its public token and the client email it was sent to.
    /// </summary>
    [Fact]
    public async Task Invoice_is_sent_paid_in_part_printed_and_viewed_by_the_client()
    {
        var (invoice, token, email) = await app.SentInvoiceAsync(app.Owner);
        Assert.Equal(34000, invoice.GetProperty("totalMinor").GetInt64());
        Assert.Equal("Sent", invoice.GetProperty("status").GetString());
        var mail = Outside.Text(await Outside.MailAsync(email, invoice.GetProperty("reference").GetString()!));
        Assert.Contains("GHS 340.00", mail);

        // A GHS 90 cash payment leaves 34000 - 9000 = 25000 to pay, so the status becomes
        // PartiallyPaid rather than Paid.
        var paid = await ReadAsync(await app.Owner.PostAsJsonAsync($"/assess/invoices/{invoice.GetProperty("id")}/payments", new { AmountMinor = 9000L, Method = "Cash", Reference = "R1" }));
        Assert.Equal("PartiallyPaid", paid.GetProperty("status").GetString());
        Assert.Equal(25000, paid.GetProperty("balanceMinor").GetInt64());

        var pdf = await AssessApp.PdfTextAsync(await app.Owner.GetAsync($"/assess/invoices/{invoice.GetProperty("id")}/pdf"));
        // The owner's PDF prints the remaining balance and the discount line with a leading minus.
        Assert.Contains("Still to pay GHS 250.00", pdf);
        Assert.Contains("Discount -GHS 10.00", pdf);

        var client = app.NewClient();
        // The public view, reached by token without signing in, shows the same balance and both
        // invoice lines.
        var view = await ReadAsync(await client.GetAsync($"/assess/invoice/public/{token}"));
        Assert.Equal(25000, view.GetProperty("balanceMinor").GetInt64());
        Assert.Equal(2, view.GetProperty("lines").GetArrayLength());
        // The quote offers the whole outstanding balance, and its total is that amount plus the
        // card fee.
        var quote = await ReadAsync(await client.GetAsync($"/assess/invoice/public/{token}/quote"));
        Assert.Equal(25000, quote.GetProperty("amountMinor").GetInt64());
        Assert.Equal(quote.GetProperty("amountMinor").GetInt64() + quote.GetProperty("feeMinor").GetInt64(), quote.GetProperty("totalMinor").GetInt64());
        Assert.Contains("GHS 250.00", await AssessApp.PdfTextAsync(await client.GetAsync($"/assess/invoice/public/{token}/pdf")));
    }

    /// <summary>
    /// Accepting the wallet terms comes first because online payment of invoices goes through the
    /// organisation's wallet.
    /// </summary>
    [Fact]
    public async Task Client_pays_an_invoice_online_through_paystack()
    {
        (await app.Owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        var (invoice, token, _) = await app.SentInvoiceAsync(app.Owner);

        // Only 14000 of the 34000 is paid online, so the invoice should end part paid.
        var started = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { AmountMinor = 14000L }));
        var charged = await app.ChargePaidAsync(started.GetProperty("paymentUrl").GetString()!);
        // The charged amount includes the fee on top, so it is strictly more than 14000.
        Assert.True(charged > 14000);

        var path = $"/assess/invoices/{invoice.GetProperty("id")}";
        // Paid amount is applied only once the charge is confirmed, so it is polled. 34000 - 14000
        // leaves 20000.
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await app.Owner.GetAsync(path))).GetProperty("paidMinor").GetInt64() == 14000, "invoice part paid");
        var paid = await ReadAsync(await app.Owner.GetAsync(path));
        Assert.Equal("PartiallyPaid", paid.GetProperty("status").GetString());
        Assert.Equal(20000, paid.GetProperty("balanceMinor").GetInt64());
        // The payment's reference is the last path segment of its payment URL, which lets the test
        // find that one payment in the list.
        var payment = (await ReadAsync(await app.Owner.GetAsync("/assess/payments"))).GetProperty("items").EnumerateArray()
            .Single(p => p.GetProperty("reference").GetString() == started.GetProperty("paymentUrl").GetString()!.Split('/')[^1]);
        Assert.Equal("Paid", payment.GetProperty("status").GetString());
        // The wallet is credited GHS 140, the amount paid without the fee.
        Assert.Equal(140m, payment.GetProperty("creditMajor").GetDecimal());
    }

    [Fact]
    public async Task AI_credit_pack_is_bought_and_its_credits_added_once_paid()
    {
        var pack = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/assess/ai-packs", new { Name = "AI boost " + app.Tag, Credits = 40, PriceMajor = 25m }));
        // The balance is read before buying so that only the pack's 40 credits are counted.
        var before = (await ReadAsync(await app.Owner.GetAsync("/assess/billing/ai"))).GetProperty("status").GetProperty("balance").GetInt32();

        var bought = await ReadAsync(await app.Owner.PostAsync($"/assess/billing/ai/packs/{pack.GetProperty("id")}/buy", null));
        Assert.Equal(25m, bought.GetProperty("amountMajor").GetDecimal());
        await app.PaymentRequestPaidAsync(bought.GetProperty("paymentUrl").GetString()!);

        // Credits arrive only after the payment is confirmed, hence the polling. A mail then
        // reports the 40 credits added.
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await app.Owner.GetAsync("/assess/billing/ai"))).GetProperty("status").GetProperty("balance").GetInt32() == before + 40, "AI credits added");
        Assert.Contains("40", Outside.Text(await Outside.MailAsync(app.OrgOwnerEmail, "AI credits added")));
    }

    /// <summary>
    /// The full 34000 is paid online and confirmed before the refund, so there is a Paid invoice
    /// and a wallet credit to undo.
    /// </summary>
    [Fact]
    public async Task Refunded_online_payment_reopens_the_invoice_and_leaves_the_wallet()
    {
        (await app.Owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        var (invoice, token, _) = await app.SentInvoiceAsync(app.Owner);
        var started = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { AmountMinor = 34000L }));
        await app.ChargePaidAsync(started.GetProperty("paymentUrl").GetString()!);
        var path = $"/assess/invoices/{invoice.GetProperty("id")}";
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await app.Owner.GetAsync(path))).GetProperty("status").GetString() == "Paid", "invoice paid");
        var reference = started.GetProperty("paymentUrl").GetString()!.Split('/')[^1];
        var payment = (await ReadAsync(await app.Owner.GetAsync("/assess/payments"))).GetProperty("items").EnumerateArray().Single(p => p.GetProperty("reference").GetString() == reference);
        // The wallet balance is taken after the credit landed, so the refund's effect is an exact
        // GHS 340 drop.
        var balance = (await ReadAsync(await app.Owner.GetAsync("/assess/wallet"))).GetProperty("balanceMajor").GetDecimal();

        // Refunding marks the payment Refunded, puts the full 34000 back on the invoice, moves it
        // off Paid and takes the GHS 340 credit out of the wallet.
        var refunded = await ReadAsync(await app.Owner.PostAsync($"/assess/payments/{payment.GetProperty("id")}/refund", null));
        Assert.Equal("Refunded", refunded.GetProperty("status").GetString());
        var reopened = await ReadAsync(await app.Owner.GetAsync(path));
        Assert.Equal(34000, reopened.GetProperty("balanceMinor").GetInt64());
        Assert.NotEqual("Paid", reopened.GetProperty("status").GetString());
        Assert.Equal(balance - 340m, (await ReadAsync(await app.Owner.GetAsync("/assess/wallet"))).GetProperty("balanceMajor").GetDecimal());
    }

    [Fact]
    public async Task Wallet_and_payments_add_up()
    {
        // Major reads a decimal property; every amount compared below is in major units.
        decimal Major(JsonElement e, string name) => e.GetProperty(name).GetDecimal();
        // Accepting terms answers 204 with no body; the same call made by earlier tests is still
        // accepted.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsync("/assess/wallet/terms", null)).StatusCode);
        // Wallet and payment totals are captured first because other tests in the collection move
        // money in the same organisation.
        var before = await ReadAsync(await app.Owner.GetAsync("/assess/wallet"));
        var totalsBefore = (await ReadAsync(await app.Owner.GetAsync("/assess/payments"))).GetProperty("totals");
        var (invoice, token, _) = await app.SentInvoiceAsync(app.Owner);
        // An empty body pays no set amount; the charge asserted below is the whole 34000 plus fee,
        // so the full balance is taken.
        var started = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { }));
        // The client pays the 2.5% fee on top: GHS 8.50 on GHS 340.
        Assert.Equal(34850, await app.ChargePaidAsync(started.GetProperty("paymentUrl").GetString()!));
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await app.Owner.GetAsync($"/assess/invoices/{invoice.GetProperty("id")}"))).GetProperty("status").GetString() == "Paid", "invoice paid");

        var wallet = await ReadAsync(await app.Owner.GetAsync("/assess/wallet"));
        Assert.True(wallet.GetProperty("termsAccepted").GetBoolean());
        Assert.True(wallet.GetProperty("paymentsEnabled").GetBoolean());
        Assert.Equal("GHS", wallet.GetProperty("currency").GetString());
        Assert.Equal(20m, wallet.GetProperty("minWithdrawalMajor").GetDecimal());
        // The GHS 340 sale is in the balance, and for its two-day hold in pending, not in what can be withdrawn.
        Assert.Equal(Major(before, "balanceMajor") + 340m, Major(wallet, "balanceMajor"));
        Assert.Equal(Major(before, "pendingMajor") + 340m, Major(wallet, "pendingMajor"));
        Assert.Equal(Major(before, "availableMajor"), Major(wallet, "availableMajor"));
        // Available is balance less pending, floored at zero: the new 340 sits in both balance and
        // pending, so available is unchanged.
        Assert.Equal(Math.Max(0, Major(wallet, "balanceMajor") - Major(wallet, "pendingMajor")), Major(wallet, "availableMajor"));
        // The test expects the newest entry first, so index 0 is this sale.
        var sale = wallet.GetProperty("entries")[0];
        Assert.Equal(("Sale", 340m), (sale.GetProperty("kind").GetString(), Major(sale, "amountMajor")));
        // The hold ends two days after the sale; the five-minute lower margin covers time spent
        // between the payment and this read.
        Assert.InRange(sale.GetProperty("availableAt").GetDateTimeOffset(), DateTimeOffset.UtcNow.AddDays(2).AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(2));
        // The balance is the plain sum of all entry amounts, so each entry carries its sign.
        Assert.Equal(wallet.GetProperty("entries").EnumerateArray().Sum(e => Major(e, "amountMajor")), Major(wallet, "balanceMajor"));

        var payments = await ReadAsync(await app.Owner.GetAsync("/assess/payments"));
        var payment = payments.GetProperty("items").EnumerateArray().Single(p => p.GetProperty("reference").GetString() == started.GetProperty("paymentUrl").GetString()!.Split('/')[^1]);
        // The fee is 2.5% of 340 = 8.5, the client pays 348.5 in total, and the wallet credit is
        // the 340 without the fee.
        Assert.Equal((340m, 8.5m, 348.5m, 340m), (Major(payment, "amountMajor"), Major(payment, "feeMajor"), Major(payment, "totalMajor"), Major(payment, "creditMajor")));
        var totals = payments.GetProperty("totals");
        Assert.Equal(totalsBefore.GetProperty("paidCount").GetInt32() + 1, totals.GetProperty("paidCount").GetInt32());
        Assert.Equal(Major(totalsBefore, "collectedMajor") + 340m, Major(totals, "collectedMajor"));
        Assert.Equal(Major(totalsBefore, "feesMajor") + 8.5m, Major(totals, "feesMajor"));
        var paid = payments.GetProperty("items").EnumerateArray().Where(p => p.GetProperty("status").GetString() == "Paid").ToList();
        // Only Paid payments count, so refunded ones drop out; their credits summed equal the
        // balance.
        Assert.Equal(paid.Sum(p => Major(p, "creditMajor")), Major(wallet, "balanceMajor"));
    }

    /// <summary>
    /// OrgWithMoneyAsync gives a separate organisation holding GHS 340 already available, so the
    /// amounts here are absolute.
    /// </summary>
    [Fact]
    public async Task Organisation_withdraws_from_its_wallet_and_a_changed_payout_account_holds_withdrawals_for_a_day()
    {
        var (owner, email, _) = await app.OrgWithMoneyAsync();
        Assert.Equal(340m, (await ReadAsync(await owner.GetAsync("/assess/wallet"))).GetProperty("availableMajor").GetDecimal());
        // The saved payout account reports a holder name built from the account number.
        Assert.Equal("Account Holder 4567", (await app.SavePayoutAccountAsync(owner, email, "0241234567")).GetProperty("accountName").GetString());

        // A GHS 100 withdrawal leaves 340 - 100 = 240 in both balance and available, and the owner
        // is mailed its amount.
        var withdrawal = await ReadAsync(await app.WithdrawAsync(owner, email, 100m));
        Assert.Equal(("Requested", "0241234567"), (withdrawal.GetProperty("status").GetString(), withdrawal.GetProperty("accountNumber").GetString()));
        var wallet = await ReadAsync(await owner.GetAsync("/assess/wallet"));
        Assert.Equal((240m, 240m), (wallet.GetProperty("balanceMajor").GetDecimal(), wallet.GetProperty("availableMajor").GetDecimal()));
        Assert.Contains("GHS 100.00", Outside.Text(await Outside.MailAsync(email, "A withdrawal was requested")));

        // Taken before the change, so the earliest allowed time can be checked against the time of
        // the change.
        var changedAt = DateTimeOffset.UtcNow;
        await app.SavePayoutAccountAsync(owner, email, "0249876543");
        Assert.Contains("cannot be withdrawn to the new account for 24 hours", Outside.Text(await Outside.MailAsync(email, "Your payout account was changed")));
        var held = await app.WithdrawAsync(owner, email, 50m);
        Assert.Equal(HttpStatusCode.BadRequest, held.StatusCode);
        // The refusal text gives, in UTC, when withdrawals to the new account open; it is parsed
        // with the invariant culture as UTC.
        var from = System.Text.RegularExpressions.Regex.Match(await held.Content.ReadAsStringAsync(), "withdraw to the new account from (.+?) UTC").Groups[1].Value;
        // The time is printed to the minute, so the lower bound is one minute under changedAt plus
        // 24 hours.
        Assert.InRange(DateTimeOffset.ParseExact(from, "d MMM yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal),
            changedAt.AddHours(24).AddMinutes(-1), DateTimeOffset.UtcNow.AddHours(24));
        // A refused withdrawal takes nothing from the wallet.
        Assert.Equal(240m, (await ReadAsync(await owner.GetAsync("/assess/wallet"))).GetProperty("availableMajor").GetDecimal());
    }

    [Fact]
    public async Task A_sixth_confirmation_code_in_an_hour_is_refused_after_five_were_used()
    {
        // A new member starts with no codes used; each payout account save takes one confirmation
        // code, five within the hour.
        var (member, email, _) = await app.NewMemberAsync("Member!Pass123", "Admin");
        for (var i = 0; i < 5; i++)
            await app.SavePayoutAccountAsync(member, email, "0241112223");

        // From another browser, as the routes also allow ten tries a quarter hour from one address.
        var again = await app.AssessSignInAsync(email, "Member!Pass123");
        // The step-up request for a withdrawal would need a sixth code, so it is refused with 400.
        var refused = await again.PostAsJsonAsync("/assess/wallet/step-up", new { Action = "Withdrawal", Amount = 50m });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Too many codes have been sent", await refused.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The offer is 60 minutes long, and the open hours are 9:00 to 17:00 on all seven days, so any
    /// date has slots.
    /// </summary>
    [Fact]
    public async Task Booking_page_offers_free_slots_takes_a_booking_and_refuses_a_double_booking()
    {
        var offer = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/bookings/offers", new { Name = "Consultation", DurationMinutes = 60, PriceMinor = 0L }));
        await ReadAsync(await app.Owner.PutAsJsonAsync("/assess/bookings/hours", new
        {
            Windows = Enumerable.Range(0, 7).Select(d => new { DayOfWeek = d, StartMinute = 9 * 60, EndMinute = 17 * 60 }),
        }));
        // A minimum notice of one hour is far below the three days used below, so notice never
        // removes a slot.
        Assert.True((await ReadAsync(await app.Owner.PutAsJsonAsync("/assess/bookings/settings", new { IsOpen = true, MinNoticeHours = 1 }))).GetProperty("isOpen").GetBoolean());

        var visitor = app.NewClient();
        var page = await ReadAsync(await visitor.GetAsync($"/assess/book/public/{app.OrgSlug}"));
        Assert.True(page.GetProperty("canBook").GetBoolean());
        // Slots are asked for one day, three days ahead, so exactly one day comes back.
        var day = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(3));
        var slots = await ReadAsync(await visitor.GetAsync($"/assess/book/public/{app.OrgSlug}/slots?offers={offer.GetProperty("id")}&from={day:yyyy-MM-dd}&to={day:yyyy-MM-dd}"));
        // Half-hour starts from 9:00 to 16:00 give (16 - 9) × 2 + 1 = 15.
        var times = Assert.Single(slots.GetProperty("days").EnumerateArray()).GetProperty("times").EnumerateArray().Select(t => t.GetDateTimeOffset()).ToList();
        // Africa/Accra is UTC: nine to five in half-hour steps, the last start an hour before closing.
        Assert.Equal(15, times.Count);
        Assert.Equal(new DateTimeOffset(day.ToDateTime(new TimeOnly(9, 0)), TimeSpan.Zero), times[0]);

        var email = $"booker-{app.Tag}@assess.test";
        // times[2] is 10:00, so the booking runs 10:00 to 11:00.
        var booking = new { OfferIds = new[] { offer.GetProperty("id").GetGuid() }, Name = "Kojo Client", Email = email, StartsAt = times[2], SchoolApp.TurnstileToken };
        var booked = await ReadAsync(await visitor.PostAsJsonAsync($"/assess/book/public/{app.OrgSlug}/book", booking));
        Assert.Equal("Confirmed", booked.GetProperty("status").GetString());
        Assert.Contains("Consultation", Outside.Text(await Outside.MailAsync(email, "Your booking")));

        // times[3] is 10:30, inside the booked hour, so a second client with another email is
        // refused with 409.
        var clash = await app.NewClient().PostAsJsonAsync($"/assess/book/public/{app.OrgSlug}/book", booking with { Email = $"other-{app.Tag}@assess.test", StartsAt = times[3] });
        Assert.Equal(HttpStatusCode.Conflict, clash.StatusCode);
        // Only the booking on that day is expected; its end is the start plus the 60-minute offer.
        var listed = Assert.Single((await ReadAsync(await app.Owner.GetAsync("/assess/bookings"))).GetProperty("items").EnumerateArray(), b => DateOnly.FromDateTime(b.GetProperty("startsAt").GetDateTimeOffset().UtcDateTime) == day);
        Assert.Equal(times[2].AddHours(1), listed.GetProperty("endsAt").GetDateTimeOffset());
    }

    /// <summary>
    /// The school desk starts unlinked; linking mails a six-digit code to the admin, and verifying
    /// it with a 204 marks the school Linked.
    /// </summary>
    [Fact]
    public async Task School_desk_links_its_school_to_assess_and_opens_it()
    {
        var status = app.School("assess/status");
        Assert.Equal("NotLinked", (await ReadAsync(await app.Admin.GetAsync(status))).GetProperty("state").GetString());

        var started = await ReadAsync(await app.Admin.PostAsync(app.School("assess/link/start"), null));
        Assert.NotEqual(JsonValueKind.Null, started.GetProperty("sentToEmail").ValueKind);
        var code = Outside.SixDigitCode(await Outside.MailAsync(app.AdminEmail, "to Renvovex Assess"));
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.PostAsJsonAsync(app.School("assess/link/verify"), new { Code = code })).StatusCode);
        Assert.Equal("Linked", (await ReadAsync(await app.Admin.GetAsync(status))).GetProperty("state").GetString());

        // The handoff code is redeemed from a new client with no session, which signs in as Owner
        // with the admin's own email.
        var handoff = await ReadAsync(await app.Admin.PostAsync(app.School("assess/handoff"), null));
        var assess = app.NewClient();
        var session = await ReadAsync(await assess.PostAsJsonAsync("/assess/auth/handoff", new { Code = handoff.GetProperty("code").GetString() }));
        Assert.True(session.GetProperty("schoolLinked").GetBoolean());
        Assert.Equal("Owner", session.GetProperty("role").GetString());
        Assert.Equal(app.AdminEmail, (await ReadAsync(await assess.GetAsync("/assess/auth/me"))).GetProperty("email").GetString());
        // The code opens one session only.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/assess/auth/handoff", new { Code = handoff.GetProperty("code").GetString() })).StatusCode);
    }
}
