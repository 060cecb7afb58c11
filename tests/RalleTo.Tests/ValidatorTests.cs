/*
 * Runs request validators over cases built from one valid base request per area, each copy changed
 * by a with-expression to break a single rule. The four TheoryData providers group the cases by
 * area, and the four theories hand every row unchanged to Check, which compares the distinct
 * failing property names with the one expected name, or with none. Because with copies the record,
 * each base stays valid for later rows, though a list such as the shared bands is the same
 * instance in every copy.
 */
using FluentValidation;
using RalleTo.Application.Accounts;
using RalleTo.Application.AssessmentWeights;
using RalleTo.Application.FeePayments;
using RalleTo.Application.GradingSystems;
using RalleTo.Application.Payroll;
using RalleTo.Application.SchoolSignup;
using RalleTo.Application.StudentBills;
using RalleTo.Domain.Enums;

namespace RalleTo.Tests;

/// <summary>
/// Each row is a valid request with one thing wrong, and names the one property that must fail (or
/// null where the request must pass).
/// </summary>
public class ValidatorTests
{
    /// <summary>
    /// A request that should pass must yield no errors at all, and one that should fail must fail
    /// on that property and nothing else, so a broken base or a rule firing on a second property
    /// also fails the row.
    /// </summary>
    private static void Check(IValidator validator, object request, string? failing)
    {
        // Wrapping the request in ValidationContext<object> lets the non-generic IValidator run on
        // a request typed only as object, which is what lets validators for different request
        // types share one TheoryData.
        var result = validator.Validate(new ValidationContext<object>(request));

        // Distinct collapses several failed rules on the same property into one name, so they
        // still match a single expected entry.
        Assert.Equal(failing is null ? Array.Empty<string>() : [failing], result.Errors.Select(e => e.PropertyName).Distinct());
    }

    /// <summary>
    /// Amounts here are in major units, unlike the minor units the calculator works in; the run
    /// rows build their requests inline because a run request carries only a year and a month.
    /// </summary>
    public static TheoryData<IValidator, object, string?> Payroll()
    {
        // A closed band from 0 to 490 at 0% and an open-ended band from 490 at 5%. The row ending
        // the first band at 0 expects PayeBands[0].ToMajor to fail, so an upper bound equal to the
        // lower bound is refused; a list holding only the open band at 101% reports at index 0
        // because that band is then the first element.
        List<PayeBandDto> bands = [new() { FromMajor = 0, ToMajor = 490, RatePercent = 0 }, new() { FromMajor = 490, RatePercent = 5 }];
        var table = new CreateStatutoryRateTableRequest
        {
            SsnitEmployeeTier1RatePercent = 5.5m, Tier2EmployeeRatePercent = 5, SsnitEmployerRatePercent = 13,
            PayeBands = bands, EffectiveFrom = new DateOnly(2025, 1, 1),
        };
        var school = new UpsertSchoolStatutoryRatesRequest { SsnitEmployeeTier1RatePercent = 5.5m, Tier2EmployeeRatePercent = 5, SsnitEmployerRatePercent = 13, PayeBands = bands };
        // A mobile money profile with a network, a number and one allowance; a zero basic salary,
        // a number made only of a space and a zero allowance amount are each expected to fail on
        // their own property.
        var momo = new UpsertStaffPayrollProfileRequest
        {
            BasicSalaryMajor = 3000, PayoutChannel = PayoutChannel.MobileMoney, MomoNetwork = "MTN", MomoNumber = "0241234567",
            Allowances = [new() { Name = "Transport", AmountMajor = 200 }],
        };
        // A bank profile with a bank code but no account number is expected to fail only on
        // BankAccountNumber, so the empty mobile money fields raise no error for this channel.
        var bank = new UpsertStaffPayrollProfileRequest { BasicSalaryMajor = 3000, PayoutChannel = PayoutChannel.BankAccount, BankCode = "GCB" };
        // Under a percentage-of-basic deduction a value of 150 is refused, while the same 150
        // passes with FixedAmount, so the limit on DeductionValue depends on DeductionType.
        var loan = new IssueStaffLoanRequest
        {
            StaffId = Guid.NewGuid(), Description = "Rent advance", PrincipalAmountMajor = 1000, IssuedDate = new DateOnly(2025, 1, 1),
            DeductionType = LoanDeductionType.PercentageOfBasicSalary, DeductionValue = 10,
        };
        var rates = new CreateStatutoryRateTableRequestValidator();
        var profile = new UpsertStaffPayrollProfileRequestValidator();
        var loans = new IssueStaffLoanRequestValidator();
        var run = new CreatePayrollRunRequestValidator();
        // The first rates row raises the Tier 1 employee rate to 100.5, past a percentage's range,
        // and a 501-character source note is refused as too long; each row must fail on its listed
        // property alone.
        return new()
        {
            { rates, table, null },
            { rates, table with { SsnitEmployeeTier1RatePercent = 100.5m }, "SsnitEmployeeTier1RatePercent" },
            { rates, table with { PayeBands = [] }, "PayeBands" },
            { rates, table with { PayeBands = [bands[0] with { ToMajor = 0 }] }, "PayeBands[0].ToMajor" },
            { rates, table with { PayeBands = [bands[1] with { RatePercent = 101 }] }, "PayeBands[0].RatePercent" },
            { rates, table with { SourceNote = new string('x', 501) }, "SourceNote" },
            { new UpsertSchoolStatutoryRatesRequestValidator(), school with { SsnitEmployerRatePercent = -1 }, "SsnitEmployerRatePercent" },
            { profile, momo, null },
            { profile, momo with { BasicSalaryMajor = 0 }, "BasicSalaryMajor" },
            { profile, momo with { MomoNumber = " " }, "MomoNumber" },
            { profile, momo with { Allowances = [new() { Name = "Transport", AmountMajor = 0 }] }, "Allowances[0].AmountMajor" },
            { profile, bank, "BankAccountNumber" },
            { loans, loan, null },
            { loans, loan with { DeductionValue = 150 }, "DeductionValue" },
            { loans, loan with { DeductionValue = 150, DeductionType = LoanDeductionType.FixedAmount }, null },
            { run, new CreatePayrollRunRequest { Year = 2025, Month = 13 }, "Month" },
            { run, new CreatePayrollRunRequest { Year = 2019, Month = 1 }, "Year" },
        };
    }

