/*
 * Admin order-details widget. It looks up the plugin's payment record for the shown order and
 * renders its Token and PaymentId so the view can link to the gateway queries. It renders nothing
 * when the widget gets no Order or no record matches.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Plugin.Payments.PaymentIyzico.Domains;
using Nop.Plugin.Payments.PaymentIyzico.Models;

namespace Nop.Plugin.Payments.PaymentIyzico.Components;

/// <summary>
/// Admin order widget: the payment of the order, with links to query it at the gateway.
/// </summary>
[ViewComponent(Name = PaymentIyzicoDefaults.ORDER_VIEW_COMPONENT_NAME)]
public class PaymentIyzicoOrderViewComponent : ViewComponent
{
    private readonly IRepository<PaymentIyzicoPay> _iyzicoPaymentRepository;

    public PaymentIyzicoOrderViewComponent(IRepository<PaymentIyzicoPay> iyzicoPaymentRepository)
    {
        _iyzicoPaymentRepository = iyzicoPaymentRepository;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The widget zone passes the order as additionalData. Anything else gives empty content
        // rather than an error.
        if (additionalData is not Order order)
            return Content(string.Empty);

        // Guid.ToString() gives the hyphenated "D" format, so a record matches only if its
        // BasketId was saved in that same form.
        var basketId = order.OrderGuid.ToString();
        var payment = await _iyzicoPaymentRepository.Table.FirstOrDefaultAsync(p => p.BasketId == basketId);
        if (payment is null)
            return Content(string.Empty);

        return View("~/Plugins/Payments.PaymentIyzico/Views/Order.cshtml",
            new PaymentInfoModel { Token = payment.Token, PaymentId = payment.PaymentId });
    }
}
