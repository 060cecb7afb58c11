/*
 * Turns a notification type string and its data dictionary into a display title and body. Each
 * type reads only its own keys and supplies fallback wording for any key that is missing. Any type
 * not listed gets the generic Renvovex title and message.
 */
namespace EvvoRix.Push;

public static class PushNotificationText
{
    /// <summary>
    /// For "attendance_absent", the presence of a "studentId" key, not its value, picks the
    /// per-student message over the count message. For example, {studentId, studentName: "Ama"}
    /// gives "Ama was marked absent today."
    /// </summary>
    public static (string Title, string Body) For(string type, IReadOnlyDictionary<string, string> data)
    {
        // GetValueOrDefault uses the fallback only when a key is absent; a key that is present
        // with an empty value is used as it stands. For "invoice_issued", a missing invoiceType
        // first produces "A new  invoice" with two spaces, and Replace collapses that to "A new
        // invoice is ready."
        return type switch
        {
            "announcement" => (
                data.GetValueOrDefault("title", "New announcement"),
                "Tap to view it in the portal."),

            "announcement_sent" => (
                "Announcement sent",
                data.GetValueOrDefault("title", "Your announcement went out.")),

            "attendance_absent" => data.ContainsKey("studentId") switch
            {
                true => ("Attendance", $"{data.GetValueOrDefault("studentName", "Your child")} was marked absent today."),
                false => ("Attendance", $"{data.GetValueOrDefault("absentCount", "Some")} student(s) were marked absent today.")
            },

            "fee_payment_received" => ("Payment received", $"GHS {data.GetValueOrDefault("amount", "")} was recorded."),

            "invoice_issued" => ("New invoice", $"A new {data.GetValueOrDefault("invoiceType", "")} invoice is ready.".Replace("  ", " ")),

            "certificate_issued" => ("New certificate", "A new certificate is ready to view."),

            "activity_log" => (
                data.GetValueOrDefault("actorName", "Activity"),
                Capitalize(data.GetValueOrDefault("summary", "New activity in your school."))),

            "platform_alert" => (
                data.GetValueOrDefault("title", "Renvovex"),
                data.GetValueOrDefault("message", "New alert from Renvovex.")),

            "pickup" => ("Pickup", data.GetValueOrDefault("message", "Your ward was picked up.")),

            "inventory_order_paid" => (
                "Order confirmed",
                $"{data.GetValueOrDefault("itemName", "Your order")} x{data.GetValueOrDefault("quantity", "1")} - GHS {data.GetValueOrDefault("amount", "")} paid."),

            "inventory_order_placed" => (
                "New store order",
                $"{data.GetValueOrDefault("studentName", "A student")} bought {data.GetValueOrDefault("itemName", "an item")} x{data.GetValueOrDefault("quantity", "1")}."),

            "class_starting_soon" => (
                "Class starting soon",
                $"{data.GetValueOrDefault("subjectName", "Your class")} with {data.GetValueOrDefault("className", "your class")} starts in {data.GetValueOrDefault("leadMinutes", "5")} minutes."),

            "sms_low_balance" => (
                "SMS balance is low",
                $"{data.GetValueOrDefault("balance", "0")} credits left, below your {data.GetValueOrDefault("threshold", "0")}-credit alert threshold."),

            "payslip_ready" => (
                "Payslip ready",
                $"Your payslip for {data.GetValueOrDefault("periodLabel", "this period")} is ready. Check your email for the details."),

            _ => ("Renvovex", "You have a new notification.")
        };
    }

    /// <summary>
    /// Upper-cases only the first character, using the invariant culture, and leaves the rest as it
    /// is. Null or empty text is returned unchanged. Used on activity summaries, so "marked
    /// attendance" becomes "Marked attendance".
    /// </summary>
    private static string Capitalize(string text) =>
        string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text[1..];
}
