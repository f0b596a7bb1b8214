/*
 * Starts a gateway payment record for the current cart each time the card form renders. It reads
 * the current customer, store, working currency and cart, and gets the total from
 * Helpers.GetOrderTotalAsync. It then inserts one IyzicoPaymentPay row and one IyzicoPaymentItem
 * row per cart line. The items point at the pay row's Id, so the pay row is inserted first. The
 * pay record is then put in session, and the view gets an empty PaymentInfoModel. Each render adds
 * new rows and replaces the session copy.
 */
using System;
using System.Threading.Tasks;
using Iyzipay.Model;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Http.Extensions;
using Nop.Data;
using Nop.Plugin.Payments.IyzicoPayment.Domains;
using Nop.Plugin.Payments.IyzicoPayment.Helper;
using Nop.Plugin.Payments.IyzicoPayment.Models;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Orders;

namespace Nop.Plugin.Payments.IyzicoPayment.Components;

/// <summary>
/// The card form of the payment step. Rendering it starts the payment record for the current
/// cart, kept in session "PaymentOrder" for the steps that follow.
/// </summary>
public class PaymentInfoComponent : ViewComponent
{
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly ICurrencyService _currencyService;
    private readonly IProductService _productService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IRepository<IyzicoPaymentPay> _iyzicoPaymentPayRepository;
    private readonly IRepository<IyzicoPaymentItem> _iyzicoPaymentItemRepository;

    public PaymentInfoComponent(IShoppingCartService shoppingCartService, IWorkContext workContext, IStoreContext storeContext,
        IOrderTotalCalculationService orderTotalCalculationService, ICurrencyService currencyService, IProductService productService,
        IPriceCalculationService priceCalculationService, IRepository<IyzicoPaymentPay> iyzicoPaymentPayRepository,
        IRepository<IyzicoPaymentItem> iyzicoPaymentItemRepository)
    {
        _shoppingCartService = shoppingCartService;
        _workContext = workContext;
        _storeContext = storeContext;
        _orderTotalCalculationService = orderTotalCalculationService;
        _currencyService = currencyService;
        _productService = productService;
        _priceCalculationService = priceCalculationService;
        _iyzicoPaymentPayRepository = iyzicoPaymentPayRepository;
        _iyzicoPaymentItemRepository = iyzicoPaymentItemRepository;
    }

    public async Task<IViewComponentResult> InvokeAsync()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var store = await _storeContext.GetCurrentStoreAsync();
        var currency = await _workContext.GetWorkingCurrencyAsync();
        // Only cart lines of the current store are read. The line loop below works on this list.
        var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id);
        var total = await Helpers.GetOrderTotalAsync(_shoppingCartService, _workContext, _storeContext,
            _orderTotalCalculationService, _currencyService, true, true);

        // Price and PaidPrice both start as the same total. The basket id is a fresh Guid in "N"
        // format: 32 hex digits with no hyphens.
        var paymentOrder = new IyzicoPaymentPay
        {
            CustomerId = customer.Id,
            BasketId = Guid.NewGuid().ToString("N"),
            Email = customer.Email,
            Price = total,
            PaidPrice = total
        };
        paymentOrder.MarkAsCreated();
        // The insert comes before the loop because every item row below stores paymentOrder.Id.
        await _iyzicoPaymentPayRepository.InsertAsync(paymentOrder);

        foreach (var item in cart)
        {
            var product = await _productService.GetProductByIdAsync(item.ProductId);
            // Only the final price is kept from the tuple. It is in the primary store currency, so
            // it is converted on the next line.
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, store);
            // The unit price is converted to the working currency, multiplied by quantity and
            // rounded to 2 decimals with Math.Round's default to-even rule. For example, a
            // converted unit price of 4.125 with quantity 1 gives 4.12.
            var linePrice = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPrice, currency) * item.Quantity, 2);
            await _iyzicoPaymentItemRepository.InsertAsync(new IyzicoPaymentItem
            {
                IyzicoPaymentPayId = paymentOrder.Id,
                ProductId = item.ProductId,
                Price = linePrice,
                PaidPrice = linePrice,
                Type = product.IsShipEnabled ? $"{BasketItemType.PHYSICAL}" : $"{BasketItemType.VIRTUAL}",
                CreatedOnUtc = DateTime.UtcNow
            });
        }

        // The session copy is taken after the inserts, so it carries the Id and BasketId just
        // assigned.
        HttpContext.Session.Set("PaymentOrder", paymentOrder);
        return View("~/Plugins/Payments.IyzicoPayment/Views/PaymentInfo.cshtml", new PaymentInfoModel());
    }
}
