/*
 * Drives the platform console's Assess review work through HTTP against the shared AssessApp
 * fixture, whose paid Ghana organisation, published paper and owner client are set up once for the
 * collection. Each test makes its own organisations, sittings, invoices or messages with app.Tag
 * in their names or emails, so console lists that other tests also fill can be filtered to this
 * run. A test acts as the platform client, then checks the result through the owner's client or
 * the public endpoints. Several tests use the fixture's owner and paper, so what they create lands
 * in that one organisation.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Assess;

/// <summary>
/// The platform console's Assess work: applications that wait for review, payments held for a check,
/// refunds to return, and withdrawals to send or settle by hand.
/// </summary>
[Collection(AssessCollection.Name)]
public class AssessConsoleTests(AssessApp app)
{
    /// <summary>
    /// Both applications are made while the starter and trial plans are off sale, so each waits as
    /// Pending for the console to approve one and reject the other.
    /// </summary>
    [Fact]
    public async Task Console_approves_one_waiting_application_and_rejects_another()
    {
        // With the starter plan and the free trial off sale, a finished application cannot start its trial by itself and waits for review.
        async Task OnSaleAsync(bool on)
        {
            foreach (var plan in (await ReadAsync(await app.Platform.GetAsync("/platform/assess/plans"))).EnumerateArray().Where(p => p.GetProperty("code").GetString() is "starter" or "trial"))
            {
                // Parsing the raw JSON into a mutable JsonNode changes only isActive, and the PUT
                // sends every other field back as the list returned it.
                var saved = JsonNode.Parse(plan.GetRawText())!;
                saved["isActive"] = on;
                await ReadAsync(await app.Platform.PutAsJsonAsync($"/platform/assess/plans/{Id(plan)}", saved));
            }
        }
        // The try/finally puts both plans back on sale even when an application throws, because
        // ApplyAsync completes every application with the starter plan and later sign-ups in the
        // collection need it.
        await OnSaleAsync(false);
        string approved, rejected;
        try
        {
            approved = await app.ApplyAsync("Baobab School " + app.Tag, "GH", null);
            rejected = await app.ApplyAsync("Acacia School " + app.Tag, "GH", null);
        }
        finally
        {
            await OnSaleAsync(true);
        }
        // The search on app.Tag limits the Pending list to this run's two schools, keyed by
        // contact email because that is what ApplyAsync returns.
        var waiting = (await ReadAsync(await app.Platform.GetAsync($"/platform/assess/organizations?status=Pending&search={app.Tag}"))).EnumerateArray()
            .ToDictionary(o => o.GetProperty("contactEmail").GetString()!, Id);
        Assert.Contains(approved, waiting.Keys);
        Assert.Contains(rejected, waiting.Keys);

        var route = "/platform/assess/organizations/";
        // Approval in Trial mode mails the same temporary password the fixture's own sign-ups
        // read, and the organisation is then Approved with a Trial subscription.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.PostAsJsonAsync(route + waiting[approved] + "/approve", new { Mode = "Trial" })).StatusCode);
        var temporary = Outside.ValueAfter(await Outside.MailAsync(approved, "is approved on Renvovex Assess"), "Temporary password:");
        var owner = await app.AssessSignInAsync(approved, temporary);
        // Signing in with the mailed password must land in the organisation that was approved.
        Assert.Equal(waiting[approved], (await ReadAsync(await owner.GetAsync("/assess/auth/me"))).GetProperty("organisationId").GetGuid());
        var trial = await ReadAsync(await app.Platform.GetAsync(route + waiting[approved]));
        Assert.Equal(("Approved", "Trial"), (trial.GetProperty("status").GetString(), trial.GetProperty("subscriptionStatus").GetString()));

        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.PostAsJsonAsync(route + waiting[rejected] + "/reject", new { Note = "Not a school." })).StatusCode);
        var refused = await ReadAsync(await app.Platform.GetAsync(route + waiting[rejected]));
        Assert.Equal(("Rejected", "Not a school."), (refused.GetProperty("status").GetString(), refused.GetProperty("reviewNote").GetString()));
        // After rejection the slug ApplyAsync sent for the Acacia school reads as available again.
        Assert.True((await ReadAsync(await app.NewClient().GetAsync($"/assess/applications/check-slug?slug=acacia-school-{app.Tag}"))).GetProperty("available").GetBoolean());
    }

    /// <summary>
    /// Makes two payments that the console must check: a seat paid after its sitting closed, and an
    /// invoice paid short.
    /// </summary>
    [Fact]
    public async Task Console_checks_a_late_and_a_short_payment_and_follows_their_refunds()
    {
        (await app.Owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        // A seat on a paid sitting, paid for only after the sitting closed.
        var title = "Mock exam " + app.Tag;
        // The paid sitting reuses the fixture's published paper and asks 20 before the form.
        var sitting = Id(await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/sittings", new
        {
            Title = title, app.PaperId, AccessMode = "SeatCodes", DurationMinutes = 30, PaymentMode = "BeforeForm", PriceMajor = 20m,
        })));
        var shortId = (await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{sitting}/publish", null))).GetProperty("shortLink").GetString()!.Split('/')[^1];
        // The payment URL's last segment is the Paystack reference that the payment checks are
        // matched on below.
        var seat = (await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/sit/s/{shortId}/pay", new
        {
            Name = "Efua Late", Email = $"late-{app.Tag}@assess.test", Phone = "0244000000", TurnstileToken,
        }))).GetProperty("paymentUrl").GetString()!;
        // Closing the sitting before the charge is reported makes the seat payment late.
        await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{sitting}/close", null));
        // ChargePaidAsync reports the amount the checkout started with, so this payment shows no
        // mismatch and is held only for being late.
        await app.ChargePaidAsync(seat);
        // An invoice paid online with less than it asked for.
        var (invoice, token, _) = await app.SentInvoiceAsync(app.Owner);
        // The invoice totals GHS 340 (2.00 x 150.00 + 1.00 x 50.00 - 10.00 discount), and the
        // webhook that follows reports 100 pesewas, GHS 1.00, so the amounts do not match.
        var part = (await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { }))).GetProperty("paymentUrl").GetString()!;
        (await Outside.PaystackWebhookAsync(app.NewClient(), new
        {
            @event = "charge.success",
            data = new { reference = part.Split('/')[^1], status = "success", amount = 100L, currency = "GHS", metadata = new { paymentType = "assess-invoice" } },
        })).EnsureSuccessStatusCode();
        // Payments for an invoice are listed under the title "Invoice" plus its number instead of
        // a sitting title.
        var invoiceTitle = $"Invoice {invoice.GetProperty("number").GetInt32()}";

        // Checks are matched by reference suffix and read again until both payments appear.
        var checks = await EventuallyAsync(async () => (await ReadAsync(await app.Platform.GetAsync("/platform/assess/payment-checks"))).EnumerateArray()
            .Where(c => c.GetProperty("reference").GetString() is { } r && (seat.EndsWith(r) || part.EndsWith(r))).ToList(), found => found.Count == 2);
        // Ordering on amountMismatch puts the late seat (false) before the short invoice (true),
        // so the expected pair does not depend on list order.
        Assert.Equal([(title, false), (invoiceTitle, true)], checks.OrderBy(c => c.GetProperty("amountMismatch").GetBoolean())
            .Select(c => (c.GetProperty("sittingTitle").GetString(), c.GetProperty("amountMismatch").GetBoolean())));
        var (held, late) = (Id(checks.Single(c => c.GetProperty("amountMismatch").GetBoolean())), Id(checks.Single(c => !c.GetProperty("amountMismatch").GetBoolean())));
        // Accepting the held check marks the invoice Paid even though only 1.00 of 340 arrived.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.PostAsync($"/platform/assess/payment-checks/{held}/accept", null)).StatusCode);
        Assert.Equal("Paid", (await ReadAsync(await app.Owner.GetAsync($"/assess/invoices/{Id(invoice)}"))).GetProperty("status").GetString());

        // Both are refunded; the reply and the console's list say what each paid for.
        Assert.True((await ReadAsync(await app.Owner.PostAsync($"/assess/payments/{late}/refund", null))).GetProperty("paidAfterClosing").GetBoolean());
        Assert.False((await ReadAsync(await app.Owner.PostAsync($"/assess/payments/{held}/refund", null))).GetProperty("paidAfterClosing").GetBoolean());
        var owed = (await ReadAsync(await app.Platform.GetAsync("/platform/assess/refunds?status=Owed"))).EnumerateArray().ToList();
        Assert.Equal(title, owed.Single(r => r.GetProperty("paymentId").GetGuid() == late).GetProperty("sittingTitle").GetString());
        Assert.Equal(invoiceTitle, owed.Single(r => r.GetProperty("paymentId").GetGuid() == held).GetProperty("sittingTitle").GetString());

        // Recording the mobile money reference moves the invoice refund from Owed to Returned.
        var returned = await ReadAsync(await app.Platform.PostAsJsonAsync($"/platform/assess/refunds/{held}/returned", new { Reference = "MOMO-" + app.Tag }));
        Assert.Equal(("MOMO-" + app.Tag, invoiceTitle), (returned.GetProperty("returnReference").GetString(), returned.GetProperty("sittingTitle").GetString()));
        Assert.Contains((await ReadAsync(await app.Platform.GetAsync("/platform/assess/refunds?status=Returned"))).EnumerateArray(), r => r.GetProperty("paymentId").GetGuid() == held);
    }

    /// <summary>
    /// A new organisation holding GHS 340 asks for 100, 60 and 40, and the console sends one
    /// through Paystack, pays one by hand and rejects the last.
    /// </summary>
    [Fact]
    public async Task Console_sends_a_withdrawal_through_paystack_and_settles_two_by_hand()
    {
        var (owner, email, orgId) = await app.OrgWithMoneyAsync();
        await app.SavePayoutAccountAsync(owner, email, "0241234567");
        var ids = new List<Guid>();
        // StepUpCodeAsync counts the code mails before each request, so every withdrawal waits for
        // its own new code.
        foreach (var amount in new[] { 100m, 60m, 40m })
            ids.Add(Id(await ReadAsync(await app.WithdrawAsync(owner, email, amount))));
        // Other organisations' requests can also be waiting, so only this organisation's are
        // compared.
        var waiting = (await ReadAsync(await app.Platform.GetAsync("/platform/assess/withdrawals?status=Requested"))).EnumerateArray()
            .Where(w => w.GetProperty("organizationId").GetGuid() == orgId).ToList();
        // Sorting both sides compares the ids as sets, whatever order the console lists them in.
        Assert.Equal(ids.Order(), waiting.Select(Id).Order());
        Assert.All(waiting, w => Assert.True(w.GetProperty("canSendWithPaystack").GetBoolean()));

        var withdrawals = "/platform/assess/withdrawals/";
        // Sending through Paystack leaves the withdrawal Processing with a transfer reference, not
        // yet Paid.
        var sent = await ReadAsync(await app.Platform.PostAsync(withdrawals + ids[0] + "/send", null));
        Assert.Equal("Processing", sent.GetProperty("status").GetString());
        Assert.StartsWith("ASW", sent.GetProperty("transferReference").GetString());
        // A payment made by hand is settled with its mobile money reference as the note.
        var paid = await ReadAsync(await app.Platform.PostAsJsonAsync(withdrawals + ids[1] + "/review", new { Action = "pay", Note = "MOMO-4411" }));
        Assert.Equal(("Paid", "MOMO-4411"), (paid.GetProperty("status").GetString(), paid.GetProperty("note").GetString()));
        var rejected = await ReadAsync(await app.Platform.PostAsJsonAsync(withdrawals + ids[2] + "/review", new { Action = "reject", Note = "The name does not match." }));
        Assert.Equal("Rejected", rejected.GetProperty("status").GetString());

        // The rejected 40 is back in the wallet; the other two have left it.
        var wallet = await ReadAsync(await owner.GetAsync("/assess/wallet"));
        // Processing and Paid both take money out, so 340 - 100 - 60 = 180 stays; the rejected 40
        // is returned.
        Assert.Equal(340m - 100m - 60m, wallet.GetProperty("availableMajor").GetDecimal());
        // The ids were kept in the order 100, 60, 40, matching send, pay and reject above.
        Assert.Equal(["Processing", "Paid", "Rejected"], ids.Select(id => wallet.GetProperty("withdrawals").EnumerateArray().Single(w => Id(w) == id).GetProperty("status").GetString()));
    }

    [Fact]
    public async Task Feedback_is_reviewed_shown_as_a_public_testimonial_and_taken_down()
    {
        // The owner submits with the organisation shown, and the console copy is found by its
        // message, which is unique to this run through app.Tag.
        async Task<JsonElement> SubmittedAsync(string message)
        {
            await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/feedback", new { Name = "Ama Owusu", IncludeOrganisation = true, Message = message }));
            return (await ReadAsync(await app.Platform.GetAsync("/platform/assess-testimonials"))).GetProperty("items").EnumerateArray()
                .Single(t => t.GetProperty("message").GetString() == message);
        }
        // The raw body is searched as text, so any mention of the message counts as shown.
        async Task<string> PublicAsync() => await (await app.NewClient().GetAsync("/public/assess-testimonials?take=100")).Content.ReadAsStringAsync();
        var message = $"Marking a whole class takes minutes now ({app.Tag}).";
        var pending = await SubmittedAsync(message);
        Assert.Equal("Pending", pending.GetProperty("status").GetString());
        Assert.Equal($"Lakeside Academy {app.Tag}", pending.GetProperty("organisationName").GetString());
        // Pending feedback stays off the public list until the console activates it.
        Assert.DoesNotContain(message, await PublicAsync());

        (await app.Platform.PostAsync($"/platform/assess-testimonials/{Id(pending)}/activate", null)).EnsureSuccessStatusCode();
        Assert.Contains(message, await PublicAsync());
        // A second message is rejected without affecting the first.
        var other = await SubmittedAsync($"Too slow ({app.Tag}).");
        Assert.Equal("Rejected", (await ReadAsync(await app.Platform.PostAsync($"/platform/assess-testimonials/{Id(other)}/reject", null))).GetProperty("status").GetString());
        // Deleting the active testimonial takes it off the public list again.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.DeleteAsync($"/platform/assess-testimonials/{Id(pending)}")).StatusCode);
        Assert.DoesNotContain(message, await PublicAsync());
    }
}
