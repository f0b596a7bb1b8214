using Nop.Core;

namespace Nop.Plugin.Payments.PaymentIyzico;

/// <summary>
/// Represents plugin constants
/// </summary>
public class PaymentIyzicoDefaults
{
    /// <summary>
    /// Gets a system name
    /// </summary>
    public static string SystemName => "Payments.PaymentIyzico";

    /// <summary>
    /// Gets a payment info view component name
    /// </summary>
    public const string PAYMENT_INFO_VIEW_COMPONENT_NAME = "PaymentIyzicoComponent";

    /// <summary>
    /// Gets an order view component name
    /// </summary>
    public const string ORDER_VIEW_COMPONENT_NAME = "PaymentIyzicoOrderComponent";

    /// <summary>
    /// Gets a configuration route name
    /// </summary>
    public static string ConfigurationRouteName => "Plugin.Payments.PaymentIyzico.Configure";

    /// <summary>
    /// Gets a payment info route name
    /// </summary>
    public static string PaymentInfoRouteName => "Plugin.Payments.PaymentIyzico.PaymentInfo";

    /// <summary>
    /// Gets a callback confirm route name
    /// </summary>
    public static string CallbackConfirmRouteName => "Plugin.Payments.PaymentIyzico.CallbackConfirm";

    /// <summary>
    /// Gets a cancel order route name
    /// </summary>
    public static string CancelOrderRouteName => "Plugin.Payments.PaymentIyzico.CancelOrder";

    /// <summary>
    /// Gets an order confirm route name
    /// </summary>
    public static string OrderConfirmRouteName => "Plugin.Payments.PaymentIyzico.OrderConfirm";

    /// <summary>
    /// Gets a user agent used to request plugin extensions
    /// </summary>
    public static string UserAgent => $"nopCommerce-{NopVersion.CURRENT_VERSION}";

    /// <summary>
    /// Gets a name of order payment request session
    /// </summary>
    public static string PaymentRequestSessionKey => "OrderPaymentInfo";

    /// <summary>
    /// SweetAlert CDN.
    /// </summary>
    public static string SweetAlertScriptPath => "//cdn.jsdelivr.net/npm/sweetalert2@11";
}
