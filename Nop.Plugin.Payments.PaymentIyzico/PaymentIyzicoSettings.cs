using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.PaymentIyzico;
/// <summary>
/// Represents settings of the PaymentIyzico plugin
/// </summary>
public class PaymentIyzicoSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value is ApiKey key
    /// </summary>
    public string ApiKey { get; set; }
    /// <summary>
    /// Gets or sets a value is SecretKey key
    /// </summary>
    public string SecretKey { get; set; }
    /// <summary>
    /// Gets or sets a value is Popup key
    /// </summary>
    public bool Popup { get; set; }
    /// <summary>
    /// Gets or sets a AdditionalFee
    /// </summary>
    public decimal AdditionalFee { get; set; }
    /// <summary>
    ///  Gets or sets a value is percentage of AdditionalFee
    /// </summary>
    public bool AdditionalFeePercentage { get; set; }
    /// <summary>
    ///  Gets or sets a InstallmentCalculator Options
    /// </summary>
    public string InstallmentOptions { get; set; }
    /// <summary>
    /// installment numbers
    /// </summary>
    public int Installment { get; set; }
    /// <summary>
    /// Gets or sets a language code
    /// </summary>
    public int Language { get; set; }
    /// <summary>
    /// Gets or sets a mode id
    /// </summary>
    public int ModeId { get; set; }
    /// <summary>
    /// Gets or sets a PaymentInfo
    /// </summary>
    public string PaymentInfo { get; set; }
    /// <summary>
    /// Gets or sets a PaymentMethodDescription
    /// </summary>
    public string PaymentMethodDescription { get; set; }
    /// <summary>
    /// Gets or sets a NopCommerceNumber
    /// </summary>
    public string NopCommerceNumber { get; set; }
    
}