    /// <summary>
    /// A zero amount, an empty bill id and a Method of 99, which is no declared PaymentMethod
    /// member, are each refused; a CancelBillRequest left at its defaults fails only on its reason.
    /// </summary>
    public static TheoryData<IValidator, object, string?> Fees()
    {
        var payment = new RecordPaymentRequest { StudentBillId = Guid.NewGuid(), AmountPaid = 150, Method = PaymentMethod.MobileMoney };
        var record = new RecordPaymentRequestValidator();
        var exclude = new ExcludeBillRequestValidator();
        return new()
        {
            { record, payment, null },
            { record, payment with { AmountPaid = 0 }, "AmountPaid" },
            { record, payment with { StudentBillId = Guid.Empty }, "StudentBillId" },
            { record, payment with { Method = (PaymentMethod)99 }, "Method" },
            { exclude, new ExcludeBillRequest { ExclusionAmount = 0, ExclusionReason = "Scholarship" }, "ExclusionAmount" },
            { exclude, new ExcludeBillRequest { ExclusionAmount = 50, ExclusionReason = " " }, "ExclusionReason" },
            { new UpdateBillAmountRequestValidator(), new UpdateBillAmountRequest { NewAmount = 0, Reason = "Corrected" }, "NewAmount" },
            { new CancelBillRequestValidator(), new CancelBillRequest(), "CancellationReason" },
        };
    }

