using Nop.Web.Framework.Models;

namespace Nop.Plugin.Payments.IyzicoPayment.Models;

/// <summary>
/// The card fields the payment form posts.
/// </summary>
public record PaymentInfoModel : BaseNopModel
{
    public string CardholderName { get; set; }

    public string CardNumber { get; set; }

    public string CardCode { get; set; }

    public string ExpireMonth { get; set; }

    public string ExpireYear { get; set; }
}
