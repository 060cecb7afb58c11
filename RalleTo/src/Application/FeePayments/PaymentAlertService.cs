/*
 * Loads the school, checks its notification contact fields, then reads the fee payment with its
 * student, bill, term and academic year as one projected row before sending. SMS goes through the
 * school SMS service and email through the shared email sender, in that order. Any exception from
 * the queries or either send is logged and swallowed, so callers never see a failure.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using EvvoRix.Email;

namespace RalleTo.Application.FeePayments;

/// <summary>
/// Notifies the school's administrative contacts that a parent payment just landed,
/// over SMS, email, or both, depending on which notification contact details the
/// school has configured. If neither channel is configured, nothing is sent (and no
/// error is raised).
/// </summary>
public class PaymentAlertService : IPaymentAlertService
{
    private readonly IApplicationDbContext _db;
    private readonly ISchoolSmsService _schoolSms;
    private readonly IEmailSender _email;
    private readonly ILogger<PaymentAlertService> _logger;

    public PaymentAlertService(
        IApplicationDbContext db,
        ISchoolSmsService schoolSms,
        IEmailSender email,
        ILogger<PaymentAlertService> logger)
    {
        _db = db;
        _schoolSms = schoolSms;
        _email = email;
        _logger = logger;
    }

    public async Task SendPaymentReceivedAlertAsync(Guid schoolId, Guid feePaymentId, CancellationToken cancellationToken = default)
    {
        try
        {
            // An unknown school id returns quietly, the same as a school with no contact details,
            // and the payment is never queried.
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school is null) return;

            var hasEmail = !string.IsNullOrWhiteSpace(school.NotificationEmail);
            var hasPhone = !string.IsNullOrWhiteSpace(school.NotificationPhone);
            if (!hasEmail && !hasPhone) return;

            // Filtering on both ids means a payment that belongs to another school is not found,
            // and the method returns without sending anything.
            var payment = await _db.FeePayments
                .Where(p => p.Id == feePaymentId && p.SchoolId == schoolId)
                .Select(p => new
                {
                    p.AmountPaid,
                    StudentName = p.Student.FirstName + " " + p.Student.LastName,
                    p.StudentBill.BillNumber,
                    p.StudentBill.FeeCategoryName,
                    p.StudentBill.ClassName,
                    AcademicYearName = p.StudentBill.Enrollment.AcademicYear.Name,
                    TermName = p.StudentBill.Term.Name
                })
                .FirstOrDefaultAsync(cancellationToken);
            if (payment is null) return;

            // Converted once and shared by both messages; the SMS formats it with two decimals, so
            // 12.5 prints as 12.50.
            var amountMajor = Money.ToMajor(payment.AmountPaid);

            if (hasPhone)
            {
                var smsMessage =
                    $"{school.Name}: Payment of GHS {amountMajor:0.00} received for {payment.StudentName} " +
                    $"({payment.ClassName}), Bill {payment.BillNumber}, {payment.FeeCategoryName} - {payment.TermName} {payment.AcademicYearName}.";
                // The null-forgiving operator holds because hasPhone has already ruled out null
                // and whitespace.
                await _schoolSms.SendAsync(schoolId, school.NotificationPhone!, smsMessage, "Payment Received (School Alert)", cancellationToken);
            }

            if (hasEmail)
            {
                var html = SchoolEmails.PaymentReceivedAlertHtml(
                    school.Name, payment.StudentName, payment.ClassName, payment.BillNumber,
                    amountMajor, payment.FeeCategoryName, payment.TermName, payment.AcademicYearName);
                // Sends run in sequence inside one try, so if the SMS send throws, control jumps
                // to the catch and this email is not sent.
                await _email.SendAsync(school.NotificationEmail!, null, $"Payment received for {payment.StudentName}", html, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // Logging both ids lets a missing alert be traced to its school and payment even
            // though the error never reaches the caller.
            _logger.LogError(ex,
                "PaymentAlertService.SendPaymentReceivedAlertAsync threw for school {SchoolId}, payment {FeePaymentId}",
                schoolId, feePaymentId);
        }
    }
}