    /// <summary>
    /// The second scale runs from 0 to 0, and since the base must pass, a scale whose minimum
    /// equals its maximum is accepted, while a maximum of 79 under a minimum of 80 fails MaxScore.
    /// Each replacement list holds one scale, so its error is reported at index 0.
    /// </summary>
    public static TheoryData<IValidator, object, string?> Grading()
    {
        var system = new CreateGradingSystemRequest
        {
            Name = "WASSCE",
            Scales = [new() { Grade = "A1", MinScore = 80, MaxScore = 100 }, new() { Grade = "F9", MinScore = 0, MaxScore = 0 }],
        };
        var create = new CreateGradingSystemRequestValidator();
        // The 30/70 weight pair passes; a class score of 0 or an exam score of 1001 fails only the
        // field changed.
        var weights = new UpsertAssessmentWeightRequestValidator();
        return new()
        {
            { create, system, null },
            { create, system with { Scales = [] }, "Scales" },
            { create, system with { Scales = [system.Scales[0] with { MaxScore = 79 }] }, "Scales[0].MaxScore" },
            { create, system with { Scales = [system.Scales[0] with { MinScore = -1 }] }, "Scales[0].MinScore" },
            { create, system with { Scales = [system.Scales[0] with { Grade = "Distinction" }] }, "Scales[0].Grade" },
            { weights, new UpsertAssessmentWeightRequest { ClassScore = 30, ExamScore = 70 }, null },
            { weights, new UpsertAssessmentWeightRequest { ClassScore = 0, ExamScore = 70 }, "ClassScore" },
            { weights, new UpsertAssessmentWeightRequest { ClassScore = 30, ExamScore = 1001 }, "ExamScore" },
        };
    }

    /// <summary>
    /// The base uses local ten-digit numbers; the same phone written with an international prefix
    /// is refused, as is an admin email without an at sign.
    /// </summary>
    public static TheoryData<IValidator, object, string?> Accounts()
    {
        var signup = new StartSchoolSignupRequest
        {
            SchoolName = "Greenwood Academy", Email = "office@greenwood.edu.gh", Phone = "0302123456",
            AdminEmail = "head@greenwood.edu.gh", AdminPhone = "0241234567",
        };
        // A confirmation differing from the new password only in letter case is refused, so the
        // comparison is case-sensitive; a seven-character new password with a matching
        // confirmation fails only NewPassword.
        var change = new ChangePasswordRequest { CurrentPassword = "old-secret", NewPassword = "Pass1234", ConfirmPassword = "Pass1234" };
        // An invite with no permissions is refused unless its role is SchoolAdmin, and a
        // nine-digit phone number fails.
        var invite = new InviteUserRequest { Name = "Kofi", Email = "kofi@greenwood.edu.gh", PhoneNumber = "0241234567", Permissions = ["students.view"] };
        // The admin base has no phone number and passes, so the phone is optional there, but a
        // nine-digit one is refused when given.
        var admin = new CreateSchoolAdminRequest { Name = "Efua", Email = "efua@greenwood.edu.gh", Password = "Pass1234" };
        var start = new StartSchoolSignupRequestValidator();
        var password = new ChangePasswordRequestValidator();
        var users = new InviteUserRequestValidator();
        var admins = new CreateSchoolAdminRequestValidator();
        // Six-digit codes pass even with a leading zero; seven digits fail.
        var code = new ConfirmEmailChangeRequestValidator();
        return new()
        {
            { start, signup, null },
            { start, signup with { Phone = "+233302123456" }, "Phone" },
            { start, signup with { AdminEmail = "head-at-greenwood" }, "AdminEmail" },
            { new LoginRequestValidator(), new LoginRequest { Email = "head@greenwood.edu.gh" }, "Password" },
            { password, change, null },
            { password, change with { ConfirmPassword = "pass1234" }, "ConfirmPassword" },
            { password, change with { NewPassword = "Pass123", ConfirmPassword = "Pass123" }, "NewPassword" },
            { users, invite, null },
            { users, invite with { Permissions = [] }, "Permissions" },
            { users, invite with { Permissions = [], Role = SchoolUserRole.SchoolAdmin }, null },
            { users, invite with { PhoneNumber = "024123456" }, "PhoneNumber" },
            { admins, admin, null },
            { admins, admin with { PhoneNumber = "024123456" }, "PhoneNumber" },
            { code, new ConfirmEmailChangeRequest { Code = "012345" }, null },
            { code, new ConfirmEmailChangeRequest { Code = "0123456" }, "Code" },
        };
    }

    [Theory, MemberData(nameof(Payroll))]
    public void Payroll_requests(IValidator validator, object request, string? failing) => Check(validator, request, failing);

    [Theory, MemberData(nameof(Fees))]
    public void Fee_and_bill_requests(IValidator validator, object request, string? failing) => Check(validator, request, failing);

    [Theory, MemberData(nameof(Grading))]
    public void Grading_requests(IValidator validator, object request, string? failing) => Check(validator, request, failing);

    [Theory, MemberData(nameof(Accounts))]
    public void Account_and_signup_requests(IValidator validator, object request, string? failing) => Check(validator, request, failing);
}
