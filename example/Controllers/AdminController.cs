/*
 * Admin order pages of the example host. They list orders with links to each installed payment
 * plugin's configuration page, and show one order with its items, notes and order-details widgets.
 * Refunds go through the order's own payment plugin, and a plugin can be uninstalled by system
 * name. Refunds and uninstalls report through notifications and redirect back to a page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Services.Cms;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Example.Controllers;

public record PluginLink(string Name, string SystemName, string ConfigurationUrl);

public record OrderListModel(IList<Order> Orders, IList<PluginLink> Plugins);

public record OrderPageModel(Order Order, IList<OrderItem> Items, IList<OrderNote> Notes, IList<Type> Widgets);

[AuthorizeAdmin]
[Route("Admin/Order")]
public class AdminController : Controller
{
    private readonly IOrderService _orderService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly PluginManager _pluginManager;
    private readonly INotificationService _notificationService;

    public AdminController(IOrderService orderService, IPaymentPluginManager paymentPluginManager, PluginManager pluginManager,
        INotificationService notificationService)
    {
        _orderService = orderService;
        _paymentPluginManager = paymentPluginManager;
        _pluginManager = pluginManager;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Lists every installed payment method, active or not, each with its configuration page URL.
    /// </summary>
    [HttpGet("List")]
    public async Task<IActionResult> Orders() =>
        View(new OrderListModel(await _orderService.SearchOrdersAsync(),
            _pluginManager.LoadInstalled<IPaymentMethod>().Select(p => new PluginLink(p.PluginDescriptor.FriendlyName, p.PluginDescriptor.SystemName, p.GetConfigurationPageUrl())).ToList()));

    /// <summary>The order with its notes and the widgets installed plug-ins give for the order details block.</summary>
    [HttpGet("Edit/{id:int}")]
    public async Task<IActionResult> Order(int id)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        if (order is null)
            return RedirectToAction(nameof(Orders));
        var widgets = new List<Type>();
        // For each installed widget plugin that lists OrderDetailsBlock among its zones, the view
        // component type it gives for that zone is collected for the page to render.
        foreach (var widget in _pluginManager.LoadInstalled<IWidgetPlugin>())
            if ((await widget.GetWidgetZonesAsync()).Contains(AdminWidgetZones.OrderDetailsBlock))
                widgets.Add(widget.GetWidgetViewComponent(AdminWidgetZones.OrderDetailsBlock));
        return View(new OrderPageModel(order, await _orderService.GetOrderItemsAsync(id), await _orderService.GetOrderNotesByOrderIdAsync(id), widgets));
    }

    /// <summary>A full or partial refund through the order's payment method; its errors are shown, not thrown.</summary>
    [HttpPost("Refund/{id:int}")]
    public async Task<IActionResult> Refund(int id, decimal amount, bool partial)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        var method = await _paymentPluginManager.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
        // A full refund takes what is left. For example, a total of 100 with 30 already refunded
        // gives 70. A partial refund uses the posted amount as is.
        var amountToRefund = partial ? amount : order.OrderTotal - order.RefundedAmount;
        try
        {
            var result = await method.RefundAsync(new RefundPaymentRequest { Order = order, AmountToRefund = amountToRefund, IsPartialRefund = partial });
            // Errors are shown whether or not the refund reports success.
            foreach (var error in result.Errors)
                _notificationService.ErrorNotification(error);
            if (result.Success)
            {
                // Only a successful refund adds to RefundedAmount and takes the status the plugin
                // returned. A note is then saved with the amount.
                order.RefundedAmount += amountToRefund;
                order.PaymentStatus = result.NewPaymentStatus;
                await _orderService.UpdateOrderAsync(order);
                await _orderService.InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = order.Id, Note = $"Refunded {amountToRefund:0.00}", CreatedOnUtc = DateTime.UtcNow
                });
                _notificationService.SuccessNotification($"Refunded {amountToRefund:0.00}");
            }
        }
        catch (Exception exception)
        {
            // Exceptions thrown by the plugin become an error notification. Every path ends on the
            // order page.
            _notificationService.ErrorNotification(exception.Message);
        }
        return RedirectToAction(nameof(Order), new { id });
    }

    /// <summary>Uninstalls a plug-in as the host's plug-in list does: loaded with its descriptor.</summary>
    [HttpPost("/Admin/Plugin/Uninstall/{systemName}")]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        var descriptor = _pluginManager.Descriptors.First(d => d.SystemName == systemName);
        // Loads the plugin from its descriptor and runs its own UninstallAsync.
        await _pluginManager.Load(descriptor).UninstallAsync();
        _notificationService.SuccessNotification($"{descriptor.FriendlyName} uninstalled");
        return RedirectToAction(nameof(Orders));
    }
}
