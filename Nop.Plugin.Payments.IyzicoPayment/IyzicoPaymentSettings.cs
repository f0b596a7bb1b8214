using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.IyzicoPayment;

/// <summary>
/// Represents settings of the IyzicoPayment plugin
/// </summary>
public class IyzicoPaymentSettings : ISettings
{
    public string ApiKey { get; set; }

    public string SecretKey { get; set; }

    public decimal AdditionalFee { get; set; }

    /// <summary>
    /// When true, AdditionalFee is a percent of the cart subtotal.
    /// </summary>
    public bool AdditionalFeePercentage { get; set; }

    /// <summary>
    /// Whether installments are offered at all.
    /// </summary>
    public bool Installment { get; set; }

    /// <summary>
    /// JSON map of category id to installment plan, used when CategoryBased is 13.
    /// </summary>
    public string InstallmentOptions { get; set; }

    /// <summary>
    /// 10 is the sandbox, anything else the live gateway.
    /// </summary>
    public int ModeId { get; set; }

    public int Language { get; set; }

    /// <summary>
    /// Installment plan: 0 all, 1 single payment, 2/3/6/9 up to that count, 13 per category.
    /// </summary>
    public int CategoryBased { get; set; }

    /// <summary>
    /// True trades without 3-D Secure unless the card demands it.
    /// </summary>
    public bool Secure3D { get; set; }
}
