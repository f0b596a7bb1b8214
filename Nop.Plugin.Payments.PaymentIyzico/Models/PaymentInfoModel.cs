/*
 * Carries what the checkout payment view needs: the payment info text, any error text, the popup
 * switch, and token and payment id strings.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.PaymentIyzico.Models;
public record PaymentInfoModel : BaseNopModel
{
    #region Properties

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.PaymentInfo")]
    public string? PaymentInfo { get; set; }

    public string? Errors { get; set; }

    public bool Popup { get; set; }

    public string? Token { get; set; }

    public string? PaymentId { get; set; }

    #endregion
}
