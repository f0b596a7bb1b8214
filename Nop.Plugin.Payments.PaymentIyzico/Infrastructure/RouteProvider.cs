/*
 * Maps the plugin's URLs to controller actions. The configure, order query and return order routes
 * go to the Admin area. The payment info, callback confirm, cancel and order confirm routes are
 * public actions on the PaymentIyzico controller.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.PaymentIyzico.Infrastructure
{
    public class RouteProvider : IRouteProvider
    {        
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // Takes its name from PaymentIyzicoDefaults, as the next four routes do, so URLs can
            // be generated from those names.
            endpointRouteBuilder.MapControllerRoute(PaymentIyzicoDefaults.ConfigurationRouteName,
                 pattern: "Plugins/PaymentIyzico/Configure",
                 defaults: new { controller = "PaymentIyzico", action = "Configure", area = "Admin" });

            endpointRouteBuilder.MapControllerRoute(PaymentIyzicoDefaults.PaymentInfoRouteName,
                pattern: "PaymentIyzico/PaymentInfo",
                defaults: new { controller = "PaymentIyzico", action = "PaymentInfo" });

            // Public route, with no area, for the payment callback.
            endpointRouteBuilder.MapControllerRoute(PaymentIyzicoDefaults.CallbackConfirmRouteName,
                pattern: "PaymentIyzico/CallbackConfirm",
                defaults: new { controller = "PaymentIyzico", action = "CallbackConfirm" });

            endpointRouteBuilder.MapControllerRoute(PaymentIyzicoDefaults.CancelOrderRouteName,
                pattern: "PaymentIyzico/CancelOrder",
                defaults: new { controller = "PaymentIyzico", action = "CancelOrder" });

            endpointRouteBuilder.MapControllerRoute(PaymentIyzicoDefaults.OrderConfirmRouteName,
                pattern: "PaymentIyzico/OrderConfirm",
                defaults: new { controller = "PaymentIyzico", action = "OrderConfirm" });

            // The token segment is optional, so both "PaymentOrder/OrderQuery" and
            // "PaymentOrder/OrderQuery/abc" match; token is null when the segment is omitted.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.PaymentIyzico.PaymentOrder.OrderQuery",
                pattern: "PaymentOrder/OrderQuery/{token?}",
                defaults: new { controller = "PaymentOrder", action = "OrderQuery", area = "Admin" });

            // The paymentId segment is optional in the same way, so the action must handle a null
            // paymentId.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.PaymentIyzico.PaymentOrder.ReturnOrder",
                pattern: "PaymentOrder/ReturnOrder/{paymentId?}",
                defaults: new { controller = "PaymentOrder", action = "ReturnOrder", area = "Admin" });
        }

        /// <summary>
        /// Priority 0 keeps these routes at the default position relative to other route providers.
        /// </summary>
        public int Priority => 0;
    }
}
