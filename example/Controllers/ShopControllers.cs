/*
 * Storefront of the example host. The cart page shows the lines, the subtotal and the usable
 * payment methods with fees. Choosing a method stores it on the customer. The checkout controller
 * uses that stored choice to show the method's form, validate the post, get a payment request from
 * the plugin, place the order and run post-processing. It then goes to the completed page, unless
 * post-processing has already set a redirect. A small controller gives the 403 page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace Nop.Example.Controllers;

public record CartLine(string Product, int Quantity, decimal Price);

public record PaymentMethodOption(string SystemName, string Name, string Description, decimal Fee);

public record CartModel(IList<CartLine> Lines, decimal SubTotal, IList<PaymentMethodOption> PaymentMethods, string Selected);

public class ShoppingCartController : Controller
{
    private readonly IWorkContext _workContext;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IRepository<Product> _productRepository;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IRepository<Nop.Core.Domain.Customers.Customer> _customerRepository;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly PluginManager _pluginManager;

    public ShoppingCartController(IWorkContext workContext, IShoppingCartService shoppingCartService, IRepository<Product> productRepository,
        IPriceCalculationService priceCalculationService, IRepository<Nop.Core.Domain.Customers.Customer> customerRepository, IOrderTotalCalculationService orderTotalCalculationService,
        IPaymentPluginManager paymentPluginManager, PluginManager pluginManager)
    {
        _workContext = workContext;
        _shoppingCartService = shoppingCartService;
        _productRepository = productRepository;
        _priceCalculationService = priceCalculationService;
        _customerRepository = customerRepository;
        _orderTotalCalculationService = orderTotalCalculationService;
        _paymentPluginManager = paymentPluginManager;
        _pluginManager = pluginManager;
    }

    /// <summary>The cart with the active payment methods, their descriptions and fees.</summary>
    public async Task<IActionResult> Cart()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart);
        var lines = new List<CartLine>();
        foreach (var item in cart)
        {
            var product = await _productRepository.GetByIdAsync(item.ProductId);
            // No store is passed to the price calculation.
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, null);
            // The line shows the final price times quantity, with no currency conversion or
            // rounding.
            lines.Add(new CartLine(product.Name, item.Quantity, finalPrice * item.Quantity));
        }

        var methods = new List<PaymentMethodOption>();
        foreach (var method in _pluginManager.LoadInstalled<IPaymentMethod>())
        {
            var systemName = method.PluginDescriptor.SystemName;
            // Inactive methods, and methods that choose to hide for this cart, are left out.
            if (!await _paymentPluginManager.IsPluginActiveAsync(systemName) || await method.HidePaymentMethodAsync(cart))
                continue;
            methods.Add(new PaymentMethodOption(systemName, method.PluginDescriptor.FriendlyName,
                await method.GetPaymentMethodDescriptionAsync(), await method.GetAdditionalHandlingFeeAsync(cart)));
        }

        // The subtotal comes from the order total service, not from summing the lines above.
        return View(new CartModel(lines, await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart), methods,
            customer.SelectedPaymentMethodSystemName));
    }

    [HttpPost]
    public async Task<IActionResult> SelectPaymentMethod(string paymentMethod)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Saving the choice on the customer is what later checkout requests read back in
        // SelectedMethodAsync.
        customer.SelectedPaymentMethodSystemName = paymentMethod;
        await _customerRepository.UpdateAsync(customer);
        return RedirectToAction("PaymentInfo", "Checkout");
    }
}

public record PaymentInfoPageModel(string MethodName, Type ViewComponent, IList<string> Warnings);

public class CheckoutController : Controller
{
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;

    public CheckoutController(IWorkContext workContext, IStoreContext storeContext, IPaymentPluginManager paymentPluginManager,
        IOrderProcessingService orderProcessingService, IOrderService orderService)
    {
        _workContext = workContext;
        _storeContext = storeContext;
        _paymentPluginManager = paymentPluginManager;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
    }

    /// <summary>
    /// Every checkout action first loads the plugin named by the customer's saved choice.
    /// </summary>
    private async Task<IPaymentMethod> SelectedMethodAsync() =>
        await _paymentPluginManager.LoadPluginBySystemNameAsync((await _workContext.GetCurrentCustomerAsync()).SelectedPaymentMethodSystemName);

    /// <summary>The chosen method's own form, inside the page's form.</summary>
    public async Task<IActionResult> PaymentInfo()
    {
        var method = await SelectedMethodAsync();
        // When no method can be loaded, the customer is sent back to the cart to choose one.
        if (method is null)
            return RedirectToAction("Cart", "ShoppingCart");
        return View(new PaymentInfoPageModel(method.PluginDescriptor.FriendlyName, method.GetPublicViewComponent(), new List<string>()));
    }

    /// <summary>Validates the form, lets the method take the payment, places the order and hands it to the method's post-processing.</summary>
    [HttpPost, ActionName("PaymentInfo")]
    public async Task<IActionResult> PaymentInfoPost()
    {
        var method = await SelectedMethodAsync();
        if (method is null)
            return RedirectToAction("Cart", "ShoppingCart");

        // The plugin checks the raw posted form. Any warning shows the same page again with those
        // warnings.
        var warnings = await method.ValidatePaymentFormAsync(Request.Form);
        if (warnings.Any())
            return View("PaymentInfo", new PaymentInfoPageModel(method.PluginDescriptor.FriendlyName, method.GetPublicViewComponent(), warnings));

        var paymentRequest = await method.GetPaymentInfoAsync(Request.Form);
        // A new order guid is made on each post. The host sets customer, store and method on the
        // request the plugin built.
        paymentRequest.OrderGuid = Guid.NewGuid();
        paymentRequest.CustomerId = (await _workContext.GetCurrentCustomerAsync()).Id;
        paymentRequest.StoreId = (await _storeContext.GetCurrentStoreAsync()).Id;
        paymentRequest.PaymentMethodSystemName = method.PluginDescriptor.SystemName;

        // PlaceOrderAsync runs the payment and creates the order. Its errors show on the payment
        // page.
        var result = await _orderProcessingService.PlaceOrderAsync(paymentRequest);
        if (!result.Success)
            return View("PaymentInfo", new PaymentInfoPageModel(method.PluginDescriptor.FriendlyName, method.GetPublicViewComponent(), result.Errors));

        // Post-processing runs only for orders that are not already Paid.
        if (result.PlacedOrder.PaymentStatus != PaymentStatus.Paid)
            await method.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = result.PlacedOrder });
        // If post-processing set a Location header, for example to send the customer to a gateway
        // page, an empty result keeps that redirect in place of the completed page.
        if (!string.IsNullOrEmpty(Response.Headers.Location))
            return new EmptyResult();
        // CheckoutCompleted is the named route mapped in Program.
        return RedirectToRoute("CheckoutCompleted", new { orderId = result.PlacedOrder.Id });
    }

    public async Task<IActionResult> Completed(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // The completed page shows only to the customer who owns the order. Anyone else goes back
        // to the cart.
        if (order is null || order.CustomerId != (await _workContext.GetCurrentCustomerAsync()).Id)
            return RedirectToAction("Cart", "ShoppingCart");
        return View(order);
    }

    /// <summary>
    /// These actions answer the checkout routes Program maps, and each one sends the customer to
    /// the cart.
    /// </summary>
    public IActionResult OnePageCheckout() => RedirectToAction("Cart", "ShoppingCart");

    public IActionResult PaymentMethod() => RedirectToAction("Cart", "ShoppingCart");

    public IActionResult Confirm() => RedirectToAction("Cart", "ShoppingCart");
}

public class SecurityController : Controller
{
    public IActionResult AccessDenied(string pageUrl)
    {
        // Sets a 403 status and passes the denied URL to the view as its model.
        Response.StatusCode = StatusCodes.Status403Forbidden;
        return View(model: pageUrl);
    }
}
