/*
 * Supplies fixed string values: the plugin's system name, route names for the checkout and
 * configuration pages, and script and stylesheet paths. Each is a static property returning a
 * literal, so no instance or setup is needed.
 */
using System;

namespace Nop.Plugin.Payments.IyzicoPayment;

/// <summary>
/// Represents plugin constants
/// </summary>
public class IyzicoPaymentDefault
{
    /// <summary>
    /// Gets the plugin system name
    /// </summary>
    public static string SystemName => "Payments.IyzicoPayment";

    public static string OnePageCheckoutRouteName => "CheckoutOnePage";

    public static string CheckoutRouteName => "CheckoutPaymentInfo";
    
    public static string ConfigurationRouteName => "Configure";

    /// <summary>
    /// The leading tilde marks these paths as relative to the web application root.
    /// </summary>
    public static string VuePath => "~/Plugins/Payments.IyzicoPayment/Scripts/vue.min.js";

    public static string VueMaskPath => "~/Plugins/Payments.IyzicoPayment/Scripts/vue-the-mask.js";

    public static string AxiosPath => "~/Plugins/Payments.IyzicoPayment/Scripts/axios.min.js";

    /// <summary>
    /// Unlike the other paths, this is protocol-relative, so the browser loads it from an external
    /// host using the current page's scheme.
    /// </summary>
    public static String JqueryScriptPath => "//cdn.jsdelivr.net/npm/jquery@3.6.1/dist/jquery.min.js";
    
    public static string InstallmentTableStylePath => "~/Plugins/Payments.IyzicoPayment/Content/taksit.css";
    
    public static string CreditCardStylePath => "~/Plugins/Payments.IyzicoPayment/Content/credicart.css";
   
}
