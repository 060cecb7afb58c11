/*
 * Checks the text rules for slugs and codes and the signed links used for events. Typed input is
 * normalised first and the normalised form is what gets validated, so each case checks both steps
 * together. The door pass and ticket token tests build a token, then change one part at a time
 * (event, expiry, key, characters) and expect each change to be refused.
 */
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Enums;

namespace RalleTo.Tests;

/// <summary>Slugs, entry and discount codes, and the signed event links (door passes and tickets).</summary>
public class CodeTests
{
    /// <summary>
    /// Normalize trims and lowercases, so padded and capitalised input can still pass, and "WWW"
    /// counts as reserved only once lowered.
    /// </summary>
    [Theory]
    [InlineData("greenwood-academy", true, false)]
    [InlineData("  Greenwood-Academy2 ", true, false)]
    [InlineData("-greenwood", false, false)]
    [InlineData("green--wood", false, false)]
    [InlineData("st.marys", false, false)]
    [InlineData("", false, false)]
    [InlineData("WWW", true, true)]
    [InlineData("sign-in", true, true)]
    public void Slug_format_and_reserved_names(string typed, bool valid, bool reserved)
    {
        var slug = SlugRules.Normalize(typed);

        Assert.Equal(valid, SlugRules.IsValidFormat(slug));
        Assert.Equal(reserved, SlugRules.IsReserved(slug));
    }

    [Fact]
    public void Slug_is_at_most_one_dns_label_long()
    {
        // 63 characters pass and 64 fail, the length limit of one DNS label.
        Assert.True(SlugRules.IsValidFormat(new string('a', 63)));
        Assert.False(SlugRules.IsValidFormat(new string('a', 64)));
    }

    /// <summary>
    /// Normalising removes spaces and hyphens and uppercases letters; in Digits style the letters
    /// of "abcd" stay lowercase and fail validation, and "HJK" fails for being shorter than four.
    /// </summary>
    [Theory]
    [InlineData("ab-c d", AssessCodeStyle.Mixed, 4, "ABCD", true)]
    [InlineData("12 34", AssessCodeStyle.Digits, 4, "1234", true)]
    [InlineData("abcd", AssessCodeStyle.Digits, 4, "abcd", false)]
    [InlineData("a0bc", AssessCodeStyle.Mixed, 4, "A0BC", false)]   // 0 is left out of the mixed set
    [InlineData("hjk2", AssessCodeStyle.Letters, 4, "HJK2", false)]
    [InlineData("hjk", AssessCodeStyle.Letters, 4, "HJK", false)]
    public void Sitting_entry_codes(string typed, AssessCodeStyle style, int length, string normalised, bool valid)
    {
        var code = AssessCodes.Normalise(typed, style);

        Assert.Equal(normalised, code);
        Assert.Equal(valid, AssessCodes.IsValid(code, length, style));
        // Whatever the style, a generated code must pass its own validation.
        Assert.True(AssessCodes.IsValid(AssessCodes.Generate(length, style), length, style));
    }

    /// <summary>
    /// Spaces are removed and letters uppercased while hyphens stay; blank input becomes null, and
    /// null is invalid.
    /// </summary>
    [Theory]
    [InlineData("sum mer-25", "SUMMER-25", true)]
    [InlineData("-promo", "-PROMO", false)]
    [InlineData("ab c", "ABC", false)]
    [InlineData(" ", null, false)]
    public void Discount_codes(string typed, string? normalised, bool valid)
    {
        var code = AssessBookingDiscountEngine.NormaliseCode(typed);

        Assert.Equal(normalised, code);
        Assert.Equal(valid, AssessBookingDiscountEngine.IsValidCode(code));
    }

    /// <summary>
    /// On other domains only the +tag is removed, a local part starting with + is kept whole, and
    /// text without @ is returned unchanged.
    /// </summary>
    [Theory]
    [InlineData(" John.Doe+promo@GoogleMail.com", "johndoe@gmail.com")]
    [InlineData("a.b+x@school.edu.gh", "a.b@school.edu.gh")]
    [InlineData("+x@school.edu.gh", "+x@school.edu.gh")]
    [InlineData("no-at-sign", "no-at-sign")]
    public void One_discount_client_per_inbox(string email, string key)
    {
        Assert.Equal(key, AssessBookingDiscountEngine.ClientKey(email));
    }

    [Fact]
    public void Door_pass_opens_its_own_event_until_it_expires()
    {
        var key = AssessDoorPass.DeriveKey("door-secret");
        var now = DateTimeOffset.UtcNow;
        var expires = now.AddHours(1);
        var pass = AssessDoorPass.Make("door-a", expires, key);
        // The expiry cut to whole seconds; the pass is already refused at that instant.
        var expiry = DateTimeOffset.FromUnixTimeSeconds(expires.ToUnixTimeSeconds());
        var otherExpiry = AssessDoorPass.Make("door-a", expires.AddDays(1), key);

        // The test takes the first 11 characters as the part that carries the expiry.
        Assert.Equal(43, pass.Length);
        Assert.True(AssessDoorPass.IsValid(pass, "door-a", now, key));
        Assert.False(AssessDoorPass.IsValid(pass, "door-b", now, key));
        Assert.False(AssessDoorPass.IsValid(pass, "door-a", expiry, key));
        Assert.False(AssessDoorPass.IsValid(pass, "door-a", now, AssessDoorPass.DeriveKey("other-secret")));
        // Splicing in the head of a pass made with a later expiry must break the signature.
        Assert.False(AssessDoorPass.IsValid(otherExpiry[..11] + pass[11..], "door-a", now, key));
        // Changes the last character to a different letter, whichever it was.
        Assert.False(AssessDoorPass.IsValid(pass[..^1] + (pass[^1] == 'A' ? 'B' : 'A'), "door-a", now, key));
    }

    [Fact]
    public void Ticket_link_reads_back_only_its_own_registration()
    {
        var key = AssessTicketToken.DeriveKey("ticket-secret");
        var id = Guid.NewGuid();
        var token = AssessTicketToken.Make(id, key);
        // The head of a token for another registration joined to this token's tail must not read
        // back.
        var forged = AssessTicketToken.Make(Guid.NewGuid(), key)[..22] + token[22..];

        Assert.Equal(54, token.Length);
        Assert.Equal(id, AssessTicketToken.Read(token, key));
        Assert.Null(AssessTicketToken.Read(token, AssessTicketToken.DeriveKey("other-secret")));
        // A booking token key from the same secret must not open a ticket token.
        Assert.Null(AssessTicketToken.Read(token, AssessBookingToken.DeriveKey("ticket-secret")));
        Assert.Null(AssessTicketToken.Read(forged, key));
        // A token one character short is refused.
        Assert.Null(AssessTicketToken.Read(token[..53], key));
    }

    [Fact]
    public void Verification_codes_are_zero_padded_digits_kept_as_sha256_hex()
    {
        var code = SecureCodeGenerator.GenerateNumericCode(6);

        Assert.Matches("^[0-9]{6}$", code);
        // The digest is compared as uppercase hex.
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", SecureCodeGenerator.Hash("abc"));
    }
}
