namespace Nop.Plugin.Payments.IyzicoPayment.Models;

/// <summary>
/// The fields the bank's 3-D Secure page posts back to PaymentInfo/Handler.
/// </summary>
public class Secure3DHandler
{
    public string status { get; set; }

    public string paymentId { get; set; }

    public string conversationId { get; set; }

    public string conversationData { get; set; }

    public string mdStatus { get; set; }
}
