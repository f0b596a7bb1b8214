using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.IyzicoPayment.Infrastructure;

/// <summary>
/// Represents plugin route provider
/// </summary>
public class RouteProvider : IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        //configuration
        endpointRouteBuilder.MapControllerRoute(IyzicoPaymentDefault.ConfigurationRouteName, "Plugins/PaymentInfo/Configure",
            new { controller = "PaymentInfo", action = "Configure", area = "Admin" });

        //installment
        endpointRouteBuilder.MapControllerRoute("GetInstallment", "Plugins/PaymentInfo/GetInstallment",
            new { controller = "PaymentInfo", action = "GetInstallment" });

        //ProcessPaymentCart
        endpointRouteBuilder.MapControllerRoute("Plugins.Payments.PaymentInfo.ProcessPaymentCart",
            "Plugins/PaymentInfo/ProcessPaymentCart/{message?}",
            new { controller = "PaymentInfo", action = "ProcessPaymentCart" });
    }

    #region Properties

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 0;

    #endregion
}
